/*
 * Registers the error-log provider, parser, description provider and active error monitor as
 * single shared instances under every interface each one implements.
 */
using Autofac;

namespace Synovia.Core.ErrorLog
{
    public class ErrorLogModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ErrorLogProvider>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ErrorLogParser>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ErrorDescriptionProvider>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ActiveErrorMonitor>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
