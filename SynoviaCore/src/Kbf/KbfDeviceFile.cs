using System.IO;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// A device file record. Payload: product family, device type, file type (1 byte each), file
    /// id (4 bytes), price class, data format (1 byte each), name, version, version info, item
    /// code (strings), data. The file name is the KBF file's and is not stored.
    /// </summary>
    public class KbfDeviceFile : KbfRecord, IKbfDeviceFile
    {
        public KbfDeviceFile() : base(RecordId.DeviceFile)
        {
        }

        public ProductFamily ProductFamily { get; set; }

        public DeviceType DeviceType { get; set; }

        public FileType FileType { get; set; }

        public uint FileID { get; set; }

        public PriceClass PriceClass { get; set; }

        public DataFormat DataFormat { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string VersionInfo { get; set; }

        public string ItemCode { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public override void WritePayload(BinaryWriter writer)
        {
            writer.Write((byte) ProductFamily);
            writer.Write((byte) DeviceType);
            writer.Write((byte) FileType);
            writer.Write(FileID);
            writer.Write((byte) PriceClass);
            writer.Write((byte) DataFormat);
            WriteString(writer, Name);
            WriteString(writer, Version);
            WriteString(writer, VersionInfo);
            WriteString(writer, ItemCode);
            WriteData(writer, Data);
        }

        /// <summary>
        /// Reads the payload that WritePayload wrote.
        /// </summary>
        public static KbfDeviceFile Read(BinaryReader reader, string fileName)
        {
            return new KbfDeviceFile
            {
                ProductFamily = (ProductFamily) reader.ReadByte(),
                DeviceType = (DeviceType) reader.ReadByte(),
                FileType = (FileType) reader.ReadByte(),
                FileID = reader.ReadUInt32(),
                PriceClass = (PriceClass) reader.ReadByte(),
                DataFormat = (DataFormat) reader.ReadByte(),
                Name = ReadString(reader),
                Version = ReadString(reader),
                VersionInfo = ReadString(reader),
                ItemCode = ReadString(reader),
                Data = ReadData(reader),
                FileName = fileName
            };
        }
    }
}
