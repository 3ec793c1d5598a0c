namespace Synovia.Core.Kbf
{
    /// <summary>
    /// Turns a device file into a record for writing.
    /// </summary>
    public interface IKbfRecordFactory
    {
        /// <summary>
        ///     Create record for a device file.
        /// </summary>
        KbfDeviceFile CreateDeviceRecord(IKbfDeviceFile file);
    }
}
