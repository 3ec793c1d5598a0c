using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// Writes a KBF file: the Bof record (creator, creation time as UTC ticks), the records, the
    /// Eof record. Each record is its id (2 bytes), payload length (4 bytes) and payload.
    /// </summary>
    public class KbfWriter : IKbfWriter
    {
        public void WriteKbf(Stream writeStream, KbfCreationMetadata meta, IEnumerable<KbfRecord> records)
        {
            using (var writer = new BinaryWriter(writeStream, Encoding.UTF8, true))
            {
                WriteRecord(writer, RecordId.Bof, payload =>
                {
                    KbfRecord.WriteString(payload, meta.Creator);
                    payload.Write(meta.CreationTime.ToUniversalTime().Ticks);
                });
                foreach (var record in records)
                {
                    WriteRecord(writer, record.Id, record.WritePayload);
                }
                WriteRecord(writer, RecordId.Eof, payload => { });
            }
        }

        private static void WriteRecord(BinaryWriter writer, RecordId id, Action<BinaryWriter> writePayload)
        {
            var payload = new MemoryStream();
            using (var payloadWriter = new BinaryWriter(payload))
            {
                writePayload(payloadWriter);
            }
            byte[] bytes = payload.ToArray();
            writer.Write((ushort) id);
            writer.Write((uint) bytes.Length);
            writer.Write(bytes);
        }
    }
}
