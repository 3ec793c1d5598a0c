/*
 * Autofac module that registers BackgroundDownloader as one shared instance under every interface
 * it implements.
 */
using Autofac;

namespace Synovia.Core.BackgroundDownloader
{
    public class BackgroundDownloaderModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<BackgroundDownloader>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
