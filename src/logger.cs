/*
 * Writes timestamped lines and CSV rows to files, and keeps each file under a megabyte limit by
 * dropping its oldest line before appending. It also builds the text for the CSV data log: a
 * settings preamble, a header row and one row per sample. The header and row builders walk the
 * same check boxes of a grid in TabIndex order and test the same names, so each row's columns line
 * up with a header built from the same check box states. Both builders format numbers through one
 * shared culture object, and formSettingsString sets its decimal separator.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Threading;

namespace Battery_Insider
{
    class logger
    {
        public System.Collections.Generic.IEnumerable<System.Windows.Controls.CheckBox> collectionLogChBox;

        public bool enableLogging;
        public bool isErrorLogOn;        

        public Grid grdAllCheckBoxes;
        
        public string liveHeader = " ";
        public string firmwareVersion = " ";
        public string scadaVersion = " ";

        public string dataLogFileName = " ";
        public string statusLogFileName = " ";

        private int dataLogTimeout = 20;
        /// <summary>
        /// Size limit in megabytes. Once a file's length has reached it, writeLine and writeCsv
        /// trim the file before appending. SetMaxFileSize replaces it without checks, and a value
        /// of zero or below makes every write take the trimming path.
        /// </summary>
        private int maxLogSize = 10; //in megabytes

        public bool isNewLog = true;

        /// <summary>
        /// Writable copy of the thread culture, taken at construction. Its decimal separator
        /// becomes "." only after formSettingsString has run, so rows formatted before that use the
        /// thread culture's separator.
        /// </summary>
        private CultureInfo customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

        public logger() { }

        ~logger() { }

        /// <summary>
        /// Appends one line and returns true when it was written. The line starts with the time as
        /// year.month.day, two spaces, 24-hour time and three spaces. The file must already exist:
        /// FileInfo.Length throws FileNotFoundException for a missing file, and the catch turns
        /// that, or any IO error, into false with nothing written.
        /// </summary>
        public bool writeLine(string fileName, string datatoWrite)
        {
            FileInfo fileInfo = new FileInfo(fileName);

            try
            {
                // With the default of 10 MB the limit is 10 * 1024 * 1024 = 10485760 bytes. A
                // large size passed to SetMaxFileSize overflows int in that multiplication.
                if (fileInfo.Length < maxLogSize * 1024 * 1024)
                {
                    using (TextWriter streamFile = new StreamWriter(fileName, true))
                    {
                        streamFile.WriteLine(DateTime.Now.ToString("yyyy.MM.dd  HH:mm:ss   ") + datatoWrite);
                        return true;
                    }
                }
                else
                {
                    // At or over the limit, the first and oldest line is dropped and the file is
                    // rewritten. A full file therefore loses one line for each line appended and
                    // stays near the limit instead of being cleared.
                    string[] remainingLines = File.ReadAllLines(fileName).Skip(1).ToArray();
                    File.WriteAllLines(fileName, remainingLines);

                    using (TextWriter streamFile = new StreamWriter(fileName, true))
                    {
                        streamFile.WriteLine(DateTime.Now.ToString("yyyy.MM.dd  HH:mm:ss   ") + datatoWrite);
                        return true;
                    }
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Handles size the same way as writeLine, but writes the row without a timestamp, because
        /// rows from formLiveDataString already start with one.
        /// </summary>
        public bool writeCsv(string fileName, string datatoWrite)
        {
            FileInfo fileInfo = new FileInfo(fileName);

            try
            {
                if (fileInfo.Length < maxLogSize * 1024 * 1024)
                {
                    using (TextWriter streamFile = new StreamWriter(fileName, true))
                    {
                        streamFile.WriteLine(datatoWrite);
                        return true;
                    }
                }
                else
                {
                    string[] preambleLines = File.ReadAllLines(fileName).Take(22).ToArray();
                    string[] dataLines = File.ReadAllLines(fileName).Skip(23).ToArray();
                    string[] remainingLines = preambleLines.Concat(dataLines).ToArray();
                    File.WriteAllLines(fileName, remainingLines);

                    using (TextWriter streamFile = new StreamWriter(fileName, true))
                    {
                        streamFile.WriteLine(datatoWrite);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Replaces dataString with comma-separated lines of the form "label , value,unit", one per
        /// setting, then the two version strings and the charger type. Raw settings are scaled
        /// before formatting: fullyChVolt 4200 / 1000 gives "4.20" V, and singleCellCap 5000 / 100
        /// gives "50.00" Ah.
        /// </summary>
        public void formSettingsString(SettingsTab settings, string firmVersion, string scadaVersion,
            ref string dataString)
        {
            customCulture.NumberFormat.NumberDecimalSeparator = ".";

            dataString =
                "Settings Before Logging Started: \r\n\r\n" +
                "Fully Charged Voltage , "              + (settings.fullyChVolt / 1000.0f).ToString("0.00", customCulture) + ",V\r\n" +
                "Fully Discharged Voltage , "           + (settings.fullyDischVolt / 1000.0f).ToString("0.00", customCulture) + ",V\r\n" +
                "Charging Current , "                   + (settings.fastChCurrent / 1.0f).ToString("0.00", customCulture) + ",A\r\n" +
                "Early Balancing Threshold , "          + (settings.earlyBalanceThresh / 1000.0f).ToString("0.00", customCulture) + ",V\r\n" +
                "Charge Finished Current , "            + (settings.chargeFinCur / 1.0f).ToString("0.0", customCulture) + ",mA\r\n" +
                "Battery Capacity , "                   + (settings.singleCellCap / 100.0f).ToString("0.00", customCulture) + ",Ah\r\n" +
                "Number Of Series Cells , "             + settings.numOfCells + ",cells\r\n" +
                "Allowed Disbalance , "                 + (settings.allowDisbalance / 1.0f).ToString("0.0", customCulture) + ",mV\r\n" +
                "Over-Voltage Cutoff , "                + (settings.maxAllowedVolt / 1000.0f).ToString("0.00", customCulture) + ",V\r\n" +
                "Under-Voltage CutOff , "               + (settings.minAllowedVolt / 1000.0f).ToString("0.00", customCulture) + ",V\r\n" +
                "Overcurrent Cutoff in Discharge mode , "        + (settings.criticalDischCur / 1.0f).ToString("0.00", customCulture) + ",A\r\n" +
                "Overcurrent Cutoff in Charge Mode , " + (settings.criticalChCur / 1.0f).ToString("0.00", customCulture) + ",A\r\n" +
                "Over-Heat Cutoff , " + (settings.overHeatCutOffValue / 1.0f).ToString() + ",C\r\n\r\n" +
                "BMS Insider Version , " + scadaVersion + "\r\n" +
                "Firmware Version , " + firmVersion + "\r\n";

            try
            { 
                // Enum.GetName returns null when chargerType matches no named chargerTypes value,
                // and that case writes "unknown" instead of a name.
                if (Enum.GetName(typeof(chargerTypes), settings.chargerType ) != null)
                {
                    dataString += "Charger Type , " + Enum.GetName(typeof(chargerTypes), settings.chargerType) + "\r\n";
                    string.Format(dataString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
                else
                {
                    dataString += "Charger Type , " + "unknown" + "\r\n";
                    string.Format(dataString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                }
            }
            catch {}
        }

        /// <summary>
        /// Builds the CSV header row: "Date", then a column group for each checked box in TabIndex
        /// order, then the two balancing columns, which are always present. Cell voltage expands to
        /// maxCellNum columns; for example, 3 gives "Cell1 (V),Cell2 (V),Cell3 (V),". Unlike data
        /// rows, this row ends with a line break.
        /// </summary>
        public void formLiveDataHeader(Grid logTab, ushort maxCellNum, ref string dataString)
        {
            dataString = "Date,";

            // Ordering by TabIndex fixes the column order. formLiveDataString orders the same way,
            // so values fall under matching headers if the boxes are unchanged between the two
            // calls.
            foreach (CheckBox item in logTab.Children.OfType<CheckBox>().OrderBy(c => c.TabIndex))
            {
                if ((item.Name == "cBoxLogCellVoltage") && (item.IsChecked == true))
                    for (int i = 0; i < maxCellNum; i++)
                        dataString += "Cell" + (i + 1) + " (V),";
                if ((item.Name == "cBoxLogPackVoltage") && (item.IsChecked == true))
                    dataString += "Pack Voltage (V),";
                if ((item.Name == "cBoxLogPackCurrent") && (item.IsChecked == true))
                    dataString += "Pack Current (A),";
                if ((item.Name == "cBoxLogSOC") && (item.IsChecked == true))
                    dataString += "SOC (%),";
                if ((item.Name == "cBoxLogMinCellVolt") && (item.IsChecked == true))
                    dataString += "Min Cell Volt (V),";
                if ((item.Name == "cBoxLogMaxCellVolt") && (item.IsChecked == true))
                    dataString += "Max Cell Volt (V),";
                if ((item.Name == "cBoxLogMinPackTemp") && (item.IsChecked == true))
                    dataString += "Min Pack Temp (C),";
                if ((item.Name == "cBoxLogMaxPackTemp") && (item.IsChecked == true))
                    dataString += "Max Pack Temp (C),";
                if ((item.Name == "cBoxLogOnlineStatus") && (item.IsChecked == true))
                    dataString += "Online Status,";
            }
            dataString += "Decision Balance Cells,";
            dataString += "Real Balancing Cells,";
            dataString += "\r\n";
        }

        /// <summary>
        /// Builds one data row: the timestamp, then the checked quantities in the same order as
        /// formLiveDataHeader, then both balancing masks. No line break is added here; writeCsv's
        /// WriteLine supplies it. liveData.cellVoltages must hold at least maxCellNum entries, or
        /// indexing throws out of this method.
        /// </summary>
        public void formLiveDataString(Grid logTab, LiveDataTab liveData, ushort maxCellNum,
            ref string dataString)
        {
            dataString = DateTime.Now.ToString("yyyy.MM.dd  HH:mm:ss") + ",";

            foreach (CheckBox item in logTab.Children.OfType<CheckBox>().OrderBy(c => c.TabIndex))
            {
                if ((item.Name == "cBoxLogCellVoltage") && (item.IsChecked == true))
                {
                    // Cell voltages are divided by 10000, whereas min and max cell voltage are
                    // divided by 1000; a raw 36512 prints as "3.651".
                    for (int i = 0; i < maxCellNum; i++)
                        dataString += (liveData.cellVoltages[i] / 10000.0f).ToString("0.000", customCulture) + ",";
                }
                if ((item.Name == "cBoxLogPackVoltage") && (item.IsChecked == true))
                    dataString += (liveData.packVoltage / 1.0f).ToString("0.000", customCulture) + ",";
                if ((item.Name == "cBoxLogPackCurrent") && (item.IsChecked == true))
                    dataString += (liveData.packCurrent / 1.0f).ToString("0.000", customCulture) + ",";
                // SOC is divided by 1000000 and printed with four decimals, so a raw 500000 prints
                // as "0.5000".
                if ((item.Name == "cBoxLogSOC") && (item.IsChecked == true))
                    dataString += (liveData.SOC / 1000000.0f).ToString("0.0000", customCulture) + ",";
                if ((item.Name == "cBoxLogMinCellVolt") && (item.IsChecked == true))
                    dataString += (liveData.minCellVolt / 1000.0f).ToString("0.000", customCulture) + ",";
                if ((item.Name == "cBoxLogMaxCellVolt") && (item.IsChecked == true))
                    dataString += (liveData.maxCellVolt / 1000.0f).ToString("0.000", customCulture) + ",";
                // Temperatures are in tenths, so a raw 253 prints as "25.30".
                if ((item.Name == "cBoxLogMinPackTemp") && (item.IsChecked == true))
                    dataString += (liveData.minPackTemp / 10.0f).ToString("0.00", customCulture) + ",";
                if ((item.Name == "cBoxLogMaxPackTemp") && (item.IsChecked == true))
                    dataString += (liveData.maxPackTemp / 10.0f).ToString("0.00", customCulture) + ",";
                if ((item.Name == "cBoxLogOnlineStatus") && (item.IsChecked == true))
                {
                    try
                    {
                        if (Enum.GetName(typeof(BMSOnline), liveData.BMSOnlineStatus) != null)
                        {
                            dataString += Enum.GetName(typeof(BMSOnline), liveData.BMSOnlineStatus) + ",";
                        }
                        else
                        {
                            dataString += "Unknown" + ",";
                        }
                    }
                    catch { }
                }
            }
            // Each balancing mask is written in binary and left-padded with zeros to 16 digits;
            // for example, 5 becomes "0000000000000101". PadLeft never truncates, so a value
            // needing more bits keeps all its digits.
            dataString += Convert.ToString(liveData.BalancingBits, 2).PadLeft(16, '0');
            dataString += ",";
            dataString += Convert.ToString(liveData.RealBalancingBits, 2).PadLeft(16, '0');
        }

        public void SetMaxFileSize(int size)
        {
            maxLogSize = size;
        }

        public void SetDataLogTimeout(int timeout)
        {
            dataLogTimeout = timeout;
        }

        public void SetDataLogFileName(string fileName)
        {
            dataLogFileName = fileName;
        }

        public void SetStatusLogFileName(string fileName)
        {
            statusLogFileName = fileName;
        }

        public string GetDataLogFileName()
        {
            return dataLogFileName;
        }

        public string GetStatusLogFileName()
        {
            return statusLogFileName;
        }

        public int getDataLogTimeout()
        {
            return dataLogTimeout;
        }

        /// <summary>
        /// The bool returned by writeCsv is dropped, so a failed write is not reported to the
        /// caller.
        /// </summary>
        public void WriteDataLog(string data)
        {
            writeCsv(dataLogFileName, data);
        }
    }
}
