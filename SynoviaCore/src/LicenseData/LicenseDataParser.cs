/*
 * Decodes raw licence bytes into firmware or feature install licences. Both public methods go
 * through Parse, which checks the kind byte and reads the common uuid and serial number type. A
 * lambda then reads the kind-specific fields, and Parse rejects data with bytes left over. A kind
 * mismatch, null input or a read past the end is rethrown as LicenseDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Synovia.Core.DeviceInfo;

namespace Synovia.Core.LicenseData
{
    /// <summary>
    /// Reads licence data, little-endian: kind (1 byte: 1 firmware, 2 feature), uuid (16 bytes),
    /// serial number type (1 byte), then the kind's fields. Strings are a 2-byte UTF-8 length and
    /// the bytes; lists a 2-byte count and the items.
    /// Firmware: update name, device updates (device type byte, SW version, FS version).
    /// Feature: feature id (4 bytes), name, description, functions (bytes), timed functions
    /// (bytes), curves (4 bytes each), timed curves (4 bytes each).
    /// </summary>
    public class LicenseDataParser : ILicenseDataParser
    {
        private const byte FirmwareLicenseKind = 1;
        private const byte FeatureLicenseKind = 2;

        public IFirmwareInstallLicense ParseFirmwareInstallLicense(byte[] licenseData)
        {
            // Object initialiser members run in the order they are written, so the reads follow
            // the layout; reordering these assignments would change how the bytes are decoded.
            return Parse(licenseData, FirmwareLicenseKind, (reader, license) => new FirmwareInstallLicense
            {
                Uuid = license.Uuid,
                SerialNumberType = license.SerialNumberType,
                FirmwareUpdateName = ReadString(reader),
                DeviceUpdates = ReadList<IDeviceUpdate>(reader, () => new DeviceUpdate
                {
                    DeviceType = (HemiDeviceType) reader.ReadByte(),
                    SwVersion = ReadString(reader),
                    FSVersion = ReadString(reader)
                })
            });
        }

        public IFeatureInstallLicense ParseFeatureInstallLicense(byte[] licenseData)
        {
            // reader.ReadByte and reader.ReadUInt32 are passed as delegates and called once per
            // list item; for example, the bytes 02 00 05 07 give Functions [5, 7].
            return Parse(licenseData, FeatureLicenseKind, (reader, license) => new FeatureInstallLicense
            {
                Uuid = license.Uuid,
                SerialNumberType = license.SerialNumberType,
                FeatureId = reader.ReadUInt32(),
                FeatureName = ReadString(reader),
                Description = ReadString(reader),
                Functions = ReadList(reader, reader.ReadByte),
                TimeFunctions = ReadList(reader, reader.ReadByte),
                Curves = ReadList(reader, reader.ReadUInt32),
                TimeCurves = ReadList(reader, reader.ReadUInt32)
            });
        }

        private static T Parse<T>(byte[] licenseData, byte kind, Func<BinaryReader, InstallLicense, T> readRest)
        {
            try
            {
                // A null array becomes ArgumentNullException, which is an ArgumentException, so
                // the catch below reports it as LicenseDataException too.
                var stream = new MemoryStream(licenseData ?? throw new ArgumentNullException(nameof(licenseData)));
                var reader = new BinaryReader(stream);
                byte dataKind = reader.ReadByte();
                if (dataKind != kind)
                {
                    throw new InvalidDataException($"Licence data of kind {dataKind}, expected {kind}");
                }
                // On short data ReadBytes returns fewer than 16 bytes, and the Guid constructor
                // then throws ArgumentException, which the catch wraps.
                var license = new InstallLicense
                {
                    Uuid = new Guid(reader.ReadBytes(16)),
                    SerialNumberType = (SerialNumberType) reader.ReadByte()
                };
                // The lambda continues on the same reader, right after the serial number type
                // byte.
                T result = readRest(reader, license);
                // Rejecting leftover bytes catches data with a longer layout; for example, 40
                // bytes whose fields end at 38 fail here.
                if (stream.Position != stream.Length)
                {
                    throw new InvalidDataException("Licence data has trailing bytes");
                }
                return result;
            }
            catch (Exception exception) when (exception is IOException || exception is InvalidDataException || exception is ArgumentException)
            {
                // The original exception is kept as the inner exception, and other exception types
                // pass through unwrapped.
                throw new LicenseDataException("Malformed licence data", exception);
            }
        }

        private static string ReadString(BinaryReader reader)
        {
            // A string holds at most 65535 UTF-8 bytes; for example, a length of 3 followed by abc
            // gives "abc".
            int length = reader.ReadUInt16();
            byte[] bytes = reader.ReadBytes(length);
            // ReadBytes returns a shorter array at the end of the data instead of throwing, so the
            // length is checked here.
            if (bytes.Length != length)
            {
                throw new EndOfStreamException("Licence data ends inside a string");
            }
            return Encoding.UTF8.GetString(bytes);
        }

        private static List<TItem> ReadList<TItem>(BinaryReader reader, Func<TItem> readItem)
        {
            // The count is read once, before any item. Select is lazy, so ToList is what runs
            // readItem, and each call moves the shared reader forward so the items are read in
            // order.
            return Enumerable.Range(0, reader.ReadUInt16()).Select(i => readItem()).ToList();
        }

        private class InstallLicense : IInstallLicenseBase
        {
            public Guid Uuid { get; set; }
            public SerialNumberType SerialNumberType { get; set; }
        }

        private class FirmwareInstallLicense : InstallLicense, IFirmwareInstallLicense
        {
            public IEnumerable<IDeviceUpdate> DeviceUpdates { get; set; }
            public string FirmwareUpdateName { get; set; }
        }

        private class DeviceUpdate : IDeviceUpdate
        {
            public HemiDeviceType DeviceType { get; set; }
            public string SwVersion { get; set; }
            public string FSVersion { get; set; }
        }

        private class FeatureInstallLicense : InstallLicense, IFeatureInstallLicense
        {
            public IEnumerable<byte> Functions { get; set; }
            public IEnumerable<byte> TimeFunctions { get; set; }
            public IEnumerable<uint> Curves { get; set; }
            public IEnumerable<uint> TimeCurves { get; set; }
            public uint FeatureId { get; set; }
            public string FeatureName { get; set; }
            public string Description { get; set; }
        }
    }
}
