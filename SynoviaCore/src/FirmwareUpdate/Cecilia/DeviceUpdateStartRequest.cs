/*
 * Describes one device update before its data is sent: the target device, the update type, the
 * total size and a byte-sum checksum. The getters decode fixed payload slots: device id at bytes
 * 0–1, type at 2–3, size at 4–11 and checksum at 12–15. The sending constructor therefore has to
 * pack its four values in that order and width. A received payload shorter than 16 bytes makes the
 * later getters throw.
 */
using System.Linq;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Class  <c> DeviceUpdateStartRequest </c> is derived from <c> CeciliaMessage </c>Class
    /// for creation of CeciliaMessage DeviceUpdateStartRequest
    /// </summary>
    internal class DeviceUpdateStartRequest : CeciliaMessage
    {
        #region

        public ushort DeviceId
        {
            get { return GetDeviceId(); }
        }

        public UpdateType UpdateType
        {
            get { return GetUpdateType(); }
        }

        public ulong UpdateDataSize
        {
            get { return GetUpdateDataSize(); }
        }

        public uint UpdateCheckSum
        {
            get { return GetUpdateCheckSum(); }
        }

        #endregion

        /// <summary>
        /// Adds every byte of the file into a uint, starting from 0. Unless overflow checking is
        /// enabled, the sum wraps modulo 2^32. Example: the bytes 0x01, 0xFF and 0x10 give 1 + 255
        /// + 16 = 272, and an empty array gives 0.
        /// </summary>
        public static uint CountUpdateCheckSum(byte[] updateFile)
        {
            return updateFile.Aggregate<byte, uint>(0, (current, b) => current + b);
        }

        #region Constructor

        public DeviceUpdateStartRequest(ushort receiver, ushort sender, ushort deviceId, ushort updateType,
            ulong updateDataSize, uint updateCheckSum) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateStartRequest,
            Combine(
                UIntToBytes(deviceId),
                UIntToBytes(updateType),
                UIntToBytes(updateDataSize),
                UIntToBytes(updateCheckSum)
            )
        )
        {
        }

        public DeviceUpdateStartRequest(ushort receiver, ushort sender, byte[] dataBytes) : base(
            receiver, sender, (ushort) Commands.DeviceUpdateStartRequest, dataBytes)
        {
        }

        #endregion Constructor

        private ushort GetDeviceId()
        {
            return BytesToUInt16(new[] {Data[0], Data[1]});
        }

        private UpdateType GetUpdateType()
        {
            return (UpdateType) BytesToUInt16(new[] {Data[2], Data[3]});
        }

        private ulong GetUpdateDataSize()
        {
            return BytesToUInt64(new[] {Data[4], Data[5], Data[6], Data[7], Data[8], Data[9], Data[10], Data[11]});
        }

        private uint GetUpdateCheckSum()
        {
            return BytesToUInt32(new[] {Data[12], Data[13], Data[14], Data[15]});
        }
    }
}
