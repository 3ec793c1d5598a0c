using Synovia.Core.DeviceInfo;
using Synovia.Core.Wbf;

namespace Synovia.Core.USB
{
    /// <summary>
    /// The device info of a device read over USB, from its WBF device-info file. The id is
    /// "subsystem.device number", as the machine's web API names devices.
    /// </summary>
    public class UsbDeviceInfo : IDeviceInfo
    {
        private readonly WbfDeviceInfoFile file;

        public UsbDeviceInfo(WbfDeviceInfoFile file)
        {
            this.file = file;
        }

        public string Id => $"{file.SubSystemNumber}.{file.DeviceNumber}";

        public string BluetoothAddress => file.BluetoothAddress;

        public string BootSwVersion => file.BootSwVersion;

        public string ApplicationSwVersion => file.ApplicationSwVersion1;

        public string SystemSwVersion => file.SystemSwVersion;

        public string FileSystemVersion => file.ApplicationSwVersion2;

        public string DeviceModel => file.DeviceName;

        public HemiDeviceType DeviceType => file.DeviceId;

        public string ProductionTimeAndDate => file.ProductionTimeAndDate;

        public string SerialNumber => file.SerialNumber;

        public string SubSystem => file.SubSystemNumber;

        public bool WirelessConnection { get; set; }

        public ushort BusAddress { get; set; }
    }
}
