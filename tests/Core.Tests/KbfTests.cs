/*
 * Round-trips KBF container files built by LicenseFiles through KbfParser, and licence payloads
 * through LicenseDataParser. One update file places a device file between two firmware images,
 * which checks that each kind is read back separately and in order. The refusal tests cover a
 * truncated stream, a file with two licences and a file with its leading bytes cut off. They also
 * cover licence data that is truncated, of the wrong kind, or null.
 */
using System;
using System.IO;
using System.Linq;
using Cloud;
using Synovia.Core.Kbf;
using Synovia.Core.LicenseData;
using Xunit;

namespace Synovia.Core.Tests
{
    public class KbfTests
    {
        private readonly KbfParser parser = new KbfParser();

        /// <summary>
        /// Each header field is set, so the round trip below can compare them one by one. Name,
        /// data and the item code derived from the name are the only fields that differ between
        /// images.
        /// </summary>
        private static KbfFirmware Image(string name, byte[] data) => new KbfFirmware
        {
            ProductFamily = ProductFamily.Kempomat,
            DeviceType = (DeviceType) 7,
            FirmwareType = FirmwareType.SynoviaProgrammingInterface,
            MemoryType = MemoryType.SpiFlash,
            DataFormat = DataFormat.Binary,
            Mcu = "stm32",
            Name = name,
            Version = "2.1.0",
            ItemCode = "IC-" + name,
            Firmware = data
        };

        [Fact]
        public void UpdateFileWithTwoImagesRoundTrips()
        {
            byte[] file = LicenseFiles.Kbf(Image("wf", new byte[] { 1, 2, 3 }), new KbfDeviceFile { Name = "table", FileID = 9, Data = new byte[] { 4 } }, Image("ps", new byte[] { 5, 6 }));

            var images = parser.ParseUpdateFile(new MemoryStream(file), "update.kbf").ToList();

            // ParseUpdateFile leaves out the device file between the two images and keeps the
            // images in their original order.
            Assert.Equal(new[] { "wf", "ps" }, images.Select(i => i.Name));
            Assert.Equal(new byte[] { 1, 2, 3 }, images[0].Firmware);
            Assert.Equal(ProductFamily.Kempomat, images[0].ProductFamily);
            Assert.Equal((DeviceType) 7, images[0].DeviceType);
            Assert.Equal(FirmwareType.SynoviaProgrammingInterface, images[0].FirmwareType);
            Assert.Equal(MemoryType.SpiFlash, images[0].MemoryType);
            Assert.Equal("stm32", images[0].Mcu);
            Assert.Equal("2.1.0", images[0].Version);
            Assert.Equal("IC-wf", images[0].ItemCode);
            // FileName comes from the name passed to the parser, not from the file contents.
            Assert.Equal("update.kbf", images[1].FileName);
            // ParseDeviceFiles on the same bytes returns only the device file, with its id intact.
            Assert.Equal(9U, parser.ParseDeviceFiles(new MemoryStream(file), "update.kbf").Single().FileID);
        }

        [Fact]
        public void LicenseFileRoundTrips()
        {
            byte[] file = LicenseFiles.LicenseKbf("SN100", "Pulse", new byte[] { 9, 8 });

            var license = parser.ParseLicenseFile(new MemoryStream(file), "pulse.kbf");

            Assert.Equal("SN100", license.SerialNumber);
            Assert.Equal("Pulse", license.Description);
            // No data format is passed to LicenseKbf, yet the parsed licence must report
            // SynoviaLicenseV2.
            Assert.Equal(DataFormat.SynoviaLicenseV2, license.DataFormat);
            Assert.Equal(new byte[] { 9, 8 }, license.LicenseData);
            Assert.Equal("pulse.kbf", license.FileName);
        }

        [Fact]
        public void TruncatedFileAndTwoLicencesAreRefused()
        {
            byte[] file = LicenseFiles.LicenseKbf("SN100", "Pulse", new byte[] { 9, 8 });
            byte[] truncated = file.Take(file.Length - 3).ToArray();
            byte[] twoLicences = LicenseFiles.Kbf(new KbfLicense { SerialNumber = "A" }, new KbfLicense { SerialNumber = "B" });

            var shortRead = Assert.Throws<KbfException>(() => parser.ParseLicenseFile(new MemoryStream(truncated), "x.kbf"));
            // A short read must surface as a KbfException that wraps the EndOfStreamException.
            Assert.IsType<EndOfStreamException>(shortRead.InnerException);
            // A file with two licences must also throw KbfException. It must carry an inner
            // exception, whose type is not checked.
            Assert.NotNull(Assert.Throws<KbfException>(() => parser.ParseLicenseFile(new MemoryStream(twoLicences), "x.kbf")).InnerException);
            // With its first six bytes removed, the file must be refused by ParseUpdateFile as
            // well.
            Assert.Throws<KbfException>(() => parser.ParseUpdateFile(new MemoryStream(file.Skip(6).ToArray()), "x.kbf"));
        }

        [Fact]
        public void FeatureLicenceDataParsesToItsIdsAndNames()
        {
            var uuid = Guid.NewGuid();
            // 70000 does not fit in a ushort, so the Curves round trip checks that all 32 bits of
            // each entry are kept.
            byte[] data = LicenseFiles.FeatureLicenseData(uuid, SerialNumberType.MaintenanceTool, 17, "Pulse", "Pulse welding",
                new byte[] { 3, 4 }, new byte[] { 5 }, new uint[] { 70000 }, new uint[0]);

            var license = new LicenseDataParser().ParseFeatureInstallLicense(data);

            Assert.Equal(uuid, license.Uuid);
            Assert.Equal(SerialNumberType.MaintenanceTool, license.SerialNumberType);
            Assert.Equal(17U, license.FeatureId);
            Assert.Equal("Pulse", license.FeatureName);
            Assert.Equal("Pulse welding", license.Description);
            Assert.Equal(new byte[] { 3, 4 }, license.Functions);
            Assert.Equal(new byte[] { 5 }, license.TimeFunctions);
            Assert.Equal(new uint[] { 70000 }, license.Curves);
            Assert.Empty(license.TimeCurves);
        }

        [Fact]
        public void BadLicenceDataIsRefused()
        {
            var parser = new LicenseDataParser();
            byte[] feature = LicenseFiles.FeatureLicenseData(Guid.NewGuid(), SerialNumberType.WeldingMachine, 1, "A", "B",
                new byte[0], new byte[0], new uint[0], new uint[0]);

            // Removing only the last byte of valid feature data is enough to make it fail.
            Assert.Throws<LicenseDataException>(() => parser.ParseFeatureInstallLicense(feature.Take(feature.Length - 1).ToArray()));
            // Feature licence data passed to the firmware licence parser must be refused.
            Assert.Throws<LicenseDataException>(() => parser.ParseFirmwareInstallLicense(feature));
            // Null input must throw LicenseDataException exactly, not ArgumentNullException.
            Assert.Throws<LicenseDataException>(() => parser.ParseFeatureInstallLicense(null));
        }
    }
}
