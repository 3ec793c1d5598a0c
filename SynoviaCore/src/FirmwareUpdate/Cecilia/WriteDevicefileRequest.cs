/*
 * Builds or parses a write-devicefile request whose payload carries a file ID, a devicefile length
 * and an offset. The value constructor packs the three numbers into the payload. The byte-array
 * constructor wraps a received payload unchanged. The getters decode each field from a fixed
 * 4-byte slot starting at index 0, 4 or 8.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    internal class WriteDevicefileRequest : CeciliaMessage
    {
        public uint FileId
        {
            get
            {
                return GetFileId();
            }
        }

        public uint DevicefileLength
        {
            get
            {
                return GetDevicefileLength();
            }
        }

        public uint Offset
        {
            get
            {
                return GetOffset();
            }
        }

        public WriteDevicefileRequest(ushort receiver, ushort sender, uint fileId, uint devicefileLength, uint offset) :
            base(receiver, sender, (ushort)Commands.WriteDevicefileRequest, Combine(UIntToBytes(fileId), UIntToBytes(devicefileLength), UIntToBytes(offset)))
        { }

        /// <summary>
        /// The payload must hold at least 12 bytes, or reading the getters throws an out-of-range
        /// exception.
        /// </summary>
        public WriteDevicefileRequest(ushort receiver, ushort sender, byte[] dataBytes) :
            base(receiver, sender, (ushort)Commands.WriteDevicefileRequest, dataBytes)
        { }

        private uint GetFileId()
        {
            return BytesToUInt32(new byte[] { Data[0], Data[1], Data[2], Data[3] });
        }

        private uint GetDevicefileLength()
        {
            return BytesToUInt32(new byte[] { Data[4], Data[5], Data[6], Data[7] });
        }

        private uint GetOffset()
        {
            return BytesToUInt32(new byte[] { Data[8], Data[9], Data[10], Data[11] });
        }
    }
}
