/*
 * Builds a firmware packet from the data link header, transport header, payload and CRC, then
 * reads each header field back, checks the CRC, and maps bootloader status bytes to messages.
 */
using Xunit;

namespace Battery_Insider.Tests
{
    public class ZalvatiaProtocolTests
    {
        [Fact]
        public void HeadersWrittenForAFirmwarePacketReadBackAndTheCrcClosesTheFrame()
        {
            CommunicationInterface noPort = null;
            zalvatiaProtocol driver = new zalvatiaProtocol(ref noPort);
            byte[] frame = new byte[1024];
            int bytesAdded = 0;

            zalvatiaProtocol.AddDataLinkHeader((byte)commandID.FirmwareUpdate, 35, 1, ref frame, ref bytesAdded);
            zalvatiaProtocol.AddTransportHeader((byte)payloadFirmType.FirmData, 128, 300, 70, ref frame, ref bytesAdded);
            driver.AddData(new byte[] { 0xDE, 0xAD }, ref frame, ref bytesAdded);
            zalvatiaProtocol.AddCRC(ref frame, ref bytesAdded);

            // The array was 1024 bytes but ends up as long as the 20 bytes written.
            Assert.Equal(20, frame.Length);
            Assert.Equal(0x0C, zalvatiaProtocol.getLinkInfoPrefix(frame));
            Assert.Equal(35, zalvatiaProtocol.getLinkSourceID(frame));
            Assert.Equal(1, driver.getLinkTargetID(frame));
            Assert.Equal(128, driver.getPayloadLen(frame));
            // 12-bit pack numbers come back through a byte, so 300 reads as 300 - 256.
            Assert.Equal(44, driver.getTotalPacks(frame));
            Assert.Equal(70, driver.getCurrentPack(frame));
            Assert.True(zalvatiaProtocol.CheckResponseCRC(frame));

            // Copying byte 0 over byte 1 turns the prefix to 0 and breaks the CRC, so the prefix
            // reading depends on byte 1.
            frame[1] = frame[0];
            Assert.Equal(0, zalvatiaProtocol.getLinkInfoPrefix(frame));
            Assert.False(zalvatiaProtocol.CheckResponseCRC(frame));
        }

        [Fact]
        public void StatusByteNamesTheBootloaderError()
        {
            byte[] reply = new byte[19];

            // 0xC7 masked to its low six bits is 0x07, the code that names this error.
            reply[16] = 0xC7; // the upper two bits are not part of the code
            Assert.Equal("Firmware CRC does not matches ~CRC", zalvatiaProtocol.getStatusString(reply));
            // 0x3F sets all six code bits, a value with no name, so the fallback text comes back.
            reply[16] = 0x3F;
            Assert.Equal("Unknown status", zalvatiaProtocol.getStatusString(reply));
        }
    }
}
