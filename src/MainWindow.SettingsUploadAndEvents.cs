/*
 * Turns edited settings controls into a flat buffer of register-address and value words for
 * writing to the battery management system, hooks the peripheral combo boxes to one shared change
 * handler, polls the device event log and passes it to the events window, and resets connection
 * state when a device is attached. The field tables SettingsFields, ZeroSettingsFields and
 * ActiveSettingsFields are shared by these methods. getAndShowEvents uses full event reads while
 * the events window reports the full read incomplete, and new-event reads after that.
 * InitAfterBmsConnected clears the settings and identity state and marks the interface opened only
 * as its last step.
 */
using Battery_Insider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO.Ports;
using System.Linq.Expressions;
using System.Threading;
using System.Management;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Globalization;
using CalvaRo;
using static CalvaRo.CommonFunctions;
using System.Windows.Forms.DataVisualization.Charting;


namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fills txBuffer with word pairs, a register address followed by the value to write, for
        /// each name in activeFields that SettingsFields knows. Only tab 3 produces writes; any
        /// other tab returns before regsToBeSent is set or activeFields is cleared. On return
        /// regsToBeSent is the number of words used and activeFields is empty. A text that
        /// double.Parse cannot read throws FormatException, and the list is then not cleared.
        /// </summary>
        void fillSmartModbusTransmitBuf13(int usedTab, ref ushort[] txBuffer, List<string> activeFields, ref int regsToBeSent)
        {
            // Settings registers are addressed 300 above their start register in the field table,
            // so a field starting at 12 is sent to 312.
            int baseTxOffset = 300;
            int regAddr = 0;
            int regQuant = 0;
            bool boolLoaded = false;

            // index is the next free word in txBuffer; each register write advances it by two,
            // address then value.
            int index = 0;

            switch (usedTab)
            {
                case (0): return;
                case (1): return;
                case (2): return;
                case (3): break;
                case (4): return;
                //tab 4 or tab not defined - no writes
                default: return;
            }

            foreach (string txtBoxContent in activeFields)
            {
                // FindName looks the control up in the grid's name scope; a name that is not found
                // gives null, which matches none of the type tests below.
                var name = gridLiveData.FindName(txtBoxContent);
                //if field is defined and of expected type
                if (SettingsFields.ContainsKey(txtBoxContent))
                {
                    //write float to register and meta-register
                    if (name is TextBox)
                    {

                        regAddr = baseTxOffset + SettingsFields[txtBoxContent].startRegister;
                        regQuant = SettingsFields[txtBoxContent].registerQuantity;
                        if (regQuant == 1)
                        {
                            // Commas become points and invariant culture is used, so "2,5" and
                            // "2.5" both read as 2.5, and "1,000" reads as 1.0 because thousands
                            // separators are not allowed.
                            double valueToBeSet = double.Parse((name as TextBox).Text.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                            // The scaled value is rounded to the nearest unit before the cast to
                            // ushort. With a register factor of 1000, an entry of 2.01 is sent as
                            // 2010, not as the 2009 that 2009.999... would truncate to.
                            valueToBeSet *= SettingsFields[txtBoxContent].registerFactor;
                            txBuffer[index++] = (ushort)regAddr;
                            txBuffer[index++] = (ushort)Math.Round(valueToBeSet, MidpointRounding.AwayFromZero);

                        }
                        else if (regQuant == 2)
                        {
                            // The factor is applied before the value is rounded to an integer, as
                            // for one-register fields, so 2.5 with a factor of 10 is sent as 25.
                            uint valueToBeSet = (uint)Math.Round(double.Parse((name as TextBox).Text.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * SettingsFields[txtBoxContent].registerFactor, MidpointRounding.AwayFromZero);
                            //if current field is distanceUnit value, take to be sent from current ComboBox
                            if (txtBoxContent == "txtDisplayPulsesPerUnit")
                            {
                                // For the pulses field the already scaled value is passed to the
                                // settings window with the selected distance unit, and its result
                                // replaces what is sent.
                                valueToBeSet = settingsWindow.GetPulsesPerKilometer(SettingsFields.SingleOrDefault(p => p.Key == txtDisplayPulsesPerUnit.Name), ref maxSettingsValues, GetComboBoxSelectedItemName(ref cbDisplayDistanceUnit), valueToBeSet);
                            }
                            // Two-register values go out low word first at regAddr and high word
                            // at regAddr + 1, so 70000 (0x11170) is sent as 0x1170 then 0x0001.
                            txBuffer[index++] = (ushort)regAddr;
                            txBuffer[index++] = (ushort)(valueToBeSet & 0xFFFF);
                            txBuffer[index++] = (ushort)(regAddr + 1);
                            txBuffer[index++] = (ushort)((valueToBeSet & 0xFFFF0000) >> 16);
                        }

                    }

                    //write combobox to register and meta-register
                    else if (name is ComboBox)
                    {

                        regAddr = baseTxOffset + SettingsFields[txtBoxContent].startRegister;
                        regQuant = SettingsFields[txtBoxContent].registerQuantity;
                        if (regQuant == 0)
                        {
                            // Combo boxes with a register quantity of 0 hold a bit field, whose
                            // first bit and width come from ZeroSettingsFields.
                            int bitstart = ZeroSettingsFields[((name as ComboBox).Name).ToString()].bitStartPosition;
                            int bits = ZeroSettingsFields[((name as ComboBox).Name).ToString()].numberOfBits;
                            int valueToBeSet = (name as ComboBox).SelectedIndex;
                            // (2 << (bits - 1)) - 1 equals 2 to the power bits, minus 1, so 3 bits
                            // give a mask of 7; a selected index of 5 with bitstart 4 is sent as
                            // 0x50, with every other bit of the register sent as zero.
                            int maskBits = (2 << (bits - 1)) - 1;
                            txBuffer[index++] = (ushort)regAddr;
                            txBuffer[index++] = (ushort)((valueToBeSet & maskBits) << bitstart);
                        }
                        else if (regQuant == 1)
                        {
                            txBuffer[index++] = (ushort)regAddr;
                            // The selected item is expected to be a KeyValuePair holding a
                            // ZALVATIAComboBoxItem. If nothing is selected, .Value throws
                            // InvalidOperationException.
                            var selectedValue = ((name as ComboBox).SelectedItem as KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>?);
                            txBuffer[index++] = (ushort)(selectedValue.Value.Value.ItemCode);
                        }
                        // This runs for every combo box with a known field, including register
                        // quantities other than 0 and 1, which write nothing.
                        var activeCb = SettingsFields[(name as ComboBox).Name];
                        //item selected, so new value comming
                        activeCb.registerComboBoxState = ComboBoxState_e.ValueNotSet;
                        SettingsFields[(name as ComboBox).Name] = activeCb;
                    }

                    //write checkbox to register and meta-register
                    else if (name is CheckBox)
                    {
                        regAddr = baseTxOffset + SettingsFields[txtBoxContent].startRegister;
                        // The three reduction switches are bits 0, 1 and 2 of the protection
                        // status register. Every other bit is sent as last read, so each edited
                        // box writes the same whole register.
                        int txValue = settingsWindow.protectionStatus & ~0x07;
                        // The bits come from the three named check boxes, whichever box is in
                        // activeFields, so their current states are always sent together.
                        if (chBoxLowVoltRed.IsChecked == true)
                            txValue |= 0x01;
                        if (chBoxHighTempRed.IsChecked == true)
                            txValue |= 0x02;
                        if (chBoxReducedCharTemp.IsChecked == true)
                            txValue |= 0x04;
                        txBuffer[index++] = (ushort)regAddr;
                        txBuffer[index++] = (ushort)txValue;
                    }

                }

                //check everything but when no chekboxes are defined and stop loop after first execution of code below
                if (ActiveSettingsFields.Contains("checkBoxValue") && boolLoaded == false)
                {

                    // When ActiveSettingsFields holds "checkBoxValue", one extra pair with value 0
                    // is appended at the address of the field handled in that pass, whatever its
                    // type; boolLoaded keeps this to once per call.
                    boolLoaded = true;
                    regAddr = baseTxOffset + SettingsFields[txtBoxContent].startRegister;

                    short txValue = 0;
                    txBuffer[index++] = (ushort)regAddr;
                    txBuffer[index++] = (ushort)txValue;
                }
            }

            // regsToBeSent counts words, not registers: one one-register text field and one
            // two-register field give 2 + 4 = 6.
            regsToBeSent = index;

            boolLoaded = false;
            // Clearing the caller's list means these fields are not sent again by the next call
            // unless they are added back.
            activeFields.Clear();
        }        
        /// <summary>
        /// Each call adds another subscription to all fourteen boxes, so calling it twice makes
        /// PeripheralsSettingsChanged run twice per selection change.
        /// </summary>
        public void EnableEventsTxtCb()
        {
            cbMode.SelectionChanged += PeripheralsSettingsChanged;
            cbSinglePortST.SelectionChanged += PeripheralsSettingsChanged;
            cbLoadSwitchType.SelectionChanged += PeripheralsSettingsChanged;
            cbLoadWakeup.SelectionChanged += PeripheralsSettingsChanged;
            cbLoadPrecharge.SelectionChanged += PeripheralsSettingsChanged;
            cbLoadPrechargeDuration.SelectionChanged += PeripheralsSettingsChanged;
            cbChargerTypes.SelectionChanged += PeripheralsSettingsChanged;
            cbChargerDetection.SelectionChanged += PeripheralsSettingsChanged;
            cbChargerSwitchType.SelectionChanged += PeripheralsSettingsChanged;
            cbDisplaySpeedSensorInput.SelectionChanged += PeripheralsSettingsChanged;
            cbDisplayDistanceUnit.SelectionChanged += PeripheralsSettingsChanged;
            cbDisplayProtocol.SelectionChanged += PeripheralsSettingsChanged;
            cbDisplayBroadcast.SelectionChanged += PeripheralsSettingsChanged;
            cbTemperatureSensorType.SelectionChanged += PeripheralsSettingsChanged;
        }          
        /// <summary>
        /// Returns whether the read from the device succeeded. lastEventCode gets byte 7 of the
        /// response, or 0xFF when none was taken, and hotEventFound is set only in the new-events
        /// path when a scanned code byte equals hotEvent.
        /// </summary>
        public bool getAndShowEvents(ref byte lastEventCode, byte hotEvent, ref bool hotEventFound)
        {

            byte eventCode = 0xFF;
            bool retVal = false;
            hotEventFound = false;
            if (!eventsWindow.eventsFullReadCompleted)
            {
                retVal = false;
                // The count printed is Length / 4 - 1, so a 12-byte buffer prints 2.
                DebugPrint((events.Length / 4 - 1).ToString());
                // readEvents takes events by ref, so the array after the call can differ in length
                // from the one passed in.
                retVal = ener.readEvents(1, (byte)EventsType.ALL_EVENTS, ref events, tBoxTx, tBoxRx);
                if (retVal)
                {
                    if (events.Length > 7)
                    {
                        eventCode = events[7];
                    }
                    eventsWindow.FillData(events);
                    DebugPrint("Fill Full Events: " + (events.Length / 4 - 1).ToString());      
                    //update events window widget
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // The queued lambda does not touch events, so clearing the buffer below
                        // does not affect this later refresh on the UI thread.
                        fillFullEventsWindow(eventsWindow);
                    }));
                    // The full read is noted as done only after a successful read; on failure
                    // nothing is noted.
                    eventsWindow.NoteEventsFullReadPerformed();
                    Thread.Sleep(10);
                    //clear all read events
                    Array.Resize(ref events, 1);
                    // The buffer is shrunk to one zeroed byte before the next read.
                    for (int i = 0; i < events.Length; i++)
                    {
                        events[i] = 0;
                    }
                }

            }
            else
            {
                Thread.Sleep(10);
                retVal = false;
                retVal = ener.readEvents(1, (byte)EventsType.NEW_EVENTS, ref events, tBoxTx, tBoxRx);

                if (retVal)
                {
                    CalvaRo.CommonFunctions.DebugPrint("New events, bytecount: " + events.Length);
                    // A response of 4 bytes or fewer is left in events as returned; one of 5 to 7
                    // bytes is cleared without anything being stored.
                    if ((eventsWindow.eventsFullReadCompleted == true) && (events.Length > 4))
                    {
                        //store it only if all events have been already stored, means full load has been completed at least once
                        if (events.Length > 7)
                        {
                            eventCode = events[7];
                            eventsWindow.FillNewData(events);
                            //update events window widget
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                addNewEvents(eventsWindow);
                            }));

                            // Code bytes are checked every 4 bytes from index 7, so a 15-byte
                            // buffer checks indices 7 and 11.
                            for (int i = 7; i < events.Length; i += 4)
                            {
                                if (events[i] == hotEvent)
                                {
                                    hotEventFound = true;
                                    CommonFunctions.DebugPrint("Time to Update All Events");

                                }
                            }
                        }

                        Thread.Sleep(20);
                        //clear all read events
                        for (int i = 0; i < events.Length; i++)
                        {
                            events[i] = 0;
                        }
                        Array.Resize(ref events, 1);

                    }
                }

            }
            // eventCode stays 0xFF when the read failed or returned 7 bytes or fewer.
            lastEventCode = eventCode;
            return retVal;
        }
        /// <summary>
        /// Resets the window for a newly connected device: settings grids are disabled, field
        /// states and pending edits are cleared, identity and version caches go back to their
        /// starting values, and retry counters are reloaded.
        /// </summary>
        public void InitAfterBmsConnected()
        {
            // The grid changes are queued to the UI thread, so they can take effect after this
            // method returns.
            grdPeriphSettings.Dispatcher.BeginInvoke((Action)(() =>
            {
                grdCellSettings.IsEnabled = false;
                grdSafetySettings.IsEnabled = false;
                grdPeriphSettings.IsEnabled = false;
            }));
            settingsWindow.SetMinMaxInvalid();
            eventsWindow.MakeNoteToFullReadEvents();
            foreach (var item in SettingsFields)
            {
                // Every field, not only combo boxes, is set back to ValueNotSet.
                SettingsFields[item.Key].registerComboBoxState = ComboBoxState_e.ValueNotSet;
            }
            currentSettingsChecked = false;
            oldPeripheralsComboBoxValue = "";
            settingsFetchFromBmsStoped = false;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                dehighlightFields();
            }));
            // Pending edited field names are dropped here.
            ActiveSettingsFields.Clear();
            // minMaxTriesLeft and bmsTypeCnt are both reloaded to 5.
            minMaxTriesLeft = 5;
            needUpdateFirmwareLabel = true;
            firstSettingsRead = false;
            bmsStarted = true;
            settingsState = settingsState_e.settingsBufferEmpty;
            settingsWindow.SetMinMaxInvalid();
            LiveDataTab.cellViewMinMaxKnown = false;

            // Version caches go back to 0 and hardware type and current sensor to 0xFFFF,
            // alongside the ID tab's unknown flags.
            lastKnownFwVer = 0;
            lastKnownHwVer = 0;
            lastKnownHwType = 0xFFFF;
            lastKnownCurrentSensor = 0xFFFF;
            IDTab.serialKnown = false;
            IDTab.bmsType = bmsPowerType.unknown;
            IDTab.currentSensor = CalvaRo.currentSensorType.unknown;

            bmsTypeCnt = 5;
            IDTab.deviceKnown = false;
            liveDataWindow.ResetSocUpdateStatus();

            // Setting the interface state last means a reader of it sees opened only after every
            // reset above, though the UI-thread work queued earlier may still be pending.
            bmsInterface.interfaceState = CommunicationInterface.e_intefaceStates.opened;
        }
    }
}
