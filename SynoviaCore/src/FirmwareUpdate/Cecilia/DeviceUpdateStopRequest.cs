/*
 * Stop request with an empty payload, encoded with the SystemUpdateStopRequest command code.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    internal class DeviceUpdateStopRequest : CeciliaMessage
    {
        public DeviceUpdateStopRequest(ushort receiver, ushort sender)
            : base(receiver, sender, (ushort) Commands.SystemUpdateStopRequest, new byte[0])
        {
        }
    }
}
