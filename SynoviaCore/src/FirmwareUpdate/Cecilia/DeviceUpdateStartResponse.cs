/*
 * Reply to a device update start request. Payload bytes 0–1 hold a result code and bytes 2–3 the
 * largest per-message data length the device accepts. IsUpdateAllowed is true only when the code
 * equals Result.OK, which is 0.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    public class DeviceUpdateStartResponse : CeciliaMessage
    {
        public enum Result
        {
            OK,
            NOT_OK
        }

        public bool IsUpdateAllowed => GetIsUpdateAllowed() == Result.OK;

        public ushort MaxMessageDataLength => GetMaxMessageDataLength();

        #region Constructor

        public DeviceUpdateStartResponse(ushort receiver, ushort sender, ushort result,
            ushort maxMessageDataLength) : base(receiver, sender,
            (ushort) Commands.DeviceUpdateStartResponse,
            Combine(UIntToBytes(result), UIntToBytes(maxMessageDataLength)))
        {
        }

        public DeviceUpdateStartResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateStartResponse, dataBytes)
        {
        }

        #endregion Constructor

        private Result GetIsUpdateAllowed()
        {
            return (Result) BytesToUInt16(new[] {Data[0], Data[1]});
        }

        private ushort GetMaxMessageDataLength()
        {
            return BytesToUInt16(new[] {Data[2], Data[3]});
        }
    }
}
