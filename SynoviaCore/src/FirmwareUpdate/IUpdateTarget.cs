/*
 * Status codes for each device's update, with fixed numeric values, and a target device with its
 * id, name, last firmware, progress, serial number and status.
 */
namespace Synovia.Core.FirmwareUpdate
{
    public enum UpdateTargetStatus
    {
        NoDevice = 0,
        NotSelected = 1,
        Activated = 2,
        UnderUpdate = 3,
        ImageTransmitted = 4,
        ImageUpdated = 5,
        LinuxRebooted = 6,
        UpdateReady = 7,
        UpdateVerified = 8,
        UpdateFailed = 9
    }

    public interface IUpdateTarget
    {
        string Id { get; }
        string DeviceName { get; }
        string LastFirmware { get; }
        int Progress { get; }
        string SerialNumber { get; }
        UpdateTargetStatus Status { get; }
    }
}
