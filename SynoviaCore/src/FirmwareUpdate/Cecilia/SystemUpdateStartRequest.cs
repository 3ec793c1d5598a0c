namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> SystemUpdateStartRequest </c> is derived from <c> CeciliaMessage </c>Class
    /// for creation of CeciliaMessage SystemUpdateStartRequest
    /// </summary>
    internal class SystemUpdateStartRequest : CeciliaMessage
    {
        /// <summary>
        /// Opens the update session. It carries no payload, and the factory drops any received
        /// data.
        /// </summary>
        public SystemUpdateStartRequest(ushort receiver, ushort sender) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStartRequest, new byte[0])
        {
        }
    }
}
