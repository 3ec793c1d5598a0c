using System.IO;
using Common.Logging;
using Synovia.Core.Wbf;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> DeviceInfoResponse </c> is derived from <c> CeciliaMessage </c>Class
    ///which holds current Node information.
    /// </summary>
    internal class DeviceInfoResponse : CeciliaMessage
    {
        #region reference

        private static readonly ILog Log = LogManager.GetLogger<DeviceInfoResponse>();

        #endregion reference

        #region public field

        /// <summary>
        /// Set only by the byte-array constructor; the ushort-array constructor leaves it null.
        /// </summary>
        public WbfDeviceInfoFile WbfDeviceFile;

        #endregion public field

        #region Constructor

        /// <summary>
        /// Appends each value as two bytes, in order, to a payload that starts empty.
        /// </summary>
        public DeviceInfoResponse(ushort receiver, ushort sender, ushort[] deviceInfo) : base(
            receiver, sender, (ushort) Commands.DeviceInfoResponse, new byte[] { })
        {
            foreach (var value in deviceInfo)
            {
                Data = Combine(Data, UIntToBytes(value));
            }
        }

        /// <summary>
        /// Convert Cecilia MessageByte to the DeviceInfoResponse
        /// </summary>
        /// <param name="receiver">CeciliaMessage receiver</param>
        /// <param name="sender">CeciliaMessage sender</param>
        /// <param name="dataBytes">CeciliaMessage byte data as input</param>
        public DeviceInfoResponse(ushort receiver, ushort sender, byte[] dataBytes) :
            base(receiver, sender, (ushort) Commands.DeviceInfoResponse, dataBytes)
        {
            WbfDeviceFile = GetDeviceInfoFile();
        }

        #endregion Constructor

        /// <summary>
        /// Decodes the payload at construction time. Any reader failure is therefore thrown from
        /// this constructor, and so from the factory's parse.
        /// </summary>
        private WbfDeviceInfoFile GetDeviceInfoFile()
        {
            var stream = new MemoryStream(Data);
            return new WbfDeviceInfoFile(stream);
        }
    }
}
