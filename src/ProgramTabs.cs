/*
 * Holds the decoded contents of each device data page the window shows: live readings, lifetime
 * records, an event log, writable settings and the serial number. Most pages are parsed by fixed
 * position from a 100-word ushort buffer, and 32-bit values are taken low word first. The event
 * logs arrive as little-endian byte buffers instead. Parsing of settings depends on
 * MainWindow.settingsState and advances it, so the state must be settingsInBuffer before
 * SettingsTab.FillData is called. SettingsTab also turns a distance-pulse value into a
 * per-kilometer count and caps it with limits read from a separate array.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace Battery_Insider
{
    /// <summary>
    /// Live readings decoded from one 100-word buffer; each FillData call overwrites every field
    /// from its fixed position.
    /// </summary>
    public class LiveDataTab
    {
        /// <summary>
        /// Every cell reads 1000 until the first FillData replaces all 16 entries.
        /// </summary>
        public ushort[] cellVoltages = { 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000,
            1000, 1000, 1000, 1000, 1000, 1000};
        public ushort[] resCellVoltages = new ushort[16];
        public uint BMSUptime;
        public uint timeLeft;
        public float packVoltage;
        public float packCurrent;
        public ushort minCellVolt;
        public ushort maxCellVolt;
        public short minPackTemp;
        public short maxPackTemp;
        public ushort distToEmpty;
        public ushort reserved0;
        public uint SOC;
        public short BMSTemp;
        public short reserved1;
        public uint BMSOnlineStatus;
        public ushort BalancingBits;
        public ushort RealBalancingBits;
        public ushort numberOfCells;
        public float speed;
        /// <summary>
        /// Only its first 44 entries are filled, from buffer words 56 to 99.
        /// </summary>
        public ushort[] reserved2 = new ushort[100];

        /// <summary>
        /// Set by FillData and cleared by ResetSocUpdateStatus; being volatile, a write made on one
        /// thread is visible to a read on another.
        /// </summary>
        public volatile bool socUpdated = false;

        public static bool cellViewMinMaxKnown = false;

        public uint GetSOC()
        {
            return SOC;
        }

        /// <summary>
        /// Returns true when FillData has run since the last ResetSocUpdateStatus; the flag starts
        /// false.
        /// </summary>
        public bool GetSocUpdateStatus()
        {
            return socUpdated;
        }

        public void ResetSocUpdateStatus()
        {
            socUpdated = false;
        }

        /// <summary>
        /// Needs at least 100 words: cells at 0..15, the second cell array at 16..31, scalar fields
        /// at 32..55 and reserved words at 56..99. A shorter buffer throws
        /// IndexOutOfRangeException, and the fields before the failing index have already been
        /// overwritten.
        /// </summary>
        public void FillData(ushort[] rxBuffer)
        {
            int i = 0;

            for (i = 0x00; i < 16; i++)
            {
                cellVoltages[i] = rxBuffer[0x00 + i];
            }
            for (i = 16; i < 32; i++)
            {
                resCellVoltages[i - 16] = rxBuffer[0x00 + i];
            }
            // For two-word values the first word is the low half: words 0x5678 then 0x0001 give
            // 0x00015678 = 87672. C# evaluates the left i++ first, which keeps this order.
            BMSUptime = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));
            timeLeft = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));
            // The joined int's four bytes are reinterpreted as an IEEE single, not converted
            // numerically: words 0x0000 then 0x3F80 give 1.0f.
            packVoltage = BitConverter.ToSingle(BitConverter.GetBytes(rxBuffer[i++] | (rxBuffer[i++] << 16)), 0);
            packCurrent = BitConverter.ToSingle(BitConverter.GetBytes(rxBuffer[i++] | (rxBuffer[i++] << 16)), 0);
            // Single-word fields follow from word 40 in declaration order up to numberOfCells at
            // word 53, with SOC taking words 46 and 47 and speed words 54 and 55.
            minCellVolt = rxBuffer[i++];
            maxCellVolt = rxBuffer[i++];
            // The cast reinterprets the word as signed, so 0xFFF6 reads as -10.
            minPackTemp = (short)rxBuffer[i++];
            maxPackTemp = (short)rxBuffer[i++];
            distToEmpty = rxBuffer[i++];
            reserved0 = rxBuffer[i++];
            SOC = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));
            // Raised as soon as SOC is stored, before the rest of the buffer is parsed.
            socUpdated = true;
            BMSTemp = (short)rxBuffer[i++];
            reserved1 = (short)rxBuffer[i++];
            BMSOnlineStatus = rxBuffer[i++];
            BalancingBits = rxBuffer[i++];
            RealBalancingBits = rxBuffer[i++];
            numberOfCells = rxBuffer[i++];
            speed = BitConverter.ToSingle(BitConverter.GetBytes(rxBuffer[i++] | (rxBuffer[i++] << 16)), 0);

            // i is already 56 after the speed words, and the loop sets it to 56 again explicitly.
            for (i = 56; i < 100; i++)
            {
                reserved2[i - 56] = rxBuffer[0x00 + i];
            }
       }
    }

    /// <summary>
    /// Lifetime counters and extremes decoded from a word buffer; FillData does not set
    /// lastClearedRedordsDate.
    /// </summary>
    public class RecordsTab
    {
        public uint totalDist;
        public ushort maxDiscCurrent;
        public ushort maxCharCurrent;
        public ushort maxCellVoltDif;
        public ushort underVoltProtCnt;
        public ushort overVoltProtCnt;
        public ushort disOverCurProtCnt;
        public ushort charOverCurProtCnt;
        public ushort overheatProtCnt;
        public ushort powerReductCnt;
        public ushort chargingCnt;
        public ushort fullChargeCnt;
        public sbyte minPackTemp;
        public sbyte maxPackTemp;
        public DateTime lastClearedRedordsDate;
        public uint lastClearedRecordsTimeStamp;
        /// <summary>
        /// First buffer index copied into reserved0; 19 + 81 entries reach the end of a 100-word
        /// buffer.
        /// </summary>
        private int recordsFieldNum = 19;
        public ushort[] reserved0 = new ushort[81];

        /// <summary>
        /// Reads words 0 to 17 into the named fields, then copies words 19..99 into reserved0, so
        /// the buffer must hold at least 100 words.
        /// </summary>
        public void FillData(ushort[] rxBuffer)
        {
            int i = 0;

            totalDist = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));
            maxDiscCurrent = rxBuffer[i++];
            maxCharCurrent = rxBuffer[i++];
            maxCellVoltDif = rxBuffer[i++];
            underVoltProtCnt = rxBuffer[i++];
            overVoltProtCnt = rxBuffer[i++];
            disOverCurProtCnt = rxBuffer[i++];
            charOverCurProtCnt = rxBuffer[i++];
            overheatProtCnt = rxBuffer[i++];
            powerReductCnt = rxBuffer[i++];
            chargingCnt = rxBuffer[i++];
            fullChargeCnt = rxBuffer[i++];
            // Word 13 holds both temperatures, the low byte the minimum and the high byte the
            // maximum, each a signed byte: 0x1EF6 gives -10 and 30. Only the second read advances
            // i.
            minPackTemp = (sbyte)(rxBuffer[i] & 0x00FF);
            maxPackTemp = (sbyte)((rxBuffer[i++] & 0xFF00) >> 8);
            // Skips words 14 and 15; the timestamp comes from words 16 and 17, low word first.
            i += 2;
            lastClearedRecordsTimeStamp = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));

            for (i = recordsFieldNum; i < 100; i++)
            {
                reserved0[i - recordsFieldNum] = rxBuffer[i];
            }
        }
    }

    /// <summary>
    /// Keeps two event logs parsed from byte buffers: FillData sets eventsLog and BMSUptime, while
    /// FillNewData sets eventsLogNew, BMSUptimeNew and eventCount.
    /// </summary>
    public class EventsTab
    {
        /// <summary>
        /// Starts with 49 entries; FillData resizes it to fit each buffer.
        /// </summary>
        public uint[] eventsLog = new uint[49];
        public uint[] eventsLogNew = new uint[49];
        public int eventCount;
        public uint BMSUptime;
        public uint BMSUptimeNew;

        public EventsTab()
        {
        }

        /// <summary>
        /// Starts false; only NoteEventsFullReadPerformed sets it and only MakeNoteToFullReadEvents
        /// clears it.
        /// </summary>
        public bool eventsFullReadCompleted { get; private set; }

        public void NoteEventsFullReadPerformed()
        {
            eventsFullReadCompleted = true;
        }

        public void MakeNoteToFullReadEvents()
        {
            eventsFullReadCompleted = false;
        }

        #region formating eventsTab fields
        /// <summary>
        /// Bytes 0..3 hold the uptime and each following group of 4 bytes holds one event, all
        /// little-endian. Any exception is swallowed. A buffer under 4 bytes leaves everything
        /// unchanged. If the length is not a multiple of 4, parsing stops at the partial group,
        /// with the whole events before it already stored.
        /// </summary>
        public void FillData(byte[] eventsBuf)
        {
            int i = 0;
            int j = 0;

            try
            {
                BMSUptime = (uint)(eventsBuf[i++] | (eventsBuf[i++] << 8) | (eventsBuf[i++] << 16) | (eventsBuf[i++] << 24));
                for (i = 0; i < eventsLog.Length; i++)
                {
                    eventsLog[i] = 0;
                }
                // One entry per 4-byte group after the uptime: 20 bytes give 20/4 - 1 = 4 entries.
                Array.Resize(ref eventsLog, (eventsBuf.Length / 4) - 1);
                for (i = 4; i < eventsBuf.Length; i += 4)
                {
                    eventsLog[j++] = (uint)(eventsBuf[i] | (eventsBuf[i + 1] << 8) | (eventsBuf[i + 2] << 16) | (eventsBuf[i + 3] << 24));
                }
            }
            catch { }
        }

        /// <summary>
        /// Uses the same layout as FillData, but the uptime read sits outside the try, so a buffer
        /// under 4 bytes throws to the caller. The array is sized in bytes, so eventCount gives the
        /// number of valid entries: a 20-byte buffer gives 16 entries, eventCount 4, and entries
        /// 4..15 stay 0.
        /// </summary>
        public void FillNewData(byte[] eventsBuf)
        {
            int i = 0;
            int j = 0;

            // Reset before parsing, so the count reflects only this buffer.
            eventCount = 0;

            BMSUptimeNew = (uint)(eventsBuf[i++] | (eventsBuf[i++] << 8) | (eventsBuf[i++] << 16) | (eventsBuf[i++] << 24));
            // Array.Resize keeps old entries up to the new length, so the loop below clears them.
            Array.Resize(ref eventsLogNew, eventsBuf.Length - 4);
            for (i = 0; i < eventsLogNew.Length; i++)
            {
                eventsLogNew[i] = 0;
            }
            try
            {
                // Starts at group 1 because group 0 is the uptime; bytes after the last full group
                // are ignored.
                for (i = 1; i < (eventsBuf.Length / 4); i++)
                {
                    eventsLogNew[j++] = (uint)(eventsBuf[i * 4] | (eventsBuf[(i * 4) + 1] << 8) | (eventsBuf[(i * 4) + 2] << 16) | (eventsBuf[(i * 4) + 3] << 24));
                    eventCount++;
                }
            }
            catch { }
        }
        #endregion
    }

    /// <summary>
    /// Device settings decoded from a 100-word buffer, plus helpers that read a setting's raw
    /// minimum and maximum and turn a distance-pulse value into a per-kilometer count capped by
    /// that maximum.
    /// </summary>
    public class SettingsTab
    {
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort fullyChVolt;
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort fullyDischVolt;
        /// <summary>
        /// 0..1000 A
        /// </summary>
        public ushort fastChCurrent;
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort earlyBalanceThresh;
        /// <summary>
        /// 0..1000 A
        /// </summary>
        public ushort chargeFinCur;
        /// <summary>
        /// 0..50 è A
        /// </summary>
        public ushort limitBalCur;
        /// <summary>
        /// 0..500 A*hour
        /// </summary>
        public ushort singleCellCap;
        ///// <summary>
        ///// 2..100
        ///// </summary>
        public ushort numOfCells;
        ///// <summary>
        ///// 0..1
        ///// </summary>
        public ushort allowDisbalance;
        public ushort reserved0;
        public ushort reserved1;
        public ushort reserved2;
        /// <summary>
        /// 0..4 000 000 000
        /// </summary>
        public uint pulsePerUnit;
        /// <summary>
        /// 0 - Kilometers, 1 - Miles, 2 - Meters, 3 - Feet, 4 - Yards
        /// </summary>
        public ushort distUnitName;
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort maxAllowedVolt;
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort minAllowedVolt;
        /// <summary>
        /// 0..1100 A
        /// </summary>
        public ushort criticalDischCur;
        /// <summary>
        /// 0..1100 A
        /// </summary>
        public ushort criticalChCur;
        /// <summary>
        /// -50..100 C
        /// </summary>
        public short overHeatCutOffValue;
        /// <summary>
        /// -50..10 C
        /// </summary>
        public short lowTempCutOffValue;
        /// <summary>
        /// 0..1000 V
        /// </summary>
        public ushort lowVoltRedVal;
        /// <summary>
        /// 0..150 C
        /// </summary>
        public short highTempRedVal;
        /// <summary>
        /// 0..1100
        /// </summary>
        public ushort redDischCurVal;
        /// <summary>
        /// -50..150 C
        /// </summary>
        public short redCharTempVal;
        /// <summary>
        /// 0..1100 A
        /// </summary>
        public ushort redCharCurVal;
        /// <summary>
        /// -50..100 C
        /// </summary>
        public short fanOnTemp;
        /// <summary>
        /// -50..100 C
        /// </summary>
        public short heaterOnTemp;
        /// <summary>
        /// 0..1000
        /// </summary>
        public ushort newSOC;
        /// <summary>
        /// Protection status
        /// </summary>
        public ushort protectionStatus;
        /// <summary>
        /// Charger type
        /// </summary>
        public ushort chargerType = 1;
        /// <summary>
        /// Loads switch
        /// </summary>
        public ushort loadSwitch;
        /// <summary>
        /// Protection enable
        /// </summary>
        public ushort autoRecovery;
        /// <summary>
        /// Charger switch
        /// </summary>
        public ushort chargerSwitch;
        /// <summary>
        /// Wake-up pin
        /// </summary>
        public ushort wakeUpPin;
        /// <summary>
        /// Charger detect pin
        /// </summary>
        public ushort chargerDetectPin;
        /// <summary>
        /// Speed sensor pin
        /// </summary>
        public ushort speedSensorInput;
        /// <summary>
        /// Precharge pin
        /// </summary>
        public ushort prechargePin;
        /// <summary>
        /// Precharge duration
        /// </summary>
        public ushort prechargeDuration;
        /// <summary>
        /// 0 - LM35, 1 - TMP36
        /// </summary>
        public byte temperatureSensorType;
        public byte reserved3;
        /// <summary>
        /// 0 - Single I/O switch, 1 - Separated I/O switches, 2 - Constant power
        /// </summary>
        public byte portMode;
        /// <summary>
        /// 0 - MOSFET-MOSFET, 1 - NClose - NOpen, 2 - NOpen - NClose, 3 - MOSFET - NClose, 4 - NClose -MOSFET
        /// </summary>
        public byte singlePortSwitchType;
        public ushort broadcastTime;
        public ushort protocols;
        public ushort[] reserved6 = new ushort[58];

        /// <summary>
        /// Changed only by SetMinMaxValid and SetMinMaxInvalid; GetPulsesPerKilometer caps its
        /// result only while this is true.
        /// </summary>
        public bool MinMaxKnown { get; private set; }

        public void SetMinMaxValid()
        {
            MinMaxKnown = true;
        }

        public void SetMinMaxInvalid()
        {
            MinMaxKnown = false;
        }

        #region formatting field values
        /// <summary>
        /// Does nothing unless MainWindow.settingsState is settingsInBuffer, and moves it to
        /// settingsFilledIn after parsing, so a repeat call is ignored until the state is set back.
        /// Layout: words 0..11 one field each, 12..13 pulsePerUnit low word first, 14..38 one field
        /// each, 39..41 byte fields, 42..43 broadcastTime and protocols, 44..99 reserved.
        /// </summary>
        public void FillData(ushort[] rxBuffer)
        {
            if (MainWindow.settingsState == MainWindow.settingsState_e.settingsInBuffer)
            {
                int i = 0;

                fullyChVolt = rxBuffer[i++];
                fullyDischVolt = rxBuffer[i++];
                fastChCurrent = rxBuffer[i++];
                earlyBalanceThresh = rxBuffer[i++];
                chargeFinCur = rxBuffer[i++];
                limitBalCur = rxBuffer[i++];
                singleCellCap = rxBuffer[i++];
                numOfCells = rxBuffer[i++];
                allowDisbalance = rxBuffer[i++];
                reserved0 = rxBuffer[i++];
                reserved1 = rxBuffer[i++];
                reserved2 = rxBuffer[i++];
                pulsePerUnit = (uint)(rxBuffer[i++] | (rxBuffer[i++] << 16));
                distUnitName = rxBuffer[i++];
                maxAllowedVolt = rxBuffer[i++];
                minAllowedVolt = rxBuffer[i++];
                criticalDischCur = rxBuffer[i++];
                criticalChCur = rxBuffer[i++];
                // Signed fields reinterpret the word, so 0xFFCE reads as -50.
                overHeatCutOffValue = (short)rxBuffer[i++];
                lowTempCutOffValue = (short)rxBuffer[i++];
                lowVoltRedVal = rxBuffer[i++];
                highTempRedVal = (short)rxBuffer[i++];
                redDischCurVal = rxBuffer[i++];
                redCharTempVal = (short)rxBuffer[i++];
                redCharCurVal = rxBuffer[i++];
                fanOnTemp = (short)rxBuffer[i++];
                heaterOnTemp = (short)rxBuffer[i++];
                newSOC = rxBuffer[i++];
                protectionStatus = rxBuffer[i++];
                chargerType = rxBuffer[i++];
                loadSwitch = rxBuffer[i++];
                autoRecovery = rxBuffer[i++];
                chargerSwitch = rxBuffer[i++];
                wakeUpPin = rxBuffer[i++];
                chargerDetectPin = rxBuffer[i++];
                speedSensorInput = rxBuffer[i++];
                prechargePin = rxBuffer[i++];
                prechargeDuration = rxBuffer[i++];
                // Only the low byte of word 39 is used.
                temperatureSensorType = (byte)(rxBuffer[i++] & 0x00FF);
                // reserved3 is the high byte of word 40 and portMode its low byte; i advances only
                // on the second read, so both come from the same word.
                reserved3 = (byte)((rxBuffer[i] >> 8) & 0x00FF);
                portMode = (byte)(rxBuffer[i++] & 0x00FF);
                // Low byte of word 41; its high byte is dropped.
                singlePortSwitchType = (byte)(rxBuffer[i++] & 0x00FF);
                broadcastTime = rxBuffer[i++];
                protocols = rxBuffer[i++];
                // Copies words 44..99 into the first 56 entries of reserved6; entries 56 and 57
                // keep their previous values.
                for (i = 44; i < 100; i++)
                {
                    reserved6[i - 44] = rxBuffer[i];
                }
                MainWindow.settingsState = MainWindow.settingsState_e.settingsFilledIn;
            }
        }
        #endregion

        /// <summary>
        /// reminder: use factor only with numbers > 9, start register decrement in formula are already applied inside forumal, 
        /// so no need to do this new.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="minSettingsValues"></param>
        /// <returns></returns>
        public uint GetRawAllowedMin(KeyValuePair<string, RegisterQuattro> setting, ref short[] minSettingsValues)
        {
            // Indexes minSettingsValues directly by the setting's startRegister and reads one or
            // two words depending on registerQuantity; any other quantity returns 0.
            int startRegister = 0;
            int registerQuantity = 0;
            int registerFactor = 0;
            uint result = 0;

            startRegister = setting.Value.startRegister;
            registerQuantity = setting.Value.registerQuantity;
            registerFactor = setting.Value.registerFactor;

            switch (registerQuantity)
            {
                // A single word is widened as unsigned, so a stored -1 gives 65535.
                case 1:
                        if (registerQuantity == 6 || registerQuantity == 28)
                        {
                            result = (ushort)minSettingsValues[startRegister];
                        }
                        else
                        {
                            result = (ushort)minSettingsValues[startRegister];
                        }
                    break;
                // Low word at startRegister and high word at the next index: 0x1234 then 0x0001
                // give 0x00011234 = 70196. startRegister + 1 must be inside the array.
                case 2:
                    result = (ushort)minSettingsValues[startRegister] | ((uint)(ushort)minSettingsValues[startRegister + 1] << 16);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// reminder: use factor only with numbers > 9, start register decrement in formula are already applied inside forumal, 
        /// so no need to do this new.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="maxSettingsValues"></param>
        /// <returns></returns>
        public uint GetRawAllowedMax(KeyValuePair<string, RegisterQuattro> setting, ref short[] maxSettingsValues)
        {
            // Same lookup as GetRawAllowedMin but on the max array: one word unsigned, two words
            // low word first, otherwise 0. GetPulsesPerKilometer treats a result of 0 as no cap.
            int startRegister = 0;
            int registerQuantity = 0;
            int registerFactor = 0;
            uint result = 0;

            startRegister = setting.Value.startRegister;
            registerQuantity = setting.Value.registerQuantity;
            registerFactor = setting.Value.registerFactor;

            switch (registerQuantity)
            {
                case 1:
                    if (registerQuantity == 6 || registerQuantity == 28)
                    {
                        result = (ushort)maxSettingsValues[startRegister] & 0xFFFFu;
                    }
                    else
                    {
                        result = (ushort)maxSettingsValues[startRegister] & 0xFFFFu;
                    }
                    break;
                case 2:
                    result = ((ushort)(maxSettingsValues[startRegister] & 0xFFFF) | ((uint)(ushort)maxSettingsValues[startRegister + 1] << 16));
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Scales temp32 from the selected unit to a per-kilometer count, then caps it at the
        /// setting's raw maximum when the limits are known and that maximum is non-zero.
        /// </summary>
        public uint GetPulsesPerKilometer(KeyValuePair<string, RegisterQuattro> setting, ref short[] maxSettingsValues, string selectedUnit, uint temp32)
        {
            uint temp32max = 0;

            // The unit match is case-sensitive; Kilometers and any unmatched string leave temp32
            // unchanged. The factors scale a per-meter, per-foot, per-mile or per-yard count to
            // per-kilometer: 5 with Meters gives 5000, and 1000 with Miles gives 621.37, rounded
            // to 621.
            switch (selectedUnit)
            {
                case "Meters":
                    temp32 = (uint)Math.Round(temp32 * 1000.0f, 0, MidpointRounding.AwayFromZero);
                    break;
                case "Feet":
                    temp32 = (uint)Math.Round(temp32 * 3280.0f, 0, MidpointRounding.AwayFromZero);
                    break;
                case "Miles":
                    temp32 = (uint)Math.Round(temp32 / 1.609344f, 0, MidpointRounding.AwayFromZero);
                    break;
                case "Yards":
                    temp32 = (uint)Math.Round(temp32 * 1093.0f, 0, MidpointRounding.AwayFromZero);
                    break;
                default:
                    break;
            }

            // A maximum of 0 turns the cap off, so a zero limit leaves the value unchanged.
            if(MinMaxKnown)
            {
                temp32max = GetRawAllowedMax(setting, ref maxSettingsValues);
                if(temp32max > 0)
                {
                    if(temp32 > temp32max)
                    {
                        temp32 = temp32max;
                    }
                }
            }

            return temp32;
        }
    }

    /// <summary>
    /// Holds identity data; its static fields are shared by all instances, so the device type and
    /// the known flags outlive any single IDTab object.
    /// </summary>
    public class IDTab
    {
        /// <summary>
        /// getSerialNumber uses this as its character buffer and writes only entries 0..11.
        /// </summary>
        public char[] firmwareVersion = new char[20];
        public uint fullyChVolt;
        public ushort[] reserved4 = new ushort[78];
        public static CalvaRo.bmsPowerType bmsType;
        public static CalvaRo.currentSensorType currentSensor;
        public static bool deviceKnown = false;
        public static bool serialKnown = false;

        /// <summary>
        /// Reads 6 words from index 4, low byte then high byte of each, into the first 12 chars:
        /// word 0x4241 gives 'A' then 'B'. The returned string joins all 20 chars, so the 8
        /// unwritten ones, '\0' as created, follow the serial.
        /// </summary>
        public string getSerialNumber(ushort[] rxBuffer)
        {
            uint register = 4;
            #region ugly serial numb
            for (int c = 0; c < 12; c++)//only serial numb
            {
                // Even c takes the low byte; odd c takes the high byte and then moves to the next
                // word.
                if (c % 2 != 1)
                {
                    firmwareVersion[c] = (char)(rxBuffer[register] & 0x00FF);
                }
                else
                {
                    firmwareVersion[c] = (char)((rxBuffer[register] & 0xFF00) >> 8);
                    register++;
                }
            }

            string serialNumb = "";
            serialNumb = string.Join("", firmwareVersion);
            #endregion

            return serialNumb;
        }
    }
}
#pragma warning restore 1591
