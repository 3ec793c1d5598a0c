/*
 * Builds or parses the reply to a write-devicefile request, whose status is decoded from payload
 * bytes 0 and 1.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    internal class WriteDevicefileResponse : CeciliaMessage
    {
        //Result of the write file operation WRITE_DEVICEFILE_RES
        public DevicefileWriteStatus Result
        {
            get
            {
                return GetResult();
            }
        }

        public WriteDevicefileResponse(ushort receiver, ushort sender, ushort result) :
            base(receiver, sender, (ushort)Commands.WriteDevicefileResponse, UIntToBytes(result))
        { }

        /// <summary>
        /// The payload needs at least two bytes before Result is read.
        /// </summary>
        public WriteDevicefileResponse(ushort receiver, ushort sender, byte[] dataBytes) :
            base(receiver, sender, (ushort)Commands.WriteDevicefileResponse, dataBytes)
        { }

        private DevicefileWriteStatus GetResult()
        {
            // The cast accepts any 16-bit value, including ones that match no named
            // DevicefileWriteStatus member.
            return (DevicefileWriteStatus)(BytesToUInt16(new byte[] { Data[0], Data[1] }));
        }
    }
}
