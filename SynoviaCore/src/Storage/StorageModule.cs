/*
 * Registers each storage service with Autofac as a single instance, so every resolver shares one
 * object. For the file-backed storages this also means one in-memory copy of their file. The blob
 * cache and the file system are built by factories rooted at IInternalStorage's FilesDir and run
 * when first resolved. The blob cache keeps its data in blobcache.json in that folder.
 */
using System.IO;
using Akavache;
using Autofac;
using PCLStorage;

namespace Synovia.Core.Storage
{
    /// <summary>
    /// Registers the storages, each as one shared instance, with the blob cache and file system
    /// they keep their data in (under the app's files folder).
    /// </summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The settings and licence storages read FilesDir from this registration in their
            // constructors to build their file paths.
            builder.RegisterType<InternalStorage>().As<IInternalStorage>().SingleInstance();
            builder.RegisterType<ExternalStorage>().As<IExternalStorage>().SingleInstance();
            builder.RegisterType<SettingsStorage>().As<ISettingsStorage>().SingleInstance();
            builder.RegisterType<InstalledLicensesStorage>().As<IInstalledLicensesStorage>().SingleInstance();
            builder.RegisterType<FileWriter>().As<IFileWriter>().SingleInstance();
            builder.RegisterType<CloudReportStorage>().As<ICloudReportStorage>().SingleInstance();
            builder.RegisterType<OrderStorage>().As<IOrderStorage>().SingleInstance();
            builder.RegisterType<BackupStorage>().As<IBackupStorage>().SingleInstance();
            builder.RegisterType<FeatureStorage>().As<IFeatureStorage>().SingleInstance();
            builder.RegisterType<FirmwareStorage>().As<IFirmwareStorage>().SingleInstance();
            builder.Register(c => new JsonFileBlobCache(Path.Combine(c.Resolve<IInternalStorage>().FilesDir, "blobcache.json")))
                .As<IBlobCache>().SingleInstance();
            builder.Register(c => new FileSystem(c.Resolve<IInternalStorage>().FilesDir)).As<IFileSystem>().SingleInstance();
        }
    }
}
