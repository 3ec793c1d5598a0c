namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> SystemInfoRequest </c> is derived from <c> CeciliaMessage </c>Class
    ///  for creation of CeciliaMessage SystemInfoRequest
    /// </summary>
    public class SystemInfoRequest : CeciliaMessage
    {
        /// <summary>
        /// Asks for the device list. The payload is always empty.
        /// </summary>
        public SystemInfoRequest(ushort receiver, ushort sender) : base(
            receiver, sender, (ushort) Commands.SystemInfoRequest, new byte[0])
        {
        }
    }
}
