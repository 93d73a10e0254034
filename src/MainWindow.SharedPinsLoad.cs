/*
 * Keeps the settings combo boxes consistent when the same BMS pin can be chosen in several of
 * them. Each of the three methods serves one selector (LST, LI or LPC): it first hands back the
 * pin that selector claimed last time, then claims the newly chosen one. Handing back re-enables
 * that pin's entries in the other combo boxes, but only when Is_IO_Available passes and
 * IsIoSupportedByHw allows the needed direction; claiming disables them. Each method remembers its
 * claim in its own lastSelected_*_Item field, where an empty string means nothing is claimed, so
 * calls must arrive in the order the user makes selections.
 */
using System.Windows;

namespace Battery_Insider
{
    public partial class MainWindow : Window
    {
        #region Shared functions of shared pins

        /// <summary>
        /// Handles a new choice in the LST selector. itemName is the displayed item text, for
        /// example "AIDO1" or "AIHO2 Active High", and is also the key used to find the matching
        /// entries in the other combo boxes.
        /// </summary>
        private void OwnSharedPin_LST(string itemName)
        {
            // Re-picking the same item skips the release step. The claim switch then disables the
            // same entries again and stores the same name, so the state is unchanged.
            if (lastSelected_LST_Item != itemName)
                switch (lastSelected_LST_Item)
                {
                    // In this selector FET shares no entry with the other combo boxes, so
                    // releasing it only clears the stored name.
                    case "FET": lastSelected_LST_Item = ""; break;

                    // The release happens only when the pin is available. Otherwise its entries
                    // stay disabled and lastSelected_LST_Item keeps "AIDO1" until the claim step
                    // overwrites it. If the new itemName matches no claim case, the old name
                    // survives and the next call tries this release again.
                    case "AIDO1":
                        if (Is_IO_Available(BMS_IO.AIDO1))
                        {
                            // The charger switch entry comes back only when the hardware can drive
                            // the pin as an output, while load wakeup and charger detection come
                            // back whenever the pin is available. The claim step disables all
                            // three without conditions, so an input-only pin never returns to the
                            // charger switch list.
                            if (IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output)) SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            lastSelected_LST_Item = "";
                        }
                        break;
                    // Same release as AIDO1, applied to AIDO2 and its entries.
                    case "AIDO2":
                        if (Is_IO_Available(BMS_IO.AIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output)) SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            lastSelected_LST_Item = "";
                        }
                        break;

