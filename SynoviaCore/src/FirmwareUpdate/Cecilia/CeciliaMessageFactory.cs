/*
 * Turns raw bytes received over the Cecilia link into typed CeciliaMessage subclasses. Both entry
 * points check a frame in much the same order: the start byte, then a header CRC over the first
 * nine bytes, then a message CRC over every byte except the last two, and finally they pick a
 * subclass from the command field. ParseMessage throws on any failure and logs it before
 * rethrowing. TryParseMessage returns null for a bad frame or an unknown command, and it also
 * checks that the buffer really holds the declared payload before reading it. The CRC and
 * byte-to-number helpers come from CeciliaMessage.
 */
using System;
using Common.Logging;
using Synovia.Core.FirmwareUpdate.Cecilia;

namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    public class CeciliaMessageFactory
    {
        /// <summary>
        /// Used only for Debug tracing of parse steps and failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger<CeciliaMessageFactory>();

        /// <summary>
        /// Checks and decodes one complete frame. Frame layout: byte 0 is the start marker, bytes
        /// 1–2 the receiver, 3–4 the sender, 5–6 the command, 7–8 the payload length and 9–10 the
        /// header CRC. The payload begins at byte 11 and is followed by a two-byte message CRC.
        /// Example: a 4-byte payload sits at bytes 11–14 with its CRC at 15–16, 17 bytes in all.
        /// </summary>
        public static CeciliaMessage ParseMessage(byte[] byteData)
        {
            // The whole body is inside the try, so any failure is logged before it reaches the
            // caller. This includes an index error from a buffer shorter than its declared
            // payload.
            try
            {
                Log.Debug("Parse read message from Cecilia");

                if (byteData == null)
                {
                    throw new Exception("byteData was null");
                }

                // Keeps the fixed-offset reads of bytes 0–10 below inside the buffer.
                if (byteData.Length < (int) MessageLength.MinLength)
                {
                    throw new Exception("CeciliaMessage too short");
                }

                byte startByte = byteData[0];
                if (startByte != (byte) CeciliaMessageHeader.MessageStart)
                {
                    Log.Debug($"Parse read start byte '{startByte}' should be '{(byte) CeciliaMessageHeader.MessageStart}'");
                    throw new Exception("CeciliaMessage has wrong start byte");
                }

                // The length is read before either CRC is checked. It only locates the payload and
                // the message CRC.
                ushort dataLength = CeciliaMessage.BytesToUInt16(new[] { byteData[7], byteData[8] });

                // The header CRC covers bytes 0–8 (start, addresses, command and length) and is
                // compared with the pair at bytes 9–10.
                byte[] headerBytes = new byte[9];
                Array.Copy(byteData, headerBytes, 9);
                ushort headerCrcCalculated = CeciliaMessage.BytesToUInt16(CeciliaMessage.ComputeCRC(headerBytes));
                ushort headerCrcGiven = CeciliaMessage.BytesToUInt16(new[] { byteData[9], byteData[10] });
                if (headerCrcCalculated != headerCrcGiven)
                {
                    Log.Debug("Parse read header CRC mismatch");
                    throw new Exception("CeciliaMessage header CRC mismatch");
                }

                // The message CRC is computed over every byte but the last two, while the
                // transmitted value is taken at dataLength + 11. For a frame that ends right after
                // its CRC these are the same two bytes. Example: 17 bytes with a 4-byte payload
                // are checked over bytes 0–14 against bytes 15–16.
                byte[] messageBytes = new byte[byteData.Length - 2];
                Array.Copy(byteData, messageBytes, messageBytes.Length);
                ushort messageCrcCalculated = CeciliaMessage.BytesToUInt16(CeciliaMessage.ComputeCRC(messageBytes));
                ushort messageCrcGiven = CeciliaMessage.BytesToUInt16(new[]
                {
                    byteData[dataLength + 11],
                    byteData[dataLength + 11 + 1]
                });
                if (messageCrcCalculated != messageCrcGiven)
                {
                    Log.Debug("Parse read message CRC mismatch");
                    throw new Exception("CeciliaMessage message CRC mismatch");
                }

                // The payload is copied into its own array, so the message does not keep a
                // reference to the caller's buffer.
                byte[] dataBuffer = new byte[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    dataBuffer[i] = byteData[i + 11];
                }

                ushort receiver = CeciliaMessage.BytesToUInt16(new[] { byteData[1], byteData[2] });
                ushort sender = CeciliaMessage.BytesToUInt16(new[] { byteData[3], byteData[4] });
                // The cast does not check the value, so a command number missing from the enum
                // reaches the default branch.
                CeciliaMessage.Commands command = (CeciliaMessage.Commands)CeciliaMessage.BytesToUInt16(new[]
                {
                    byteData[5],
                    byteData[6]
                });

                Log.Debug($"Message parse complete. Command was {command}");
                // For commands whose classes are built with only receiver and sender, any received
                // payload is dropped. SystemUpdateStopResponse is one example.
                switch (command)
                {
                    case CeciliaMessage.Commands.SystemInfoRequest:
                        return new SystemInfoRequest(receiver, sender);
                    case CeciliaMessage.Commands.SystemInfoResponse:
                        return new SystemInfoResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceInfoRequest:
                        return new DeviceInfoRequest(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceInfoResponse:
                        return new DeviceInfoResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.SystemUpdateStartRequest:
                        return new SystemUpdateStartRequest(receiver, sender);
                    case CeciliaMessage.Commands.SystemUpdateStartResponse:
                        return new SystemUpdateStartResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceUpdateStartRequest:
                        return new DeviceUpdateStartRequest(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceUpdateStartResponse:
                        return new DeviceUpdateStartResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.WriteDataRequest:
                        return new WriteDataRequest(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.WriteDataResponse:
                        return new WriteDataResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceUpdateFinalizeRequest:
                        return new DeviceUpdateFinalizeRequest(receiver, sender);
                    case CeciliaMessage.Commands.DeviceUpdateFinalizeResponse:
                        return new DeviceUpdateFinalizeResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.DeviceUpdateStatusRequest:
                        return new DeviceUpdateStatusRequest(receiver, sender);
                    case CeciliaMessage.Commands.DeviceUpdateStatusResponse:
                        return new DeviceUpdateStatusResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.SystemUpdateStopRequest:
                        return new SystemUpdateStopRequest(receiver, sender);
                    case CeciliaMessage.Commands.SystemUpdateStopResponse:
                        return new SystemUpdateStopResponse(receiver, sender);
                    case CeciliaMessage.Commands.WriteDevicefileRequest:
                        return new WriteDevicefileRequest(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.WriteDevicefileResponse:
                        return new WriteDevicefileResponse(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.AdditionalInfoRequest:
                        return new AdditionalInfoRequest(receiver, sender, dataBuffer);
                    case CeciliaMessage.Commands.AdditionalInfoResponse:
                        return new AdditionalInfoResponse(receiver, sender, dataBuffer);
                    default:
                        throw new Exception("Unknown CeciliaMessage command");
                }
            }
            catch (Exception error)
            {
                // A bare throw keeps the original exception and its stack trace after logging.
                Log.Debug($"Could not parse Cecilia message: {error}");
                throw;
            }
        }

        /// <summary>
        /// Decodes like ParseMessage but returns null for null or short input, a wrong start byte,
        /// either CRC mismatch, a truncated payload or an unknown command. There is no try block
        /// here, so an exception raised inside a message constructor still reaches the caller.
        /// </summary>
        public static CeciliaMessage TryParseMessage(byte[] byteData)
        {
            if (byteData == null || byteData.Length < (int) MessageLength.MinLength)
            {
                return null;
            }

            byte startByte = byteData[0];
            if (startByte != (byte) CeciliaMessageHeader.MessageStart)
            {
                return null;
            }

            // The transmitted header CRC is checked before the length field in bytes 7–8 is
            // trusted for any offset.
            byte[] headerCrcBytes = new byte[2];
            headerCrcBytes[0] = byteData[9];
            headerCrcBytes[1] = byteData[10];

            if (!IsHeaderCrcValid(byteData, headerCrcBytes))
            {
                return null;
            }

            ushort dataLength = CeciliaMessage.BytesToUInt16(new[] { byteData[7], byteData[8] });

            // After the 11 header bytes there must be room for the payload plus its two CRC bytes.
            // Example: dataLength 4 needs 6 more bytes, 17 in total. A 16-byte buffer gives 5 < 6
            // and returns null, while longer buffers pass this check.
            if (byteData.Length - 11 < dataLength + 2)
            {
                return null; 
            }

            byte[] messageCrcBytes = new byte[2];
            messageCrcBytes[0] = byteData[dataLength + 11];
            messageCrcBytes[1] = byteData[dataLength + 11 + 1];

            if (!IsMessageCrcValid(byteData, messageCrcBytes))
            {
                return null; 
            }

            byte[] dataBuffer = new byte[dataLength];
            Array.Copy(byteData, 11, dataBuffer, 0, dataLength);

            ushort receiver = CeciliaMessage.BytesToUInt16(new[] { byteData[1], byteData[2] });
            ushort sender = CeciliaMessage.BytesToUInt16(new[] { byteData[3], byteData[4] });
            var cmdBytes = new[] { byteData[5], byteData[6] };
            var command = (CeciliaMessage.Commands)CeciliaMessage.BytesToUInt16(cmdBytes);

            // Same command-to-class mapping as ParseMessage, so a new command has to be added to
            // both switches.
            switch (command)
            {
                case CeciliaMessage.Commands.SystemInfoRequest:
                    return new SystemInfoRequest(receiver, sender);
                case CeciliaMessage.Commands.SystemInfoResponse:
                    return new SystemInfoResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceInfoRequest:
                    return new DeviceInfoRequest(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceInfoResponse:
                    return new DeviceInfoResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.SystemUpdateStartRequest:
                    return new SystemUpdateStartRequest(receiver, sender);
                case CeciliaMessage.Commands.SystemUpdateStartResponse:
                    return new SystemUpdateStartResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceUpdateStartRequest:
                    return new DeviceUpdateStartRequest(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceUpdateStartResponse:
                    return new DeviceUpdateStartResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.WriteDataRequest:
                    return new WriteDataRequest(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.WriteDataResponse:
                    return new WriteDataResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceUpdateFinalizeRequest:
                    return new DeviceUpdateFinalizeRequest(receiver, sender);
                case CeciliaMessage.Commands.DeviceUpdateFinalizeResponse:
                    return new DeviceUpdateFinalizeResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.DeviceUpdateStatusRequest:
                    return new DeviceUpdateStatusRequest(receiver, sender);
                case CeciliaMessage.Commands.DeviceUpdateStatusResponse:
                    return new DeviceUpdateStatusResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.SystemUpdateStopRequest:
                    return new SystemUpdateStopRequest(receiver, sender);
                case CeciliaMessage.Commands.SystemUpdateStopResponse:
                    return new SystemUpdateStopResponse(receiver, sender);
                case CeciliaMessage.Commands.WriteDevicefileRequest:
                    return new WriteDevicefileRequest(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.WriteDevicefileResponse:
                    return new WriteDevicefileResponse(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.AdditionalInfoRequest:
                    return new AdditionalInfoRequest(receiver, sender, dataBuffer);
                case CeciliaMessage.Commands.AdditionalInfoResponse:
                    return new AdditionalInfoResponse(receiver, sender, dataBuffer);
                default:
                    // Unknown commands give null here, where ParseMessage throws instead.
                    return null;
            }
        }

        /// <summary>
        /// Recomputes the CRC of bytes 0–8 and compares it with the transmitted pair passed in.
        /// </summary>
        private static bool IsHeaderCrcValid(byte[] byteData, byte[] crcBytes)
        {
            byte[] headerBytes = new byte[9];
            Array.Copy(byteData, headerBytes, 9);
            ushort calculated = CeciliaMessage.BytesToUInt16(CeciliaMessage.ComputeCRC(headerBytes));
            ushort given = CeciliaMessage.BytesToUInt16(crcBytes);
            return (calculated == given);
        }

        /// <summary>
        /// Computes the CRC over the buffer minus its last two bytes and compares it with the pair
        /// read at dataLength + 11. Trailing bytes after that pair would therefore be included in
        /// the computed CRC.
        /// </summary>
        private static bool IsMessageCrcValid(byte[] byteData, byte[] crcBytes)
        {
            byte[] messageBytes = new byte[byteData.Length - 2];
            Array.Copy(byteData, messageBytes, messageBytes.Length);

            ushort calculated = CeciliaMessage.BytesToUInt16(CeciliaMessage.ComputeCRC(messageBytes));
            ushort given = CeciliaMessage.BytesToUInt16(crcBytes);

            return (calculated == given);
        }

    }
}
