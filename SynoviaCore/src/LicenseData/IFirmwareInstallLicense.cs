/*
 * Read-only view of a firmware license: a named set of per-device updates, plus the base UUID and
 * serial number type.
 */
using System.Collections.Generic;

namespace Synovia.Core.LicenseData
{
    public interface IFirmwareInstallLicense : IInstallLicenseBase
    {
        IEnumerable<IDeviceUpdate> DeviceUpdates { get; }
        string FirmwareUpdateName                { get; }
    }
}
