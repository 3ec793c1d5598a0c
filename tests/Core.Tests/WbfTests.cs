/*
 * Builds device-info record streams in memory and checks what WbfDeviceInfoFile reads from them: a
 * whole stream, a stream cut off inside its last record, and an empty one. Record writes each
 * record in the layout the reader is expected to parse.
 */
using System.IO;
using System.Text;
using Synovia.Core.DeviceInfo;
using Synovia.Core.Wbf;
using Xunit;

namespace Synovia.Core.Tests
{
    public class WbfTests
    {
        /// <summary>
        /// Lays out one record as a 2-byte id, a 2-byte data length (both little-endian, as
        /// BinaryWriter writes them) and then the UTF-8 text, so "7" gives 2 + 2 + 1 = 5 bytes.
        /// </summary>
        private static byte[] Record(WbfIdSysData id, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((ushort) id);
            writer.Write((ushort) data.Length);
            writer.Write(data);
            return stream.ToArray();
        }

        [Fact]
        public void DeviceInfoFileReadsRecordStream()
        {
            var bytes = new MemoryStream();
            bytes.Write(Record(WbfIdSysData.DeviceNumber, "7"));
            bytes.Write(Record(WbfIdSysData.SerialNumber, "WF123"));
            bytes.Write(Record(WbfIdSysData.ApplSwVersion1, "2.1.0"));
            bytes.Position = 0;

            var file = new WbfDeviceInfoFile(bytes);

            Assert.Equal(HemiDeviceType.WireFeeder, file.DeviceId);
            Assert.Equal("WF123", file.SerialNumber);
            Assert.Equal("2.1.0", file.ApplicationSwVersion1);
        }

        [Fact]
        public void DeviceInfoFileSurvivesShortStream()
        {
            byte[] record = Record(WbfIdSysData.SerialNumber, "WF123");
            byte[] bytes = Record(WbfIdSysData.DeviceNumber, "7");
            var stream = new MemoryStream();
            stream.Write(bytes);
            // The serial record is 2 + 2 + 5 = 9 bytes. Dropping 2 leaves a header that claims 5
            // data bytes with only 3 present, so that field must stay null while the complete
            // first record still sets the device.
            stream.Write(record, 0, record.Length - 2);
            stream.Position = 0;

            var file = new WbfDeviceInfoFile(stream);

            Assert.Equal(HemiDeviceType.WireFeeder, file.DeviceId);
            Assert.Null(file.SerialNumber);
            Assert.Equal(HemiDeviceType.Unknown, new WbfDeviceInfoFile(new MemoryStream()).DeviceId);
        }
    }
}
