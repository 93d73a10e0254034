using Xunit;

namespace Battery_Insider.Tests
{
    public class ModbusTests
    {
        [Fact]
        public void ReadFrameCarriesItsCrcLowByteFirstAndTheReplyCheckCatchesAFlippedBit()
        {
            CommunicationInterface noPort = null;
            modbus driver = new modbus(ref noPort);
            byte[] frame = new byte[8];

            driver.BuildMessage(1, 3, 300, 100, ref frame);

            // 100 holding registers from 300 (0x012C) at slave 1; the CRC 0x1484 goes out low byte first.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x01, 0x2C, 0x00, 0x64, 0x84, 0x14 }, frame);
            Assert.True(modbus.CheckResponse(frame));
            frame[3] ^= 0x01;
            Assert.False(modbus.CheckResponse(frame));
        }
    }
}
