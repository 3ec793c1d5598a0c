/*
 * Holds one firmware image and its descriptors as a KBF record, serialised with the shared
 * KbfRecord helpers. The payload has no field tags, so WritePayload and Read must handle the
 * fields in the same order. KbfWriter calls WritePayload and adds the id and length, and KbfParser
 * calls Read on the payload bytes of a Firmware record.
 */
using System.IO;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// A firmware image record. Payload: product family, device type, firmware type, memory type,
    /// price class, data format (1 byte each), MCU, name, version, version info, item code
    /// (strings), the image.
    /// </summary>
    public class KbfFirmware : KbfRecord, IKbfFirmware
    {
        /// <summary>
        /// Passing RecordId.Firmware makes KbfWriter emit the id that KbfParser dispatches back to
        /// Read.
        /// </summary>
        public KbfFirmware() : base(RecordId.Firmware)
        {
        }

        public ProductFamily ProductFamily { get; set; }

        public DeviceType DeviceType { get; set; }

        public FirmwareType FirmwareType { get; set; }

        public MemoryType MemoryType { get; set; }

        public PriceClass PriceClass { get; set; }

        public DataFormat DataFormat { get; set; }

        public string Mcu { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string VersionInfo { get; set; }

        public string ItemCode { get; set; }

        /// <summary>
        /// FileName is not written to the payload; Read fills it from the name of the file being
        /// parsed.
        /// </summary>
        public string FileName { get; set; }

        public byte[] Firmware { get; set; }

        public override void WritePayload(BinaryWriter writer)
        {
            // Each enum is stored as one byte and read back by a cast, so only values 0 to 255
            // round-trip.
            writer.Write((byte) ProductFamily);
            writer.Write((byte) DeviceType);
            writer.Write((byte) FirmwareType);
            writer.Write((byte) MemoryType);
            writer.Write((byte) PriceClass);
            writer.Write((byte) DataFormat);
            WriteString(writer, Mcu);
            WriteString(writer, Name);
            WriteString(writer, Version);
            WriteString(writer, VersionInfo);
            WriteString(writer, ItemCode);
            // A null string or a null image is written as empty, so it reads back as empty, not
            // null.
            WriteData(writer, Firmware);
        }

        public static KbfFirmware Read(BinaryReader reader, string fileName)
        {
            return new KbfFirmware
            {
                ProductFamily = (ProductFamily) reader.ReadByte(),
                DeviceType = (DeviceType) reader.ReadByte(),
                FirmwareType = (FirmwareType) reader.ReadByte(),
                MemoryType = (MemoryType) reader.ReadByte(),
                PriceClass = (PriceClass) reader.ReadByte(),
                DataFormat = (DataFormat) reader.ReadByte(),
                Mcu = ReadString(reader),
                Name = ReadString(reader),
                Version = ReadString(reader),
                VersionInfo = ReadString(reader),
                ItemCode = ReadString(reader),
                Firmware = ReadData(reader),
                FileName = fileName
            };
        }
    }
}
