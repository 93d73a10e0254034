/*
 * Event handlers and helpers for the main window: they swap the live-data tab pictures, start and
 * stop data and status logging, and track user edits to BMS settings in text boxes, check boxes
 * and combo boxes. Logging is toggled by the caption of the log button. Starting it locks the
 * log-option controls, clamps the timeout and file size into DataLog, then creates a dated,
 * de-duplicated CSV file plus an "St_" status file. Settings edits share state across handlers:
 * settingsFetchFromBmsStoped pauses fetching, activeTextBoxValue and oldPeripheralsComboBoxValue
 * hold the value before the edit, and ActiveSettingsFields lists edited fields. Fetching resumes
 * only once that list is empty.
 */
using CalvaRo;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Battery_Insider;
using System.IO.Ports;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace Battery_Insider
{
    public partial class MainWindow
    {
        /// <summary>
        /// Walks every Image in gridLiveData and resets each one, except the image named
        /// controlName, to its "1" picture, so only the chosen image keeps its current look. Images
        /// whose names are not in the switch are left untouched.
        /// </summary>
        private void leaveHighlighted(string[] AllButtons, string controlName)
        {
            foreach (var image in gridLiveData.Children.OfType<Image>())
            {
                if (image.Name == controlName)
                {
                    continue;
                }
                else
                {
                    switch (image.Name)
                    {
                        case "LIVEDATA":
                            image.Source = new BitmapImage(new Uri(@"Pictures/Live1.png", UriKind.Relative));
                            break;
                        case "EVENTS":
                            image.Source = new BitmapImage(new Uri(@"Pictures/Events1.png", UriKind.Relative));
                            break;
                        case "RECORDS":
                            image.Source = new BitmapImage(new Uri(@"Pictures/Records1.png", UriKind.Relative));
                            break;
                        case "SETTINGS":
                            image.Source = new BitmapImage(new Uri(@"Pictures/Settings1.png", UriKind.Relative));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the Windows Device Manager console so the user can check serial ports.
        /// </summary>
        private void lblComStatus_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("devmgmt.msc");
        }

        private void ssd(object sender, EventArgs e)
        {
            return ;
        }

        /// <summary>
        /// Only raises the matching clean-up flag; nothing is removed here. A button with any other
        /// name changes no state.
        /// </summary>
        private void btnRemoveRecords_Events_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = (Button)sender;
            try
            {
                switch (b.Name)
                {
                    case "btnRemoveRecords":
                        needCleanRecords = true;
                        break;
                    case "btnRemoveEvents":
                        needCleanEvents = true;
                        break;
                }
            }
            catch (Exception error)
            {
                error.Message.ToString();
            }
        }

        private void btnStartLog_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            // These DataLog and StatusLog fields are refreshed on every click, whether logging
            // starts or stops, so the header and checkbox set come from the controls as they are
            // at that moment.
            DataLog.isNewLog = true;
            StatusLog.isNewLog = true;
            DataLog.firmwareVersion = lblFirmwareVersion.Text.ToString();
            DataLog.scadaVersion = lblScadaVersionClone.Text.ToString();
            DataLog.grdAllCheckBoxes = gridLogParameters;
            DataLog.formLiveDataHeader(DataLog.grdAllCheckBoxes, 16, ref DataLog.liveHeader);
            DataLog.collectionLogChBox = gridDataLog.Children.OfType<CheckBox>();
            // The button caption is the toggle state: "Start Logging" runs the start branch and
            // rewrites the caption so that the next click stops logging.
            if (b.Content.ToString() == "Start Logging")
            {
                txtLogStatus.Background = Brushes.DarkGreen;
                b.Content = "Stop Logging";
                DataLog.enableLogging = true;
                // The communication-error option is read only when logging starts, so changing
                // that box mid-log has no effect until the next start.
                DataLog.isErrorLogOn = cBoxLogCommErrors.IsChecked == true;
                StatusLog.enableLogging = true;
                lblDataLogFilename.Visibility = Visibility.Visible;
                foreach (var item in gridLogParameters.Children.OfType<CheckBox>()) // prevents changing logging until log is closed
                {
                    item.IsEnabled = false;
                    
                }

                foreach (var item in gridLogParameters.Children.OfType<TextBox>())
                {
                    item.IsEnabled = false;
                }

                foreach (var item in grdLogCommunication.Children.OfType<CheckBox>())
                {
                    item.IsEnabled = false;
                }
                foreach (var item in grdLogCommunication.Children.OfType<TextBox>())
                {
                    item.IsEnabled = false;
                }
                foreach (var txt in grdLogFile.Children.OfType<TextBox>())
                {
                    txt.IsEnabled = false;
                }
                foreach (var cbox in grdLogFile.Children.OfType<CheckBox>())
                {
                    cbox.IsEnabled = false;
                }
            }
            else if (b.Content == "Stop Logging")
            {
                txtLogStatus.Background = Brushes.White;
                b.Content = "Start Logging";
                DataLog.enableLogging = false;
                StatusLog.enableLogging = false;
                lblDataLogFilename.Visibility = Visibility.Hidden;

                {
                    foreach (var item in gridLogParameters.Children.OfType<CheckBox>()) // prevents changing logging until log is closed
                    {
                        item.IsEnabled = true;
                    }

                    foreach (var item in gridLogParameters.Children.OfType<TextBox>())
                    {
                        item.IsEnabled = true;
                    }

                    foreach (var item in grdLogCommunication.Children.OfType<CheckBox>())
                    {
                        item.IsEnabled = true;
                    }
                }

                foreach (var item in grdLogFile.Children.OfType<TextBox>())
                {
                    item.IsEnabled = true;
                }
                foreach (var cbox in grdLogFile.Children.OfType<CheckBox>())
                {
                    cbox.IsEnabled = true;
                }

            }
            


            // An empty box falls back to 20. Text that does not parse leaves timeoutValue at 0,
            // which is then clamped. For example, "abc" gives 1 and "5000" gives 3600, and the box
            // is rewritten to show the value actually used.
            if (txtLogTimeout.Text == "")
            {
                txtLogTimeout.Text = "20";
            }
            int timeoutValue = 0;
            int.TryParse(txtLogTimeout.Text, out timeoutValue);

            if (timeoutValue < 1)
            {
                DataLog.SetDataLogTimeout(1);
                txtLogTimeout.Text = "1";
            }
            else if (timeoutValue > 3600)
            {
                DataLog.SetDataLogTimeout(3600);
                txtLogTimeout.Text = "3600";
            }
            else
            {
                // Reached only when the text parsed to a value from 1 to 3600, so parsing it again
                // cannot fail.
                DataLog.SetDataLogTimeout(int.Parse(txtLogTimeout.Text));
            }

            // An empty size box falls back to 20 before the limit check below reads it.
            if (txtLogMaxSize.Text == "")
            {
                txtLogMaxSize.Text = "20";
            }

            // With the limit unchecked, 1024 MB is passed instead of a user size;
            // otherwise the size is clamped to 2..100 and the box is rewritten to show the clamped
            // value.
            if (cBoxLogLimitFile.IsChecked == true)
            {
                int maxsize = 0;
                int.TryParse(txtLogMaxSize.Text, out maxsize);
                if (maxsize < 2)
                {
                    maxsize = 2;
                    txtLogMaxSize.Text = "2";
                }
                else if (maxsize > 100)
                {
                    maxsize = 100;
                    txtLogMaxSize.Text = "100";
                }

                DataLog.SetMaxFileSize(maxsize);
            }
            else
            {
                DataLog.SetMaxFileSize(1024);
            }

            // True only right after the start branch above, so a stop click never creates files.
            if (DataLog.enableLogging)
            {
                try
                {
                    string filenameTemp = txtDataFileName.Text;

                    // Assumes the name ends in a four-character extension; a name shorter than
                    // four characters makes Remove throw, and the catch below reports it and
                    // stops logging again.
                    filenameTemp = filenameTemp.Remove(filenameTemp.Length - 4, 4);
                    // The date is added before the extension, so each day gets its own base name.
                    filenameTemp += "_" + DateTime.Now.ToString("yyyy.MM.dd") + ".csv";

                    DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory());
                    // The full name is used as the search pattern, so this only tests whether that
                    // file already exists in the working directory.
                    FileInfo[] existingFiles = d.GetFiles(filenameTemp);
                    filenameTemp = filenameTemp.Remove(filenameTemp.Length - 4, 4); // remove extension
                    // Worked case: for "data.csv", "data_<date>.csv" is checked first. If it
                    // exists, "_0" is appended and at once replaced inside the loop, so the
                    // candidates tried are "_1", "_2" and so on, and the first free one is used.
                    if (existingFiles.Length != 0)
                    {
                        int i = 0;
                        filenameTemp += "_" + i;
                        while (existingFiles.Length != 0)
                        {
                            i++;
                            filenameTemp = filenameTemp.Remove(filenameTemp.Length - 2, 2); // delete _#

                            // From 11 the old suffix "_10" has two digits, so a second
                            // character is removed.
                            if (i > 10)
                            {
                                filenameTemp = filenameTemp.Remove(filenameTemp.Length - 1, 1); // delete additional #
                            }
                            // From 101 the old suffix "_100" has three digits, so a third
                            // character is removed.
                            if (i > 100)
                            {
                                filenameTemp = filenameTemp.Remove(filenameTemp.Length - 1, 1); // delete additional #
                            }


                            filenameTemp += "_" + i;
                            existingFiles = d.GetFiles(filenameTemp + ".csv");
                        }// Files Exist
                    }
                    filenameTemp = filenameTemp + ".csv";
                    // The path is relative, so the file is created in the same working directory
                    // that was searched. Append mode adds to a file that appeared in the meantime
                    // rather than overwriting it.
                    using (TextWriter tw = new StreamWriter(filenameTemp, true))
                    {
                        tw.WriteLine("Log started: " + DateTime.Now.ToString("yyyy.MM.dd  HH:mm:ss"));
                    }
                    DataLog.SetDataLogFileName(filenameTemp);
                    // The status log shares the data log's final name, with the "St_" prefix.
                    StatusLog.SetStatusLogFileName("St_" + filenameTemp);
                    // writeLine appends only to a file that exists, so the status log is created
                    // here as well.
                    using (TextWriter tw = new StreamWriter(StatusLog.GetStatusLogFileName(), true))
                    {
                        tw.WriteLine("Log started: " + DateTime.Now.ToString("yyyy.MM.dd  HH:mm:ss"));
                    }
                    if (cBoxLogAvailPorts.IsChecked == true)
                    {
                        StatusLog.writeLine(StatusLog.GetStatusLogFileName(), "Available ports: " + string.Join(", ", SerialPort.GetPortNames()));
                    }
                    if (cBoxLogActivePort.IsChecked == true)
                    {
                        StatusLog.writeLine(StatusLog.GetStatusLogFileName(), "Active port: " + bmsInterface.goodPort);
                    }
                    lblDataLogFilename.Content = "Data Log File Name: " + filenameTemp.ToString();
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Battery Insider was unable to start logging: " + exception.Message);
                    // The button now reads "Stop Logging", so this runs the stop branch and
                    // unlocks the log boxes.
                    btnStartLog_Click(sender, e);
                }

            }
        }
        
        /// <summary>
        /// Runs when a settings box is entered, and only after the first settings read. It pauses
        /// fetching from the BMS so that incoming values cannot overwrite what the user is about to
        /// type.
        /// </summary>
        private void SettingstextBoxEnter(object sender, System.Windows.RoutedEventArgs e)
        {
            if (firstSettingsRead)
            {
                settingsFetchFromBmsStoped = true;

                if(sender is TextBox)
                {
                    string tempString = ((TextBox)sender).Text.Replace(" ", "");
                    // Commas are turned into points and parsed with the invariant culture, so
                    // "3,5" and "3.5" both give 3.5 regardless of the system locale. This value
                    // is the baseline that the leave handler compares against and restores
                    // after an out-of-range entry. Text that is not a number sets no baseline.
                    double enteredValue;
                    if ((tempString != "-") && (!string.IsNullOrEmpty(tempString)) && double.TryParse(((TextBox)sender).Text.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out enteredValue))
                    {
                        activeTextBoxValue = enteredValue;
                        // settingsChanged tells the leave handler that a valid baseline was
                        // captured on entry. Without it, leaving a box does not count as an edit.
                        settingsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Filters keys in the numeric settings boxes. Digits, minus, comma, period and Oem102 pass
        /// through. Any other key is swallowed and also pauses fetching.
        /// </summary>
        private void txtPulsesPerDist_KeyPress(object sender, KeyEventArgs e)
        {
            // 34 - 43 is number row 0-9
            // 74 - 83 is num pad 0-9
            if ((e.Key == Key.Oem102) || ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Subtract) || (e.Key == Key.OemComma) || (e.Key == Key.OemMinus) || (e.Key == Key.OemPeriod) || (e.Key == Key.Decimal)))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
                settingsFetchFromBmsStoped = true;
            }
            // Return is not in the allowed set, so it has already been swallowed. Focus is then
            // pushed onto the upload buttons in turn; the last one that accepts focus keeps it,
            // which takes focus off the text box.
            if (e.Key == Key.Return)
            {
                btnUploadSett0.Focus();
                btnUploadSett1.Focus();
                btnUploadSett2.Focus();
                //handle newline problem...
            }
        }

        /// <summary>
        /// The first click into an unfocused box selects its whole text. The click is marked
        /// handled so it cannot place the caret and clear the selection. Later clicks inside a
        /// focused box behave normally.
        /// </summary>
        void SelectAll(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;

            if (!textBox.IsKeyboardFocusWithin)
            {
                textBox.SelectAll();
                e.Handled = true;
                textBox.Focus();
            }
        }

        private void SettingstextBoxChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// A status of 0 detaches the handler from the PreviewMouseLeftButtonDown of these 19
        /// settings boxes; any other value attaches it. Each += adds one more subscription and each
        /// -= removes one, so calls must be paired to avoid stacking duplicates.
        /// </summary>
        public void controlTextBoxEvents(byte status)
        {
            if (status == 0) // disable events
            {
                txtFullCharVolt.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtFullDischVolt.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtFastChargingCur.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtEarlyBalanThresh.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtChargeFinCur.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtBattCapacity.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtNumSeriesCells.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtAllowDisbalace.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtOverVoltCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtUnderVoltCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtDischOverCurCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtCharOverCurCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtOverHeatCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtLowTempCutOff.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtLowVoltRed.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtHighTempRed.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtReducedCharTemp.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtRedCharCur.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
                txtNewSOC.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(SettingstextBoxChanged);
            }
            else
            {
                txtFullCharVolt.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtFullDischVolt.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtFastChargingCur.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtEarlyBalanThresh.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtChargeFinCur.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtBattCapacity.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtNumSeriesCells.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtAllowDisbalace.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtOverVoltCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtUnderVoltCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtDischOverCurCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtCharOverCurCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtOverHeatCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtLowTempCutOff.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtLowVoltRed.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtHighTempRed.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtReducedCharTemp.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtRedCharCur.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
                txtNewSOC.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SettingstextBoxChanged);
            }
        }

        /// <summary>
        /// Validates a settings box when it is left. The text is parsed with commas taken as
        /// decimal points and checked against the range from GetAlowedMinMax for that box's name.
        /// An out-of-range value turns the box red and is blinked back to the baseline from the
        /// enter handler. A valid new value turns it green and records the field in
        /// ActiveSettingsFields.
        /// </summary>
        private void SettingstextBoxLeave(object sender, EventArgs e)
        {
            
            string tempString = ((TextBox)sender).Text.Replace(" ", "");
            try
            {
                if ((tempString != "-") && (!string.IsNullOrEmpty(tempString)))
                { // its not empty etc
                    // Spaces are stripped only for the empty check; the parse uses the original
                    // text. Inner spaces such as "1 000" therefore throw here and end in the catch
                    // block, which handles the text like an out-of-range value.
                    double newTextBoxValue = double.Parse(((TextBox)sender).Text.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    TextBox actionBox = (TextBox)sender;
                    double minimum = 0;
                    double maximum = 0;
                    // When no range is found for this box name, the value is neither checked nor
                    // recorded.
                    if (GetAlowedMinMax(actionBox.Name.ToString(), ref minimum, ref maximum))
                    {
                        // Worked case: with a range of 2.5 to 4.2, the entry "4,5" parses as 4.5,
                        // which is above the maximum, so the box turns red.
                        if ((newTextBoxValue < minimum) || (newTextBoxValue > maximum))
                        {
                            ((TextBox)sender).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 0, 0));
                            setTextBoxBlink((TextBox)sender, 1000, activeTextBoxValue);                            
                        }
                        else if ((newTextBoxValue != activeTextBoxValue) && (settingsChanged == true))
                        {
                            settingsChanged = false;
                            ((TextBox)sender).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 134, 176, 76));
                            bool containsItem = ActiveSettingsFields.Contains(actionBox.Name);
                            if (containsItem == false)
                            {
                                ActiveSettingsFields.Add(actionBox.Name.Replace(",", "."));
                            }                            
                                                        
                            

                            // edit pulses per unit if changed by user
                            if (actionBox.Name.Equals("txtDisplayPulsesPerUnit"))
                            {
                                // Only the pulses-per-unit box triggers this recalculation. Its
                                // text is parsed as an unsigned integer, so a value with a
                                // fractional part or a minus sign throws and lands in the catch
                                // block.
                                convertedPulsesPerKilometer = settingsWindow.GetPulsesPerKilometer(SettingsFields.SingleOrDefault(p => p.Key == txtDisplayPulsesPerUnit.Name), ref maxSettingsValues, GetComboBoxSelectedItemName(ref cbDisplayDistanceUnit), uint.Parse(txtDisplayPulsesPerUnit.Text.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture));
                            }
                            // The indexer throws if the box name is not a SettingsFields key,
                            // which also ends in the catch block.
                            SettingsFields[actionBox.Name].registerComboBoxState = ComboBoxState_e.ValueSetByUser;
                            lblConfigurationStatus.Content = "Status: Configuration edited by user";                            
                        }
                        else
                        {
                            CommonFunctions.DebugPrint("activeTextBoxValue not set or = newTextBoxValue or settingsChanged = false");
                        }
                    }
                    else
                    {
                        CommonFunctions.DebugPrint("Units not selected");
                    }
                }
                else
                {
                    CommonFunctions.DebugPrint("TextBox empty or /'-/'");
                }
                // Fetching resumes only when no field holds a pending edit, so one edited field
                // keeps fetching paused for all of them.
                if (ActiveSettingsFields.Count == 0)
                {
                    settingsFetchFromBmsStoped = false;
                }   
            }
            catch(Exception ex)
            {
                String error = ex.Message;
                // Text that cannot be parsed is handled like an out-of-range value, and fetching
                // resumes when no field holds an edit.
                ((TextBox)sender).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 0, 0));
                setTextBoxBlink((TextBox)sender, 1000, activeTextBoxValue);
                if (ActiveSettingsFields.Count == 0)
                {
                    settingsFetchFromBmsStoped = false;
                }
            }

        }

        private void SettingsCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Only a click raises this, so setting IsChecked from a settings read is not mistaken
            // for a user edit. The box is recorded like an edited text box and stays until upload.
            CheckBox actionBox = (CheckBox)sender;
            // Unlike the text boxes, a check box click pauses fetching even before the first
            // settings read.
            settingsFetchFromBmsStoped = true;
            if (!ActiveSettingsFields.Contains(actionBox.Name))
            {
                ActiveSettingsFields.Add(actionBox.Name);
            }
            lblConfigurationStatus.Content = "Status: Configuration edited by user";
        }

        /// <summary>
        /// Runs when the user clicks a combo box, before any new selection is made. It saves the
        /// key of the current item so that UpdateCombobox can ignore the case where the same item
        /// is picked again. An empty selection is stored as an empty string.
        /// </summary>
        private void PeripheralsComboBoxClick(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (firstSettingsRead)
            {
                settingsFetchFromBmsStoped = true;
            }
            if (settingsComboboxes.ContainsKey(cb.Name))
            {
                if (cb.SelectedItem != null)
                {
                    oldPeripheralsComboBoxValue = ((KeyValuePair<string, ZALVATIAComboBoxItem>)cb.SelectedItem).Key;
                }
                else
                {
                    oldPeripheralsComboBoxValue = "";
                }
            }
        }

        /// <summary>
        /// For combo boxes listed in settingsComboboxes, stores the box's Text as the old value.
        /// Other boxes are ignored.
        /// </summary>
        private void ComboboxSelectionChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            
            if(settingsComboboxes.ContainsKey(cb.Name)) 
            {
                oldPeripheralsComboBoxValue = cb.Text;
            }
        }

        /// <summary>
        /// Handles a changed peripheral combo box. UpdateCombobox runs first because, when the same
        /// item is picked again, it resets settingsFetchFromBmsStoped to false. The check below
        /// then skips the dependency checker.
        /// </summary>
        private void PeripheralsSettingsChanged(object sender, EventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox cbox = sender as ComboBox;
                Console.Write(cbox.Name + Environment.NewLine);
                UpdateCombobox(ComboBoxState_e.ValueSetByUser, cbox);
                // The dependency checks run only during a user edit, when fetching is paused. They
                // do not run when a settings read fills the boxes.
                if (settingsFetchFromBmsStoped == true && cbox.SelectedItem != null) // only when not fetching data from BMS and an item is selected
                {
                    settingsState = settingsState_e.settingsViewUpdated;
                    SettingsCbChangedChecker(cbox);
                    lblConfigurationStatus.Content = "Status: Configuration edited by user";
                }
            }
        }

        /// <summary>
        /// Records a combo box change as an edit. Nothing happens when settings are read-only or no
        /// item is selected. The same key as oldPeripheralsComboBoxValue resumes fetching and
        /// returns. Otherwise, only while fetching is paused, the register is marked with editedBy,
        /// the box turns green, and its name is added to ActiveSettingsFields.
        /// </summary>
        public void UpdateCombobox(ComboBoxState_e editedBy, ComboBox box)
        {

            
            ToolTip tt = new ToolTip();
            if ((!isSettingsReadOnly) && (box.SelectedItem != null)) // when inside settings update event / if combobox not empty
            {
                if (((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key == oldPeripheralsComboBoxValue)
                {
                    settingsFetchFromBmsStoped = false;
                    return; // value same as it was.. nothing changes..
                }

                if (settingsFetchFromBmsStoped == true) // only when not fetching data from BMS
                {
                    SettingsFields[box.Name].registerComboBoxState = editedBy;
                    activeComboBoxValue = box.SelectedIndex;
                    box.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 134, 176, 76));
                    // The cast expects the tooltip to be a ToolTip object; a tooltip set to plain
                    // text or content would throw here.
                    if (box.ToolTip != null)
                        ((ToolTip)box.ToolTip).IsOpen = false;

                    bool containsItem = ActiveSettingsFields.Contains(box.Name); // adds unique cbName into the list..
                    if (containsItem == false)
                    {
                        ActiveSettingsFields.Add(box.Name.Replace(",", "."));
                    }

                    // A change of distance unit also recomputes the pulses-per-unit value shown
                    // for the new unit.
                    if (box == cbDisplayDistanceUnit)
                    {
                        UpdatePulsesPerUnitValue(ComboBoxState_e.ValueSetByUser, ref settingsWindow, GetComboBoxSelectedItemName(ref cbDisplayDistanceUnit));
                    }
                }
                
            }          
            
        }

        /// <summary>
        /// Applies the dependencies of a changed combo box, such as shared-pin ownership and
        /// precharge checks. SelectedItem must be a KeyValuePair with a ZALVATIAComboBoxItem,
        /// otherwise the casts throw.
        /// </summary>
        public void SettingsCbChangedChecker(ComboBox box)
        {
            KeyValuePair<string, ZALVATIAComboBoxItem> item = (KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem;
            // If no field has this box's name, SingleOrDefault returns a default pair with a null
            // key, and that pair is what removeFromYellowList receives.
            KeyValuePair<string, RegisterQuattro> changedSetting = SettingsFields.SingleOrDefault(p => p.Key == box.Name);
            KeyValuePair<string, ZALVATIAComboBoxItem> selectedItem = (KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem;

            removeFromYellowList(changedSetting, selectedItem.Key);
            // Boxes that share a pin claim it through their OwnSharedPin method and then recheck
            // the precharge setup. When a switch-type box is disabled, its selection is only
            // remembered in lastSelected_*, and only before the first settings read; no pin is
            // claimed.
            switch (box.Name)
            {
                case "cbMode":
                    SwitchPortMode(GetComboBoxSelectedItemName(ref box));
                    PrechargeChecker();
                    break;
                case "cbSinglePortST":
                    if (cbSinglePortST.IsEnabled == true)
                    {
                        OwnSharedPin_SPST(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                        PrechargeChecker();
                    }
                    else
                    {
                        if (!firstSettingsRead)
                        {
                            lastSelected_SPST_Item = ((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key;
                        }
                    }
                    break;
                case "cbLoadSwitchType":
                    if (cbLoadSwitchType.IsEnabled == true)
                    {
                        OwnSharedPin_LST(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                        PrechargeChecker();
                    }
                    else
                    {
                        if (!firstSettingsRead)
                        {
                            lastSelected_LST_Item = ((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key;
                        }
                    }
                    break;
                case "cbLoadWakeup":
                    OwnSharedPin_LI(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                    PrechargeChecker();
                    break;
                case "cbLoadPrecharge":
                    OwnSharedPin_LPC(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                    break;
                case "cbChargerTypes":
                    ChargerTypeSettingsChecker();
                    break;
                case "cbChargerDetection":
                    OwnSharedPin_CD(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                    PrechargeChecker();
                    break;
                case "cbChargerSwitchType":
                    if (cbChargerSwitchType.IsEnabled == true)
                    {
                        OwnSharedPin_CST(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                        PrechargeChecker();
                    }
                    else
                    {
                        if (!firstSettingsRead)
                        {
                            lastSelected_CST_Item = ((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key;
                        }
                    }
                    break;
                case "cbDisplaySpeedSensorInput":
                    OwnSharedPin_DSI(((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key);
                    PrechargeChecker();
                    break;
                case "cbDisplayProtocol":
                    CommunicationSettingsChecker();
                    break;
                default:
                    break;
            }
        }

        #region Sheduled Checkers
        /// <summary>
        /// Runs every queued settings checker in list order, then empties the queue so each runs
        /// once per call. If a checker throws, Clear is never reached, and the whole queue runs
        /// again on the next call.
        /// </summary>
        public void ProcessSheduledCheckers()
        {
            foreach (SettingsCheckerDelegate del in settingsDelegatesList)
            {
                del();
            }
            settingsDelegatesList.Clear();
        }

        #endregion
    }
}
