/*
 * Firmware update states, from Idle through the update steps to Done, Failed or Cancelled.
 */
namespace Synovia.Core.FirmwareUpdate
{
    public enum FirmwareUpdateState
    {
        Idle, Uploading, Initializing, Activating, Updating, Validating, Rebooting, Done, Failed, Cancelled
    }
    
}
