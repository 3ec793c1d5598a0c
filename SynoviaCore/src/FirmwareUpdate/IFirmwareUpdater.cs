using System.Collections.Generic;
using System.Threading.Tasks;

namespace Synovia.Core.FirmwareUpdate
{
    /// <summary>
    /// Runs the whole update flow for several devices. Use CancelUpdate to cancel it.
    /// </summary>
    public interface IFirmwareUpdater
    {
        /// <summary>
        /// Update the firmware on a group of targets.
        /// </summary>
        /// <param name="update">Firmware update data.</param>
        /// <param name="listener">Listener to report progress.</param>
        /// <param name="deviceIds">IDs of the updated devices. These should be the NRF serial numbers (IoT).</param>
        Task UpdateFirmwareAsync(IFirmwareUpdate update, IFirmwareUpdateProgressListener listener, IEnumerable<string> deviceIds);
        
        /// <summary>
        /// Is firmware update ongoing.
        /// </summary>
        bool UpdateOngoing { get; }

        /// <summary>
        /// Request the cancellation of the device group update
        /// </summary>
        void CancelUpdate();
    }
}
