/*
 * Holds licence data bound to a serial number as a KBF record. Read mirrors WritePayload's field
 * order exactly, and KbfParser.ParseLicenseFile expects a file to carry exactly one such record.
 */
using System.IO;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// A licence record. Payload: product family, device type, data format (1 byte each), the
    /// serial number it is bound to, description (strings), the licence data.
    /// </summary>
    public class KbfLicense : KbfRecord, IKbfLicenseFile
    {
        public KbfLicense() : base(RecordId.License)
        {
        }

        public ProductFamily ProductFamily { get; set; }

        public DeviceType DeviceType { get; set; }

        public DataFormat DataFormat { get; set; }

        public string SerialNumber { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// FileName is not part of the payload; Read sets it from the name the parser was given.
        /// </summary>
        public string FileName { get; set; }

        public byte[] LicenseData { get; set; }

        public override void WritePayload(BinaryWriter writer)
        {
            writer.Write((byte) ProductFamily);
            writer.Write((byte) DeviceType);
            writer.Write((byte) DataFormat);
            // A null serial number or description is written as a zero-length string and reads
            // back as empty.
            WriteString(writer, SerialNumber);
            WriteString(writer, Description);
            WriteData(writer, LicenseData);
        }

        /// <summary>
        /// Read stops after LicenseData without checking that the payload is used up.
        /// </summary>
        public static KbfLicense Read(BinaryReader reader, string fileName)
        {
            return new KbfLicense
            {
                ProductFamily = (ProductFamily) reader.ReadByte(),
                DeviceType = (DeviceType) reader.ReadByte(),
                DataFormat = (DataFormat) reader.ReadByte(),
                SerialNumber = ReadString(reader),
                Description = ReadString(reader),
                LicenseData = ReadData(reader),
                FileName = fileName
            };
        }
    }
}
