/*
 * Firmware store built on IStorage. It lists firmware updates and can remove either an update's
 * license or the firmware itself. It also has a settable IgnoreInstalledLicenses flag.
 */
using Synovia.Core.FirmwareUpdate;
using System.Collections.Generic;

namespace Synovia.Core.Storage
{
    public interface IFirmwareStorage : IStorage
    {
        IEnumerable<IFirmwareUpdate> Firmwares { get; }
        
        void RemoveLicense(IFirmwareUpdate firmwareUpdate);
        void RemoveFirmware(IFirmwareUpdate firmwareUpdate);

        bool IgnoreInstalledLicenses { get; set; }
    }
}
