/*
 * Stop reply with an empty payload. The factory builds it without any received data.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    public class SystemUpdateStopResponse : CeciliaMessage
    {
        public SystemUpdateStopResponse(ushort receiver, ushort sender) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStopResponse, new byte[0])
        {
        }
    }
}
