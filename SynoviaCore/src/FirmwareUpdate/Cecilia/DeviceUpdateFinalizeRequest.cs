/*
 * Finalize request for a device update. It is sent with an empty payload, and the factory builds
 * it without the received payload.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    internal class DeviceUpdateFinalizeRequest : CeciliaMessage
    {
        public DeviceUpdateFinalizeRequest(ushort receiver, ushort sender) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateFinalizeRequest, new byte[] { })
        {
        }

        public DeviceUpdateFinalizeRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateFinalizeRequest, dataBytes)
        {
        }
    }
}
