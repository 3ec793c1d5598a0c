/*
 * Registers WbfParser as the single shared IWbfParser instance in the Autofac container.
 */
using Autofac;

namespace Synovia.Core.Wbf
{
    public class WbfModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WbfParser>().As<IWbfParser>().SingleInstance();
        }
    }
}
