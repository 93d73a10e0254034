/*
 * Keeps the settings combo boxes consistent with the chosen display protocol and the BMS power
 * type by enabling or disabling individual items in SettingsFields. When a box's current selection
 * becomes disabled, the box is painted red, its text set to "--", its drop-down opened and its
 * existing ToolTip shown with an error style. Low-power warnings go through
 * checkLowPowerAwailability, whose per-box flags are passed by ref so each box is warned at most
 * once until its flag is cleared. IsIoSupportedByHw and is_IO_UsedMultipleTimes answer per-IO
 * questions for callers: whether the hardware type allows an IO in a direction, and which elements
 * share one IO.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CalvaRo;

namespace Battery_Insider
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the key of the selected display protocol and sets the three shortest broadcast
        /// intervals accordingly. Keys other than the three handled here leave the broadcast items
        /// as they are. There is no shown-once flag here, so every call with SOC-BAR and a disabled
        /// selection repeats the warning.
        /// </summary>
        public void CommunicationSettingsChecker()
        {
            // With no protocol selected the method does nothing at all.
            if (cbDisplayProtocol.SelectedItem != null)
                switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplayProtocol.SelectedItem).Key)
                {
                    // CA V3 and ASCII behave identically and re-enable all three intervals;
                    // neither clears a red background left by an earlier SOC-BAR warning.
                    case "CA V3":
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.1 s."].IsEnabled = true;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.2 s."].IsEnabled = true;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.5 s."].IsEnabled = true;
                        break;
                    case "ASCII":
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.1 s."].IsEnabled = true;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.2 s."].IsEnabled = true;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.5 s."].IsEnabled = true;
                        break;
                    case "SOC-BAR":
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.1 s."].IsEnabled = false;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.2 s."].IsEnabled = false;
                        SettingsFields["cbDisplayBroadcast"].comboBoxItems["0.5 s."].IsEnabled = false;
                        // Only a selection that is one of the three intervals just disabled
                        // triggers the warning; any other selected interval stays enabled, so the
                        // box is left alone.
                        if (cbDisplayBroadcast.SelectedItem != null &&
                            (!((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplayBroadcast.SelectedItem).Value.IsEnabled))
                        {
                            var toolTip = new ToolTip();
                            cbDisplayBroadcast.Background = (Brush)Brushes.Red;
                            cbDisplayBroadcast.Text = "--";
                            cbDisplayBroadcast.IsDropDownOpen = true;
                            // The message is only shown if the box already carries a ToolTip
                            // object; otherwise the red background and open drop-down are the only
                            // signal.
                            if (cbDisplayBroadcast.ToolTip is ToolTip)
                            {
                                var announcement = (ToolTip)cbDisplayBroadcast.ToolTip;
                                announcement.PlacementTarget = cbDisplayBroadcast;
                                // The message text goes into the shared customTooltipMessage
                                // field, not into the tooltip itself.
                                customTooltipMessage = "Broadcast intervals: 0.1 s, 0.2 s and 0.5 s are unavailable when SOC-BAR protocol selected";
                                // FindResource throws if the key cannot be found; the "as Style"
                                // cast gives null if the resource is not a Style.
                                announcement.Style = FindResource("CustomSettingsErrorTooltipStyle") as Style;
                                announcement.IsOpen = true;
                            }
                        }
                        break;
                }
        }

        //Function returns true if device is known.
        public bool checkLowPowerSettings(bool deviceKnown, bmsPowerType type)
        {
            // The return value is simply deviceKnown, and an unknown device changes nothing. For
            // LowPower the listed items of six boxes are disabled, and each box is checked right
            // after its own items change. For HighPower the same items are re-enabled with no
            // warning. Any other type changes nothing but still returns true.
            if (deviceKnown)
            {
                // Items must be disabled before each check, because checkLowPowerAwailability
                // decides by reading IsEnabled on the box's selected item.
                if (type == bmsPowerType.LowPower)
                {
                    //SPST available IOs
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIDO1"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIDO2"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["DIDO1"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["DIDO2"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
                    // The flag and box are fields passed by ref, so setting the flag inside the
                    // check persists across calls and stops the same box from being warned again.
                    checkLowPowerAwailability(ref SPSTMessageShown, ref cbSinglePortST);

                    //Load SW type available IOs
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO1"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO2"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO1"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO2"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
                    checkLowPowerAwailability(ref LSTMessageShown, ref cbLoadSwitchType);

                    //Load wakeup available IOs
                    SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO1"].IsEnabled = false;
                    SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO2"].IsEnabled = false;
                    checkLowPowerAwailability(ref LWMessageShown, ref cbLoadWakeup);

                    //Charger types available IOs
                    SettingsFields["cbChargerTypes"].comboBoxItems["CAN"].IsEnabled = false;
                    checkLowPowerAwailability(ref CTMessageShown, ref cbChargerTypes);

                    //Charger detection available IOs
                    SettingsFields["cbChargerDetection"].comboBoxItems["AIHO1"].IsEnabled = false;
                    SettingsFields["cbChargerDetection"].comboBoxItems["AIHO2"].IsEnabled = false;
                    checkLowPowerAwailability(ref CDMessageShown, ref cbChargerDetection);

                    //Charger switch types available IOs
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO1"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO2"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO1"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO2"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
                    checkLowPowerAwailability(ref CSTMessageShown, ref cbChargerSwitchType);

                }
                else if (type == bmsPowerType.HighPower)
                {
                    //SPST available IOs
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIDO1"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIDO2"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["DIDO1"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["DIDO2"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                    SettingsFields["cbSinglePortST"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;

                    //Load SW type available IOs
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO1"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO2"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO1"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO2"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                    SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;

                    //Load wakeup available IOs
                    SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO1"].IsEnabled = true;
                    SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO2"].IsEnabled = true;

                    //Charger types available IOs
                    SettingsFields["cbChargerTypes"].comboBoxItems["CAN"].IsEnabled = true;

                    //Charger detection available IOs
                    SettingsFields["cbChargerDetection"].comboBoxItems["AIHO1"].IsEnabled = true;
                    SettingsFields["cbChargerDetection"].comboBoxItems["AIHO2"].IsEnabled = true;

                    //Charger switch types available IOs
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO1"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO2"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO1"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO2"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                    SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;

                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Marks the box red, opens its drop-down and shows the low-power error tooltip if its
        /// current selection was just disabled. warnedFlag makes this happen at most once per box
        /// until the caller resets it. A box with no selection is skipped.
        /// </summary>
        private void checkLowPowerAwailability(ref bool warnedFlag, ref ComboBox box)
        {
            // Once warnedFlag is true the whole check is skipped, even if the selection is still
            // disabled.
            if (!warnedFlag)
            {
                // An empty box, or one whose selection is still enabled, is left untouched and its
                // flag stays false, so a later call can still warn it.
                if (box.SelectedItem != null && !((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Value.IsEnabled)
                {
                    var toolTip = new ToolTip();
                    // The tab change is queued on the dispatcher rather than set directly, so it
                    // runs after the current handler finishes.
                    Dispatcher.BeginInvoke(new Action(() => tConMainNew.SelectedIndex = 5), new object[0]);

                    box.Background = (Brush)Brushes.Red;
                    box.Text = "--";
                    box.IsDropDownOpen = true;
                    
                    // As in the protocol check, the tooltip appears only if the box already holds
                    // a ToolTip instance.
                    if (box.ToolTip is ToolTip)
                    {
                        var announcement = (ToolTip)box.ToolTip;
                        announcement.PlacementTarget = box;
                        announcement.Style = FindResource("LowPowerErrorTooltipStyle") as Style;
                        announcement.IsOpen = true;
                    }
                    // The flag is set only after a warning has actually been shown.
                    warnedFlag = true;
                }
            }
        }

        /// <summary>
        /// Returns whether the detected BMS type allows the IO in the given direction. On LowPower,
        /// AIDO and DIDO pins are allowed for any direction except Output, and AIHO pins are never
        /// allowed; on any other known type all of these pins are allowed. For example, AIDO1 with
        /// Output gives false on LowPower and true on HighPower. An IO not named in the switch
        /// falls through to false.
        /// </summary>
        public bool IsIoSupportedByHw(BMS_IO IO, ioDirection dir)
        {
            // An unknown hardware type makes every IO unsupported.
            if (IDTab.bmsType != bmsPowerType.unknown)
            {
                switch (IO)
                {
                    case BMS_IO.AIDO1:
                    case BMS_IO.AIDO2:
                    case BMS_IO.DIDO1:
                    case BMS_IO.DIDO2:
                        if(IDTab.bmsType == bmsPowerType.LowPower)
                        {
                            if (dir == ioDirection.Output)
                            {
                                return false;
                            }
                        }
                        return true;
                    case BMS_IO.AIHO1:
                    case BMS_IO.AIHO2:
                        if (IDTab.bmsType == bmsPowerType.LowPower)
                        {
                            return false;
                        }
                        return true;
                }
            }
            else if (!hwTypeUnknownWarned)
            {
                // hwTypeUnknownWarned keeps this message box from appearing on every call; later
                // calls just return false.
                MessageBox.Show("BMS HW Type Unknown");
                hwTypeUnknownWarned = true;
            }
            return false;
        }

        /// <summary>
        /// Asks ioUsedByElement for every element bound to the IO. With more than one, it writes a
        /// readable list into elements, colors every listed combo box yellow and returns true. With
        /// zero or one user, elements is not written and the result is false.
        /// </summary>
        public bool is_IO_UsedMultipleTimes(BMS_IO io, ref String elements)
        {
            List<KeyValuePair<string, RegisterQuattro>> list = ioUsedByElement(io);
            if (list.Count > 1)
            {
                int i = 0;
                // For three users A, B and C this yields "It is used by A, B and C"; for two it
                // yields "It is used by A and B".
                string str = "It is used by ";

                //Adding the list of elements using the IO and coloring them.
                str += list[i].Value.registerText;
                colorComboBoxYellow(list[0]);
                // The loop covers only the middle entries: with three users it runs once for index
                // 1 and leaves i at 2. With two users it does not run and i stays 1.
                for (i = 1; i < list.Count - 1; i++)
                {
                    str += ", ";
                    str += list[i].Value.registerText;
                    colorComboBoxYellow(list[i]);
                }
                // After the loop i points at the last entry, which is why " and " comes before it
                // rather than a comma.
                str += " and ";
                str += list[i].Value.registerText;
                //The last element
                elements = str;
                // The last entry is colored here because the loop stopped one short of it.
                colorComboBoxYellow(list[i]);

                return true;
            }

            return false;
        }
    }
}
