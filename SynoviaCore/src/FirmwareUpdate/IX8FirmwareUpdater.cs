namespace Synovia.Core.FirmwareUpdate
{
    /// <summary>
    /// Updates firmware through the machine's web API over WiFi Direct.
    /// </summary>
    public interface IX8FirmwareUpdater : IFirmwareUpdater
    {
    }
}
