using System;
using System.Linq;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// Start byte of every Cecilia frame.
    /// </summary>
    public enum CeciliaMessageHeader : byte
    {
        MessageStart = 0xC0
    }

    /// <summary>
    /// Frame lengths: eleven header bytes and the two-byte message CRC make the frame without data.
    /// </summary>
    public enum MessageLength
    {
        MinLength = 13
    }

    /// <summary>
    /// A Cecilia frame: start byte, receiver, sender, command, data length, header CRC (all
    /// 16-bit little-endian), the data, then the CRC of everything before it.
    /// </summary>
    public abstract class CeciliaMessage
    {
        /// <summary>
        /// Requests have the high bit clear; each response is its request's number with the high
        /// bit set.
        /// </summary>
        public enum Commands : ushort
        {
            SystemInfoRequest = 0x0001,
            SystemInfoResponse = 0x8001,
            DeviceInfoRequest = 0x0002,
            DeviceInfoResponse = 0x8002,
            SystemUpdateStartRequest = 0x0003,
            SystemUpdateStartResponse = 0x8003,
            DeviceUpdateStartRequest = 0x0004,
            DeviceUpdateStartResponse = 0x8004,
            WriteDataRequest = 0x0005,
            WriteDataResponse = 0x8005,
            DeviceUpdateFinalizeRequest = 0x0006,
            DeviceUpdateFinalizeResponse = 0x8006,
            DeviceUpdateStatusRequest = 0x0007,
            DeviceUpdateStatusResponse = 0x8007,
            SystemUpdateStopRequest = 0x0008,
            SystemUpdateStopResponse = 0x8008,
            WriteDevicefileRequest = 0x0009,
            WriteDevicefileResponse = 0x8009,
            AdditionalInfoRequest = 0x000A,
            AdditionalInfoResponse = 0x800A
        }

        protected CeciliaMessage(ushort receiver, ushort sender, ushort command, byte[] data)
        {
            Receiver = receiver;
            Sender = sender;
            Command = (Commands) command;
            Data = data ?? new byte[0];
        }

        public ushort Receiver { get; }

        public ushort Sender { get; }

        public Commands Command { get; }

        public byte[] Data { get; protected set; }

        /// <summary>
        /// The whole frame, both CRCs included.
        /// </summary>
        public byte[] GetAsByteArray()
        {
            byte[] header = Combine(new[] { (byte) CeciliaMessageHeader.MessageStart }, UIntToBytes(Receiver),
                UIntToBytes(Sender), UIntToBytes((ushort) Command), UIntToBytes((ushort) Data.Length));
            byte[] message = Combine(header, ComputeCRC(header), Data);
            return Combine(message, ComputeCRC(message));
        }

        public static ushort BytesToUInt16(byte[] bytes)
        {
            return (ushort) (bytes[0] | bytes[1] << 8);
        }

        public static uint BytesToUInt32(byte[] bytes)
        {
            return (uint) (bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24);
        }

        public static ulong BytesToUInt64(byte[] bytes)
        {
            return BytesToUInt32(bytes) | (ulong) BytesToUInt32(bytes.Skip(4).ToArray()) << 32;
        }

        public static byte[] UIntToBytes(ushort value)
        {
            return BitConverterLittleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] UIntToBytes(uint value)
        {
            return BitConverterLittleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] UIntToBytes(ulong value)
        {
            return BitConverterLittleEndian(BitConverter.GetBytes(value));
        }

        public static byte[] Combine(params byte[][] arrays)
        {
            return arrays.SelectMany(array => array).ToArray();
        }

        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, initial value 0xFFFF) as two little-endian bytes.
        /// </summary>
        public static byte[] ComputeCRC(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= (ushort) (b << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort) (crc << 1 ^ 0x1021) : (ushort) (crc << 1);
                }
            }
            return UIntToBytes(crc);
        }

        private static byte[] BitConverterLittleEndian(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
