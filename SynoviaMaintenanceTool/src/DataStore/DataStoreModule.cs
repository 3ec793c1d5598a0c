/*
 * Registers the DataStore order parser and downloader with Autofac as single instances, so every
 * resolution shares one downloader and its download state.
 */
using Autofac;

namespace Synovia.MaintenanceTool.DataStore
{
    public class DataStoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<DataStoreOrderParser>().As<IDataStoreOrderParser>().SingleInstance();

            builder.RegisterType<DataStoreOrderDownloader>().As<IDataStoreOrderDownloader>().SingleInstance();
        }
    }
}
