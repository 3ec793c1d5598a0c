/*
 * Read-only device identity: a HemiDeviceType ID plus fifteen string fields. The string properties
 * follow the same order as WbfIdSysData values 1 to 15. Production and modification dates and the
 * Bluetooth address are kept as strings, not typed values.
 */
using Synovia.Core.DeviceInfo;

namespace Synovia.Core.Wbf
{
    public interface IWbfDeviceInfo
    {
        HemiDeviceType DeviceId { get; }
        string DeviceNumber { get; }
        string SubSystemNumber { get; }
        string FamilyName { get; }
        string DeviceName { get; }
        string BootSwVersion { get; }
        string SystemSwVersion { get; }
        string ApplicationSwVersion1 { get; }
        string ApplicationSwVersion2 { get; }
        string SerialNumber { get; }
        string SwItemNumber { get; }
        string ProductionTimeAndDate { get; }
        string ModificationTimeAndDate { get; }
        string ModifierInitials { get; }
        string FrameSerialNumber { get; }
        string BluetoothAddress { get; }
    }
}
