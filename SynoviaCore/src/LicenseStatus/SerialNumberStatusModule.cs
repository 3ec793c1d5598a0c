/*
 * One shared provider instance subscribes to connection changes and holds the Status that every
 * consumer reads.
 */
using Autofac;

namespace Synovia.Core.LicenseStatus
{
    public class SerialNumberStatusModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SerialNumberStatusProvider>().As<ISerialNumberStatusProvider>().SingleInstance();
        }
    }
}
