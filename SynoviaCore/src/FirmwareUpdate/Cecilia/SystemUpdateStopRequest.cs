namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> SystemUpdateStopRequest </c> is derived from <c> CeciliaMessage </c>Class
    ///  for creation of CeciliaMessage SystemUpdateStopRequest
    /// </summary>
    internal class SystemUpdateStopRequest : CeciliaMessage
    {
        /// <summary>
        /// This is also the wire form of DeviceUpdateStopRequest, which sends the same command. The
        /// factory builds this message without data.
        /// </summary>
        public SystemUpdateStopRequest(ushort receiver, ushort sender) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStopRequest, new byte[0])
        {
        }

        public SystemUpdateStopRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.SystemUpdateStopRequest, dataBytes)
        {
        }
    }
}
