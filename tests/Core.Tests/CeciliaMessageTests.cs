/*
 * Checks that a Cecilia request frame survives a build-then-parse round trip through the message
 * factory. It also checks that a frame with its last byte damaged is refused by both factory entry
 * points: one returns null and the other throws.
 */
using System;
using Synovia.Core.FirmwareUpdate.Cecilia;
using Xunit;

namespace Synovia.Core.Tests
{
    public class CeciliaMessageTests
    {
        [Fact]
        public void RequestFrameParsesBackThroughTheFactory()
        {
            // The enum value is cast to ushort for the constructor, and on parsing it must come
            // back as the same UpdateType member.
            byte[] frame = new DeviceUpdateStartRequest(0x109, 0x105, 7, (ushort) UpdateType.FIRMWARE, 1000, 4242).GetAsByteArray();

            var parsed = Assert.IsType<DeviceUpdateStartRequest>(CeciliaMessageFactory.ParseMessage(frame));

            Assert.Equal(0x109, parsed.Receiver);
            Assert.Equal(0x105, parsed.Sender);
            Assert.Equal(7, parsed.DeviceId);
            Assert.Equal(UpdateType.FIRMWARE, parsed.UpdateType);
            Assert.Equal(1000UL, parsed.UpdateDataSize);
            Assert.Equal(4242U, parsed.UpdateCheckSum);
        }

        [Fact]
        public void FrameWithBrokenCrcIsRefused()
        {
            byte[] frame = new DeviceInfoRequest(0x109, 0x105, 21).GetAsByteArray();
            // XOR with 0xFF flips all eight bits, so the last byte can never keep its original
            // value.
            frame[frame.Length - 1] ^= 0xFF;

            // The Try variant reports the refusal as null rather than throwing, and ParseMessage
            // may throw any exception type.
            Assert.Null(CeciliaMessageFactory.TryParseMessage(frame));
            Assert.ThrowsAny<Exception>(() => CeciliaMessageFactory.ParseMessage(frame));
        }
    }
}
