namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Request for additional information; the payload is passed through as received.
    /// </summary>
    internal class AdditionalInfoRequest : CeciliaMessage
    {
        public AdditionalInfoRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.AdditionalInfoRequest, dataBytes)
        {
        }
    }
}
