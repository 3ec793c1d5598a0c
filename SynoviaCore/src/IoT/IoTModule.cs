/*
 * Registers Identity and IoTClient as singletons, so every consumer shares one Identity and its
 * lock.
 */
using Autofac;

namespace Synovia.Core.IoT
{
    public class IoTModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Identity>().As<IIdentity>().SingleInstance();
            builder.RegisterType<IoTClient>().As<IIoTClient>().SingleInstance();
        }
    }
}
