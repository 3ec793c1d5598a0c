using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.DeviceInfo
{
    /// <summary>
    /// Queries the connected machine for device information and reports.
    /// </summary>
    public interface IDeviceInfoProvider
    {
        /// <summary>
        /// Get device info
        /// </summary>
        /// <returns>Task containing the previously defined IEnumerable.</returns>
        Task<IEnumerable<IDeviceInfo>> GetDeviceInfoAsync();

        /// <summary>
        /// Get the cloud report
        /// </summary>
        /// <returns>The string containing the whole JSON cloud report.</returns>
        Task<string> GetCloudReportAsync();

        /// <summary>
        /// Get the device address for the installed power source
        /// </summary>
        Task<int> GetInstalledPowerSource();
    }
}
