/*
 * Status poll for a running device update. It is sent with an empty payload, and the factory
 * builds it without the received payload.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    internal class DeviceUpdateStatusRequest : CeciliaMessage
    {
        public DeviceUpdateStatusRequest(ushort receiver, ushort sender)
            : base(receiver, sender, (ushort) Commands.DeviceUpdateStatusRequest, new byte[] { })
        {
        }

        public DeviceUpdateStatusRequest(ushort receiver, ushort sender, byte[] dataBytes)
            : base(receiver, sender, (ushort) Commands.DeviceUpdateStatusRequest, dataBytes)
        {
        }
    }
}
