// Stand-in for Android.Hardware.Usb of Mono.Android: accessories are attached and detached by the host.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Hardware.Usb
{
    public class UsbAccessory : Java.Lang.Object
    {
        public UsbAccessory(string manufacturer, string model, string version)
        {
            Manufacturer = manufacturer;
            Model = model;
            Version = version;
        }

        public string Manufacturer { get; }

        public string Model { get; }

        public string Version { get; }
    }

    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbAccessoryAttached = "android.hardware.usb.action.USB_ACCESSORY_ATTACHED";
        public const string ActionUsbAccessoryDetached = "android.hardware.usb.action.USB_ACCESSORY_DETACHED";
        public const string ExtraAccessory = "accessory";

        internal static UsbManager Instance { get; } = new UsbManager();

        private readonly Dictionary<UsbAccessory, Stream[]> attached = new Dictionary<UsbAccessory, Stream[]>();

        /// <summary>
        /// Hook: a device attaches an accessory; the phone reads what the device writes to
        /// fromDevice and writes to toDevice.
        /// </summary>
        public static void Attach(UsbAccessory accessory, Stream fromDevice, Stream toDevice)
        {
            lock (Instance.attached)
            {
                Instance.attached[accessory] = new[] { fromDevice, toDevice };
            }
        }

        /// <summary>
        /// Hook: the accessory is unplugged; its descriptors become invalid and the detach broadcast goes out.
        /// </summary>
        public static void Detach(UsbAccessory accessory)
        {
            lock (Instance.attached)
            {
                Instance.attached.Remove(accessory);
            }
            var intent = new Intent(ActionUsbAccessoryDetached);
            intent.PutExtra(ExtraAccessory, accessory);
            (Application.Context ?? new Context()).SendBroadcast(intent);
        }

        /// <summary>
        /// The attached accessories, or null when there is none.
        /// </summary>
        public UsbAccessory[] GetAccessoryList()
        {
            lock (attached)
            {
                return attached.Count == 0 ? null : attached.Keys.ToArray();
            }
        }

        public bool HasPermission(UsbAccessory accessory)
        {
            lock (attached)
            {
                return accessory != null && attached.ContainsKey(accessory);
            }
        }

        public ParcelFileDescriptor OpenAccessory(UsbAccessory accessory)
        {
            lock (attached)
            {
                Stream[] streams = attached[accessory];
                return new ParcelFileDescriptor(new Java.IO.FileDescriptor(streams[0], streams[1], () => HasPermission(accessory)));
            }
        }
    }
}
