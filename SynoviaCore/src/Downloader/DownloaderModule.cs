/*
 * Registers Downloader as one shared instance under every interface it implements.
 */
using Autofac;

namespace Synovia.Core.Downloader
{
    public class DownloaderModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Downloader>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
