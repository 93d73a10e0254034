/*
 * Runs the main window's button, file and tab actions for a BMS connection. It uploads edited
 * settings over Modbus, sends a firmware file to a bootloader task, loads and saves settings as
 * "label: value" text lines, and fills the live data, records and events views. To upload
 * settings, the code sets needInterface, waits for interfaceCanBeUsed and then holds
 * _interfaceLocker; it gives the port back by clearing the flag and pulsing that lock.
 * SettingsFields, built by prepareSettingsData, maps each control name to its register, scale,
 * decimals and file label. File lines are matched back to controls through that label. When an
 * action fails, the Modbus loop task is started again, but only if it has completed.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Management;
using System.Windows.Threading;
using System.Linq;
using Battery_Insider;
using CalvaRo;
using System.Windows.Input;

namespace Battery_Insider
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Writes pending settings to the BMS only when the port is open and settings are not
        /// read-only. On success it locks the settings grids and resets the read and warning flags.
        /// It runs on the calling thread, so the untimed wait and the sleeps below hold that
        /// thread.
        /// </summary>
        private void btnUploadSettingsClick(System.Object sender, EventArgs e)
        {
            if ((bmsInterface.IsOpen))
            {
                try
                {
                    needInterface = true;
                    // needInterface is set before the wait so that whoever owns the interface can
                    // see the request and raise interfaceCanBeUsed. The wait has no timeout, so
                    // the handler stays here until that signal comes.
                    interfaceCanBeUsed.WaitOne(); //wait for interface

                    // Holding _interfaceLocker keeps other users of the lock away from the port
                    // for the whole write, up to the pulse at the end of the block.
                    lock (_interfaceLocker)
                    {
                        if (!isSettingsReadOnly)
                        {
                            Thread.Sleep(100);//wait for possible data transmissions to finish
                            bool result = false;
                            int j = 0;

                            // fillSmartModbusTransmitBuf13 packs values from ActiveSettingsFields
                            // into TxBuffer and reports a count through j. That count is cast to a
                            // byte and passed to the write as its length.
                            fillSmartModbusTransmitBuf13(3, ref TxBuffer, ActiveSettingsFields, ref j);
                            // A j of zero means nothing was packed. No frame is sent, and the
                            // upload counts as a success, so the UI resets just as it does after a
                            // real write.
                            if(j != 0)
                            {
                                result = modbusDriver.SendFc11_13(CommonConstants.MODBUS_SLAVE_ADDR, 13, (byte)j, TxBuffer, ref writeStatus);
                                // Another 100 ms pause follows a sent frame before the lock is
                                // left.
                                Thread.Sleep(100);
                            }
                            else
                            {
                                result = true;
                            }
                           
                            if (result)
                            {
                                // no errors writing settings
                                grdCellSettings.IsEnabled = false;
                                grdSafetySettings.IsEnabled = false;
                                grdPeriphSettings.IsEnabled = false;
                                // While firstSettingsRead is false, the load and save handlers
                                // refuse to run, so file operations wait until settings have been
                                // read again.
                                firstSettingsRead = false;

                                MarkToUpdateSettingsMinMax();
                                dehighlightFields();

                                gotSettings = false;

                                // The three warned flags are reset so that each of those warnings
                                // can be raised once more for the newly uploaded settings.
                                temperatureSensorTypeWarned = false;
                                chargerSwitchTypeWarned = false;
                                chargerDetectPinWarned = false;

                                regLoadSTTBS = false;
                                regChargerSTTBS = false;

                                liveDataWindow.ResetSocUpdateStatus();

                                //show that model was uploaded to BMS
                                lblConfigurationStatus.Content = "Status: Configuration uploaded to BMS";
                            }
                            else
                            {
                                MessageBox.Show("Something went wrong with data transmission", "Warning");
                            }

                            // isTaskRunning is set on both outcomes of the write, so the loop flag
                            // stays on whether or not the upload worked.
                            isTaskRunning = true;
                        }
                        else
                        {
                            // In read-only mode nothing is written. The port and loop flags are
                            // restored, and the Modbus task is started again if it has completed.
                            // One message covers both a communication fault and read-only mode.
                            isTaskRunning = true;
                            isPortOpen = true;
                            if ((ModbusTask.IsCompleted))
                            {
                                ModbusTask = Task.Factory.StartNew(() => { ModbusCommunication(); });
                            }
                            MessageBox.Show("Something wrong with communication or Read-Only mode is activated !", "Warning");
                        }

                        // The flag is cleared and the lock is pulsed while the lock is still held,
                        // because Monitor.Pulse must be called by the lock's owner.
                        needInterface = false; //interface is free again
                        Monitor.Pulse(_interfaceLocker); //release lock for waiting threads
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show("Something went wrong, please check connection! " + error.Message.ToString(), "Warning!");
                    isTaskRunning = true;
                    // The port is handed back as on the normal path, so a polling loop waiting
                    // on _interfaceLocker goes on.
                    needInterface = false;
                    lock (_interfaceLocker)
                    {
                        Monitor.Pulse(_interfaceLocker);
                    }
                    // The task is started again only if it has completed, so a loop that is still
                    // running is not started a second time here.
                    if ((ModbusTask.IsCompleted))
                    {
                        ModbusTask = Task.Factory.StartNew(() => { ModbusCommunication(); });
                    }
                }
            }
            else
            {
                MessageBox.Show("Communication must be valid for uploading settings!", "Warning...");
            }

            // These two flags are cleared on every path through the handler, including when the
            // port was closed.
            settingsFetchFromBmsStoped = false;
            isChartAxisSetDone = false;

            // The final 150 ms pause also runs on every path.
            Thread.Sleep(150);
        }
        /// <summary>
        /// Gives the settings controls back their normal look. Text boxes get a white background,
        /// and combo boxes lose any local Background so that their style value applies again. Only
        /// the text boxes GetTabTextBoxes returns for the cell settings grid and the direct
        /// children of the other named grids are covered.
        /// </summary>
        private void dehighlightFields()
        {
            
            try
            {   // dehightlight foreign textboxes
                // The cell settings grid goes through GetTabTextBoxes; the other grids are scanned
                // only through their Children collection.
                foreach (TextBox tb in GetTabTextBoxes(grdCellSettings))
                {
                    tb.Background = Brushes.White;
                }

                foreach (TextBox tb in grdCriticalEvents.Children.OfType<TextBox>())
                {
                    tb.Background = Brushes.White;
                }
                foreach (TextBox tb in grdPowerReduct0.Children.OfType<TextBox>())
                {
                    tb.Background = Brushes.White;
                }
                foreach (TextBox tb in grdPowerReduct1.Children.OfType<TextBox>())
                {
                    tb.Background = Brushes.White;
                }
                foreach (TextBox tb in grdDisplay0.Children.OfType<TextBox>())
                {
                    tb.Background = Brushes.White;
                }

                // dehightlight combobox
                foreach (ComboBox cb in grdMode.Children.OfType<ComboBox>())
                {
                    // ClearValue removes the local value instead of setting a colour, so the box
                    // returns to whatever background its style or theme supplies.
                    cb.ClearValue(ComboBox.BackgroundProperty);
                }
                foreach (ComboBox cb in grdLoad0.Children.OfType<ComboBox>())
                {
                    cb.ClearValue(ComboBox.BackgroundProperty);
                }
                foreach (ComboBox cb in grdCharger0.Children.OfType<ComboBox>())
                {
                    cb.ClearValue(ComboBox.BackgroundProperty);
                }
                foreach (ComboBox cb in grdDisplay0.Children.OfType<ComboBox>())
                {
                    cb.ClearValue(ComboBox.BackgroundProperty);
                }
                foreach (ComboBox cb in grdTemperature0.Children.OfType<ComboBox>())
                {
                    cb.ClearValue(ComboBox.BackgroundProperty);
                }              
            }
            catch (Exception error)
            {
                // The message is kept in a local and is not shown. Once something fails, the
                // controls not yet reached keep their highlight.
                string message = error.Message;
            }

        }
        
        /// <summary>
        /// Lets the user pick a firmware file, splits it into chunks and runs BootloaderCom on a
        /// new task with the chunks and the size of the last one. If the dialog is cancelled or a
        /// step throws, the port and loop flags are restored and the Modbus task is started again
        /// if it has completed.
        /// </summary>
        private void btnUpdateFirmware_Click(System.Object sender, EventArgs e)
        {

            openFirmwareDialog.Filter = "BMS files (*.bms)|*.bms|All files (*.*)|*.*";

            int packetCount = 0;
            int lastPacketSize = 0;

            needUpdateFirmwareLabel = true;

            if (bmsInterface.IsOpen)
            {
                try
                {
                    byte[][] choppedFile = new byte[MAX_CHUNK_COUNT][];
                    for (int i = 0; i < choppedFile.Length; i++)
                    {
                        choppedFile[i] = new byte[MAX_CHUNK_SIZE];
                    }

                    if (openFirmwareDialog.ShowDialog() == true)
                    {
                        // Open document  
                        string path = openFirmwareDialog.FileName;

                        // getFileInChunks reports the number of filled chunks through packetCount
                        // and the size of the last one through lastPacketSize. Resize then cuts
                        // the array to packetCount; with 3 filled chunks, only entries 0 to 2
                        // remain.
                        choppedFile = getFileInChunks(path, MAX_CHUNK_SIZE, MAX_CHUNK_COUNT, ref packetCount, ref lastPacketSize);
                        System.Array.Resize(ref choppedFile, packetCount);
                        // A file that could not be read gives no chunks, and no update is started.
                        if (packetCount == 0)
                            return;

                        // A previous bootloader task is stopped by setting bootloaderFinished and
                        // is waited for with no timeout. The flag is cleared before a new task is
                        // started with the new chunks.
                        if (BootloaderTask != null)
                        {
                            bootloaderFinished = true;
                            BootloaderTask.Wait();
                            bootloaderFinished = false;
                            BootloaderTask = Task.Factory.StartNew(() => { BootloaderCom(choppedFile, lastPacketSize); });
                        }

                        // When ask is set, this branch clears it and starts a task, so one set of
                        // ask leads to one start here.
                        if (ask)
                        {
                            ask = false;
                            BootloaderTask = Task.Factory.StartNew(() => { BootloaderCom(choppedFile, lastPacketSize); });
                            needUpdateFirmwareLabel = true;
                        }
                    }
                    else
                    {

                        // A cancelled dialog starts no update. It restores the flags the
                        // communication loop uses and starts the Modbus task again if it has
                        // completed.
                        isPortOpen = true;
                        isTaskRunning = true;

                        needUpdateFirmwareLabel = true;
                        if ((ModbusTask.IsCompleted))
                        {
                            ModbusTask = Task.Factory.StartNew(() => { ModbusCommunication(); });
                        }
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show("Something went wrong, please check connection! " + error.Message.ToString(), "Warning!");
                    isPortOpen = true;
                    isTaskRunning = true;

                    needUpdateFirmwareLabel = true;
                    if ((ModbusTask.IsCompleted))
                    {
                        ModbusTask = Task.Factory.StartNew(() => { ModbusCommunication(); });
                    }
                }

                // Cleared whether or not an update started, but only when the port was open.
                settingsFetchFromBmsStoped = false;
            }
            else
            {
                MessageBox.Show("Communication must be valid for updating firmware !", "Warning...");
            }
        }
        /// <summary>
        /// Attached to the last event label only while its text is shortened. A click opens tab 1
        /// of tConMainNew, which the selection handler maps to the events block. Handled stops the
        /// click from going any further.
        /// </summary>
        private void LastEventClick(object sender, MouseButtonEventArgs e)
        {
            tConMainNew.SelectedIndex = 1;
            e.Handled = true;
        }
        /// <summary>
        /// Both label handlers open the data log tab; they differ only in the event they are wired
        /// to.
        /// </summary>
        private void lblScadaName_Click(object sender, MouseButtonEventArgs e)
        {
            tConMainTabs.SelectedItem = tPageDataLog;
        }
        private void lblLogging_Click(object sender, EventArgs e)
        {
            tConMainTabs.SelectedItem = tPageDataLog;
        }
        /// <summary>
        /// Tells the communication loop which block to poll: 0 live data, 1 events, 2 records and
        /// 3 for each of the three settings pages.
        /// </summary>
        private void tConMainNew_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Combo boxes inside the pages raise SelectionChanged too; only the tab control's own
            // change counts.
            if (e.OriginalSource != tConMainNew)
                return;
            // Indexes above 3 are clamped, so tab 5 gives min(5, 3) = 3 and polls the same
            // settings block as tab 3.
            MainTabInfo.mainTabIndex = (ushort)Math.Min(tConMainNew.SelectedIndex, 3);
        }

        /// <summary>
        /// Stops the bootloader and communication loops, the timers and logging, and closes the
        /// port. The loops are waited for only a short while, since they may be waiting on this
        /// thread's Dispatcher.
        /// </summary>
        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bootloaderFinished = true;
            if (BootloaderTask != null)
                Task.WaitAny(new Task[] { BootloaderTask }, 2000);
            isTaskRunning = false;
            dTimerDateTime.Stop();
            BlinkTimer.Stop();
            dGUITimer.Stop();
            DataLog.enableLogging = false;
            StatusLog.enableLogging = false;
            // WaitAny returns -1 if the task has not finished within 2000 ms. The port is closed
            // either way.
            Task.WaitAny(new Task[] { ModbusTask }, 2000);
            bmsInterface.Close();
        }

        /// <summary>
        /// Only raises needRestartBMS; nothing is sent from this handler.
        /// </summary>
        private void btnResetBMS_Click(object sender, EventArgs e)
        {

            needRestartBMS = true;
        }

        /// <summary>
        /// Does a linear search of SettingsFields for the entry whose file label equals header
        /// exactly, case-sensitive. With no match it returns a default pair with a null key and
        /// null value, which processConfigLine detects by comparing against a new default pair.
        /// </summary>
        private KeyValuePair<string, RegisterQuattro> getElementByHeader(string header)
        {
            foreach (KeyValuePair<string, RegisterQuattro> register in SettingsFields)
            {
                if (register.Value.registerText.Equals(header))
                {
                    return register;
                }
            }
            return new KeyValuePair<string, RegisterQuattro>();
        }

        /// <summary>
        /// Reformats number text to the decimals set for the control. A precision of 2 builds "F2",
        /// so "3.6" becomes "3.60" in a culture that uses a point. A name that is not in
        /// SettingsFields gets an empty format, which acts as the general format. Double.Parse uses
        /// the current culture and throws on text that is not a number.
        /// </summary>
        private string FixParameterTextNumberFormat(string textboxName, string parameter)
        {
            string numFormat = "";
            if (SettingsFields.ContainsKey(textboxName))
            {
                numFormat = "F" + SettingsFields[textboxName].registerTBTnumberPrecision;
            }
            Double val = Double.Parse(parameter);
            return val.ToString(numFormat);
        }



        /// <summary>
        /// Applies one saved line of the form "label: value". For example, "Battery Capacity: 100"
        /// splits into "Battery Capacity" and " 100". The label finds the txtBattCapacity entry,
        /// and precision 1 turns the value into "100.0". Lines with no colon or an empty value are
        /// skipped. So are unknown labels and names that gridLiveData.FindName does not resolve.
        /// </summary>
        private void processConfigLine(string line)
        {
            // Only the text between the first and second colon is used as the value, so a value
            // holding a colon loses everything after it.
            string[] keys = line.Split(':');
            const int valueSplitIndex = 1;

            if ((keys.Count() > 1)
                && (!string.IsNullOrEmpty(keys[valueSplitIndex].Trim())))
            {
                KeyValuePair<string, RegisterQuattro> settingsEntry = getElementByHeader(keys[0]);

                if (!settingsEntry.Equals(new KeyValuePair<string, RegisterQuattro>()))
                {
                    Object parameter = gridLiveData.FindName(settingsEntry.Key);
                    if (parameter != null)
                    {
                        if (parameter is TextBox)
                        {
                            string settingValue = FixParameterTextNumberFormat(((TextBox)parameter).Name, keys[valueSplitIndex].Trim());
                            // The text is replaced only when the formatted value differs.
                            // Unchanged settings therefore neither set settingsChanged nor run
                            // SettingstextBoxLeave, which is called with a null event argument.
                            if (!((TextBox)parameter).Text.Trim().Equals(settingValue, StringComparison.Ordinal))
                            {
                                ((TextBox)parameter).Text = settingValue;
                                settingsChanged = true;
                                SettingstextBoxLeave(parameter, null);
                            }

                        }
                        else if (parameter is ComboBox)
                        {
                            // Boxes set up by AddSettingsComboBox have this dictionary type as
                            // their ItemsSource, so the cast holds for them.
                            ObservableDisableableDictionary comboBoxItemsSource = (ObservableDisableableDictionary)((ComboBox)parameter).ItemsSource;
                            string selectedItemKey = keys[valueSplitIndex].Trim();
                            // The click handler is called first, with a null argument, so the box
                            // is filled before oldPeripheralsComboBoxValue is compared with the
                            // file value.
                            PeripheralsComboBoxClick(parameter, null);//Fill if needed
                            
                            if (!oldPeripheralsComboBoxValue.Equals(selectedItemKey, StringComparison.Ordinal))
                            {
                                // A key that matches no item yields the default pair, which
                                // Items.Contains does not find, so an unknown value leaves the
                                // selection unchanged.
                                var selectedItemObject = comboBoxItemsSource.SingleOrDefault(p => p.Key == selectedItemKey);
                                if (((ComboBox)parameter).Items.Contains(selectedItemObject))
                                {
                                    ((ComboBox)parameter).SelectedItem = selectedItemObject;
                                    // UpdateCombobox is told that the value came from a file load
                                    // and not from the user.
                                    UpdateCombobox(ComboBoxState_e.ValueSetByFileLoad, (ComboBox)parameter);
                                }
                            }
                        }

                    }
                }
            }
        }
     



        /// <summary>
        /// Runs only once firstSettingsRead is set; otherwise it shows a message. A cancelled
        /// dialog shows the failure message and returns before reportIOMultipleUsage. A load that
        /// fails part way still reaches that call.
        /// </summary>
        private void btnLoadSettingsClick(System.Object sender, RoutedEventArgs e)
        {
         
           
            if ((firstSettingsRead))
            {
                string path;
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
                {
                    FileName = "Configuration",
                    DefaultExt = ".ecf",
                    Filter = "Configuration Files (.ecf)|*.ecf"
                };
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    path = dlg.FileName;
                }
                else
                {
                    MessageBox.Show("Battery Insider was unable to load configuration");
                    return;
                }

                try
                {
                    // The second argument turns off byte order mark detection, so the file is read
                    // as UTF-8, the same default encoding the save handler's StreamWriter uses.
                    using (TextReader reader = new StreamReader(path, false))
                    {
                        // Lines are applied one at a time. An exception, such as a value that is
                        // not a number, stops the loading at that line. Lines already applied are
                        // kept, the user is told, and the status does not report a load.
                        while (reader.Peek() >= 0)
                        {
                            processConfigLine(reader.ReadLine());
                        }
                    }
                    lblConfigurationStatus.Content = "Status: Configuration loaded from file";
                }
                catch (Exception exception)
                {
                    Console.WriteLine("The process failed: {0}", exception.ToString());
                    MessageBox.Show("Battery Insider was unable to load configuration: " + exception.Message);
                }

                reportIOMultipleUsage();
            }
            else
            {
                MessageBox.Show("BMS should be connected to edit, load and save settings to file");
            }
        }

        /// <summary>
        /// Writes one "label: value" line per visible text box or combo box in SettingsFields
        /// order. Text boxes write their trimmed text and combo boxes the key of the selected item.
        /// Check box entries match neither branch and are not written, and entries with an empty
        /// label are skipped.
        /// </summary>
        private void btnSaveSettingsClick(System.Object sender, RoutedEventArgs e)
        {
            if ((firstSettingsRead))
            {
                string path;
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = "Configuration",
                    DefaultExt = ".ecf",
                    Filter = "Configuration Files (.ecf)|*.ecf"
                };
                bool? result = dlg.ShowDialog();
                if (result == true)
                {
                    path = dlg.FileName;
                }
                else
                {
                    MessageBox.Show("Battery Insider was unable to save configuration");
                    return;
                }

                try
                {
                    // Passing false for append means an existing file is overwritten from the
                    // start.
                    using (TextWriter tw = new StreamWriter(path, false))
                    {


                        foreach (KeyValuePair<string, RegisterQuattro> reg in SettingsFields)
                        {
                            Object parameterObject = gridLiveData.FindName(reg.Key);
                            if (parameterObject != null)
                            {
                                if (parameterObject is TextBox)
                                {
                                    // Only Visibility.Hidden is skipped; a Collapsed control is
                                    // still saved.
                                    if (((TextBox)parameterObject).Visibility == Visibility.Hidden)
                                    {
                                        continue;
                                    }
                                    // A text box still showing "-" stops the save and names the
                                    // setting. Lines written before it stay in the file, because
                                    // the writer is disposed on return, and the status label is
                                    // not changed.
                                    if (!((TextBox)parameterObject).Text.Equals("-"))
                                    {
                                        if (reg.Value.registerText != "")
                                        {
                                            tw.WriteLine(reg.Value.registerText + ": " + ((TextBox)parameterObject).Text.Trim(' '));
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Please set: \"" + reg.Value.registerText + "\"");
                                        return;
                                    }
                                }


                                else if (parameterObject is ComboBox)
                                {
                                    if (((ComboBox)parameterObject).Visibility == Visibility.Hidden)
                                    {
                                        continue;
                                    }

                                    // A combo box whose selected key is "-" is left out silently,
                                    // unlike a text box showing "-".
                                    if (!((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)((ComboBox)parameterObject).SelectedItem).Key.Equals("-"))
                                    {
                                        if (reg.Value.registerText != "")
                                        {
                                            tw.WriteLine(reg.Value.registerText + ": " + ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)((ComboBox)parameterObject).SelectedItem).Key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    lblConfigurationStatus.Content = "Status: Configuration saved to file";
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Battery Insider was unable to save configuration: " + exception.Message);
                }
            }
            else
            {
                MessageBox.Show("BMS should be connected to edit, load and save settings to file");
            }
        }

        /// <summary>
        /// Puts the reduction and temperature cutoff text boxes into slots 0, 1, 3, 4, 8 and 9 of
        /// txtBox. The other slots and the check box and combo box arrays are left as passed.
        /// txtBox needs at least ten elements or the call throws.
        /// </summary>
        public void LoadUnusedControls(TextBox[] txtBox, CheckBox[] chBox, ComboBox[] cBox)
        {
            txtBox[0] = txtLowVoltRed;
            txtBox[1] = txtHighTempRed;
            txtBox[3] = txtReducedCharTemp;
            txtBox[4] = txtRedCharCur;
            txtBox[8] = txtLowTempCutOff;
            txtBox[9] = txtOverHeatCutOff;
        }
        private void prepareTableRecords()
        {
            // Rows 0 to 12 are read by index in fillRecordsWindow, so a row added or moved here
            // must be moved there as well.
            dgvRecords.Rows.Add(new object[] { "Statistics Last Cleared on" });
            dgvRecords.Rows.Add(new object[] { "Maximal Discharge Current" });
            dgvRecords.Rows.Add(new object[] { "Maximal Charge Current " });
            dgvRecords.Rows.Add(new object[] { "Maximal Cell Voltage Difference" });
            dgvRecords.Rows.Add(new object[] { "Under-Voltage Protection Count" });
            dgvRecords.Rows.Add(new object[] { "Over-Voltage Protection Count" });
            dgvRecords.Rows.Add(new object[] { "Discharge Over-Current Protection Count" });
            dgvRecords.Rows.Add(new object[] { "Charge Over-Curent Protection Count" });
            dgvRecords.Rows.Add(new object[] { "Overheat Protection Count" });
            dgvRecords.Rows.Add(new object[] { "Charging Count" });
            dgvRecords.Rows.Add(new object[] { "Full charge count" });
            dgvRecords.Rows.Add(new object[] { "Min Pack Temperature" });
            dgvRecords.Rows.Add(new object[] { "Max Pack Temperature" });

            //don't allow columns to be sorted
            foreach (System.Windows.Forms.DataGridViewColumn col in dgvRecords.Columns)
                col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;

        }
        /// <summary>
        /// Creates MAX_EVENTS_WINDOW placeholder rows with the EMPTY image and blank text.
        /// addNewEvents later pushes them down by inserting new rows at the top. Exceptions are
        /// caught and dropped.
        /// </summary>
        private void prepareTableEvents()
        {
            try
            {
                for (int i = 0; i < MAX_EVENTS_WINDOW; i++)
                {
                    dgvEvents.Rows.Add();

                    dgvEvents[0, i].Value = Properties.Resources.EMPTY;
                    dgvEvents[1, i].Value = "";
                    dgvEvents[2, i].Value = "";
                    dgvEvents[3, i].Value = "";
                }
                foreach (System.Windows.Forms.DataGridViewColumn col in dgvEvents.Columns)
                    col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }

        /// <summary>
        /// Describes every settings control: where its value sits in the settings block (read at
        /// 300, written to 300 + startRegister), its scale and decimals, and the label used in
        /// configuration files and pin messages. Each combo box gets its items, coded by the
        /// register value, and starts with the first one selected. The order is the order of the
        /// saved file, so the distance unit comes before the pulses per unit converted with it.
        /// </summary>
        private void prepareSettingsData()
        {
            // Each Add takes the control name, start register, a count, a scale, the file label
            // and the decimals. For example, Fully Charged Voltage uses register 0, a scale of
            // 1000 and 2 decimals.
            SettingsFields = new QuattroDictionary();
            // No combo box packs its value into part of a register, so no bit fields are listed.
            ZeroSettingsFields = new TripleDictionary();
            Style itemStyle = new Style(typeof(ComboBoxItem));
            // One shared style binds each item container's IsEnabled to the Value.IsEnabled of its
            // pair, so clearing that property on an item greys out that item in whichever box
            // holds it.
            itemStyle.Setters.Add(new Setter(IsEnabledProperty, new System.Windows.Data.Binding("Value.IsEnabled")));

            // Cell settings
            SettingsFields.Add(txtFullCharVolt.Name, 0, 1, 1000, "Fully Charged Voltage", 2);
            SettingsFields.Add(txtFullDischVolt.Name, 1, 1, 1000, "Fully Discharged Voltage", 2);
            SettingsFields.Add(txtFastChargingCur.Name, 2, 1, 1, "Charging Current", 0);
            SettingsFields.Add(txtEarlyBalanThresh.Name, 3, 1, 1000, "Early Balancing Threshold", 2);
            SettingsFields.Add(txtChargeFinCur.Name, 4, 1, 1000, "Charge Finished Current", 2);
            SettingsFields.Add(txtBattCapacity.Name, 6, 1, 100, "Battery Capacity", 1);
            SettingsFields.Add(txtNumSeriesCells.Name, 7, 1, 1, "Number Of Series Cells", 0);
            SettingsFields.Add(txtAllowDisbalace.Name, 8, 1, 1, "Allowed Disbalance", 0);
            SettingsFields.Add(txtNewSOC.Name, 28, 1, 500, "New SOC", 0);

            // Safety settings
            SettingsFields.Add(txtOverVoltCutOff.Name, 15, 1, 1000, "Over-Voltage Cutoff", 2);
            SettingsFields.Add(txtUnderVoltCutOff.Name, 16, 1, 1000, "Under-Voltage CutOff", 2);
            SettingsFields.Add(txtDischOverCurCutOff.Name, 17, 1, 1, "Overcurrent Cutoff in Discharge mode", 0);
            SettingsFields.Add(txtCharOverCurCutOff.Name, 18, 1, 1, "Overcurrent Cutoff in Charge Mode", 0);
            SettingsFields.Add(txtOverHeatCutOff.Name, 19, 1, 1, "Over-Heat Cutoff", 0);
            SettingsFields.Add(txtLowTempCutOff.Name, 20, 1, 1, "Low Temperature Cutoff", 0);
            SettingsFields.Add(txtAutoRecovery.Name, 32, 1, 1, "Automatic Recovery", 0);
            SettingsFields.Add(txtLowVoltRed.Name, 21, 1, 1000, "Low Voltage Reduction", 2);
            SettingsFields.Add(txtHighTempRed.Name, 22, 1, 1, "High Temperature Reduction", 0);
            SettingsFields.Add(txtReducedCharTemp.Name, 24, 1, 1, "Reduced Charging Temperature", 0);
            SettingsFields.Add(txtRedCharCur.Name, 25, 1, 1, "Reduced Charging Current", 0);
            // The reduction switches are bits of the protection status register.
            SettingsFields.Add(chBoxLowVoltRed.Name, 29, 1, 1, "Low Voltage Reduction Enabled");
            SettingsFields.Add(chBoxHighTempRed.Name, 29, 1, 1, "High Temperature Reduction Enabled");
            SettingsFields.Add(chBoxReducedCharTemp.Name, 29, 1, 1, "Reduced Charging Temperature Enabled");

            // Peripheral settings. Pins are coded as BMS_IO, 0 meaning no pin (the internal FET or
            // disabled); bit 7 marks the active high form of an AIHO pin.
            AddSettingsComboBox(cbMode, 40, "Port Mode", itemStyle, new Dictionary<string, int>
                { { "Single Port", 0 }, { "Dual Port", 1 }, { "Constant power", 2 } });
            // The active high codes are the active low pin codes with bit 7 set: AIHO1 is 5, so
            // its active high form is 0x80 + 5 = 0x85 (133).
            AddSettingsComboBox(cbSinglePortST, 41, "Single Port Switch Type", itemStyle, new Dictionary<string, int>
                { { "Internal FET", 0 }, { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 },
                  { "AIHO1 Active Low", 5 }, { "AIHO2 Active Low", 6 }, { "AIHO1 Active High", 0x85 }, { "AIHO2 Active High", 0x86 } });
            AddSettingsComboBox(cbLoadSwitchType, 31, "Load Switch Type", itemStyle, new Dictionary<string, int>
                { { "FET", 0 }, { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 },
                  { "AIHO1 Active Low", 5 }, { "AIHO2 Active Low", 6 }, { "AIHO1 Active High", 0x85 }, { "AIHO2 Active High", 0x86 } });
            // This list has no 0 entry, so, with SelectedIndex 0, the box starts on AIDO1 and not
            // on a disabled state.
            AddSettingsComboBox(cbLoadWakeup, 34, "Load Wake-up Pin", itemStyle, new Dictionary<string, int>
                { { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 }, { "AIHO1", 5 }, { "AIHO2", 6 } });
            AddSettingsComboBox(cbLoadPrecharge, 37, "Precharge Pin", itemStyle, new Dictionary<string, int>
                { { "Disabled", 0 }, { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 },
                  { "AIHO1 Active Low", 5 }, { "AIHO2 Active Low", 6 }, { "AIHO1 Active High", 0x85 }, { "AIHO2 Active High", 0x86 },
                  { "Discharge FET", 7 } });
            // Durations are stored in milliseconds; "0.5 s." is written as 500.
            AddSettingsComboBox(cbLoadPrechargeDuration, 38, "Precharge Duration", itemStyle, new Dictionary<string, int>
                { { "0.5 s.", 500 }, { "1 s.", 1000 }, { "2 s.", 2000 }, { "5 s.", 5000 } });
            AddSettingsComboBox(cbChargerTypes, 30, "Charger Type", itemStyle, new Dictionary<string, int>
                { { "Variable", (int)chargerTypes.Variable }, { "Generic CC/CV", (int)chargerTypes.Generic_CC_CV }, { "CAN", (int)chargerTypes.CAN } });
            AddSettingsComboBox(cbChargerDetection, 35, "Charger Detection Pin", itemStyle, new Dictionary<string, int>
                { { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 }, { "AIHO1", 5 }, { "AIHO2", 6 } });
            AddSettingsComboBox(cbChargerSwitchType, 33, "Charger Switch Type", itemStyle, new Dictionary<string, int>
                { { "Charge FET", 0 }, { "AIDO1", 1 }, { "AIDO2", 2 }, { "DIDO1", 3 }, { "DIDO2", 4 },
                  { "AIHO1 Active Low", 5 }, { "AIHO2 Active Low", 6 }, { "AIHO1 Active High", 0x85 }, { "AIHO2 Active High", 0x86 } });
            AddSettingsComboBox(cbDisplaySpeedSensorInput, 36, "Speed Sensor Input", itemStyle, new Dictionary<string, int>
                { { "DIDO1", 3 }, { "DIDO2", 4 } });
            AddSettingsComboBox(cbDisplayDistanceUnit, 14, "Distance Unit", itemStyle, new Dictionary<string, int>
                { { "Kilometers", 0 }, { "Miles", 1 }, { "Meters", 2 }, { "Feet", 3 }, { "Yards", 4 } });
            SettingsFields.Add(txtDisplayPulsesPerUnit.Name, 12, 2, 1, "Pulses Per Unit", 0);
            AddSettingsComboBox(cbDisplayProtocol, 43, "Display Protocol", itemStyle, new Dictionary<string, int>
                { { "CA V3", 0 }, { "ASCII", 1 }, { "SOC-BAR", 2 } });
            AddSettingsComboBox(cbDisplayBroadcast, 42, "Broadcast Interval", itemStyle, new Dictionary<string, int>
                { { "0.1 s.", 100 }, { "0.2 s.", 200 }, { "0.5 s.", 500 }, { "1 s.", 1000 }, { "2 s.", 2000 }, { "5 s.", 5000 } });
            AddSettingsComboBox(cbTemperatureSensorType, 39, "Temperature Sensor Type", itemStyle, new Dictionary<string, int>
                { { "LM35", 0 }, { "TMP36", 1 } });

            // The text boxes have no label beside them, so each names its setting in its tooltip.
            foreach (KeyValuePair<string, RegisterQuattro> register in SettingsFields)
            {
                // The as-cast gives null for combo boxes and check boxes, so only text boxes
                // receive a tooltip.
                TextBox textBox = gridLiveData.FindName(register.Key) as TextBox;
                if (textBox != null)
                    textBox.ToolTip = register.Value.registerText;
            }
        }

        /// <summary>
        /// One item list serves as both the box's ItemsSource and its SettingsFields entry, so the
        /// pin rules grey an item out by clearing its IsEnabled.
        /// </summary>
        private void AddSettingsComboBox(ComboBox box, int startRegister, string text, Style itemStyle, Dictionary<string, int> items)
        {
            ObservableDisableableDictionary comboBoxItems = new ObservableDisableableDictionary();
            foreach (KeyValuePair<string, int> item in items)
            {
                comboBoxItems.Add(item.Key, new CalvaRo.ZALVATIAComboBoxItem(item.Value, true));
            }
            box.ItemsSource = comboBoxItems;
            box.DisplayMemberPath = "Key";
            box.ItemContainerStyle = itemStyle;
            // The box starts on its first listed item, so a box shows a value before any settings
            // are read.
            box.SelectedIndex = 0;
            // The entry starts with state ValueNotSet, a scale of 1 and 0 decimals. It holds the
            // same comboBoxItems object that became ItemsSource.
            SettingsFields.Add(box.Name, startRegister, 1, 1, text, 0, ComboBoxState_e.ValueNotSet, comboBoxItems);
        }

        /// <summary>
        /// Turns one LiveDataTab into label text, current bars and cell chart values. Cell minimum
        /// and maximum are in mV, so 3650 shows as "3.65 V". Temperatures are in tenths of a
        /// degree, so 253 shows as "25.3 °C". SOC is divided by 1,000,000, so 87,400,000 shows as
        /// "87 %".
        /// </summary>
        public void fillLiveDataWindow(LiveDataTab liveData, ushort minCellNum, ushort maxCellNum)
        {
            ushort actualNumOfCells = 0;
            float temp = 0;
            cellBuffer = new float[16];

            //battery voltage
            temp = (float)liveData.minCellVolt / 1000.0f;
            lblMinVoltage.Content = temp.ToString("0.00") + " V";
            temp = (float)liveData.maxCellVolt / 1000.0f;
            lblMaxVoltage.Content = temp.ToString("0.00") + " V"; ;
            lblPackVoltage.Content = liveData.packVoltage.ToString("0.00") + " V";
            lblPackCurrent.Content = liveData.packCurrent.ToString("0.00") + " A";
            // battery temerature
            temp = (float)liveData.minPackTemp / 10.0f;
            // A pack temperature below -32700 shows as "-" instead of a number; the BMS
            // temperature below gets no such check.
            if (liveData.minPackTemp < -32700)
            {
                lblExtTemp0.Content = "-";
            }
            else
            {
                lblExtTemp0.Content = temp.ToString("0.0") + " °C";
            }
            temp = (float)liveData.maxPackTemp / 10.0f;
            if (liveData.maxPackTemp < -32700)
            {
                lblExtTemp1.Content = "-";
            }
            else
            {
                lblExtTemp1.Content = temp.ToString("0.0") + " °C";
            }
            temp = (float)liveData.BMSTemp / 10.0f;
            lblMinTempV.Content = temp.ToString("0.0") + " °C";
            temp = liveData.SOC / 1000000.0f;
            btnSOC.Content = temp.ToString("0") + " %";

            // Battery current
            if ((bmsInterface.IsOperating)
                && (settingsWindow.criticalChCur != 0)
                && (settingsWindow.criticalDischCur != 0))
            {
                // Set only when both limits are nonzero, which avoids dividing by zero. With a
                // discharge limit of 200 and a charge limit of 100, column 0 gets a star width of
                // 2.
                currentBars.ColumnDefinitions[0].Width
                    = new GridLength((double)settingsWindow.criticalDischCur / (double)settingsWindow.criticalChCur, GridUnitType.Star);
            }

            // The bars read liveDataWindow.packCurrent, not the liveData argument. Zero current
            // counts as the charging side, so both bars show 0. With 30 A and a limit of 120, the
            // bar shows 25; with 150 A, it is clamped to 100.
            if (liveDataWindow.packCurrent >= 0)
            {
                pBarDischargingCur.Value = 0;
                if (settingsWindow.criticalChCur != 0)
                {
                    int percentVal = (int)(100 * (float)(liveDataWindow.packCurrent / (float)settingsWindow.criticalChCur));
                    if (percentVal > 100)
                    {
                        percentVal = 100;
                    }
                    else if (percentVal < 0)
                    {
                        percentVal = 0;
                    }
                    pBarChargingCur.Value = percentVal;
                    lblCurrentBarLabel.Content = "Current: " + (liveDataWindow.packCurrent).ToString("0.00") + " A";
                }
            }
            else
            {
                pBarChargingCur.Value = 0;
                if (settingsWindow.criticalDischCur != 0)
                {
                    // Discharge current is negative, so it is negated before scaling. With -40 A
                    // and a limit of 80, the bar shows 50.
                    int percentVal = (int)(100 * (float)((-1.0f) * liveDataWindow.packCurrent / (float)settingsWindow.criticalDischCur));
                    if (percentVal > 100)
                    {
                        percentVal = 100;
                    }
                    else if (percentVal < 0)
                    {
                        percentVal = 0;
                    }
                    pBarDischargingCur.Value = percentVal;
                    lblCurrentBarLabel.Content = "Current: " + (liveDataWindow.packCurrent).ToString("0.00") + " A";
                }
            }

            // The count is capped at 16 to match the size of cellBuffer.
            if ((long)liveData.numberOfCells > 16)
            {
                actualNumOfCells = 16;
            }
            else
            {
                actualNumOfCells = liveData.numberOfCells;
            }

            // The offset is recomputed only when the cell count changes. With maxCellNum 16 and 10
            // cells, the offset is 6. The loop below then copies cellVoltages[6..15] into
            // cellBuffer[0..9], and the balancing bits are shifted right by 6 so that bit 0
            // matches cellBuffer[0].
            if (actualNumOfCells != oldCellCount)
            {
                if (actualNumOfCells >= 4)
                {
                    Thread.Sleep(20);
                    isChartAxisSetDone = true;
                }

                firstCellOffset = (ushort)((ushort)(maxCellNum - actualNumOfCells));

                oldCellCount = actualNumOfCells;
            }

            float minCellVoltNotForIcon = ((float)liveData.minCellVolt / 1000);
            for (ushort i = 0; (firstCellOffset + i < maxCellNum); i++)
            {
                // Per-cell values are divided by 10000, not 1000, so 36500 becomes 3.65.
                temp = (float)liveData.cellVoltages[i + firstCellOffset] / 10000.0f;
                temp = (float)roundToThousadth(temp);
                cellBuffer[i] = temp;
            }

            chartVoltages.UpdateCellView(ref cellBuffer, actualNumOfCells, (ushort)(liveDataWindow.RealBalancingBits >> firstCellOffset), minCellVoltNotForIcon);

        }

        /// <summary>
        /// A message under 40 characters is shown in full, with no tooltip and no click handler. A
        /// longer one, say 50 characters, shows its first 35 plus "..." and gets the full text as a
        /// tooltip and a hand cursor. Clicking it opens the events tab. The method returns true on
        /// both paths.
        /// </summary>
        public bool UpdateLastEventLabel(byte lastEvent)
        {
            string lastEventMessage = getEventMessage(eventMessage, lastEvent);
            lblLastEvent.ToolTip = lastEventMessage;
            if (lastEventMessage.Length < 40)
            {
                lblLastEvent.PreviewMouseLeftButtonDown -= LastEventClick;
                lblLastEvent.Content = lastEventMessage;
                ToolTipService.SetIsEnabled(lblLastEvent, false);
                lblLastEvent.Cursor = Cursors.Arrow;
            }
            else
            {
                lblLastEvent.Content = lastEventMessage.Substring(0, 35) + "...";
                // Removed first, so repeated updates keep one subscription.
                lblLastEvent.PreviewMouseLeftButtonDown -= LastEventClick;
                lblLastEvent.PreviewMouseLeftButtonDown += LastEventClick;
                ToolTipService.SetIsEnabled(lblLastEvent, true);
                lblLastEvent.Cursor = Cursors.Hand;
            }
            return true;
        }

        /// <summary>
        /// Each bound is rounded by roundToTwoTenths in the given direction. The minimum is raised
        /// to at least 1.0 and the maximum lowered to at most 6.0 before SetMinMax gets them.
        /// Returns true on every call.
        /// </summary>
        public bool SetCellChartRanges(double minChartValue, double maxChartValue)
        {
            minChartValue = roundToTwoTenths(minChartValue, "MIN");
            maxChartValue = roundToTwoTenths(maxChartValue, "MAX");
            if (minChartValue < 1.0)
            {
                minChartValue = 1.0;
            }
            if (maxChartValue > 6.0)
            {
                maxChartValue = 6.0;
            }
            chartVoltages.SetMinMax(minChartValue, maxChartValue);
            return true;
        }

        private void UpdateCellVoltagesBars(ref ushort[] dataBuffer, ushort cellCount, ushort minCellVolt, ushort maxCellNum)
        {
            
        }

        /// <summary>
        /// Shows "-" in each live value label, clears the cell chart and empties both current bars.
        /// The last event label is set through the message for code 0.
        /// </summary>
        public void fillEmptyLiveDataWindow(string[] controls, ushort minCellNum, ushort maxCellNum)
        {
            UpdateLastEventLabel(0);
            lblPackVoltage.Content = "-";
            lblPackCurrent.Content = "-";
            lblMinTempV.Content = "-";
            lblMaxVoltage.Content = "-";
            lblMinVoltage.Content = "-";
            lblExtTemp0.Content = "-";
            lblExtTemp1.Content = "-";
            btnSOC.Content = "-";

            lblCurrentBarLabel.Content = "Current: -";
            chartVoltages.Clear();
            pBarChargingCur.Value = 0;
            pBarDischargingCur.Value = 0;
        }
        /// <summary>
        /// Turns the records clear timestamp, in seconds of BMS uptime, into wall time. With an
        /// uptime of 5000 and a stamp of 1400, the difference is 3600 s, or 3600 × 10,000,000
        /// ticks, so the result is one hour before now.
        /// </summary>
        public void fillRecordsWindow(RecordsTab records)
        {            
            float temp;
            long duration = liveDataWindow.BMSUptime - records.lastClearedRecordsTimeStamp;
            TimeSpan toSubstract = new TimeSpan((long)duration * 10000000);
            DateTime resultTime = DateTime.Now.Subtract(toSubstract);
            TimeSpan timeDiff = resultTime - oldTimeRecord;
            int temp1 = (int)timeDiff.TotalSeconds;
            // The shown time changes only when the new result differs from it by more than 60
            // seconds, so small drift between polls leaves it as it is.
            if (temp1 > 60 || temp1 < -60)
            { oldTimeRecord = resultTime; }

            dgvRecords[1, 0].Value = oldTimeRecord.ToString();

            // Currents come in tenths of an ampere: 123 shows as "12.3 A".
            temp = records.maxDiscCurrent / 10.0f;
            dgvRecords[1, 1].Value = temp.ToString("0.0") + " A";

            temp = records.maxCharCurrent / 10.0f;
            dgvRecords[1, 2].Value = temp.ToString("0.0") + " A";

            temp = records.maxCellVoltDif / 10;
            dgvRecords[1, 3].Value = temp.ToString("0") + " mV";

            dgvRecords[1, 4].Value = records.underVoltProtCnt.ToString();
            dgvRecords[1, 5].Value = records.overVoltProtCnt.ToString();
            dgvRecords[1, 6].Value = records.disOverCurProtCnt.ToString();
            dgvRecords[1, 7].Value = records.charOverCurProtCnt.ToString();
            dgvRecords[1, 8].Value = records.overheatProtCnt.ToString();
            dgvRecords[1, 9].Value = records.chargingCnt.ToString();
            dgvRecords[1, 10].Value = records.fullChargeCnt.ToString();

            dgvRecords[1, 11].Value = records.minPackTemp.ToString("0") + " °C";
            dgvRecords[1, 12].Value = records.maxPackTemp.ToString("0") + " °C";
        }
        /// <summary>
        /// Each log entry packs an event code in its top byte and a BMS uptime in seconds in its
        /// low 24 bits; 0x05001234 gives code 5 at 4660 s. New events are inserted at the top, and
        /// old rows are trimmed. Local arrays hold MAX_EVENTS_NUM entries, so more new items than
        /// that throw and end in the catch.
        /// </summary>
        public void addNewEvents(EventsTab events)
        {
            int[] times = new int[MAX_EVENTS_NUM];
            byte[] eventsBuffer = new byte[MAX_EVENTS_NUM];
            DateTime[] newerTimes = new DateTime[MAX_EVENTS_NUM];
            int[] timeDiff = new int[MAX_EVENTS_NUM];
            TimeSpan[] timeSpan = new TimeSpan[MAX_EVENTS_NUM];
            // The count of entries read is a quarter of the array's length; only that many leading
            // entries are decoded.
            int newItemsNum = (events.eventsLogNew.Length) / 4;
            int currRows = dgvEvents.Rows.Count;
            try
            {
                // When rows have grown past MAX_EVENTS_NUM, every row from index MAX_EVENTS_WINDOW
                // onward is removed first, which leaves exactly MAX_EVENTS_WINDOW rows.
                if (currRows > MAX_EVENTS_NUM)
                {
                    for (int i = 0; i < currRows - MAX_EVENTS_WINDOW; i++)
                        dgvEvents.Rows.RemoveAt(MAX_EVENTS_WINDOW);
                }

                for (int i = 0; i < newItemsNum; i++)
                {
                    times[i] = (int)(events.eventsLogNew[i] & 0x00FFFFFF);
                    eventsBuffer[i] = (byte)((events.eventsLogNew[i] & 0xFF000000) >> 24);
                }

                // The new rows go in at index 0, so the newest events fill rows 0 to newItemsNum -
                // 1. When the grid is near its limit, each insert is paired with the removal of a
                // lower row, so the row count does not grow.
                if (currRows + newItemsNum < MAX_EVENTS_NUM)
                {
                    if (getUsedRows(dgvEvents) + newItemsNum > MAX_EVENTS_WINDOW)
                    {
                        for (int i = 0; i < newItemsNum; i++)
                        {
                            dgvEvents.Rows.Insert(0, new object[0]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < newItemsNum; i++)
                        {
                            dgvEvents.Rows.Insert(0, new object[0]);
                            currRows = dgvEvents.Rows.Count;
                            if (currRows >= MAX_EVENTS_NUM)
                            {
                                dgvEvents.Rows.RemoveAt(MAX_EVENTS_WINDOW);
                            }
                        }
                    }
                    
                }
                else //currRows + newItemsNum>=MAX_EVENTS_NUM
                {
                    for (int i = 0; i < newItemsNum; i++)
                    {
                        dgvEvents.Rows.Insert(0, new object[0]);
                        currRows = dgvEvents.Rows.Count;
                        dgvEvents.Rows.RemoveAt(currRows - 1);
                    }
                }

                for (int z = 0; z < newItemsNum; z++)
                {
                    // Code 0 marks an empty slot and is shown as a blank row with the EMPTY image.
                    if (eventsBuffer[z] == 0) //empty = very last element
                    {
                        dgvEvents[0, z].Value = Properties.Resources.EMPTY;
                        dgvEvents[1, z].Value = " ";
                        dgvEvents[2, z].Value = " ";
                        dgvEvents[3, z].Value = " ";
                    }
                    else
                    {
                        // The event's wall time is now minus (BMSUptimeNew - timestamp) seconds.
                        // oldTimes keeps the last time per row slot for the difference computed
                        // next.
                        long duration = events.BMSUptimeNew - times[z];
                        TimeSpan toSubstract = new TimeSpan((long)duration * 10000000);
                        newerTimes[z] = DateTime.Now.Subtract(toSubstract);

                        timeSpan[z] = newerTimes[z] - oldTimes[z];
                        timeDiff[z] = (int)timeSpan[z].TotalSeconds;
                        oldTimes[z] = newerTimes[z];

                        // Codes from 1 to Fault.max get the error icon, codes in the Warning range
                        // the warning icon, and anything else the info icon. The hex column shows
                        // code 5 as "0x05".
                        if ((eventsBuffer[z] <= eventsRanges.Fault.max) && (eventsBuffer[z] > 0))
                        {
                            dgvEvents[0, z].Value = Properties.Resources.errorIcon;
                        }
                        else if ((eventsBuffer[z] <= eventsRanges.Warning.max) & (eventsBuffer[z] >= eventsRanges.Warning.min))
                        {
                            dgvEvents[0, z].Value = Properties.Resources.warningIcon;
                        }
                        else if ((eventsBuffer[z] <= eventsRanges.Information.max) & (eventsBuffer[z] >= eventsRanges.Information.min))
                        {
                            dgvEvents[0, z].Value = Properties.Resources.infoIcon;
                        }
                        else
                        {
                            dgvEvents[0, z].Value = Properties.Resources.infoIcon;
                        }
                        dgvEvents[1, z].Value = oldTimes[z].ToString();
                        dgvEvents[2, z].Value = getEventMessage(eventMessage, eventsBuffer[z]);
                        dgvEvents[3, z].Value = "0x" + eventsBuffer[z].ToString("X2");
                    }
                }
            }
            catch (Exception error)
            {
                // Any failure sets flag 16 of lorratoError; the composed message is not shown.
                if (!lorratoError[16])
                {
                    lorratoError[16] = true;
                }
                string message = "Lorrato Error timer'yje-settings refresh0: " + error.Message;
            }
        }
    }
}
