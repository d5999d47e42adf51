/*
 * Checks the CRC helpers against known values. The Modbus CRC16 is checked against a frame from
 * the specification, and its checker against good, changed, short and out-of-range input.
 * CRC-CCITT is checked against the XMODEM check value of "123456789", and the SPT sum against its
 * checker.
 */
using System.Text;
using PeltaDor;
using Xunit;

namespace Tests
{
    public class CrcTests
    {
        // The Modbus specification's example: a read of ten holding registers from unit 1.
        private static readonly byte[] ModbusFrame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD };

        [Fact]
        public void Ibm_GivesModbusCrcLowByteFirst()
        {
            // Bytes 0 to 5 give the CRC 0xCDC5, which is sent low byte first as C5 CD.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC.XFCRC_IBM(ModbusFrame, 0, 6));
        }

        [Fact]
        public void CheckIbm_AcceptsFrameWithItsCrc()
        {
            Assert.True(ModbusFrame.XFCheckCRC_IBM(0, ModbusFrame.Length));
        }

        [Theory]
        [InlineData(new byte[] { 0x01, 0x03, 0x00, 0x01, 0x00, 0x0A, 0xC5, 0xCD }, 0, 8)]
        [InlineData(new byte[] { 0x01, 0x03 }, 0, 2)]
        [InlineData(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, -1, 8)]
        [InlineData(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, 0, -1)]
        [InlineData(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, 5, 4)]
        public void CheckIbm_RefusesChangedShortOrBadRange(byte[] data, int start, int end)
        {
            // Cases in order: a register byte changed under the old CRC, two bytes only, a
            // negative start, a negative end, and a start past the end.
            Assert.False(data.XFCheckCRC_IBM(start, end));
        }

        [Fact]
        public void Ccitt_GivesXmodemCheckValueLowByteFirst()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(new byte[] { 0xC3, 0x31 }, CRC.XFCRC_CCITT(data, 0, data.Length));
        }

        [Fact]
        public void Spt_IsInvertedSumAndCheckReadsItBeforeLastByte()
        {
            // 0x01 + 0x02 is 0x03, and inverted it is 0xFC. The checker compares the sum with 0xFC
            // at index 2, so changing 0x02 to 0x03 gives 0xFB and fails.
            Assert.Equal(0xFC, CRC.XFCRC_SPT(new byte[] { 0x01, 0x02 }, 0, 2));
            Assert.True(new byte[] { 0x01, 0x02, 0xFC, 0x00 }.XfCheckCRC_SPT(0, 2));
            Assert.False(new byte[] { 0x01, 0x03, 0xFC, 0x00 }.XfCheckCRC_SPT(0, 2));
        }
    }
}
