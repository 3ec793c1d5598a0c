// Part of the cloud stand-in: makes the licence KBF files the data store serves, with the
// project's KbfWriter and the licence-data layout that LicenseDataParser reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;

namespace Cloud
{
    public static class LicenseFiles
    {
        public static byte[] FeatureLicenseData(Guid uuid, SerialNumberType serialNumberType, uint featureId, string name,
            string description, byte[] functions, byte[] timeFunctions, uint[] curves, uint[] timeCurves)
        {
            return Write(2, uuid, serialNumberType, writer =>
            {
                writer.Write(featureId);
                WriteString(writer, name);
                WriteString(writer, description);
                WriteList(writer, functions, writer.Write);
                WriteList(writer, timeFunctions, writer.Write);
                WriteList(writer, curves, writer.Write);
                WriteList(writer, timeCurves, writer.Write);
            });
        }

        public static byte[] FirmwareLicenseData(Guid uuid, SerialNumberType serialNumberType, string updateName,
            IEnumerable<(HemiDeviceType type, string swVersion, string fsVersion)> deviceUpdates)
        {
            return Write(1, uuid, serialNumberType, writer =>
            {
                WriteString(writer, updateName);
                WriteList(writer, deviceUpdates.ToArray(), update =>
                {
                    writer.Write((byte) update.type);
                    WriteString(writer, update.swVersion);
                    WriteString(writer, update.fsVersion);
                });
            });
        }

        /// <summary>
        /// A licence KBF file holding one licence record bound to the serial number.
        /// </summary>
        public static byte[] LicenseKbf(string serialNumber, string description, byte[] licenseData)
        {
            var license = new KbfLicense
            {
                DataFormat = DataFormat.SynoviaLicenseV2,
                SerialNumber = serialNumber,
                Description = description,
                LicenseData = licenseData
            };
            return Kbf(license);
        }

        /// <summary>
        /// A firmware update package: one image per device, each starting with the line
        /// "&lt;type code&gt; &lt;version&gt;" that the machine stand-in applies, padded to a few chunks.
        /// </summary>
        public static byte[] FirmwarePackage(params (string code, HemiDeviceType type, string version)[] images)
        {
            return Kbf(images.Select(image => (KbfRecord) new KbfFirmware
            {
                DeviceType = (DeviceType) image.type,
                FirmwareType = FirmwareType.SynoviaProgrammingInterface,
                MemoryType = MemoryType.InternalFlash,
                Name = image.code,
                Version = image.version,
                Firmware = Encoding.UTF8.GetBytes($"{image.code} {image.version}\n".PadRight(700, '#'))
            }).ToArray());
        }

        public static byte[] Kbf(params KbfRecord[] records)
        {
            var stream = new MemoryStream();
            new KbfWriter().WriteKbf(stream, new KbfCreationMetadata { Creator = "Cloud stand-in", CreationTime = DateTime.UtcNow }, records);
            return stream.ToArray();
        }

        /// <summary>
        /// A zip archive of the named files, as the data store serves licences.
        /// </summary>
        public static byte[] Zip(params (string name, byte[] data)[] files)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    using (var entry = archive.CreateEntry(file.name).Open())
                    {
                        entry.Write(file.data, 0, file.data.Length);
                    }
                }
            }
            return stream.ToArray();
        }

        private static byte[] Write(byte kind, Guid uuid, SerialNumberType serialNumberType, Action<BinaryWriter> writeRest)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(kind);
                writer.Write(uuid.ToByteArray());
                writer.Write((byte) serialNumberType);
                writeRest(writer);
            }
            return stream.ToArray();
        }

        private static void WriteString(BinaryWriter writer, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            writer.Write((ushort) bytes.Length);
            writer.Write(bytes);
        }

        private static void WriteList<T>(BinaryWriter writer, T[] items, Action<T> writeItem)
        {
            writer.Write((ushort) items.Length);
            foreach (T item in items)
            {
                writeItem(item);
            }
        }
    }
}
