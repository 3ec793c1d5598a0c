using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Autofac;

namespace Synovia.Core.USB
{
    /// <summary>
    /// Registers UsbOperations as a single shared instance, so every consumer sees the same queues,
    /// device list and receiver id; the messaging over it; and the receiver of the accessory
    /// detach broadcast, registered with Android when first resolved.
    /// </summary>
    public class UsbDataModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<UsbOperations>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<UsbMessaging>().As<IUsbMessaging>().SingleInstance();
            builder.RegisterType<AccessoryBroadcastReceiver>().As<IAccessoryBroadcastReceiver>().SingleInstance()
                .OnActivated(e => Application.Context.RegisterReceiver(e.Instance, new IntentFilter(UsbManager.ActionUsbAccessoryDetached)));
        }
    }
}
