using System.Collections.Generic;
using Synovia.Core.FirmwareUpdate;

namespace Synovia.MaintenanceTool
{
    /// <summary>
    /// Provides easy access to firmware update and handles the updating process throughout the app.
    /// </summary>
    public interface IFirmwareUpdateService
    {
        /// <summary>
        /// The updater must be set before StartFirmwareUpdate is called.
        /// </summary>
        void SetFirmwareUpdater(IFirmwareUpdater firmwareUpdater);
        /// <summary>
        /// Progress for the listed device ids is reported through the listener.
        /// </summary>
        void StartFirmwareUpdate(IFirmwareUpdate update, IFirmwareUpdateProgressListener listener, IEnumerable<string> deviceIds);
        void CancelUpdate();
        /// <summary>
        /// Returns true while an update is running.
        /// </summary>
        bool UpdateOngoing();
    }
}
