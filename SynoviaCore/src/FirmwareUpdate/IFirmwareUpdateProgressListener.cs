/*
 * Receives the overall update state with progress and error text, and the status and progress of
 * each device.
 */
namespace Synovia.Core.FirmwareUpdate
{
    public interface IFirmwareUpdateProgressListener
    {
        void Report(FirmwareUpdateState state, double progress = 0, string errorMessage = null);
        void ReportDevice(string id, UpdateTargetStatus status, int progress);
    }
}
