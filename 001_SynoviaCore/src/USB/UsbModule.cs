using Autofac;

namespace Synovia.Core.USB
{
    /// <summary>
    /// Registers UsbOperations as a single shared instance, so every consumer sees the same queues,
    /// device list and receiver id.
    /// </summary>
    public class UsbModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<UsbOperations>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
