/*
 * Tracks which of six shared pins (AIDO1, AIDO2, DIDO1, DIDO2, AIHO1, AIHO2) the settings combo
 * boxes have claimed, and keeps those boxes consistent with each other. Whether a pin is in use is
 * read straight from each box's selected item key, and AIHO pins appear as "Active Low"/"Active
 * High" variants in some boxes and as a plain name in others. Conflicts live in per-pin yellow
 * lists of boxes painted yellow by colorComboBoxYellow; removeFromYellowList shrinks those lists
 * under _locker and, once one box is left, restores it and empties the list. OwnSharedPin_SPST
 * reserves the single-port pin in other boxes and uses lastSelected_SPST_Item to remember which
 * pin to release later.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Management;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using CalvaRo;

namespace Battery_Insider
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Turns a box's selected item name into its pin, folding the AIHO variants onto one pin;
        /// for example "AIHO1 Active High" sets selectedIO to AIHO1 and returns true. Any other
        /// name, such as a non-IO option, sets BMS_IO.unknown and returns false, so selectedIO is
        /// written on every path.
        /// </summary>
        private bool IsAnyIO_UsedByControl(ComboBox box, ref BMS_IO selectedIO)
        {
            // The box is passed by ref only because GetComboBoxSelectedItemName takes it that way;
            // the match below is on the exact item text, so a renamed item falls through to the
            // default branch.
            switch (GetComboBoxSelectedItemName(ref box))
            {
                case "AIDO1":
                    selectedIO = BMS_IO.AIDO1;
                    return true;
                case "AIDO2":
                    selectedIO = BMS_IO.AIDO2;
                    return true;
                case "DIDO1":
                    selectedIO = BMS_IO.DIDO1;
                    return true;
                case "DIDO2":
                    selectedIO = BMS_IO.DIDO2;
                    return true;
                // The plain name and both polarity variants all count as the same physical pin.
                case "AIHO1":
                case "AIHO1 Active Low":
                case "AIHO1 Active High":
                    selectedIO = BMS_IO.AIHO1;
                    return true;
                case "AIHO2":
                case "AIHO2 Active Low":
                case "AIHO2 Active High":
                    selectedIO = BMS_IO.AIHO2;
                    return true;
                default:
                    selectedIO = BMS_IO.unknown;
                    return false;
            }
        }

        /// <summary>
        /// Checks the six pins one after another and shows one sameIO popup for each pin that
        /// is_IO_UsedMultipleTimes reports as shared, so a single call can open up to six popups.
        /// </summary>
        public void reportIOMultipleUsage()
        {
            // is_IO_UsedMultipleTimes fills this list through ref, and the popup shows it as the
            // set of modes competing for the pin.
            string modesList = "";

            //AIDO 1
            if (is_IO_UsedMultipleTimes(BMS_IO.AIDO1, ref modesList))
            {
                // The popup gets a key/item pair built here, with the pin name as the key and a
                // new ZALVATIAComboBoxItem(1, true), instead of an entry taken from a combo box.
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("AIDO1", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }
            // The list is cleared before each following pin so that one pin's popup never lists
            // modes gathered for the previous pin.
            modesList = "";

            // AIDO2
            if (is_IO_UsedMultipleTimes(BMS_IO.AIDO2, ref modesList))
            {
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("AIDO2", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }
            modesList = "";

            // DIDO1
            if (is_IO_UsedMultipleTimes(BMS_IO.DIDO1, ref modesList))
            {
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("DIDO1", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }
            modesList = "";

            // DIDO2
            if (is_IO_UsedMultipleTimes(BMS_IO.DIDO2, ref modesList))
            {
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("DIDO2", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }
            modesList = "";

            // AIHO1
            if (is_IO_UsedMultipleTimes(BMS_IO.AIHO1, ref modesList))
            {
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("AIHO1", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }
            modesList = "";

            // AIHO2
            if (is_IO_UsedMultipleTimes(BMS_IO.AIHO2, ref modesList))
            {
                // No reset follows this last check because modesList is a local that goes out of
                // scope right after.
                ShowPopup(new KeyValuePair<string, ZALVATIAComboBoxItem>("AIHO2", new ZALVATIAComboBoxItem(1, true)), popupModes.sameIO, modesList);
            }

        }

        /// <summary>
        /// Returns false as soon as any watched box has this pin selected, and true only when none
        /// does. cbSinglePortST, cbLoadSwitchType and cbChargerSwitchType count only while enabled,
        /// whereas cbLoadWakeup, cbLoadPrecharge and cbChargerDetection always count.
        /// </summary>
        public Boolean Is_IO_Available(BMS_IO io)
        {
            switch (io)
            {
                // Each cast unboxes SelectedItem as KeyValuePair<string, ZALVATIAComboBoxItem>, so
                // every box checked here must have an item of that type selected. The && lets a
                // disabled box skip the cast altogether.
                case BMS_IO.AIDO1:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIDO1")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIDO1")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIDO1") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIDO1") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "AIDO1") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIDO1"))
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control

                case BMS_IO.AIDO2:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIDO2")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIDO2")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIDO2") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIDO2") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "AIDO2") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIDO2")) 
                        
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control


                // The DIDO pins also check cbDisplaySpeedSensorInput, which the AIDO and AIHO
                // cases leave out.
                case BMS_IO.DIDO1:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "DIDO1")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "DIDO1")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "DIDO1") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "DIDO1") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "DIDO1") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "DIDO1")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == "DIDO1") 
                        
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control



                case BMS_IO.DIDO2:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "DIDO2")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "DIDO2")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "DIDO2") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "DIDO2") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "DIDO2") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "DIDO2")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == "DIDO2") 
                        
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control



                // Boxes that list AIHO with a polarity are matched on both the "Active Low" and
                // "Active High" keys, while cbLoadWakeup and cbChargerDetection are matched on the
                // plain "AIHO1" key. A box holding "AIHO1 Active Low" therefore makes AIHO1
                // unavailable, and so does cbLoadWakeup holding "AIHO1".
                case BMS_IO.AIHO1:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIHO1 Active Low")) ||
                        ((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIHO1 Active High")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active Low")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active High")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO1") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active Low") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active High") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "AIHO1") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIHO1 Active Low")) ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIHO1 Active High")) 
                        
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control


                case BMS_IO.AIHO2:
                    if (((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIHO2 Active Low")) ||
                        ((cbSinglePortST.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbSinglePortST.SelectedItem).Key == "AIHO2 Active High")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active Low")) ||
                        ((cbLoadSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active High")) ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO2") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active Low") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active High") ||
                        (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == "AIHO2") ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIHO2 Active Low")) ||
                        ((cbChargerSwitchType.IsEnabled) && (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == "AIHO2 Active High")) 
                        
                        )

                    { return false; }
                    else { return true; } // this IO is not used by control


                // BMS_IO.unknown, or any other value, is reported as not available.
                default: return false;
            }
        }


        /// <summary>
        /// Returns true only when the list holds more than one entry and one of them has the same
        /// key (box name) as controlElement. A list with a single entry returns false even if that
        /// entry is the box itself, because one holder alone is not a conflict.
        /// </summary>
        private Boolean IsComboBoxInYellowList(List<KeyValuePair<string,RegisterQuattro>>yellowPair, KeyValuePair<string, RegisterQuattro>controlElement)
        {
            if (yellowPair.Count > 1)
            {
                foreach (KeyValuePair<string, RegisterQuattro> pair in yellowPair)
                {
                    if (pair.Key == controlElement.Key) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// When componentWinsIo is true, the named box loses its yellow highlight. A box listed in
        /// ActiveSettingsFields gets a fixed opaque colour, and any other box has its local
        /// Background cleared so that its style or default applies again. A false argument changes
        /// nothing, and the method returns true on every path.
        /// </summary>
        private Boolean DeYellowComponent(string componentName, Boolean componentWinsIo)
        {

            // determine who wins
            if (componentWinsIo == true)
            {
                // The name must resolve to a ComboBox in gridLiveData, because the cast requires
                // it.
                if (ActiveSettingsFields.Contains(componentName))
                {
                    ((ComboBox)gridLiveData.FindName(componentName)).Background = new SolidColorBrush(Color.FromArgb(255,134,176,76));
                }
                else
                {
                    ((ComboBox)gridLiveData.FindName(componentName)).ClearValue(Control.BackgroundProperty);
                }
            }
            return true;
        }

        /// <summary>
        /// Called when controlElement switches to newItemName. Each yellow list that holds it is
        /// handled in turn: if the new item no longer uses that pin, the box leaves the list and
        /// its entry for the pin is disabled. If exactly one box then remains, that box wins the
        /// pin, loses its yellow highlight, gets its entry re-enabled in SettingsFields, and the
        /// list is emptied.
        /// </summary>
        private void removeFromYellowList(KeyValuePair<string, RegisterQuattro> controlElement, string newItemName)
        {
            // Every list edit and combo-box item toggle below runs under _locker.
            lock (_locker)
            {


                // Contains and Remove use KeyValuePair equality, so the pair passed in must match
                // the stored pair in both its key and its value.
                if (aido1YellowList.Contains(controlElement)) // if this device is in the aido1 IOYellowList?
                {
                    // If the box still shows AIDO1 it stays in the list, but the single-survivor
                    // check below still runs.
                    if (newItemName != "AIDO1")   // check wether the IO mode is still the same. Obviously we only need to act if the new mode isnt the same anymore
                    {
                        aido1YellowList.Remove(controlElement); // remove it
                        controlElement.Value.comboBoxItems["AIDO1"].IsEnabled = false; // disable it too. 
                    }

                    // Example: the list holds cbLoadWakeup and cbChargerDetection, and
                    // cbLoadWakeup changes to "DIDO1". cbLoadWakeup is removed and its AIDO1 item
                    // disabled, which leaves a count of 1, so cbChargerDetection is restored, its
                    // AIDO1 item re-enabled and the list cleared.
                    if (aido1YellowList.Count == 1) // if aido1 list has only got one element, remove it from the list too and restore background color and enable the entry for selection
                    {
                        DeYellowComponent(aido1YellowList[0].Key, true);
                        // Only the box names listed here get their entry re-enabled; a survivor
                        // with any other name, such as cbSinglePortST, is restored in colour but
                        // its items are left as they are.
                        switch (aido1YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO1"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIDO1"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIDO1"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO1"].IsEnabled = true;
                                break;
                        }
                        // The survivor is also removed, leaving an empty list, so
                        // IsComboBoxInYellowList reports it as no longer conflicting.
                        aido1YellowList.Clear();
                    }


                }
                else if (aido2YellowList.Contains(controlElement))
                {
                    // This block follows an else-if, so in a call where the element is found in
                    // aido1YellowList the aido2 list is not examined.
                    if (newItemName != "AIDO2")
                    {
                        aido2YellowList.Remove(controlElement);
                        controlElement.Value.comboBoxItems["AIDO2"].IsEnabled = false;
                    }

                    if (aido2YellowList.Count == 1)
                    {
                        DeYellowComponent(aido2YellowList[0].Key, true);

                        switch (aido2YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIDO2"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIDO2"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIDO2"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIDO2"].IsEnabled = true;
                                break;
                        }
                        aido2YellowList.Clear();
                    }
                }


                // The DIDO lists are checked independently of the AIDO ones and also recognise
                // cbDisplaySpeedSensorInput as a survivor.
                if (dido1YellowList.Contains(controlElement))
                {
                    if (newItemName != "DIDO1")
                    {
                        dido1YellowList.Remove(controlElement);
                        controlElement.Value.comboBoxItems["DIDO1"].IsEnabled = false;
                    }

                    if (dido1YellowList.Count == 1)
                    {
                        DeYellowComponent(dido1YellowList[0].Key, true);

                        switch (dido1YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                            case "cbDisplaySpeedSensorInput":
                                SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems["DIDO1"].IsEnabled = true;
                                break;
                        }

                        dido1YellowList.Clear();
                    }
                }
                if (dido2YellowList.Contains(controlElement))
                {
                    if (newItemName != "DIDO2")
                    {
                        dido2YellowList.Remove(controlElement);
                        controlElement.Value.comboBoxItems["DIDO2"].IsEnabled = false;
                    }

                    if (dido2YellowList.Count == 1)
                    {
                        DeYellowComponent(dido2YellowList[0].Key, true);

                        switch (dido2YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                            case "cbDisplaySpeedSensorInput":
                                SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems["DIDO2"].IsEnabled = true;
                                break;
                        }

                        dido2YellowList.Clear();
                    }
                }


                // AIHO1 counts as kept while the new item is the plain name or either polarity
                // variant, so moving between "Active Low" and "Active High" does not take the box
                // out of the list.
                if (aiho1YellowList.Contains(controlElement))
                {
                    if ((newItemName != "AIHO1") && (newItemName != "AIHO1 Active Low") && (newItemName != "AIHO1 Active High"))
                    {
                        aiho1YellowList.Remove(controlElement);
                        // Disabling here goes through CbDisableIO on the box found by name, not
                        // through comboBoxItems, which lets a box's AIHO1 entries be disabled
                        // under whatever item names it uses.
                        CbDisableIO((ComboBox)gridLiveData.FindName(controlElement.Key), BMS_IO.AIHO1);
                    }

                    if (aiho1YellowList.Count == 1)
                    {
                        DeYellowComponent(aiho1YellowList[0].Key, true);

                        // The survivor gets back the item names its own box uses: both polarity
                        // variants for the switch-type and precharge boxes, and the plain name for
                        // cbLoadWakeup and cbChargerDetection.
                        switch (aiho1YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO1"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIHO1"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
                                break;
                        }

                        aiho1YellowList.Clear();
                    }
                }
                // Same handling as AIHO1, applied to the AIHO2 list and item names.
                if (aiho2YellowList.Contains(controlElement))
                {
                    if ((newItemName != "AIHO2") && (newItemName != "AIHO2 Active Low") && (newItemName != "AIHO2 Active High"))
                    {
                        aiho2YellowList.Remove(controlElement);
                        CbDisableIO((ComboBox)gridLiveData.FindName(controlElement.Key), BMS_IO.AIHO2);
                    }

                    if (aiho2YellowList.Count == 1)
                    {
                        DeYellowComponent(aiho2YellowList[0].Key, true);

                        switch (aiho2YellowList[0].Key)
                        {
                            case "cbLoadSwitchType":
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                                SettingsFields["cbLoadSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
                                break;
                            case "cbLoadWakeup":
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO2"].IsEnabled = true;
                                break;
                            case "cbLoadPrecharge":
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                                SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
                                break;
                            case "cbChargerDetection":
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIHO2"].IsEnabled = true;
                                break;
                            case "cbChargerSwitchType":
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
                                break;
                        }

                        aiho2YellowList.Clear();
                    }
                }
            }

        }

        /// <summary>
        /// Looks the box up by the pair's key and paints it yellow; if the name does not resolve to
        /// a ComboBox, FindName's result fails the type test and nothing changes.
        /// </summary>
        public void colorComboBoxYellow(KeyValuePair<string, RegisterQuattro> combobox)
        {
            var componentName = gridLiveData.FindName(combobox.Key);
            if (componentName is ComboBox) { ((ComboBox)componentName).Background = Brushes.Yellow; }
        }


        /// <summary>
        /// Keeps cbLoadWakeup, cbChargerDetection and, for DIDO pins, cbDisplaySpeedSensorInput
        /// from offering the pin that the single-port box has taken. The first step frees the
        /// previously held pin, and the second step reserves the pin named by itemName.
        /// </summary>
        private void OwnSharedPin_SPST(string itemName)
        {
            // While cbSinglePortST is disabled, nothing is reserved or released and
            // lastSelected_SPST_Item stays as it is.
            if (cbSinglePortST.IsEnabled)
            {
                // Freeing only happens when the selection really changed; picking the same item
                // again skips straight to the reservation, which disables the pin once more.
                if (lastSelected_SPST_Item != itemName)
                {
                    // Is_IO_Available reads cbSinglePortST's current selection, so the old pin is
                    // released only if the box no longer shows it when this runs and no other
                    // control holds it. If the pin is still in use, lastSelected_SPST_Item keeps
                    // the old name unless the switch below replaces it.
                    switch (lastSelected_SPST_Item)
                    {
                        case "AIDO1":
                            if (Is_IO_Available(BMS_IO.AIDO1) == true)
                            {
                                // no one cares, so enable it for other modes
                                CbEnableIO(cbLoadWakeup, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbChargerDetection, Get_IO_ByName(lastSelected_SPST_Item));
                                // Clearing the record here stops a later call from trying to
                                // release the same pin again.
                                lastSelected_SPST_Item = "";
                            }
                            break;
                        case "AIDO2":
                            if (Is_IO_Available(BMS_IO.AIDO2) == true)
                            {
                                // no one cares, so enable it for other modes
                                CbEnableIO(cbLoadWakeup, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbChargerDetection, Get_IO_ByName(lastSelected_SPST_Item));
                                lastSelected_SPST_Item = "";
                            }
                            break;
                        case "DIDO1":
                            if (Is_IO_Available(BMS_IO.DIDO1) == true)
                            {
                                // no one cares, so enable it for other modes
                                CbEnableIO(cbLoadWakeup, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbChargerDetection, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbDisplaySpeedSensorInput, Get_IO_ByName(lastSelected_SPST_Item));
                                lastSelected_SPST_Item = "";
                            }
                            break;
                        case "DIDO2":
                            if (Is_IO_Available(BMS_IO.DIDO2) == true)
                            {
                                // no one cares, so enable it for other modes
                                CbEnableIO(cbLoadWakeup, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbChargerDetection, Get_IO_ByName(lastSelected_SPST_Item));
                                CbEnableIO(cbDisplaySpeedSensorInput, Get_IO_ByName(lastSelected_SPST_Item));
                                lastSelected_SPST_Item = "";
                            }
                            break;
                        case "AIHO1 Active Low":
                        case "AIHO1 Active High":
                            // Both polarity items map to one pin, so moving from "AIHO1 Active
                            // Low" to "AIHO1 Active High" still reaches this release check.
                            // Is_IO_Available then finds the pin held by the box itself and leaves
                            // it reserved.
                            if (Is_IO_Available(BMS_IO.AIHO1) == true)
                            {
                                // no one cares, so enable it for other modes
                                if (IsIoSupportedByHw(BMS_IO.AIHO1, ioDirection.Input) == true)
                                {
                                    CbEnableIO(cbLoadWakeup, BMS_IO.AIHO1);
                                    CbEnableIO(cbChargerDetection, BMS_IO.AIHO1);
                                }
                                lastSelected_SPST_Item = "";
                            }
                            break;
                        case "AIHO2 Active Low":
                        case "AIHO2 Active High":
                            if (Is_IO_Available(BMS_IO.AIHO2) == true)
                            {
                                // no one cares, so enable it for other modes
                                if (IsIoSupportedByHw(BMS_IO.AIHO2, ioDirection.Input) == true)
                                {
                                    CbEnableIO(cbLoadWakeup, BMS_IO.AIHO2);
                                    CbEnableIO(cbChargerDetection, BMS_IO.AIHO2);
                                }
                                lastSelected_SPST_Item = "";
                            }
                            break;
                    }
                }


                // An itemName that matches no case here reserves nothing and leaves
                // lastSelected_SPST_Item as the first step left it, which may still be the old
                // name if that pin could not be freed.
                switch (itemName)
                {
                    case "AIDO1":
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName(itemName));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName(itemName));
                        lastSelected_SPST_Item = itemName;
                        break;
                    case "AIDO2":
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName(itemName));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName(itemName));
                        lastSelected_SPST_Item = itemName;
                        break;
                    case "DIDO1":
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName(itemName));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName(itemName));
                        CbDisableIO(cbDisplaySpeedSensorInput, Get_IO_ByName(itemName));
                        lastSelected_SPST_Item = itemName;
                        break;
                    case "DIDO2":
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName(itemName));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName(itemName));
                        CbDisableIO(cbDisplaySpeedSensorInput, Get_IO_ByName(itemName));
                        lastSelected_SPST_Item = itemName;
                        break;
                    case "AIHO1 Active Low":
                    case "AIHO1 Active High":
                        // The polarity variants are turned into the plain pin name before
                        // Get_IO_ByName is called, while lastSelected_SPST_Item keeps the full
                        // variant, which the release switch above expects.
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName("AIHO1"));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName("AIHO1"));
                        lastSelected_SPST_Item = itemName;
                        break;
                    case "AIHO2 Active Low":
                    case "AIHO2 Active High":
                        CbDisableIO(cbLoadWakeup, Get_IO_ByName("AIHO2"));
                        CbDisableIO(cbChargerDetection, Get_IO_ByName("AIHO2"));
                        lastSelected_SPST_Item = itemName;
                        break;
                }
            }
        }

    }
}
