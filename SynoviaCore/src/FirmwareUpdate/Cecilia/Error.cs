namespace Synovia.Core.FirmwareUpdate.Cecilia
{
    /// <summary>
    /// The values are single bits, so several errors can be combined in one code, e.g. 0x0005 is
    /// MESSAGE_CHECKSUM_WRONG plus FLASH_ERASE_FAILED. The values from 0x0200 up are graphics
    /// errors.
    /// </summary>
    public enum Error
    {
        /// <summary>
        /// Message Check sum wrong.
        /// </summary>
        MESSAGE_CHECKSUM_WRONG = 0x0001,
        /// <summary>
        /// Update file size too large.
        /// </summary>
        UPDATE_FILE_SIZE_TOO_LARGE = 0x0002,
        /// <summary>
        /// Flash erase failed.
        /// </summary>
        FLASH_ERASE_FAILED = 0x0004,
        /// <summary>
        /// Offset error on data message.
        /// </summary>
        OFFSET_ERROR_ON_DATA_MESSAGE = 0x0008,
        /// <summary>
        /// Flash write failed.
        /// </summary>
        FLASH_WRITE_FAILED = 0x0010,
        /// <summary>
        /// Update size error.
        /// </summary>
        UPDATE_SIZE_ERROR = 0x0020,
        /// <summary>
        /// Update checksum error.
        /// </summary>
        UPDATE_CHECKSUM_ERROR = 0x0040,
        /// <summary>
        /// Flash write failed to info block.
        /// </summary>
        FLASH_WRITE_FAILED_INFO_BLOCK = 0x0080,
        /// <summary>
        /// Illegal memory defined.
        /// </summary>
        ILLEGAL_MEMORY_DEFINED = 0x0100,
        /// <summary>
        /// Graphics: Failed to start erasing.
        /// </summary>
        CAN_START_FAILED = 0x0200,
        /// <summary>
        /// Graphics: Failed to erase.
        /// </summary>
        CAN_ERASE_FAILED = 0x0400,
        /// <summary>
        /// Graphics: Failed to transmit data.
        /// </summary>
        CAN_DATA_FAILED = 0x0800,
        /// <summary>
        /// Graphics: Failed to write.
        /// </summary>
        CAN_WRITE_FAILED = 0x1000,
        /// <summary>
        /// Graphics: Failed to end.
        /// </summary>
        CAN_END_FAILED = 0x2000
    }
}
