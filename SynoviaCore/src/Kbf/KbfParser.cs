/*
 * Parses a KBF stream into typed records. ReadRecords checks the leading Bof record, walks the
 * id-and-length framed records up to Eof, and hands each known payload to the matching record's
 * Read. The public methods then filter that list by interface, and faults in the stream surface as
 * KbfException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Synovia.Core.Kbf
{
    /// <summary>
    /// Reads the files KbfWriter writes. Tasklist and unknown records are skipped by their length.
    /// </summary>
    public class KbfParser : IKbfParser
    {
        public IEnumerable<IKbfDeviceFile> ParseDeviceFiles(Stream file, string fileName)
        {
            // ToList returns a finished list rather than a lazy filter over the records.
            return ReadRecords(file, fileName).OfType<IKbfDeviceFile>().ToList();
        }

        public IEnumerable<IKbfFirmware> ParseUpdateFile(Stream file, string fileName)
        {
            return ReadRecords(file, fileName).OfType<IKbfFirmware>().ToList();
        }

        public IKbfLicenseFile ParseLicenseFile(Stream file, string fileName)
        {
            var licenses = ReadRecords(file, fileName).OfType<IKbfLicenseFile>().ToList();
            // Zero licence records and several licence records both fail; for example, a file with
            // two License records throws with a count of 2.
            if (licenses.Count != 1)
            {
                throw new KbfException($"{fileName} holds {licenses.Count} licences",
                    new InvalidDataException("A licence file holds exactly one licence record"));
            }
            return licenses[0];
        }

        /// <summary>
        /// The records between Bof and Eof; any fault of the file throws KbfException.
        /// </summary>
        private static List<KbfRecord> ReadRecords(Stream file, string fileName)
        {
            var records = new List<KbfRecord>();
            try
            {
                var reader = new BinaryReader(file);
                if ((RecordId) reader.ReadUInt16() != RecordId.Bof)
                {
                    throw new InvalidDataException("The file does not start with a Bof record");
                }
                // The Bof payload, holding the creator and the time, is read only to move past it
                // and is then discarded.
                KbfRecord.ReadExactly(reader, (int) reader.ReadUInt32());
                // A stream that ends before Eof makes ReadUInt16 or ReadExactly throw
                // EndOfStreamException, an IOException, which the catch below wraps.
                while (true)
                {
                    var id = (RecordId) reader.ReadUInt16();
                    // Each payload is read whole before dispatch, so a record Read that consumes
                    // fewer bytes cannot put the framing out of step.
                    byte[] payload = KbfRecord.ReadExactly(reader, (int) reader.ReadUInt32());
                    // Eof ends the loop; any bytes after it are left unread in the stream.
                    if (id == RecordId.Eof)
                    {
                        return records;
                    }
                    var payloadReader = new BinaryReader(new MemoryStream(payload));
                    // Ids other than these three, Tasklist included, fall through here and their
                    // already-read payloads are dropped.
                    switch (id)
                    {
                        case RecordId.Firmware:
                            records.Add(KbfFirmware.Read(payloadReader, fileName));
                            break;
                        case RecordId.License:
                            records.Add(KbfLicense.Read(payloadReader, fileName));
                            break;
                        case RecordId.DeviceFile:
                            records.Add(KbfDeviceFile.Read(payloadReader, fileName));
                            break;
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is InvalidDataException)
            {
                throw new KbfException($"Failed to read KBF file {fileName}", exception);
            }
        }
    }
}
