namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Reply to an additional information request; the payload is passed through as received.
    /// </summary>
    internal class AdditionalInfoResponse : CeciliaMessage
    {
        public AdditionalInfoResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.AdditionalInfoResponse, dataBytes)
        {
        }
    }
}
