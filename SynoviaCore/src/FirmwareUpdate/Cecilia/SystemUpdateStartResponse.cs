namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> SystemUpdateStartResponse </c> is derived from <c> CeciliaMessage </c>Class
    ///which tells whether the update is allowed.
    /// </summary>
    public class SystemUpdateStartResponse : CeciliaMessage
    {
        public enum Result
        {
            OK,
            NOT_OK
        }

        /// <summary>
        /// Reads the whole payload as one 16-bit value. Only OK (0) allows the update; NOT_OK or
        /// any other value refuses it.
        /// </summary>
        public bool IsUpdateAllowed
        {
            get { return BytesToUInt16(Data) == (ushort) Result.OK; }
        }

        public SystemUpdateStartResponse(ushort receiver, ushort sender, ushort result) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStartResponse, UIntToBytes(result))
        {
        }

        /// <summary>
        /// Convert Cecilia MessageByte to the SystemUpdateStartResponse
        /// </summary>
        /// <param name="receiver">CeciliaMessage receiver</param>
        /// <param name="sender">CeciliaMessage sender</param>
        /// <param name="dataBytes">CeciliaMessage byte data as input</param>
        public SystemUpdateStartResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStartResponse, dataBytes)
        {
        }
    }
}
