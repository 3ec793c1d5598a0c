namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// FAILED and DONE are end states.
    /// </summary>
    public enum Status
    {
        /// <summary>
        ///     Firmware update progressing.
        /// </summary>
        PROGRESSING = 0,
        /// <summary>
        ///     Firmware update done failed.
        /// </summary>
        FAILED = 1,
        /// <summary>
        ///     Firmware update done.
        /// </summary>
        DONE = 2
    }
}
