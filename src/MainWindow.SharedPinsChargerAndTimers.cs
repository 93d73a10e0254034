/*
 * Keeps the settings combo boxes consistent when one function claims a shared BMS IO pin, and runs
 * the window's periodic UI work. The three OwnSharedPin_ methods each remember the pin they last
 * claimed in their own lastSelected_ field. When the selection changes, they first re-enable the
 * old pin's entries in the other boxes, then disable the new pin's entries there. The
 * warning-tooltip helpers colour a box red and open its ToolTip. Only cbLoadPrecharge warnings are
 * queued in activeTooltipList. Three timers then drive the clock and log string, the text-box
 * blink restore, and a 500 ms refresh that also expires the queued tooltips.
 */
namespace Battery_Insider
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO.Ports;
    using System.Management;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Timers;
    using System.Collections.Generic;
    using System.Windows.Forms.DataVisualization.Charting;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Function for Shared IO Pins
        /// <summary>
        /// Claims itemName for the CD function and releases the pin it held before. The old pin's
        /// entries are re-enabled, and the new pin's entries are disabled in cbSinglePortST,
        /// cbLoadSwitchType, cbLoadWakeup, cbChargerSwitchType and, for DIDO pins,
        /// cbDisplaySpeedSensorInput. Any name not listed in the second switch claims nothing, so
        /// the call works as a plain release.
        /// </summary>
        private void OwnSharedPin_CD(string itemName)
        {
            #region restore to old choice
            // Releasing and then re-claiming the same pin would be wasted work, so the restore
            // runs only when the selection actually changes. Re-selecting the current pin just
            // re-disables entries that are already disabled.
            if (lastSelected_CD_Item != itemName)
            {
                switch (lastSelected_CD_Item)
                {
                    case "AIDO1":
                        // The old pin is released only if Is_IO_Available still reports it. If
                        // not, its entries stay disabled and lastSelected_CD_Item keeps the old
                        // name, so a later call will try the release again.
                        if (Is_IO_Available(BMS_IO.AIDO1))
                        {
                            // Entries in the output lists (cbSinglePortST and the two switch-type
                            // boxes) are re-enabled only when the hardware can drive this pin.
                            // This keeps an input-only pin from reappearing in lists that need an
                            // output.
                            if (IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO1);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            // The wakeup entry is restored without a hardware-direction check for
                            // the AIDO and DIDO pins. Only the AIHO cases below test for Input
                            // support first.
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            // Clearing the field marks the release as done. If the new name below
                            // claims nothing, the CD function then holds no pin.
                            lastSelected_CD_Item = "";
                        }
                        break;
                    case "AIDO2":
                        if (Is_IO_Available(BMS_IO.AIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIDO2);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            lastSelected_CD_Item = "";
                        }
                        break;
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO1);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            // DIDO pins are also offered in cbDisplaySpeedSensorInput, so their
                            // entry there is restored as well. AIDO and AIHO pins have no entry in
                            // that box.
                            SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            lastSelected_CD_Item = "";
                        }
                        break;
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO2);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            lastSelected_CD_Item = "";
                        }
                        break;
                    case "AIHO1":
                        if (Is_IO_Available(BMS_IO.AIHO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
                            {
                                // AIHO entries are toggled through CbEnableIO with the BMS_IO
                                // value rather than by item name. The AIHO items seen in
                                // OwnSharedPin_CST carry polarity suffixes, so a lookup by the
                                // bare name would not match them.
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO1);
                                CbEnableIO(cbLoadSwitchType, BMS_IO.AIHO1);
                                CbEnableIO(cbChargerSwitchType, BMS_IO.AIHO1);
                            }

                            // For AIHO pins, the wakeup entry comes back only if the hardware
                            // supports the pin as an input.
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            lastSelected_CD_Item = "";
                        }
                        break;
                    case "AIHO2":
                        if (Is_IO_Available(BMS_IO.AIHO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.AIHO2);
                                CbEnableIO(cbLoadSwitchType, BMS_IO.AIHO2);
                                CbEnableIO(cbChargerSwitchType, BMS_IO.AIHO2);
                            }

                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CD_Item].IsEnabled = true;
                            }
                            lastSelected_CD_Item = "";
                        }
                        break;
                }
            }
            #endregion

            #region check for new selections
            // Claims the new pin. Its entries are disabled in the other boxes without any hardware
            // check, and its name is recorded so the next call can release it.
            switch (itemName)
            {
                case "AIDO1":
                case "AIDO2":
                    {
                        // Get_IO_ByName turns the item text into the BMS_IO value that CbDisableIO
                        // needs. Both AIDO names share this one branch.
                        CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                        SettingsFields["cbLoadSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        lastSelected_CD_Item = itemName;
                    }
                    break;
                case "DIDO1":
                case "DIDO2":
                    {
                        CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                        SettingsFields["cbLoadSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[itemName].IsEnabled = false;
                        lastSelected_CD_Item = itemName;
                    }
                    break;
                // AIHO pins are removed from cbSinglePortST and both switch-type boxes by IO
                // value. Only the wakeup entry is addressed by name.
                case "AIHO1":
                    {
                        CbDisableIO(cbSinglePortST, BMS_IO.AIHO1);
                        CbDisableIO(cbLoadSwitchType, BMS_IO.AIHO1);
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        CbDisableIO(cbChargerSwitchType, BMS_IO.AIHO1);
                        lastSelected_CD_Item = itemName;
                    }
                    break;
                case "AIHO2":
                    {
                        CbDisableIO(cbSinglePortST, BMS_IO.AIHO2);
                        CbDisableIO(cbLoadSwitchType, BMS_IO.AIHO2);
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        CbDisableIO(cbChargerSwitchType, BMS_IO.AIHO2);
                        lastSelected_CD_Item = itemName;
                    }
                    break;

            }
            #endregion
        }
        /// <summary>
        /// Does the same claim-and-release work for the CST selection. AIHO items here come in
        /// "Active Low" and "Active High" forms, and the method touches cbLoadSwitchType,
        /// cbLoadWakeup, cbChargerDetection and, for DIDO, cbDisplaySpeedSensorInput. It never
        /// touches cbSinglePortST or cbChargerSwitchType.
        /// </summary>
        private void OwnSharedPin_CST(string itemName)
        {

            #region restore to old choice
            if (lastSelected_CST_Item != itemName)
            {
                // lastSelected_CST_Item holds the full item text, polarity suffix included. That
                // is why each AIHO pin needs two case labels here.
                switch (lastSelected_CST_Item)
                {
                    case "AIDO1":
                        if (Is_IO_Available(BMS_IO.AIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
                            {
                                // Only the load switch-type entry depends on the pin being
                                // output-capable. Wakeup and charger-detection entries are
                                // restored whenever the pin is available.
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            lastSelected_CST_Item = "";
                        }
                        break;
                    case "AIDO2":
                        if (Is_IO_Available(BMS_IO.AIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
                            {
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            lastSelected_CST_Item = "";
                        }
                        break;
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
                            {
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            lastSelected_CST_Item = "";
                        }
                        break;
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
                            {
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[lastSelected_CST_Item].IsEnabled = true;
                            lastSelected_CST_Item = "";
                        }
                        break;
                    // Both polarities of an AIHO pin use the same physical pin, so releasing
                    // either one restores the same entries.
                    case "AIHO1 Active Low":
                    case "AIHO1 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbLoadSwitchType, BMS_IO.AIHO1);
                            }

                            if (IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Input))
                            {
                                // cbLoadWakeup and cbChargerDetection list AIHO pins under their
                                // bare names. The key here is therefore "AIHO1", not the suffixed
                                // lastSelected_CST_Item.
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO1"].IsEnabled = true;
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIHO1"].IsEnabled = true;
                            }
                            lastSelected_CST_Item = "";
                        }
                        break;
                    case "AIHO2 Active Low":
                    case "AIHO2 Active High":
                        if (Is_IO_Available(BMS_IO.AIHO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbLoadSwitchType, BMS_IO.AIHO2);
                            }
                            if (IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Input))
                            {
                                SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO2"].IsEnabled = true;
                                SettingsFields["cbChargerDetection"].comboBoxItems["AIHO2"].IsEnabled = true;
                            }
                            lastSelected_CST_Item = "";
                        }
                        break;
                }
            }
            #endregion

            #region check for new selections
            // Claims the new CST pin by disabling its entries in the boxes that would otherwise
            // compete for it, then records the full item text for the next release.
            switch (itemName)
            {
                case "AIDO1":
                case "AIDO2":
                    {
                        SettingsFields["cbLoadSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerDetection"].comboBoxItems[itemName].IsEnabled = false;
                        lastSelected_CST_Item = itemName;
                    }
                    break;
                case "DIDO1":
                case "DIDO2":
                    {
                        SettingsFields["cbLoadSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerDetection"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbDisplaySpeedSensorInput"].comboBoxItems[itemName].IsEnabled = false;
                        lastSelected_CST_Item = itemName;
                    }
                    break;
                case "AIHO1 Active Low":
                case "AIHO1 Active High":
                    {
                        // cbLoadSwitchType is addressed by IO value, which covers its AIHO entries
                        // whatever their naming. The other two boxes are addressed by the bare pin
                        // name.
                        CbDisableIO(cbLoadSwitchType, BMS_IO.AIHO1);
                        SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO1"].IsEnabled = false;
                        SettingsFields["cbChargerDetection"].comboBoxItems["AIHO1"].IsEnabled = false;
                        lastSelected_CST_Item = itemName;
                    }
                    break;
                case "AIHO2 Active Low":
                case "AIHO2 Active High":
                    {
                        CbDisableIO(cbLoadSwitchType, BMS_IO.AIHO2);
                        SettingsFields["cbLoadWakeup"].comboBoxItems["AIHO2"].IsEnabled = false;
                        SettingsFields["cbChargerDetection"].comboBoxItems["AIHO2"].IsEnabled = false;
                        lastSelected_CST_Item = itemName;
                    }
                    break;

            }
            #endregion
        }
        /// <summary>
        /// Claims a pin for the DSI function. Only DIDO1 and DIDO2 can be claimed here; any other
        /// name just releases the previous DIDO pin, and lastSelected_DSI_Item is left empty.
        /// </summary>
        private void OwnSharedPin_DSI(string itemName)
        {
            #region restore to old choice
            if (lastSelected_DSI_Item != itemName)
            {
                // The release mirrors the claim below. The output lists come back only if the
                // hardware can drive the pin, while the wakeup and charger-detection entries come
                // back whenever the pin is available.
                switch (lastSelected_DSI_Item)
                {
                    case "DIDO1":
                        if (Is_IO_Available(BMS_IO.DIDO1))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO1);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            lastSelected_DSI_Item = "";
                        }
                        break;
                    case "DIDO2":
                        if (Is_IO_Available(BMS_IO.DIDO2))
                        {
                            if (IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
                            {
                                CbEnableIO(cbSinglePortST, BMS_IO.DIDO2);
                                SettingsFields["cbLoadSwitchType"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                                SettingsFields["cbChargerSwitchType"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            }
                            SettingsFields["cbLoadWakeup"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            SettingsFields["cbChargerDetection"].comboBoxItems[lastSelected_DSI_Item].IsEnabled = true;
                            lastSelected_DSI_Item = "";
                        }
                        break;
                }
            }
            #endregion

            #region check for new selections
            // A claimed DIDO pin is pulled from every other function's list: cbSinglePortST, load
            // switch type, wakeup, charger detection and charger switch type.
            switch (itemName)
            {                
                case "DIDO1":
                case "DIDO2":
                    {
                        CbDisableIO(cbSinglePortST, Get_IO_ByName(itemName));
                        SettingsFields["cbLoadSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbLoadWakeup"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerDetection"].comboBoxItems[itemName].IsEnabled = false;
                        SettingsFields["cbChargerSwitchType"].comboBoxItems[itemName].IsEnabled = false;
                        lastSelected_DSI_Item = itemName;
                    }
                    break;
            }
            #endregion
        }
        #endregion

        #region Tooltip warning functions
        /// <summary>
        /// Flags box as conflicting: it turns the background red, opens the drop-down, and shows a
        /// fixed error message. The message appears only when box.ToolTip already holds a ToolTip
        /// object. A box whose ToolTip is a string or null just turns red and opens.
        /// </summary>
        public void InformComboBoxToChangeValue(ComboBox box)
        {
            
            ToolTip tooltip = new ToolTip();
            box.Background = Brushes.Red;
            box.IsDropDownOpen = true;
            // The box's own ToolTip is reused and restyled, so whatever content it had is replaced
            // by the error text.
            if (box.ToolTip != null && box.ToolTip is ToolTip)
            {
                ((ToolTip)box.ToolTip).PlacementTarget = box;
                ((ToolTip)box.ToolTip).Style = FindResource("CustomSettingsErrorTooltipStyle") as Style;
                ((ToolTip)box.ToolTip).Content = "IO is used by other functions, please select other IO or type";
                ((ToolTip)box.ToolTip).IsOpen = true;
            }

        }
        /// <summary>
        /// Shows message on the box's existing ToolTip, using either the warning style (justInform)
        /// or the error style (askToSelect). Only askToSelect opens the drop-down. The red
        /// background set here is reset by GUITimer_tick only for boxes whose tooltip was queued
        /// with a life count.
        /// </summary>
        private void ShowWarningTooltip(tooltipStyle style, ref System.Windows.Controls.ComboBox box, string message) {
            ZalvatiaTooltip zalvatiaTooltip = new ZalvatiaTooltip();
            // A life count of 0 means the tooltip is never queued, so GUITimer_tick will not close
            // it.
            zalvatiaTooltip.tooltipAliveCount = 0;
            box.Background = Brushes.Red;
            if (style == tooltipStyle.askToSelect)
            {
                box.IsDropDownOpen = true;
            }
            // Without a ToolTip object on the box, nothing is shown, but the red background and
            // any opened drop-down remain.
            if (box.ToolTip != null && box.ToolTip is ToolTip)
            {
                zalvatiaTooltip.tooltipObject = (ToolTip)box.ToolTip;
                zalvatiaTooltip.tooltipObject.PlacementTarget = box;
                zalvatiaTooltip.tooltipMessage = message;
                // The message is also kept in the shared customTooltipMessage field, which the
                // last call overwrites.
                customTooltipMessage = message;
                switch (style)
                {
                    case tooltipStyle.justInform:
                        {
                            zalvatiaTooltip.tooltipObject.Style = FindResource("WarningTooltipStyle") as Style;
                            switch (box.Name)
                            {
                                // Only cbLoadPrecharge gets an expiry. It is added to
                                // activeTooltipList with 10 ticks, and the GUI timer closes it
                                // when the count runs down. Any other box keeps its tooltip open.
                                case "cbLoadPrecharge":
                                    {
                                        zalvatiaTooltip.tooltipAliveCount = 10;
                                        activeTooltipList.Add(zalvatiaTooltip);
                                        break;
                                    }
                            }
                            
                        }
                        break;
                    case tooltipStyle.askToSelect:
                        {
                            zalvatiaTooltip.tooltipObject.Style = FindResource("CustomSettingsErrorTooltipStyle") as Style;
                        }
                        break;
                }
                // The tooltip is opened after its style is chosen, so it first appears already
                // styled.
                zalvatiaTooltip.tooltipObject.IsOpen = true;
            }
           
                

        }
        #endregion

        #region Generic timer for date and time
        /// <summary>
        /// Used to init timer for date and time
        /// </summary>
        /// <param name="tim"></param>
        private void initClockTimer(DispatcherTimer tim)
        {
            // Each call adds another Tick handler, so calling this twice on the same timer would
            // run dateTimer_tick twice per tick.
            tim.Tick += new EventHandler(dateTimer_tick);
            tim.Interval = new TimeSpan(0, 0, 0, 0, 200);
            tim.Start();
        }

        /// <summary>
        /// Timer handler for Status bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dateTimer_tick(object sender, EventArgs e)
        {
            // Every 200 ms the status bar shows the current time, formatted with cultInfo.
            DateTime dateAndTime = DateTime.Now;
            lblDateAndTime.Content = dateAndTime.ToString(cultInfo);
            // isNewStringNeeded is a one-shot request. It is cleared before the string is rebuilt,
            // so each request produces one rebuild on the next tick.
            if (isNewStringNeeded == true)
            {
                isNewStringNeeded = false;
                dataStringToFile = " ";
                // dataStringToFile is reset and then filled by DataLog.formLiveDataString from
                // gridLogParameters and liveDataWindow, passed by reference.
                DataLog.formLiveDataString(gridLogParameters, liveDataWindow, 16, ref dataStringToFile);
            }
        }
        #endregion

        #region Generic timer for blinking
        /// <summary>
        /// Used to init timer for text box blinking
        /// </summary>
        /// <param name="tim"></param>
        private void initBlinkTimer(DispatcherTimer tim)
        {
            // As with the clock timer, each call adds a further Tick handler, so this should be
            // called once per timer.
            tim.Tick += new EventHandler(BlinkTimer_tick);
            tim.Interval = new TimeSpan(0, 0, 0, 0, 200);
            tim.Start();
        }

        /// <summary>
        /// Timer handler for text box blinking.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlinkTimer_tick(object sender, EventArgs e)
        {
            // blinkDelay counts down in steps of the blink interval. Once it reaches zero or
            // below, the recorded box is restored a single time and further ticks do nothing until
            // setTextBoxBlink is called again.
            if (blinkDelay > 0)
            {
                // TimeSpan.Milliseconds is only the millisecond part of the interval (0 to 999).
                // It equals the full interval only while that stays under one second. Example:
                // setTextBoxBlink(box, 1000, 3.5) with 200 ms ticks gives 800, 600, 400, 200, 0,
                // so the box is restored on the fifth tick.
                blinkDelay = blinkDelay - BlinkTimer.Interval.Milliseconds;
                if (blinkDelay <= 0)
                { 
                    blinkTextBox.Background = Brushes.White;
                    // The box gets back the value recorded by setTextBoxBlink, formatted with
                    // double.ToString under the current culture.
                    blinkTextBox.Text = oldBoxValue.ToString();
                       
                }
            }
        }
        /// <summary>
        /// Only records the box, its delay and the value to restore; BlinkTimer_tick does the
        /// restoring. One box is tracked at a time, so a second call before the delay runs out
        /// replaces the first box, which is then never restored. An interval of zero or less means
        /// nothing is restored.
        /// </summary>
        public void setTextBoxBlink(TextBox txtBox, int interval, double oldBoxValue)
        {
            this.blinkDelay = interval;
            this.blinkTextBox = txtBox;
            this.oldBoxValue = oldBoxValue;
        }
        #endregion

        #region Generic timer for GUI updates
        /// <summary>
        /// Used to init timer for cyclic GUI refresh
        /// </summary>
        /// <param name="tim"></param>
        private void initGUITimer(System.Windows.Forms.Timer tim)
        {
            // Every 500 ms GUITimer_tick refreshes the UI. Each call adds another handler, so call
            // it once per timer.
            tim.Tick += new EventHandler(GUITimer_tick);
            tim.Interval = 500;
            tim.Start();
        }

        /// <summary>
        /// Timer handler for GUI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GUITimer_tick(object sender, EventArgs e)
        {
            // Connection Status update: handled independently
            try
            {
                // The Device Manager click handler is detached on every tick and re-attached below
                // only while the interface is notInitialised. This keeps the label clickable only
                // in that state and never attaches the handler twice.
                if (deviceManagerAdded)
                {
                    // Undo DeviceManager timer event handler
                    this.lblComStatus.MouseDown -= lblComStatus_Click;
                    // Reset to default cursor
                    this.lblComStatus.Cursor = Cursors.Arrow;
                    // reset tool tip message
                    this.lblComStatus.ToolTip = "Port Status Indication";               
                    deviceManagerAdded = false;
                }

                // Each interface state sets the connection label. Each of the four sections of
                // this handler has its own try, so a failure in one still lets the others run.
                switch (bmsInterface.interfaceState)
                {
                    case CommunicationInterface.e_intefaceStates.operating:
                        // While operating, the label names the connected BMS and port unless the
                        // link is marked lost.
                        if (bmsInterface.linkStatus != CommunicationInterface.e_linkStatus.lost)
                            this.lblComStatus.Content = "Connected to " + BMSID_last6 + " on " + bmsInterface.goodPort ;
                        else
                            this.lblComStatus.Content = "Communication lost";
                        break;
                    case CommunicationInterface.e_intefaceStates.searching:
                    case CommunicationInterface.e_intefaceStates.opened:
                    case CommunicationInterface.e_intefaceStates.closed:
                        {
                            // In these states the label changes only for searchingForPeer or lost.
                            // Any other link status leaves the previous text showing.
                            switch (bmsInterface.linkStatus)
                            {
                                case CommunicationInterface.e_linkStatus.searchingForPeer:
                                    this.lblComStatus.Content = "Scanning Ports...";
                                    break;
                                case CommunicationInterface.e_linkStatus.lost:
                                    this.lblComStatus.Content = "Communication lost";
                                    break;
                            }
                            break;
                        }
                        
                    // In the bootloader, both labels are set. The online label is then rewritten
                    // by the next section on the same tick.
                    case CommunicationInterface.e_intefaceStates.inBootloader:
                        this.lblOnlineStatus.Content = "In bootloader";
                        this.lblComStatus.Content = "Connected to " + BMSID_last6 + " on " + bmsInterface.goodPort;
                        break;
                    case CommunicationInterface.e_intefaceStates.notInitialised:
                        this.lblComStatus.Content = "Not Connected";
                        // Attaches the click handler, hand cursor and tooltip once. The flag lets
                        // the top of the next tick detach them again before this branch re-adds
                        // them.
                        if(!deviceManagerAdded)
                        {
                            // Have a mouse click event on the lblComStatus to display device manager.
                            this.lblComStatus.MouseDown += lblComStatus_Click;
                            // Set hand cursor when on the canStatusPanel to show clickability
                            this.lblComStatus.Cursor = Cursors.Hand;
                            // Set message to indicate press to open Device Manager
                            this.lblComStatus.ToolTip = "Open Device Manager";
                            deviceManagerAdded = true;
                        }
                        break;
                    // Any other interface state writes a line to the status log, but only when
                    // logging is enabled and the comm-error checkbox is ticked.
                    default:
                        if (StatusLog.enableLogging == true)
                        {
                            if (cBoxLogCommErrors.IsChecked == true)
                            {
                                StatusLog.writeLine(StatusLog.GetStatusLogFileName(), "Lost more than 5 packages in a row - disconnected!");
                            }
                        }
                        break;
                }
            }
            catch (Exception e1) 
            {
                // An error in the connection-status section is recorded by setting
                // lorratoError[12]. The exception is not rethrown, so the remaining sections still
                // run.
                if (lorratoError[12] == false)
                    lorratoError[12] = true;
                string lorratoEx = "Lorrato Error timer'yje - connection status: " + e1.Message;
            }

            // Online status update: handled independently
            try
            {
                // Enum.GetName returns null when BMSOnlineStatus is not a defined BMSOnline value,
                // which the next check turns into "-".
                lblOnlineStatus.Content = Enum.GetName(typeof(BMSOnline), (BMSOnline)liveDataWindow_Buf.BMSOnlineStatus);
                // Order of outcomes: an empty or null name shows "-" when not in the bootloader.
                // Otherwise, being in the bootloader always shows "In bootloader", overriding any
                // decoded status.
                if ("".Equals(lblOnlineStatus.Content) || (lblOnlineStatus.Content == null && !bmsInterface.InBootloader))
                    lblOnlineStatus.Content = "-";
                else if (bmsInterface.InBootloader == true)
                    lblOnlineStatus.Content = "In bootloader";

                // The live-data fill is queued with BeginInvoke, so it runs later on the
                // dispatcher. Exceptions thrown inside it are not caught by this try.
                if (bmsInterface.IsOperating)
                {
                    // Fill Live Data Window
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                    fillLiveDataWindow(liveDataWindow, 4, 16);
                    }));
                }
                else
                {
                    // When the interface is not operating, the live-data controls are cleared
                    // rather than left showing stale values.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        fillEmptyLiveDataWindow(liveDataControls, 4, 16);
                    }));
                }
            }
            catch (Exception e1)
            {
                if (lorratoError[13] == false)
                    lorratoError[13] = true;
                string lorratoEx = "Lorrato Error timer'yje-BMS online status: " + e1.Message;
            }

            // Fill Settings Window
            try
            {
                // The settings window is refreshed only while operating and after settingsState
                // has reached settingsFilledIn. While operating but before that state, it is left
                // untouched.
                if (bmsInterface.IsOperating)
                {
                    if (settingsState == settingsState_e.settingsFilledIn)
                    {
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            fillSettingsWindow(settingsWindow);
                        }));

                       
                    }
                }
                else
                {
                    // Unlike the queued fills, clearing the settings runs directly on this tick,
                    // so its exceptions reach the catch below.
                    fillEmptySettingsWindow();
                }
            }
            catch (Exception e1)
            {
                if (lorratoError[14] == false)
                    lorratoError[14] = true;
                string lorratoEx = "Lorrato Error timer'yje-settings refresh2: " + e1.Message;
            }

            try
            {
                // Counts down each queued tooltip once per 500 ms tick. An entry queued with 10 is
                // closed on the tenth tick (about 5 s) and removed on the eleventh, when its count
                // is 0.
                if (activeTooltipList.Count > 0)
                {
                    for (int i = 0; i < activeTooltipList.Count; i++)
                    {
                        if (activeTooltipList[i].tooltipAliveCount > 0)
                        {
                            // At count 1 the tooltip is closed and its box's red background is
                            // undone, just before the count drops to 0.
                            if (activeTooltipList[i].tooltipAliveCount == 1)
                            {
                                activeTooltipList[i].tooltipObject.IsOpen = false;
                                if (activeTooltipList[i].tooltipObject.PlacementTarget != null)
                            {
                                    // PlacementTarget is assumed to be a ComboBox. Any exception
                                    // in this block is swallowed, and the entries not yet visited
                                    // wait for the next tick.
                                    ComboBox tb = (ComboBox)activeTooltipList[i].tooltipObject.PlacementTarget;
                                if (ActiveSettingsFields.Contains(tb.Name))
                                {
                                        // Boxes listed in ActiveSettingsFields get back their
                                        // fixed highlight colour instead of the default.
                                        tb.Background = new SolidColorBrush(Color.FromArgb(255, 134, 176, 76));
                                }
                                else
                                {

                                        // ClearValue removes the local red brush, so the
                                        // background falls back to whatever the style or theme
                                        // supplies.
                                        tb.ClearValue(ComboBox.BackgroundProperty);
                                }
                            }
                        }

                            // Entries still alive lose one count per tick. The entry is only
                            // removed from the list on a later tick, once its count is 0.
                            activeTooltipList[i].tooltipAliveCount--;
                    }
                        else
                        {
                            
                            // Entries whose count has reached 0 are removed here, one tick after
                            // their tooltip was closed.
                            activeTooltipList.Remove(activeTooltipList[i]);
                            // The next entry moved into slot i, so it is visited on this tick.
                            i--;
                        }
                    }
                }
            }
            catch(Exception)
            { 

            }
             
         
        }
        #endregion
    }
}
