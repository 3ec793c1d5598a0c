/*
 * Reports the progress of a device update. The payload's first two bytes hold one 16-bit value:
 * ProgressPercentage returns it as is, and Error reads it as a set of flags. The byte at index 2
 * is the Status, which IsDone and HasFailed compare with Status.DONE and Status.FAILED. Each
 * getter decodes Data again on every call, and a payload shorter than three bytes makes the status
 * getters throw.
 */
namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    public class DeviceUpdateStatusResponse : CeciliaMessage
    {
        public Status Status
        {
            get { return GetStatus(); }
        }

        public Error Error
        {
            get { return GetError(); }
        }

        public ushort ProgressPercentage
        {
            get { return GetStatusData(); }
        }

        public bool IsDone
        {
            get { return GetStatus() == Status.DONE; }
        }

        public bool HasFailed
        {
            get { return GetStatus() == Status.FAILED; }
        }

        /// <summary>
        /// statusData fills the two bytes that ProgressPercentage and Error decode, and status is
        /// appended after it.
        /// </summary>
        public DeviceUpdateStatusResponse(ushort receiver, ushort sender, ushort statusData, ushort status)
            : base(receiver, sender, (ushort) Commands.DeviceUpdateStatusResponse,
                Combine(UIntToBytes(statusData), UIntToBytes(status)))
        {
        }

        public DeviceUpdateStatusResponse(ushort receiver, ushort sender, byte[] dataBytes)
            : base(receiver, sender, (ushort) Commands.DeviceUpdateStatusResponse, dataBytes)
        {
        }


        private ushort GetStatusData()
        {
            return BytesToUInt16(new[] {Data[0], Data[1]});
        }

        private Status GetStatus()
        {
            // Only the single byte at index 2 is read, so a Status value must fit in one byte.
            return (Status) Data[2];
        }

        private Error GetError()
        {
            return (Error) GetStatusData();
        }

        /// <summary>
        /// Tests each Error flag in turn and appends one numbered line for every set flag, in the
        /// order checked below. Example: with only FLASH_ERASE_FAILED and FLASH_WRITE_FAILED set,
        /// the result is the line for 2 followed by the line for 4, each ending in a newline. With
        /// no flag set the result is an empty string.
        /// </summary>
        public string GetErrorMessage()
        {
            string message = "";

            if ((GetError() & Error.MESSAGE_CHECKSUM_WRONG) != 0)
            {
                message += "0 Message checksum wrong. \n";
            }
            if ((GetError() & Error.UPDATE_FILE_SIZE_TOO_LARGE) != 0)
            {
                message += "1 Update file size too large. \n";
            }
            if ((GetError() & Error.FLASH_ERASE_FAILED) != 0)
            {
                message += "2 Flash erase failed. \n";
            }
            if ((GetError() & Error.OFFSET_ERROR_ON_DATA_MESSAGE) != 0)
            {
                message += "3 Offset error on data message. \n";
            }
            if ((GetError() & Error.FLASH_WRITE_FAILED) != 0)
            {
                message += "4 Flash write failed. \n";
            }
            if ((GetError() & Error.UPDATE_SIZE_ERROR) != 0)
            {
                message += "5 Update size error. \n";
            }
            if ((GetError() & Error.UPDATE_CHECKSUM_ERROR) != 0)
            {
                message += "6 Update checksum error. \n";
            }
            if ((GetError() & Error.FLASH_WRITE_FAILED_INFO_BLOCK) != 0)
            {
                message += "7 Flash write failed(info block). \n";
            }
            if ((GetError() & Error.ILLEGAL_MEMORY_DEFINED) != 0)
            {
                message += "8 Illegal memory defined. \n";
            }
            if ((GetError() & Error.CAN_START_FAILED) != 0)
            {
                message += "9 CAN-start failed. \n";
            }
            if ((GetError() & Error.CAN_ERASE_FAILED) != 0)
            {
                message += "10 CAN-erase failed. \n";
            }
            if ((GetError() & Error.CAN_DATA_FAILED) != 0)
            {
                message += "11 CAN-data failed. \n";
            }
            if ((GetError() & Error.CAN_WRITE_FAILED) != 0)
            {
                message += "12 CAN-write failed. \n";
            }
            if ((GetError() & Error.CAN_END_FAILED) != 0)
            {
                message += "13 CAN-end failed. \n";
            }
            return message;
        }
    }
}
