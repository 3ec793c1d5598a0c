namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Result of writing a device file.
    /// </summary>
    internal enum DevicefileWriteStatus
    {
        /// <summary>
        /// Status OK.
        /// </summary>
        OK,
        /// <summary>
        /// Status NOK.
        /// </summary>
        NOK
    }
}
