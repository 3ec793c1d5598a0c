/*
 * Reply listing the device ids a node reports, laid out as a two-byte count followed by two bytes
 * per id. The sending constructor builds that payload from an id array, and the receiving one
 * keeps the bytes as given. NumberOfDevices reads the stored count, while DeviceIDs works out the
 * count from the payload length. The two can differ when a payload does not match its count.
 */
using Common.Logging;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> SystemInfoResponse </c> is derived from <c> CeciliaMessage </c>Class
    ///  which holds current Node information.
    /// </summary>
    internal class SystemInfoResponse : CeciliaMessage
    {
        #region reference

        private static readonly ILog Log = LogManager.GetLogger<SystemInfoResponse>();

        #endregion reference 

        #region Constructor

        public SystemInfoResponse(ushort receiver, ushort sender, ushort[] deviceIds) : base(
            receiver, sender, (ushort) Commands.SystemInfoResponse, new byte[0])
        {
            byte[] devices = new byte[0];
            foreach (var value in deviceIds)
            {
                devices = Combine(devices, UIntToBytes(value));
            }
            Data = Combine(UIntToBytes((ushort) deviceIds.Length), devices);
        }

        public SystemInfoResponse(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.SystemInfoResponse, dataBytes)
        {
        }

        #endregion Constructor

        #region Private function

        /// <summary>
        /// A null or one-byte payload yields 0 instead of throwing. The null-conditional comparison
        /// is false when Data is null.
        /// </summary>
        private ushort GetNumberOfDevices()
        {
            if (Data?.Length > 1) //Data exists
            {
                return BytesToUInt16(new[] {Data[0], Data[1]});
            }

            return 0;
        }

        #endregion Private function

        #region public field

        public ushort NumberOfDevices => GetNumberOfDevices();

        public ushort[] DeviceIDs
        {
            get
            {
                // Example: an 8-byte payload gives (8 - 2) / 2 = 3 ids, read from bytes 2–3, 4–5
                // and 6–7. A trailing odd byte is dropped by the integer division.
                var infoBuffer = new ushort[(Data.Length - 2)/2];
                var indexInBuffer = 2;
                for (var index = 0; index < infoBuffer.Length; index++)
                {
                    infoBuffer[index] = BytesToUInt16(new[] {Data[indexInBuffer], Data[indexInBuffer + 1]});
                    indexInBuffer += 2;
                }
                return infoBuffer;
            }
        }

        #endregion DeviceIds
    }
}
