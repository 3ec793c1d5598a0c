/*
 * Registers Compression as the single shared ICompression instance in the Autofac container.
 */
using Autofac;
using Synovia.Core.Features;

namespace Synovia.Core.Compression
{
    public class CompressionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Compression>().As<ICompression>().SingleInstance();
        }
    }
}
