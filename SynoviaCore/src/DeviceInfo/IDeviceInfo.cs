/*
 * Describes one device found on the machine: its identity, software versions, model and type,
 * production data, and how it is reached. The wireless flag and the bus address can be set.
 */
namespace Synovia.Core.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }

        string BluetoothAddress { get; }

        string BootSwVersion { get; }

        string ApplicationSwVersion { get; }

        string SystemSwVersion { get; }

        string FileSystemVersion { get; }

        string DeviceModel { get; }

        HemiDeviceType DeviceType { get; }

        string ProductionTimeAndDate { get; }

        string SerialNumber { get; }

        string SubSystem { get; }

        bool WirelessConnection { get; set; }

        ushort BusAddress { get; set; }
    }
}
