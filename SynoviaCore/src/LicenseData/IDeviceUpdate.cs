/*
 * Describes one device update target: a device type plus software and FS version strings.
 */
using Synovia.Core.DeviceInfo;

namespace Synovia.Core.LicenseData
{
    public interface IDeviceUpdate
    {
        HemiDeviceType DeviceType { get; }
        string SwVersion { get; }
        string FSVersion { get; }
    }
}
