/*
 * Handles USB accessory detach broadcasts. When the detached accessory passes
 * UsbOperations.AccessoryIsValid, it shows a short toast and raises AccessoryDisconnectedEvent;
 * other actions and accessories are ignored.
 */
using System;
using Android.Content;
using Android.Hardware.Usb;
using Android.Widget;

namespace Synovia.Core.USB
{
    public class AccessoryBroadcastReceiver : BroadcastReceiver, IAccessoryBroadcastReceiver
    {
        public event EventHandler<EventArgs> AccessoryDisconnectedEvent;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(UsbManager.ActionUsbAccessoryDetached))
            {
                // AccessoryIsValid returns false for null, so a broadcast without this extra is
                // ignored.
                var accessory = (UsbAccessory)intent.Extras.Get(UsbManager.ExtraAccessory);

                if (UsbOperations.AccessoryIsValid(accessory))
                {
                    Toast.MakeText(context, "Synovia Accessory Disconnected", ToastLength.Short).Show();
                    // With no subscriber, only the toast appears.
                    AccessoryDisconnectedEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
