namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Adds a done flag that persists until ClearUpdateDone is called.
    /// </summary>
    public interface ICeciliaFirmwareUpdater : IFirmwareUpdater
    {
        /// <summary>
        /// Has update been completed and cleared.
        /// </summary>
        bool UpdateDone { get; }

        /// <summary>
        /// Clear update done state.
        /// </summary>
        void ClearUpdateDone();
    }
}
