using System;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> WriteDataRequest </c> is derived from <c> CeciliaMessage </c>Class
    /// which holds an offset and a block of update data.
    /// </summary>
    internal class WriteDataRequest : CeciliaMessage
    {
        
        #region

        public ushort Offset
        {
            get { return GetOffset(); }
        }

        public byte[] DataBuffer
        {
            get { return GetDataBuffer(); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The payload is a two-byte offset followed by the block. Offset 0x0010 with four data
        /// bytes gives a six-byte payload.
        /// </summary>
        public WriteDataRequest(ushort receiver, ushort sender, ushort offset, byte[] dataBuffer) : base(
            receiver, sender, (ushort) Commands.WriteDataRequest, Combine(UIntToBytes(offset), dataBuffer))
        {
        }

        /// <summary>
        /// Convert Cecilia MessageByte to the WriteDataRequest
        /// </summary>
        /// <param name="receiver">CeciliaMessage receiver</param>
        /// <param name="sender">CeciliaMessage sender</param>
        /// <param name="dataBytes">CeciliaMessage byte data as input</param>
        public WriteDataRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.WriteDataRequest, dataBytes)
        {
        }

        #endregion Constructor

        private ushort GetOffset()
        {
            return BytesToUInt16(new[] {Data[0], Data[1]});
        }

        /// <summary>
        /// Returns a fresh copy of every byte after the offset on each access, so changes to the
        /// result do not reach Data.
        /// </summary>
        private byte[] GetDataBuffer()
        {
            var buffer = new byte[Data.Length - 2];
            Buffer.BlockCopy(Data, 2, buffer, 0, Data.Length - 2);
            return buffer;
        }
    }

}
