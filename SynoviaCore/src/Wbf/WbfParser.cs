using System;
using System.Collections.Generic;
using System.IO;

namespace Synovia.Core.Wbf
{
    /// <summary>
    /// Reads records laid out as identifier (2 bytes), data length (2 bytes), both little-endian,
    /// then the data, until the stream ends.
    /// </summary>
    public class WbfParser : IWbfParser
    {
        public IEnumerable<WbfRecord> Parse(Stream wbfFile)
        {
            var records = new List<WbfRecord>();
            Read(wbfFile, records);
            return records;
        }

        /// <summary>
        /// Adds the stream's records to the list; on a fault the records read before it stay.
        /// </summary>
        internal static void Read(Stream wbfFile, ICollection<WbfRecord> records)
        {
            try
            {
                var reader = new BinaryReader(wbfFile);
                while (wbfFile.Position < wbfFile.Length)
                {
                    ushort identifier = reader.ReadUInt16();
                    ushort length = reader.ReadUInt16();
                    byte[] data = reader.ReadBytes(length);
                    if (data.Length != length)
                    {
                        throw new EndOfStreamException($"Record {identifier} has {data.Length} of {length} bytes");
                    }
                    records.Add(new WbfRecord(identifier, data));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is NotSupportedException)
            {
                throw new WbfException("Failed to read WBF stream", exception);
            }
        }
    }
}
