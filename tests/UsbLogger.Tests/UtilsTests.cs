/*
 * Checks that timestamps count whole milliseconds from the epoch and that hex strings keep every
 * byte as two digits.
 */
using System;
using UsbLogger.Utils;
using Xunit;

namespace UsbLogger.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void TimestampRoundTripsAClockInMilliseconds()
        {
            var clock = new DateTime(2026, 12, 14, 10, 5, 37);

            Assert.Equal(clock, DateTimeUtil.GetDateTime(DateTimeUtil.GetTimestamp(clock)));
            // Five seconds later gives 5000, as GetTimestamp divides the tick difference by
            // TicksPerMillisecond.
            Assert.Equal(5000, DateTimeUtil.GetTimestamp(clock.AddSeconds(5)) - DateTimeUtil.GetTimestamp(clock));
            Assert.Equal(0, DateTimeUtil.GetTimestamp(new DateTime(1970, 1, 1)));
        }

        [Fact]
        public void HexKeepsLeadingZeroBytesOfARange()
        {
            var identity = new byte[] { 0x03, 0x02, 0x02, 0x01, 0x01, 0x0A };

            // Bytes 2 and 3 are 02 and 01; the X2 format keeps each leading zero, giving four
            // digits.
            Assert.Equal("0201", BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(identity, 2, 2)));
            Assert.Equal("03020201010A", BytesUtil.ToHexString(identity));
            Assert.Equal(identity, BytesUtil.FromHexString("03020201010A"));
            Assert.Empty(BytesUtil.FromHexString(""));
        }
    }
}
