using System.IO;
using System.Text;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// One record of a KBF file. In the file it stands as its id (2 bytes), the payload length
    /// (4 bytes), then the payload.
    /// </summary>
    public abstract class KbfRecord
    {
        protected KbfRecord(RecordId id)
        {
            Id = id;
        }

        public RecordId Id { get; }

        /// <summary>
        /// Writes the record's fields, little-endian.
        /// </summary>
        public abstract void WritePayload(BinaryWriter writer);

        /// <summary>
        /// A string as its UTF-8 length (2 bytes) and bytes; null is written as empty.
        /// </summary>
        protected internal static void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            writer.Write((ushort) bytes.Length);
            writer.Write(bytes);
        }

        protected internal static string ReadString(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(ReadExactly(reader, reader.ReadUInt16()));
        }

        /// <summary>
        /// Binary data as its length (4 bytes) and bytes.
        /// </summary>
        protected internal static void WriteData(BinaryWriter writer, byte[] data)
        {
            writer.Write((uint) (data?.Length ?? 0));
            writer.Write(data ?? new byte[0]);
        }

        protected internal static byte[] ReadData(BinaryReader reader)
        {
            return ReadExactly(reader, (int) reader.ReadUInt32());
        }

        protected internal static byte[] ReadExactly(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
            {
                throw new EndOfStreamException($"Expected {count} bytes, read {bytes.Length}");
            }
            return bytes;
        }
    }
}
