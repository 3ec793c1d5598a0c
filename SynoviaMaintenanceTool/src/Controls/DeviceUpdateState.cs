/*
 * States a device moves through for firmware updates: none available, available (including a
 * downgrading case), in progress, ready, failed or not supported.
 */
namespace Synovia.MaintenanceTool.Controls
{
    public enum DeviceUpdateState
    {
        NoUpdate,
        UpdateAvailable,
        UpdateAvailableDowngrading,
        UpdateInProgress,
        UpdateReady,
        UpdateFailed,
        UpdateNotSupported
    }
}
