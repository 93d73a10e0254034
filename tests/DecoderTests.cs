/*
 * Fill raw register arrays or a byte buffer with known values, run the tab classes' FillData
 * decoders and check the decoded fields. The checks cover word order of 32-bit values, floats
 * split over two registers, signed 16-bit and 8-bit temperatures, and where the reserved tails
 * begin.
 */
using System;
using Xunit;

namespace Battery_Insider.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// Splits the float's IEEE 754 bits over two registers, low word first. For example, 52.5f
        /// has the bits 0x42520000, giving regs[at] = 0x0000 and regs[at+1] = 0x4252. For negatives
        /// the shift brings in sign bits, but the ushort cast keeps only the low 16.
        /// </summary>
        static void PutFloat(ushort[] regs, int at, float value)
        {
            int bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            regs[at] = (ushort)(bits & 0xFFFF);
            regs[at + 1] = (ushort)(bits >> 16);
        }

        [Fact]
        public void LiveDataBlockDecodesCellsPackValuesAndSignedTemperatures()
        {
            ushort[] regs = new ushort[100];
            for (int i = 0; i < 16; i++)
                regs[i] = (ushort)(3300 + i);
            regs[32] = 0x0001; regs[33] = 0x0002;          // uptime, low word first
            PutFloat(regs, 36, 52.5f);                      // pack voltage
            PutFloat(regs, 38, -12.25f);                    // pack current
            regs[42] = 0xFFF6;                              // min pack temperature -10
            regs[46] = 87;                                  // state of charge
            regs[53] = 14;                                  // number of cells
            regs[99] = 0xBEEF;
            LiveDataTab live = new LiveDataTab();

            live.FillData(regs);

            // Cell i holds 3300 + i, so the last of the 16 cells reads 3315.
            Assert.Equal(3315, live.cellVoltages[15]);
            Assert.Equal(0x00020001u, live.BMSUptime);
            Assert.Equal(52.5f, live.packVoltage);
            Assert.Equal(-12.25f, live.packCurrent);
            Assert.Equal(-10, live.minPackTemp);
            Assert.Equal(87u, live.GetSOC());
            Assert.True(live.GetSocUpdateStatus());
            Assert.Equal(14, live.numberOfCells);
            // Register 99 landing in reserved2[43] puts the start of reserved2 at register 56.
            Assert.Equal(0xBEEF, live.reserved2[43]);
        }

        [Fact]
        public void EventsBufferGivesUptimeAndOneLittleEndianEntryPerWord()
        {
            // The first four bytes are the uptime, read little-endian as 16. Then come two 4-byte
            // entries, and 0x80000065 keeps its top bit as an unsigned value.
            byte[] buffer = { 0x10, 0x00, 0x00, 0x00, 0x61, 0x02, 0x03, 0x04, 0x65, 0x00, 0x00, 0x80 };
            EventsTab events = new EventsTab();

            events.FillData(buffer);
            events.FillNewData(buffer);

            Assert.Equal(16u, events.BMSUptime);
            Assert.Equal(new uint[] { 0x04030261, 0x80000065 }, events.eventsLog);
            // The 12 bytes minus 4 uptime bytes, at 4 bytes per entry, give 2 entries.
            Assert.Equal(2, events.eventCount);
            Assert.Equal(0x80000065u, events.eventsLogNew[1]);
        }

        [Fact]
        public void RecordsBlockDecodesCountersPackedTemperaturesAndTheReservedTail()
        {
            ushort[] regs = new ushort[100];
            regs[0] = 0x86A0; regs[1] = 0x0001;             // total distance 100000
            regs[12] = 7;                                   // full charge count
            regs[13] = 0x1EF6;                              // min -10, max 30 in one register
            regs[16] = 0x5678; regs[17] = 0x1234;           // last cleared time stamp
            regs[19] = 0xAAAA;
            regs[99] = 0xBEEF;
            RecordsTab records = new RecordsTab();

            records.FillData(regs);

            Assert.Equal(100000u, records.totalDist);
            Assert.Equal(7, records.fullChargeCnt);
            // The low byte 0xF6 read as a signed byte is -10, and the high byte 0x1E is 30.
            Assert.Equal(-10, records.minPackTemp);
            Assert.Equal(30, records.maxPackTemp);
            Assert.Equal(0x12345678u, records.lastClearedRecordsTimeStamp);
            Assert.Equal(0xAAAA, records.reserved0[0]);
            // 99 - 19 = 80, so reserved0 starts at register 19.
            Assert.Equal(0xBEEF, records.reserved0[80]);
        }
    }
}
