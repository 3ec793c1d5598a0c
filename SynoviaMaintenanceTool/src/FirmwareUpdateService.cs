/*
 * Forwards firmware update calls to whichever updater was last passed to SetFirmwareUpdater; the
 * service holds no other state, so the updater must be set before an update starts.
 */
using System.Collections.Generic;
using Synovia.Core.FirmwareUpdate;
using Synovia.Core.Tasks;

namespace Synovia.MaintenanceTool
{
    /// <summary>
    /// Runs firmware updates with the updater chosen for the connection.
    /// </summary>
    public class FirmwareUpdateService : IFirmwareUpdateService
    {
        private IFirmwareUpdater firmwareUpdater;

        public void SetFirmwareUpdater(IFirmwareUpdater firmwareUpdater)
        {
            this.firmwareUpdater = firmwareUpdater;
        }

        public void StartFirmwareUpdate(IFirmwareUpdate update, IFirmwareUpdateProgressListener listener, IEnumerable<string> deviceIds)
        {
            // The update task goes to Forget, so this returns at once and progress reaches the
            // caller only through the listener.
            firmwareUpdater.UpdateFirmwareAsync(update, listener, deviceIds).Forget();
        }

        public void CancelUpdate()
        {
            firmwareUpdater?.CancelUpdate();
        }

        public bool UpdateOngoing()
        {
            return firmwareUpdater?.UpdateOngoing == true;
        }
    }
}
