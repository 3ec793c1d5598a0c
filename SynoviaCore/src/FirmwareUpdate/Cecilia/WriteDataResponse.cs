namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> WriteDataResponse </c> is derived from <c> CeciliaMessage </c>Class
    ///  for creation of CeciliaMessage WriteDataResponse
    /// </summary>
    public class WriteDataResponse : CeciliaMessage
    {
        public enum Result
        {
            OK,
            NOT_OK
        }

        /// <summary>
        /// Reads the whole payload as one 16-bit value. Only OK (0) means the block was handled;
        /// NOT_OK or anything else means it was not.
        /// </summary>
        public bool ReceivedDataWasHandled => BytesToUInt16(Data) == (ushort) Result.OK;

        #region Constructor

        public WriteDataResponse(ushort receiver, ushort sender, ushort result) : base(
            receiver, sender, (ushort) Commands.WriteDataResponse, UIntToBytes(result))
        {
        }

        /// <summary>
        /// Convert Cecilia MessageByte to the WriteDataResponse
        /// </summary>
        /// <param name="receiver">CeciliaMessage receiver</param>
        /// <param name="sender">CeciliaMessage sender</param>
        /// <param name="dataBytes">CeciliaMessage byte data as input</param>
        public WriteDataResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.WriteDataResponse, dataBytes)
        {
        }

        #endregion Constructor
    }
}
