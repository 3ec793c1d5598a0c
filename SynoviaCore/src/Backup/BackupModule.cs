/*
 * Registers the backup creator and the uploader in Autofac under the interfaces they implement,
 * each as one instance shared by every resolution.
 */
using Autofac;

namespace Synovia.Core.Backup
{
    public class BackupModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<BackupCreator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<BackupUploader>()
                .AsImplementedInterfaces()
                .SingleInstance();
        }
    }
}
