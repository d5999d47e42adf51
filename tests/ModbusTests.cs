/*
 * Checks that ModbusRTUPacketStruct builds RTU frames: a read request carrying register and count,
 * and a frame with raw data right after the function code. Each ends in the CRC16.
 */
using PeltaDor;
using Xunit;
using static PeltaDor.Modbus;

namespace Tests
{
    public class ModbusTests
    {
        [Fact]
        public void ReadRequest_IsAddressFunctionRegisterCountAndCrc()
        {
            var frame = new ModbusRTUPacketStruct(1, ModbusFunction.READ_HOLDING_REGISTERS, 0, 10).ToArray();
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, frame);
        }

        [Fact]
        public void FrameWithoutRegister_PutsDataAfterFunction()
        {
            var frame = new ModbusRTUPacketStruct(1, ModbusFunction.REPORT_SLAVE_ID, new byte[] { 0xAA, 0xBB }).ToArray();
            Assert.Equal(new byte[] { 0x01, 0x11, 0xAA, 0xBB }, frame[..4]);
            // Address, function, two data bytes and two CRC bytes make six.
            Assert.Equal(6, frame.Length);
            Assert.True(frame.XFCheckCRC_IBM(0, frame.Length));
        }
    }
}
