/*
 * A firmware update package: file name and data stream, install license, per-device updates,
 * target serial number, product family, license count and release notes.
 */
using System.Collections.Generic;
using System.IO;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;

namespace Synovia.Core.FirmwareUpdate
{
    public interface IFirmwareUpdate
    {
        string FileName { get; }
        Stream Data { get; }
        IFirmwareInstallLicense InstallLicense { get; }
        IEnumerable<IDeviceUpdate> DeviceUpdates { get; }
        string SerialNumber { get; }
        ProductFamily Family { get; }
        int LicenseCount { get; }
        string ReleaseNotes { get; }
    }
}
