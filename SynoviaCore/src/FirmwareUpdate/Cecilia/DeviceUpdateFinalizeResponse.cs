namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Reply to a finalize request. UpdateFinalizationStarted decodes the whole payload as one
    /// 16-bit value. It is true only when that value equals Result.OK, which is 0 as the first enum
    /// member.
    /// </summary>
    public class DeviceUpdateFinalizeResponse : CeciliaMessage
    {
        public bool UpdateFinalizationStarted
        {
            get { return BytesToUInt16(Data) == (ushort) Result.OK; }
        }

        public DeviceUpdateFinalizeResponse(ushort receiver, ushort sender, ushort result) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateFinalizeResponse, UIntToBytes(result))
        {
        }

        public DeviceUpdateFinalizeResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateFinalizeResponse, dataBytes)
        {
        }

        /// <summary>
        /// OK is 0 and NOT_OK is 1, by their enum order.
        /// </summary>
        public enum Result
        {
            OK,
            NOT_OK
        }
    }
}
