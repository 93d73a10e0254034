/*
 * Fills the main window's events grid and settings tab from data read from the BMS. It also
 * supports the settings tab with combobox validation, min/max tooltips, stacked warning popups and
 * visual-tree searches. Each 32-bit event log entry is split into a code in the top byte and a
 * 24-bit timestamp, and the timestamp is turned into a local time using the BMS uptime.
 * fillSettingsWindow scales raw values into text boxes and passes each combobox value to
 * BMS_UpdateCombobox. That call either selects the matching item, queuing the box name for
 * PerformCheckers, or raises a bad-value warning at most once per flag. Limits shown in tooltips
 * come from GetAlowedMinMax, which reads minSettingsValues and maxSettingsValues at a field's
 * start register in SettingsFields, keyed by control name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Battery_Insider.Properties;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewRow = System.Windows.Forms.DataGridViewRow;
using DataGridViewTextBoxColumn = System.Windows.Forms.DataGridViewTextBoxColumn;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;


namespace Battery_Insider
{
    public partial class MainWindow : Window
    {
        #region factory functions

        #region populate functions

        /// <summary>
        /// Rebuilds the events grid from a raw log snapshot: one row per log entry, including empty
        /// slots, in log order. Any exception is swallowed after the first occurrence is flagged in
        /// lorratoError[15]; later failures return silently.
        /// </summary>
        public void fillFullEventsWindow(EventsTab events)
        {
            // eventsLength sizes all the parallel arrays below, so index i in each array refers to
            // log entry i and grid row i.
            int eventsLength = events.eventsLog.Length;
            // The row count is taken before clearing, so the removal loop runs exactly once for
            // each existing row.
            int tableRows = dgvEvents.Rows.Count;
            int[] eventsTimestamps = new int[eventsLength];
            byte[] eventsCodes = new byte[eventsLength];
            DateTime[] eventsExactTimes = new DateTime[eventsLength];
            int[] eventsSeconds = new int[eventsLength];
            TimeSpan[] eventsTimespans = new TimeSpan[eventsLength];

            try
            {
                long tempSeconds = 0;

                //clear the table if its not empty
                for (var i = 0; i < tableRows; i++)
                {
                    // Index 0 is always removed because the remaining rows shift up after each
                    // removal.
                    dgvEvents.Rows.RemoveAt(0);
                }

                //get timestamps and codes
                for (var i = 0; i < eventsLength; i++)
                {
                    // The low 24 bits are the event's uptime stamp in seconds. Example: entry
                    // 0x05000E10 gives stamp 0x000E10 = 3600.
                    eventsTimestamps[i] = (int)events.eventsLog[i] & 0x00FFFFFF;
                    // The top byte is the event code; for 0x05000E10 it is 0x05.
                    eventsCodes[i] = (byte)((events.eventsLog[i] & 0xFF000000) >> 24);
                }

                //Create new row in events table for every event. MAx size is 49
                if (eventsLength > 0)
                {
                    for (var i = 0; i < eventsLength; i++)
                    {
                        // One row is added per entry, empty slots included, so row i always
                        // matches log entry i in the loop below.
                        dgvEvents.Rows.Add();
                    }
                }

                // calculate absolute date of every event
                for (var i = 0; i < eventsLength; i++)
                {
                    // Code 0 marks an unused log slot, and such a slot gets a blank placeholder
                    // row instead of a time and message.
                    if (eventsCodes[i] != 0)
                    {
                        var timestamp = events.BMSUptime;
                        // Elapsed seconds since the event are uptime minus stamp. Example: uptime
                        // 7200 and stamp 3600 give 3600, so the event is shown one hour before
                        // now.
                        tempSeconds = events.BMSUptime - eventsTimestamps[i];

                        // TimeSpan ticks are 100 ns, so seconds times 10,000,000 gives ticks.
                        TimeSpan timeBack = new TimeSpan(tempSeconds * 10000000);
                        // The absolute time is anchored to the local clock when the grid is
                        // rebuilt, so rebuilding from the same snapshot later shifts every shown
                        // time forward.
                        eventsExactTimes[i] = DateTime.Now.Subtract(timeBack);
                        eventsSeconds[i] = (int)eventsTimespans[i].TotalSeconds;

                        //fill columns with data
                        if (eventsCodes[i] <= eventsRanges.Fault.max && eventsCodes[i] > 0)
                            dgvEvents[0, i].Value = Properties.Resources.errorIcon;
                        else if (eventsCodes[i] <= eventsRanges.Warning.max && eventsCodes[i] >= eventsRanges.Warning.min)
                            dgvEvents[0, i].Value = Properties.Resources.warningIcon;
                        else if (eventsCodes[i] <= eventsRanges.Information.max && eventsCodes[i] >= eventsRanges.Information.min)
                            dgvEvents[0, i].Value = Properties.Resources.infoIcon;
                        else
                            dgvEvents[0, i].Value = Properties.Resources.infoIcon;

                        // DateTime.ToString() uses the current culture's short date and long time
                        // pattern.
                        dgvEvents[1, i].Value = eventsExactTimes[i].ToString();
                        // eventMessage maps message text to code; the lookup searches by value,
                        // not by key.
                        dgvEvents[2, i].Value = getEventMessage(eventMessage, eventsCodes[i]);
                        // The code is shown as two uppercase hex digits, so code 5 becomes "0x05"
                        // and code 200 becomes "0xC8".
                        dgvEvents[3, i].Value = "0x" + eventsCodes[i].ToString("X2");
                    }
                    else
                    {
                        // Empty slots get the EMPTY resource image and single-space text;
                        // getUsedRows still counts these rows because " " is neither null nor
                        // DBNull.
                        dgvEvents[0, i].Value = Properties.Resources.EMPTY;
                        dgvEvents[1, i].Value = " ";
                        dgvEvents[2, i].Value = " ";
                        dgvEvents[3, i].Value = " ";
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the first failure since the flag was last cleared gets past this check; the
                // report string built below goes to the debug output.
                if (lorratoError[15] == false)
                    lorratoError[15] = true;
                else
                    return;

                // The report includes only the exception message, not the stack trace.
                string errorReport = "Tomo Error timer'yje-settings refresh1: " + ex.Message;
                CalvaRo.CommonFunctions.DebugPrint(errorReport);
            }
        }

        /// <summary>
        /// Counts the rows whose second column (the time column in the events grid) holds a value;
        /// a null or DBNull cell counts as unused.
        /// </summary>
        private int getUsedRows(DataGridView dgv)
        {
            int numOfFilledRows = 0;
            foreach (DataGridViewRow row in dgv.Rows)
            {
                if (row.Cells[1].Value != null)
                    if (row.Cells[1].Value != DBNull.Value)
                        numOfFilledRows++;
            }

            return numOfFilledRows;
        }

        /// <summary>
        /// Returns the dictionary key whose value equals eventCode. If several keys match, the last
        /// one in enumeration order wins. With no match, it falls back to a generic text chosen by
        /// code range: 1..48 gives "Unknown Fault", 49..96 gives "Unknown Warning", 97..143 gives
        /// "Unknown Event", and anything else keeps "System Fault".
        /// </summary>
        private string getEventMessage(Dictionary<string, int> eventMsg, byte eventCode)
        {
            // The range-based fallback is set first so that any dictionary match in the loop below
            // replaces it.
            string retvalue = "System Fault";
            //fill in the special message and descriptions

            //Decide whether its a system fault, warning or information
            //if none found in table fill the generic one
            if (eventCode <= 48 && eventCode >= 1)
                retvalue = "Unknown Fault";
            else if (eventCode <= 96 && eventCode >= 49)
                retvalue = "Unknown Warning";
            else if (eventCode <= 143 && eventCode >= 97)
                retvalue = "Unknown Event";

            // The whole dictionary is scanned without stopping early, so every lookup costs one
            // pass over all messages.
            foreach (var pair in eventMsg)
            {
                if (pair.Value == eventCode)
                {
                    retvalue = pair.Key;
                }
            }

            return retvalue;
        }

        #endregion populate functions

        #region settings fill and cb stuff


        #region changing comboboxes

        public void changeSettingsMode(int settingsMode)
        {
        }

        #endregion

        #region combobox settings fill cycle
        /// <summary>
        /// Update combobox selected item, if value is not known - form custom bad value combobox
        /// </summary>
        /// <param name="box">The combobox to be updated</param>
        /// <param name="value">The new value of the field</param>
        /// <param name="warnedFlag">if in bad state, remembers if warning message has pop up</param>
        /// <returns>Updating status</returns>
        public bool BMS_UpdateCombobox(ref ComboBox box, ushort value, ref bool warnedFlag)
        {
            RegisterQuattro record = SettingsFields[box.Name];

            // A value is accepted only if it is one of the item values registered for this box in
            // SettingsFields.
            if (SettingsFields[box.Name].comboBoxItems.ContainsValue((int)value))
            {
                // A true result means only that the value is known; the selection itself is
                // skipped when the field was last set by the user or a file load.
                TestAndUpdateSettingsComboBox(value, ref box, ref warnedFlag);
                return true;
            }
            else
            {
                // Passing false shows only the tooltip, with no red highlight or tab switch, and
                // only if warnedFlag is still false.
                ShowBadComboBoxValueMessage(false, box, ref warnedFlag);
                return false;
            }
        }

        #endregion combobox settings fill

        /// <summary>
        /// GetAlowedMinMax converts the pulses limits into the unit selected in
        /// cbDisplayDistanceUnit; if that unit is not one of its known names it returns false and
        /// the old tooltip stays.
        /// </summary>
        private void UpdatePulsesPerUnitToolTip()
        {
            double allowedMin = 0, allowedMax = 0;

            if (GetAlowedMinMax(txtDisplayPulsesPerUnit.Name, ref allowedMin, ref allowedMax))
            {
                string toolTip = "Min. Value: " + allowedMin.ToString("0.00", toolTipCulture) + " | Max. Value: " + allowedMax.ToString("0.00", toolTipCulture);
                txtDisplayPulsesPerUnit.ToolTip = SettingsFields[txtDisplayPulsesPerUnit.Name].registerText + Environment.NewLine + toolTip;
            }
        }

        private void UpdatePulsesPerUnitValue(ComboBoxState_e editedBy, ref SettingsTab settings, string selectedDistanceUnit)
        {
            // If the register state is none of the four handled cases, conversionFrom stays 0 and
            // the box shows 0 in the selected unit.
            uint conversionFrom = 0;
            try
            {
                // A field that is untouched or was last set by the BMS shows the BMS register
                // value; a value set by the user or a file load uses the stored
                // convertedPulsesPerKilometer, so a BMS read does not replace it.
                switch (SettingsFields["txtDisplayPulsesPerUnit"].registerComboBoxState)
                {
                    case ComboBoxState_e.ValueNotSet:
                    case ComboBoxState_e.ValueSetByBMS:
                        conversionFrom = settings.pulsePerUnit;
                        break;
                    case ComboBoxState_e.ValueSetByUser:
                    case ComboBoxState_e.ValueSetByFileLoad:
                        conversionFrom = convertedPulsesPerKilometer;
                        break;
                }

                // The source value is in pulses per kilometer. Meters, feet and yards use integer
                // division: 5000 gives "5" per meter and "1" per foot. Miles gives 5000 × 1.609344
                // = 8046.72, shown as "8047". An unknown unit name leaves the text unchanged.
                switch (selectedDistanceUnit)
                {
                    case "Meters":
                        txtDisplayPulsesPerUnit.Text = (conversionFrom /  1000).ToString();
                        break;
                    case "Kilometers":
                        txtDisplayPulsesPerUnit.Text = conversionFrom.ToString();

                        break;
                    case "Feet":
                        txtDisplayPulsesPerUnit.Text = (conversionFrom /  3281).ToString();
                        break;
                    case "Miles":
                        txtDisplayPulsesPerUnit.Text = Math.Round((float)(conversionFrom *  1.609344f), 0, MidpointRounding.AwayFromZero).ToString("0");
                        break;
                    case "Yards":
                        txtDisplayPulsesPerUnit.Text = (conversionFrom /  1093).ToString();
                        break;
                }

                // Only a BMS-driven update resets the state; calls made for user edits keep
                // whatever state the field already had.
                if (editedBy == ComboBoxState_e.ValueSetByBMS)
                    SettingsFields["txtDisplayPulsesPerUnit"].registerComboBoxState = editedBy;

                // The tooltip is rebuilt after the value because its limits depend on the unit
                // just applied. Any exception in this method skips the remaining steps without
                // notice.
                UpdatePulsesPerUnitToolTip();
            }
            catch
            {
            }
        }

        public void fillSettingsWindow(SettingsTab settings)
        {
            float tempfloat = 0;

            // Raw values divided by 1000 are shown with two decimals, so 4200 becomes "4.20".
            tempfloat = ((float)settings.fullyChVolt) / 1000f;
            txtFullCharVolt.Text = tempfloat.ToString("0.00");

            tempfloat = ((float)settings.fullyDischVolt) / 1000f;
            txtFullDischVolt.Text = tempfloat.ToString("0.00");

            txtFastChargingCur.Text = settings.fastChCurrent.ToString("0");

            tempfloat = ((float)settings.earlyBalanceThresh) / 1000f;
            txtEarlyBalanThresh.Text = tempfloat.ToString("0.00");

            tempfloat = ((float)settings.chargeFinCur) / 1000f;
            txtChargeFinCur.Text = tempfloat.ToString("0.00");

            // Capacity is divided by 100 and shown with one decimal, so 1250 becomes "12.5".
            tempfloat = ((float)settings.singleCellCap) / 100f;
            txtBattCapacity.Text = tempfloat.ToString("0.0");

            txtNumSeriesCells.Text = settings.numOfCells.ToString("0");
            txtAllowDisbalace.Text = settings.allowDisbalance.ToString("0");

            //read phisical SOC value from BMS
            if (!liveDataWindow.GetSocUpdateStatus())
                txtNewSOC.Text = "-"; //Setting this value to "-" for QUAT-797
            else
            {
                // The SOC is divided by 1,000,000 and shown with no decimals, so 85,000,000
                // becomes "85".
                tempfloat = (float)liveDataWindow.GetSOC() / 1000000f;
                txtNewSOC.Text = tempfloat.ToString("0");
            }

            tempfloat = ((float)settings.maxAllowedVolt) / 1000f;
            txtOverVoltCutOff.Text = tempfloat.ToString("0.00");

            tempfloat = ((float)settings.minAllowedVolt) / 1000f;
            txtUnderVoltCutOff.Text = tempfloat.ToString("0.00");

            txtDischOverCurCutOff.Text = settings.criticalDischCur.ToString("0");
            txtCharOverCurCutOff.Text = settings.criticalChCur.ToString("0");


            txtOverHeatCutOff.Text = settings.overHeatCutOffValue.ToString("0");

            // The low-temperature value is cast to float without scaling, unlike the voltage
            // fields.
            tempfloat = ((float)settings.lowTempCutOffValue);
            txtLowTempCutOff.Text = tempfloat.ToString("0");

            tempfloat = ((float)settings.lowVoltRedVal) / 1000.0f;
            txtLowVoltRed.Text = tempfloat.ToString("0.00");

            txtHighTempRed.Text = settings.highTempRedVal.ToString("0");
            txtReducedCharTemp.Text = settings.redCharTempVal.ToString("0");
            txtRedCharCur.Text = settings.redCharCurVal.ToString("0");

            // Bits 0, 1 and 2 of protectionStatus drive the low-voltage, high-temperature and
            // reduced-charge-temperature checkboxes in that order.
            if ((settings.protectionStatus & 0x01) != 0)
                chBoxLowVoltRed.IsChecked = true;
            else
                chBoxLowVoltRed.IsChecked = false;
            if ((settings.protectionStatus & 0x02) != 0)
                chBoxHighTempRed.IsChecked = true;
            else
                chBoxHighTempRed.IsChecked = false;
            if ((settings.protectionStatus & 0x04) != 0)
                chBoxReducedCharTemp.IsChecked = true;
            else
                chBoxReducedCharTemp.IsChecked = false;

            // Before the first complete fill, the low-power settings are checked against the known
            // device and BMS type.
            if (firstSettingsRead == false)
                checkLowPowerSettings(IDTab.deviceKnown, IDTab.bmsType); //need to know if device connected via l.p. adapter

            #region FILLING COMBOBOXES ITEMS

            //checking port mode value
            BMS_UpdateCombobox(ref cbMode, settings.portMode, ref portModeWarned);

            //checking single port switch type value
            BMS_UpdateCombobox(ref cbSinglePortST, settings.singlePortSwitchType, ref singlePortSwitchTypeWarned);

            //checking load switch type value
            BMS_UpdateCombobox(ref cbLoadSwitchType, settings.loadSwitch, ref loadSwitchTypeWarned);
            // The return values of these calls are ignored; an unknown value only triggers the
            // one-time warning for its flag.
            BMS_UpdateCombobox(ref cbLoadWakeup, settings.wakeUpPin, ref loadWakeupWarned);
            BMS_UpdateCombobox(ref cbLoadPrecharge, settings.prechargePin, ref loadPrechargeWarned);
            BMS_UpdateCombobox(ref cbLoadPrechargeDuration, settings.prechargeDuration, ref loadPrechargeDurationWarned);
            BMS_UpdateCombobox(ref cbChargerTypes, settings.chargerType, ref chargerTypesWarned);
            BMS_UpdateCombobox(ref cbChargerDetection, settings.chargerDetectPin, ref chargerDetectPinWarned);
            BMS_UpdateCombobox(ref cbChargerSwitchType, settings.chargerSwitch, ref chargerSwitchTypeWarned);

            BMS_UpdateCombobox(ref cbDisplaySpeedSensorInput, settings.speedSensorInput, ref displaySpeedSensorInputWarned);
            BMS_UpdateCombobox(ref cbDisplayDistanceUnit, settings.distUnitName, ref displayDistanceUnitWarned);
            // This must follow the distance-unit combobox update, because it reads that combobox's
            // selected name to choose the conversion.
            UpdatePulsesPerUnitValue(ComboBoxState_e.ValueSetByBMS, ref settings, GetComboBoxSelectedItemName(ref cbDisplayDistanceUnit));
            BMS_UpdateCombobox(ref cbDisplayProtocol, settings.protocols, ref displayProtocolWarned);
            BMS_UpdateCombobox(ref cbDisplayBroadcast, settings.broadcastTime, ref displayBroadcastWarned);

            txtAutoRecovery.Text = settings.autoRecovery.ToString("0");

            BMS_UpdateCombobox(ref cbTemperatureSensorType, settings.temperatureSensorType, ref temperatureSensorTypeWarned);

            #endregion

            // settingsState is settingsViewUpdated while the checks run and becomes
            // settingsChecked afterward.
            settingsState = settingsState_e.settingsViewUpdated;
            // PerformCheckers handles every combobox that TestAndUpdateSettingsComboBox changed
            // during this fill.
            PerformCheckers();
            // The IO multiple-usage report runs at most once, and only while
            // needUpdateFirmwareLabel is false; currentSettingsChecked blocks later runs.
            if (needUpdateFirmwareLabel == false && !currentSettingsChecked)
            {
                reportIOMultipleUsage();
                currentSettingsChecked = true;
            }
            settingsState = settingsState_e.settingsChecked;

            if (!firstSettingsRead)
            {
                // On the first fill only, the three settings grids are enabled and
                // firstSettingsRead is set. Later fills skip this block and the low-power check
                // above.
                grdCellSettings.IsEnabled = true;
                grdSafetySettings.IsEnabled = true;
                grdPeriphSettings.IsEnabled = true;
                firstSettingsRead = true;
            }
        }

        private void EnableUserControls()
        {
            // Each SettingsFields key is looked up by name in gridLiveData's name scope; a key
            // that does not name a ComboBox or TextBox is skipped.
            foreach (var registerQuattro in SettingsFields)
            {
                var control = gridLiveData.FindName(registerQuattro.Key);
                if (control is ComboBox)
                    ((ComboBox)control).IsEnabled = true;

                if (control is TextBox)
                    ((TextBox)control).IsEnabled = true;
            }
        }

        private void DisableUserControls()
        {
            foreach (var registerQuattro in SettingsFields)
            {
                // Uses the same name lookup as EnableUserControls, with the opposite state.
                var control = gridLiveData.FindName(registerQuattro.Key);
                if (control is ComboBox)
                    ((ComboBox)control).IsEnabled = false;

                if (control is TextBox)
                    ((TextBox)control).IsEnabled = false;
            }
        }

        public void PerformCheckers()
        {
            // comboboxesToCheck is filled by TestAndUpdateSettingsComboBox whenever it changes a
            // selection.
            foreach (var item in comboboxesToCheck)
            {
                var cb = gridLiveData.FindName(item);

                if (cb is ComboBox)
                    SettingsCbChangedChecker((ComboBox)cb);
            }

            // The queue is cleared even for names that did not resolve to a ComboBox, so each
            // queued change is checked at most once.
            comboboxesToCheck.Clear();
        }

        public void fillEmptySettingsWindow()
        {

            // Only text boxes get the "-" placeholder; comboboxes keep their current selection.
            foreach (var registerQuattro in SettingsFields)
            {

                string settingsTotype = (string)registerQuattro.Key;


                // Each key starts a new depth-first search of the whole main window tree and takes
                // the first TextBox with that name.
                var text = FindChild<TextBox>(Application.Current.MainWindow, settingsTotype);


                if(text != null)
                {
                    text.Text = "-";
                }

            }
        }

        #endregion

        #region  combobox tests and stuff



        #region changing comboboxes
        private void TestAndUpdateSettingsComboBox(ushort value, ref ComboBox box, ref bool noticedFlag)
        {
            string selected = "";

            try
            {
                // The current selection is read before any change, so it can be compared with the
                // BMS value.
                selected = GetComboBoxSelectedItemName(ref box); //null if pickup failed

                // A BMS value is applied only if the field is untouched or was last set by the
                // BMS; values from the user or a file load are kept.
                if (SettingsFields[box.Name].registerComboBoxState == ComboBoxState_e.ValueNotSet || SettingsFields[box.Name].registerComboBoxState == ComboBoxState_e.ValueSetByBMS)
                {

                    // Any exception from the lookup or the selection goes to the catch below and
                    // is treated as a bad value.
                    KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem> temp = SettingsFields[box.Name].comboBoxItems.GetItem(value);
                    //set selected value to the one read from BMS
                    if (firstSettingsRead == false || temp.Key != selected)
                    {
                        // On the first read the selection is always set; later it is set only when
                        // the text differs. Each change queues the box name for PerformCheckers.
                        box.SelectedItem = temp;
                        this.comboboxesToCheck.Add(box.Name);
                        lblConfigurationStatus.Content = "Status: Configuration has been read from BMS";
                    }
                }
            }
            catch // bad combobox value
            {
                // Passing true adds the red highlight and the tab switch to the one-time tooltip
                // warning.
                ShowBadComboBoxValueMessage(true, box, ref noticedFlag);
            }
        }

        private void ShowBadComboBoxValueMessage(bool colorComboBox, ComboBox box, ref bool noticedFlag)
        {
            // noticedFlag limits the warning to one showing until the caller clears the flag.
            if (noticedFlag == false)
            {
                ToolTip tip = new ToolTip();

                if (colorComboBox)
                {
                    // The tab switch to index 5 of tConMainNew is queued on the dispatcher, so it
                    // runs after the current handler returns.
                    this.Dispatcher.BeginInvoke((Action)(() => tConMainNew.SelectedIndex = 5), new object[0]);
                    box.Background = Brushes.Red;
                    box.Text = "--";
                    box.IsDropDownOpen = true;
                }

                // The styled warning appears only if the box already has a ToolTip object; a plain
                // string tooltip is left alone.
                if (box.ToolTip != null && box.ToolTip is ToolTip)
                {
                    ToolTip localToolTip = (ToolTip)box.ToolTip;
                    localToolTip.PlacementTarget = box;
                    localToolTip.Style = FindResource("UnknownSettingValueTooltipStyle") as Style;
                    localToolTip.IsOpen = true;
                }

                // The flag is set even when no tooltip could be shown, so later bad values for
                // this field stay silent.
                noticedFlag = true;
            }
        }

        // generic function that can be used to find child with a given name or type
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid.
            if (parent == null)
            {
                return null;
            }

            // The search is depth-first in child order and returns the first match, or null if
            // none is found.
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {

                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // Only children that are not of type T are searched deeper. A T child whose name
                // does not match ends that branch, so a matching T nested inside it is never
                // found.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!String.IsNullOrEmpty(childName))
                {
                    // An element that is not a FrameworkElement has no Name to compare and is
                    // skipped.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    // With a null or empty name, the first element of type T found in the search
                    // is returned.
                    break;
                }
            }

            return foundChild;
        }



        private ComboBoxItem GetComboBoxItemByContents(ref ComboBox box, string itemText)
        {
            // Every item must be a ComboBoxItem for the cast; Content text is compared with
            // String.Compare, which is case-sensitive and culture-aware.
            var collection = box.Items.Cast<object>().Where(item => String.Compare(((ComboBoxItem)item).Content.ToString(), itemText) == 0);

            // ContainerFromItem returns null when WPF has not generated a container for the item,
            // and the null result is then passed on to the caller.
            var comboBoxItem = (ComboBoxItem)box.ItemContainerGenerator.ContainerFromItem(collection.ToArray()[0]);

            if (comboBoxItem != null)
                return comboBoxItem;
            return null;
        }

        private bool DisableComboBoxItem(ref ComboBox box, string itemText)
        {
            // The result is false when no generated container exists for the text, and the item
            // then stays enabled.
            var comboBoxItem = GetComboBoxItemByContents(ref box, itemText);

            if (comboBoxItem != null)
            {
                comboBoxItem.IsEnabled = false;
                return true;
            }

            return false;
        }

        private ComboBoxItem GetCombobBoxItemByText(ref ComboBox box, string itemText)
        {
            box.ApplyTemplate();
            var presenter = (ItemsPresenter)box.Template.FindName(itemText, box);

            if (presenter != null)
            {
                presenter.ApplyTemplate();
            }
            else
                Console.Write("some shit happened/n");

            return null;
        }

        #endregion

        #region tests

        private UInt16 getNumOfCells(LiveDataTab liveData, UInt16 maxCellNum)
        {
            return liveData.numberOfCells;
        }

        private static float getMinVoltage(LiveDataTab liveData, UInt16 maxCellNum)
        {
            // 43000 is the starting minimum; cells reading 0 are skipped as absent, so with no
            // non-zero cell the result is 4.3.
            ushort retval = 43000;

            try
            {
                for (var i = 0; i < maxCellNum; i++)
                {
                    if (liveData.cellVoltages[i] != 0)
                    {
                        if (liveData.cellVoltages[i] < retval)
                        {
                            // The smallest non-zero raw reading is kept. Example: readings 36500
                            // and 37200 give 36500.
                            retval = liveData.cellVoltages[i];
                        }
                    }
                }
            }
            catch
            {
            }

            // The raw value is divided by 10,000, so 36500 becomes 3.65. If maxCellNum goes past
            // the array, the exception stops the scan and the minimum found so far is kept.
            return ((float)retval) / 10000.0f;
        }

        #endregion

        #endregion
        #endregion
        #region other functions

        private bool GetAlowedMinMax(string controlElementName, ref double min, ref double max)
        {
            int start = 0;
            int quantity = 0;
            int registerFactor = 0;
            int minInt = 0, maxInt = 0;

            if (SettingsFields.ContainsKey(controlElementName))
            {
                start = SettingsFields[controlElementName].startRegister;
                quantity = SettingsFields[controlElementName].registerQuantity;
                registerFactor = SettingsFields[controlElementName].registerFactor;

                // registerQuantity picks the layout: 1 means a single 16-bit register, 2 means a
                // 32-bit value split across two registers with the low word first.
                switch (quantity)
                {
                    case 1: //uint
                        // Battery capacity (register 6) and new SOC (register 28) are unsigned.
                        if (start == 6 || start == 28)
                        {
                            // Example: a raw minimum of -1 read as unsigned becomes 65535.
                            minInt = (int)(ushort)minSettingsValues[start];
                            maxInt = (int)(ushort)(maxSettingsValues[start] & 0xFFFF);
                        }
                        else
                        {
                            // Other single registers keep the minimum's sign but mask the maximum
                            // to 16 bits, so a maximum with its top bit set reads as 0x8000 to
                            // 0xFFFF.
                            minInt = (int)minSettingsValues[start];
                            maxInt = (int)(maxSettingsValues[start] & 0xFFFF);
                        }
                        break;
                    case 2: //int
                        // Example: low 0x86A0 and high 0x0001 combine to 100000. Both low words
                        // are masked, so a low word with its top bit set does not sign-extend.
                        minInt = (int)(minSettingsValues[start] & 0xFFFF | (minSettingsValues[start + 1] << 16));
                        maxInt = (int)(maxSettingsValues[start] & 0xFFFF | (maxSettingsValues[start + 1] << 16));
                        // The pulses limits are stored per kilometer and converted with the same
                        // factors that UpdatePulsesPerUnitValue uses, but rounded instead of
                        // truncated.
                        if (controlElementName == "txtDisplayPulsesPerUnit")
                        {
                            switch (GetComboBoxSelectedItemName(ref cbDisplayDistanceUnit))
                            {
                                #region with pulsePerkMLogic
                                case "Kilometers":
                                    break;
                                case "Meters":
                                    // Both limits are converted to the selected unit.
                                    minInt = (int)Math.Round((float)(minInt / 1000.0f), 0, MidpointRounding.AwayFromZero);
                                    // Example: limits 500 and 20000 per kilometer become 1 and 20
                                    // per meter, because 0.5 rounds away from zero.
                                    maxInt = (int)Math.Round((float)(maxInt / 1000.0f), 0, MidpointRounding.AwayFromZero);
                                    break;
                                case "Feet":
                                    minInt = (int)Math.Round((float)(minInt / 3281.0f), 0, MidpointRounding.AwayFromZero);
                                    maxInt = (int)Math.Round((float)(maxInt / 3281.0f), 0, MidpointRounding.AwayFromZero);
                                    break;
                                case "Miles":
                                    minInt = (int)Math.Round((float)(minInt * 1.609344f), 0, MidpointRounding.AwayFromZero);
                                    maxInt = (int)Math.Round((float)(maxInt * 1.609344f), 0, MidpointRounding.AwayFromZero);
                                    break;
                                case "Yards":
                                    minInt = (int)Math.Round((float)(minInt / 1093.0f), 0, MidpointRounding.AwayFromZero);
                                    maxInt = (int)Math.Round((float)(maxInt / 1093.0f), 0, MidpointRounding.AwayFromZero);
                                    break;
                                #endregion

                                default:
                                    // An unknown or missing unit name returns false and leaves min
                                    // and max unchanged.
                                    return false;

                            }
                        }
                        break;
                    default:
                        // Any other quantity keeps minInt and maxInt at 0, so the method returns
                        // true with limits of 0 and 0.
                        break;
                }

                // Division is done in double, so a raw 4200 with factor 1000 gives 4.2; a factor
                // of 0 gives infinity or NaN rather than an exception.
                min = (double)minInt / registerFactor;
                max = (double)maxInt / (double)registerFactor;

                return true;
            }
            else
                return false;
        }

        private void ShowPopup(KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem> item, popupModes mode = popupModes.sameIO, string warningText = "")
        {
            // Each call creates a new popup that opens immediately, positioned below its placement
            // target.
            Popup popup = new Popup();
            WarningPopup MessagePopup = new WarningPopup();
            MessagePopup.Control = item.Key;
            MessagePopup.text = warningText;
            popup.Child = MessagePopup;
            popup.AllowsTransparency = true;
            popup.IsOpen = true;
            popup.Placement = PlacementMode.Bottom;


            #region popupsCollection

            double popupHeight = MessagePopup.ActualHeight;
            // Closed popups are dropped from the list first, so only visible ones are restacked.
            popups = popups.Where(pop => pop.IsOpen).ToList();

            int numberOfPopups = popups.Count;

            // Existing popups are pushed upward. Example: height 30 with two open popups moves the
            // older one to offset 60 and the newer to 30, and the new popup stays at 0.
            double verticalOffset = popupHeight * numberOfPopups;

            foreach (Popup openPopup in popups)
            {
                openPopup.VerticalOffset = verticalOffset;
                verticalOffset -= popupHeight;
            }

            // The new popup is added last, so the next call moves it up by one height.
            popups.Add(popup);


            #endregion
        }

        private void ShowWarningPopup(ComboBox componentToDehighlight, string warningText)
        {
            Popup popup = new Popup();
            WarningPopupMessage MessagePopup = new WarningPopupMessage();
            MessagePopup.messageText = warningText;
            if (componentToDehighlight != null)
            {
                // The highlighted combobox is handed to the message control together with the
                // yellow background set below.
                MessagePopup.componentToDehighlight = componentToDehighlight;

                componentToDehighlight.Background = System.Windows.Media.Brushes.Yellow;
            }


            popup.Child = MessagePopup;
            popup.AllowsTransparency = true;
            popup.IsOpen = true;
            popup.Placement = PlacementMode.Bottom;


            double popupHeight = MessagePopup.ActualHeight;
            // Stacking works as in ShowPopup: closed popups are pruned and the open ones are moved
            // up by one height each.
            popups = popups.Where(pop => pop.IsOpen).ToList();

            int numberOfPopups = popups.Count;

            double verticalOffset = popupHeight * numberOfPopups;

            foreach (Popup openPopup in popups)
            {
                openPopup.VerticalOffset = verticalOffset;
                verticalOffset -= popupHeight;
            }

            popups.Add(popup);
        }


        private List<TextBox> GetTabTextBoxes(Grid grid)
        {
            // Only two levels are searched: direct TextBox children, and TextBoxes directly inside
            // a child Grid or inside a GroupBox whose content is a Grid.
            List<TextBox> textBoxes = new List<TextBox>();
            UIElementCollection children = grid.Children;

            for (UInt16 i = 0; i < children.Count; i++)
            {
                if (children[i] is TextBox)
                {
                    textBoxes.Add(children[i] as TextBox);
                }
                else if (children[i] is Grid)
                {
                    // Nested grids are read through VisualTreeHelper, so only their direct visual
                    // children are checked and deeper TextBoxes are missed.
                    int childrenCount = VisualTreeHelper.GetChildrenCount(children[i]);

                    for (var j = 0; j < childrenCount; j++)
                    {
                        var child = VisualTreeHelper.GetChild(children[i], j);
                        if (child is TextBox)
                        {
                            textBoxes.Add(child as TextBox);
                        }
                    }
                }
                else if (children[i] is GroupBox)
                {
                    GroupBox localGroupBox = (GroupBox)children[i];
                    // A GroupBox whose content is not a Grid adds nothing.
                    if (localGroupBox.Content is Grid)
                    {
                        Grid childrenGrid = (Grid)localGroupBox.Content;
                        if (childrenGrid != null)
                        {
                            int childrenCount = VisualTreeHelper.GetChildrenCount(childrenGrid);

                            for (var j = 0; j < childrenCount; j++)
                            {
                                var child = VisualTreeHelper.GetChild(childrenGrid, j);
                                if (child is TextBox)
                                {
                                    textBoxes.Add(child as TextBox);
                                }
                            }
                        }
                    }
                }
            }

            return textBoxes;
        }

        private void setSettingsToolTips(short[] minValues, short[] maxValues)
        {
            double min = 0, max = 0;

            // Cell settings are gathered through GetTabTextBoxes, which includes nested grids;
            // critical events and display use only their direct TextBox children.
            textBoxList.AddRange(GetTabTextBoxes(grdCellSettings));
            textBoxList.AddRange(from child in grdCriticalEvents.Children.OfType<TextBox>() select child);
            textBoxList.AddRange(from child in grdDisplay0.Children.OfType<TextBox>() select child);

            foreach (var control in textBoxList)
            {
                // Text boxes without a SettingsFields entry, or whose limits cannot be resolved,
                // keep their existing tooltip.
                if (GetAlowedMinMax(control.Name, ref min, ref max))
                {
                    string tool_tip;

                    // The note about disabling automatic recovery is added only when that field's
                    // minimum is exactly 0.
                    if (control.Name == "txtAutoRecovery" && min == 0)
                        tool_tip = "Min. Value: " + min.ToString("0.00", toolTipCulture) + " | Max. Value: " + max.ToString("0.00", toolTipCulture) + Environment.NewLine + "To disable Automatic Recovery enter 0";
                    else
                        tool_tip = "Min. Value: " + min.ToString("0.00", toolTipCulture) + " | Max. Value: " + max.ToString("0.00", toolTipCulture);

                    // The tooltip is the register's description text followed by the limits,
                    // formatted with toolTipCulture to two decimals.
                    control.ToolTip = SettingsFields[control.Name].registerText + Environment.NewLine + tool_tip;
                }
            }
        }
        #endregion
    }
}
