/*
 * Request for information on one device. The id is sent as the payload, and DeviceId decodes it
 * from payload bytes 0–1. A received payload shorter than two bytes therefore makes that getter
 * throw IndexOutOfRangeException.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> DeviceInfoRequest </c> is derived from <c> CeciliaMessage </c>Class
    ///  for creation of CeciliaMessage DeviceInfoRequest
    /// </summary>
    internal class DeviceInfoRequest : CeciliaMessage
    {
        public ushort DeviceId
        {
            get { return GetDeviceId(); }
        }

        #region Constructor

        public DeviceInfoRequest(ushort receiver, ushort sender, ushort deviceId) : base(
            receiver, sender, (ushort) Commands.DeviceInfoRequest, UIntToBytes(deviceId))
        {
        }

        /// <summary>
        /// The factory uses this constructor and passes the received payload in unchanged.
        /// </summary>
        public DeviceInfoRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.DeviceInfoRequest, dataBytes)
        {
        }

        #endregion Constructor

        private ushort GetDeviceId()
        {
            return BytesToUInt16(new[] {Data[0], Data[1]});
        }
    }
}
