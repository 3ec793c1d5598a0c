namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    ///     Type of update.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        ///     Firmware update.
        /// </summary>
        FIRMWARE = 0x1,
        /// <summary>
        ///     File package update.
        /// </summary>
        FILEPACK = 0x3,
        /// <summary>
        ///     Graphics update.
        /// </summary>
        GRAPHICS = 0x5
    }
}