                    // DIDO pins also appear in cbDisplaySpeedSensorInput, so that entry is
                    // restored as well, with no direction check.
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output)) SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            lastSelected_LST_Item = "";
                        }
                        break;
                    // Same release as DIDO1, applied to DIDO2.
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output)) SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[lastSelected_LST_Item].IsEnabled = true;
                            lastSelected_LST_Item = "";
                        }
                        break;

                    // Both polarity items name the same pin, so either one releases the same
                    // entries. Example: switching from "AIHO1 Active Low" to "AIHO1 Active High"
                    // passes the inequality guard, re-enables AIHO1 here, and the claim step then
                    // disables it again, so the pin stays claimed under the new polarity.
                    case "AIHO1 Active Low":
                    case "AIHO1 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO1))
                        {
                            // For the charger switch list, the pin is restored through CbEnableIO
                            // rather than through one keyed entry. Load wakeup and charger
                            // detection key AIHO1 by its bare name, without a polarity suffix, and
                            // come back only when the pin supports input.
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output)) CbEnableIO(cbChargerSwitchType, BMS_IO.AIHO1);
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = true;
                                SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = true;
                            }
                            lastSelected_LST_Item = "";
                        }
                        break;
                    // Mirrors the AIHO1 release for AIHO2.
                    case "AIHO2 Active Low":
                    case "AIHO2 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output)) CbEnableIO(cbChargerSwitchType, BMS_IO.AIHO2);
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = true;
                                SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = true;
                            }
                            lastSelected_LST_Item = "";
                        }
                        break;
                }

            // The claim step runs after the release. When the old and new items share entries,
            // this order leaves them disabled. Every case stores itemName, and a name that matches
            // no case leaves both the combo boxes and the stored name untouched.
            switch (itemName)
            {
                // FET disables nothing here. Storing it only lets the next call reach the release
                // switch's "FET" case.
                case "FET":
                    lastSelected_LST_Item = itemName;
                    break;

                case "AIDO1":
                case "AIDO2":
                    // Disabling has no availability or direction check. Whether these entries
                    // return later depends on the checks in the release step.
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LST_Item = itemName;
                    break;

                case "DIDO1":
                case "DIDO2":
                    // DIDO pins are also taken out of the speed sensor input list, matching the
                    // extra entry restored on release.
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LST_Item = itemName;
                    break;

                case "AIHO1 Active Low":
                case "AIHO1 Active High":
                    // AIHO1 leaves the charger switch list through CbDisableIO, the counterpart of
                    // CbEnableIO in the release step. The other two lists use the bare pin name as
                    // the key.
                    CbDisableIO(cbChargerSwitchType, BMS_IO.AIHO1);
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = false;
                    lastSelected_LST_Item = itemName;
                    break;
                case "AIHO2 Active Low":
                case "AIHO2 Active High":
                    // Mirrors the AIHO1 claim for AIHO2.
                    CbDisableIO(cbChargerSwitchType, BMS_IO.AIHO2);
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = false;
                    lastSelected_LST_Item = itemName;
                    break;
            }
        }

        /// <summary>
        /// Handles a new choice in the LI selector. Here AIHO items appear as bare "AIHO1" or
        /// "AIHO2". A claimed pin is also taken out of cbSinglePortST, cbLoadSwitchType and
        /// cbChargerSwitchType, as well as charger detection.
        /// </summary>
        private void OwnSharedPin_LI(string itemName)
        {
            // Same guard as in the LST method: re-selecting the stored item skips the release and
            // only repeats the claim.
            if (lastSelected_LI_Item != itemName)
                switch (lastSelected_LI_Item)
                {
                    // For an output-capable pin, the single-port, load switch and charger switch
                    // entries come back together. Charger detection comes back whenever the pin is
                    // available. If the pin is unavailable, nothing is restored and the stored
                    // name remains until the claim step replaces it.
                    case "AIDO1":
                        if (Is_IO_Available(BMS_IO.AIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO1);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            }

                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;
                    // Same release as AIDO1, applied to AIDO2.
                    case "AIDO2":
                        if (Is_IO_Available(BMS_IO.AIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO2);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            }
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;

                    // DIDO1 additionally restores its speed sensor input entry, regardless of
                    // direction support.
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO1);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            }
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;
                    // Same release as DIDO1, applied to DIDO2.
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO2);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            }
                            SettingsFields[nameof(cbChargerDetection)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[lastSelected_LI_Item].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;

                    // The LI list names AIHO1 without a polarity, but the load and charger switch
                    // lists hold it as two items, " Active Low" and " Active High". Both are
                    // re-enabled. The keys are built from nameof(BMS_IO.AIHO1) plus the suffix, so
                    // they must match the combo box item text exactly.
                    case "AIHO1":
                        if (Is_IO_Available(BMS_IO.AIHO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO1);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = true;
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = true;
                            }
                            // Charger detection keys this pin by its bare name and gets it back
                            // only when the pin supports input.
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Input)) SettingsFields[nameof(cbChargerDetection)].
                            comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;
                    // Mirrors the AIHO1 release for AIHO2.
                    case "AIHO2":
                        if (Is_IO_Available(BMS_IO.AIHO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO2);
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = true;
                                SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = true;
                                SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = true;
                            }
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Input)) SettingsFields[nameof(cbChargerDetection)].
                            comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = true;
                            lastSelected_LI_Item = "";
                        }
                        break;
                }

            // Claim step for the LI selector. It runs after the release for the same reason as in
            // the LST method, and it stores itemName only for the names listed.
            switch (itemName)
            {
                case "AIDO1":
                case "AIDO2":
                    // Get_IO_ByName turns the item text into the BMS_IO value that CbDisableIO
                    // expects, so the AIDO1 and AIDO2 cases can share one body.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LI_Item = itemName;
                    break;

                case "DIDO1":
                case "DIDO2":
                    // Same as the AIDO claim, plus the speed sensor input entry that only DIDO
                    // pins carry.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbDisplaySpeedSensorInput)].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LI_Item = itemName;
                    break;

                case "AIHO1":
                    // Both polarity variants are disabled in both switch lists, so neither can be
                    // picked while LI holds AIHO1. Charger detection uses the bare name.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = false;
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = false;
                    lastSelected_LI_Item = itemName;
                    break;
                case "AIHO2":
                    // Mirrors the AIHO1 claim for AIHO2.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = false;
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerSwitchType)].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = false;
                    lastSelected_LI_Item = itemName;
                    break;
            }
        }

        /// <summary>
        /// Handles a new choice in the LPC selector. It touches the widest set of lists:
        /// single-port, load switch, charger switch, load wakeup and charger detection, plus speed
        /// sensor input for DIDO pins. As in LST, AIHO items carry a polarity suffix.
        /// </summary>
        private void OwnSharedPin_LPC(string itemName)
        {
            // Same guard as in the other two methods: an unchanged choice skips the release and
            // repeats the claim.
            if (lastSelected_LPC_Item != itemName)
                switch (lastSelected_LPC_Item)
                {
                    // "Discharge FET" in this list corresponds to the "FET" item of
                    // cbLoadSwitchType, so that is the only entry restored. No availability check
                    // applies, so the stored name is always cleared.
                    case "Discharge FET":
                        SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems["FET"].IsEnabled = true;
                        lastSelected_LPC_Item = "";
                        break;

                    // Output-dependent entries (single-port, load switch, charger switch) come
                    // back only for output-capable pins. Load wakeup and charger detection need
                    // only availability.
                    case "AIDO1":
                        if (Is_IO_Available(BMS_IO.AIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO1);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            }
                            SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            lastSelected_LPC_Item = "";
                        }
                        break;
                    // Same release as AIDO1, applied to AIDO2.
                    case "AIDO2":
                        if (Is_IO_Available(BMS_IO.AIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO2);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            }
                            SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            lastSelected_LPC_Item = "";
                        }
                        break;

                    // Adds the speed sensor input entry to the AIDO-style release. It has no
                    // direction check, so an available DIDO1 always gets it back.
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO1);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            }
                            SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbDisplaySpeedSensorInput))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            lastSelected_LPC_Item = "";
                        }
                        break;
                    // Same release as DIDO1, applied to DIDO2.
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO2);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            }
                            SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            SettingsFields[(nameof(cbDisplaySpeedSensorInput))].comboBoxItems[lastSelected_LPC_Item].IsEnabled = true;
                            lastSelected_LPC_Item = "";
                        }
                        break;

                    // Either polarity item releases both polarity variants in both switch lists
                    // when the pin supports output. Load wakeup and charger detection come back,
                    // under the bare name, only when the pin supports input.
                    case "AIHO1 Active Low":
                    case "AIHO1 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO1);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = true;
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = true;
                            }
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = true;
                            }
                            lastSelected_LPC_Item = "";
                        }
                        break;
                    // Mirrors the AIHO1 release for AIHO2.
                    case "AIHO2 Active Low":
                    case "AIHO2 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO2);
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = true;
                                SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = true;
                            }
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = true;
                                SettingsFields[(nameof(cbChargerDetection))].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = true;
                            }
                            lastSelected_LPC_Item = "";
                        }
                        break;
                }

            // Claim step for the LPC selector. Example: changing from "DIDO1" to "AIDO2" first
            // restores DIDO1's entries (subject to its checks), then removes AIDO2 from five lists
            // and stores "AIDO2".
            switch (itemName)
            {
                // Removes only the load switch "FET" item. No other list is affected by this
                // choice.
                case "Discharge FET":
                    SettingsFields[nameof(cbLoadSwitchType)].comboBoxItems["FET"].IsEnabled = false;
                    lastSelected_LPC_Item = itemName;
                    break;
                case "AIDO1":
                case "AIDO2":
                    // Removes the pin from the single-port list and from the load switch, load
                    // wakeup, charger detection and charger switch lists.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LPC_Item = itemName;
                    break;

                case "DIDO1":
                case "DIDO2":
                    // Same as the AIDO claim, plus the speed sensor input entry.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbLoadWakeup)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[itemName].IsEnabled = false;
                    SettingsFields[(nameof(cbDisplaySpeedSensorInput))].comboBoxItems[itemName].IsEnabled = false;
                    lastSelected_LPC_Item = itemName;
                    break;

                case "AIHO1 Active Low":
                case "AIHO1 Active High":
                    // Unlike in LI, Get_IO_ByName receives the full item text, including the
                    // polarity suffix (for example "AIHO1 Active Low"). Both polarity variants are
                    // disabled in the two switch lists, and the bare name is disabled in load
                    // wakeup and charger detection.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = false;
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = false;
                    SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO1)].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active Low"].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO1) + " Active High"].IsEnabled = false;
                    lastSelected_LPC_Item = itemName;
                    break;
                case "AIHO2 Active Low":
                case "AIHO2 Active High":
                    // Mirrors the AIHO1 claim for AIHO2.
                    CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = false;
                    SettingsFields[(nameof(cbLoadSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = false;
                    SettingsFields[(nameof(cbLoadWakeup))].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = false;
                    SettingsFields[nameof(cbChargerDetection)].comboBoxItems[nameof(BMS_IO.AIHO2)].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active Low"].IsEnabled = false;
                    SettingsFields[(nameof(cbChargerSwitchType))].comboBoxItems[nameof(BMS_IO.AIHO2) + " Active High"].IsEnabled = false;
                    lastSelected_LPC_Item = itemName;
                    break;
            }
        }

        #endregion
    }
}
