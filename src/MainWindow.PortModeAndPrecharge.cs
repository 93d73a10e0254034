/*
 * Keeps the battery settings form consistent when the port mode, the switch types, the precharge
 * output or the charger type change. SwitchPortMode moves between Single Port and Dual Port. It
 * disables one group of switch-type combo boxes, takes their names out of ActiveSettingsFields and
 * records that in static flags. It also calls CbEnableIO or CbDisableIO for their pins on the
 * wakeup, charger-detection and speed-sensor combo boxes. The precharge checkers turn entries of
 * SettingsFields["cbLoadPrecharge"] on or off from the switch types and pin availability, and warn
 * when the current choice no longer fits. ChargerTypeSettingsChecker gates the Charge FET entry on
 * the charger type. The static reg* fields are written by one SwitchPortMode branch and read by
 * the other, so the branches depend on each other's earlier run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Battery_Insider
{
    /// <summary>
    /// Interakční logika pro MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Only "Single Port" and "Dual Port" change anything; any other string falls through
		/// untouched, and true is returned in every case.
		/// </summary>
		public bool SwitchPortMode(string newMode)
		{
			bool ioAvailable = false;
			BMS_IO io = BMS_IO.unknown;
			// Single Port: the load and charger switch-type boxes are switched off and their pins
			// handed back, then the single-port switch box is switched on and its pin claimed.
			if (newMode == "Single Port")
			{
				this.cbLoadSwitchType.IsEnabled = false;
				// regLoadSTTBS remembers that the field was active before it was hidden, so the
				// Dual Port branch adds it back only in that case.
				if (this.ActiveSettingsFields.Contains(this.cbLoadSwitchType.Name))
				{
					MainWindow.regLoadSTTBS = true;
					this.ActiveSettingsFields.Remove(this.cbLoadSwitchType.Name);
				}
				KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem> selectedItem = (KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadSwitchType.SelectedItem;
				// The pin is derived from the selected item's key and kept in the static
				// regLoad_IO, which the Dual Port branch later reads instead of rescanning the
				// combo box.
				MainWindow.regLoad_IO = this.Get_IO_ByName(selectedItem.Key);
				// IsAnyIO_UsedByControl takes the pin by ref, so it may rewrite regLoad_IO before
				// regLoad_IO_Used and the following calls see it.
				if (MainWindow.regLoad_IO != BMS_IO.unknown && this.IsAnyIO_UsedByControl(this.cbLoadSwitchType, ref MainWindow.regLoad_IO))
				{
					MainWindow.regLoad_IO_Used = true;
					// The pin is passed to CbEnableIO on the three input combo boxes only when
					// Is_IO_Available reports it; an unknown or unused pin leaves them as they
					// are.
					if (this.Is_IO_Available(MainWindow.regLoad_IO))
					{
						this.CbEnableIO(this.cbLoadWakeup, MainWindow.regLoad_IO);
						this.CbEnableIO(this.cbChargerDetection, MainWindow.regLoad_IO);
						this.CbEnableIO(this.cbDisplaySpeedSensorInput, MainWindow.regLoad_IO);
					}
				}
				else
				{
					MainWindow.regLoad_IO_Used = false;
				}
				// Same steps as for the load switch, with regChargerSTTBS, regCharger_IO and
				// regCharger_IO_Used.
				this.cbChargerSwitchType.IsEnabled = false;
				if (this.ActiveSettingsFields.Contains(this.cbChargerSwitchType.Name))
				{
					MainWindow.regChargerSTTBS = true;
					this.ActiveSettingsFields.Remove(this.cbChargerSwitchType.Name);
				}
				selectedItem = (KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbChargerSwitchType.SelectedItem;
				MainWindow.regCharger_IO = this.Get_IO_ByName(selectedItem.Key);
				if (MainWindow.regCharger_IO != BMS_IO.unknown && this.IsAnyIO_UsedByControl(this.cbChargerSwitchType, ref MainWindow.regCharger_IO))
				{
					MainWindow.regCharger_IO_Used = true;
					if (this.Is_IO_Available(MainWindow.regCharger_IO))
					{
						this.CbEnableIO(this.cbLoadWakeup, MainWindow.regCharger_IO);
						this.CbEnableIO(this.cbChargerDetection, MainWindow.regCharger_IO);
						this.CbEnableIO(this.cbDisplaySpeedSensorInput, MainWindow.regCharger_IO);
					}
				}
				else
				{
					MainWindow.regCharger_IO_Used = false;
				}
				// Reverse of the Dual Port branch: regSPST is set only when the field was active
				// on leaving Single Port, so only then is the name added back, and the flag is
				// cleared.
				if (MainWindow.regSPST && !this.ActiveSettingsFields.Contains(this.cbSinglePortST.Name))
				{
					MainWindow.regSPST = false;
					this.ActiveSettingsFields.Add(this.cbSinglePortST.Name);
				}
				// io starts as unknown, and the ref call fills it with the pin that cbSinglePortST
				// uses, if any.
				MainWindow.regSinglePort_IO_Used = this.IsAnyIO_UsedByControl(this.cbSinglePortST, ref io);
				ioAvailable = this.Is_IO_Available(io);
				this.cbSinglePortST.IsEnabled = true;
				// A known, used and available pin is reserved by disabling it on the three input
				// boxes. Otherwise the pin is enabled on cbSinglePortST itself and checked for
				// duplicate use.
				if (MainWindow.regSinglePort_IO_Used && io != BMS_IO.unknown && ioAvailable)
				{
					this.CbDisableIO(this.cbLoadWakeup, io);
					this.CbDisableIO(this.cbChargerDetection, io);
					this.CbDisableIO(this.cbDisplaySpeedSensorInput, io);
				}
				else
				{
					this.CbEnableIO(this.cbSinglePortST, io);
					string usage = "";
					// usage receives the text describing the other places the pin is used, and
					// ShowPopup passes it on.
					if (this.is_IO_UsedMultipleTimes(io, ref usage))
					{
						string[] ioNames = this.Get_IO_Name(io, this.cbSinglePortST.Name);
						// The popup title is the single pin name, or the first two names joined
						// with a slash, for example "A/B" when Get_IO_Name returns two names.
						this.ShowPopup(new KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>(ioNames.Count() <= 1 ? ioNames[0] : ioNames[0] + "/" + ioNames[1], new CalvaRo.ZALVATIAComboBoxItem(1, true)), MainWindow.popupModes.sameIO, usage);
					}
				}
			}
			else if (newMode == "Dual Port")
			{
				// Dual Port: the single-port switch box is switched off and its pin handed back
				// first, then the load and charger switch boxes are switched on and their saved
				// pins claimed again.
				this.cbSinglePortST.IsEnabled = false;
				if (this.ActiveSettingsFields.Contains(this.cbSinglePortST.Name))
				{
					MainWindow.regSPST = true;
					this.ActiveSettingsFields.Remove(this.cbSinglePortST.Name);
				}
				// Unlike the Single Port branch, the pin is looked up fresh from cbSinglePortST
				// here, and its availability is checked inline.
				MainWindow.regSinglePort_IO_Used = this.IsAnyIO_UsedByControl(this.cbSinglePortST, ref io);
				if (MainWindow.regSinglePort_IO_Used && this.Is_IO_Available(io))
				{
					this.CbEnableIO(this.cbLoadWakeup, io);
					this.CbEnableIO(this.cbChargerDetection, io);
					this.CbEnableIO(this.cbDisplaySpeedSensorInput, io);
				}
				// Availability is read before IsEnabled is set on the combo box. The reserve
				// branch depends on the availability saved earlier, not on a fresh scan of the
				// control.
				ioAvailable = this.Is_IO_Available(MainWindow.regLoad_IO);
				this.cbLoadSwitchType.IsEnabled = true;
				// An available pin is disabled on the three input boxes only if regLoad_IO_Used
				// was set. A known pin that is not used is neither reserved nor rechecked.
				if (MainWindow.regLoad_IO != BMS_IO.unknown && ioAvailable)
				{
					if (MainWindow.regLoad_IO_Used)
					{
						this.CbDisableIO(this.cbLoadWakeup, MainWindow.regLoad_IO);
						this.CbDisableIO(this.cbChargerDetection, MainWindow.regLoad_IO);
						this.CbDisableIO(this.cbDisplaySpeedSensorInput, MainWindow.regLoad_IO);
					}
				}
				else
				{
					// An unknown or unavailable pin goes here. The pin is enabled on
					// cbLoadSwitchType, and a duplicate use triggers the sameIO popup.
					this.CbEnableIO(this.cbLoadSwitchType, MainWindow.regLoad_IO);
					string usage = "";
					if (this.is_IO_UsedMultipleTimes(MainWindow.regLoad_IO, ref usage))
					{
						string[] ioNames = this.Get_IO_Name(MainWindow.regLoad_IO, this.cbLoadSwitchType.Name);
						this.ShowPopup(new KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>(ioNames.Count() <= 1 ? ioNames[0] : ioNames[0] + "/" + ioNames[1], new CalvaRo.ZALVATIAComboBoxItem(1, true)), MainWindow.popupModes.sameIO, usage);
					}
				}
				// Restoring ActiveSettingsFields after the pin handling mirrors the removal done
				// in the Single Port branch and clears the flag once the field is back.
				if (MainWindow.regLoadSTTBS && !this.ActiveSettingsFields.Contains(this.cbLoadSwitchType.Name))
				{
					MainWindow.regLoadSTTBS = false;
					this.ActiveSettingsFields.Add(this.cbLoadSwitchType.Name);
				}
				// The charger switch repeats the load steps with the regCharger_* fields.
				ioAvailable = this.Is_IO_Available(MainWindow.regCharger_IO);
				this.cbChargerSwitchType.IsEnabled = true;
				if (MainWindow.regCharger_IO != BMS_IO.unknown && ioAvailable)
				{
					if (MainWindow.regCharger_IO_Used)
					{
						this.CbDisableIO(this.cbLoadWakeup, MainWindow.regCharger_IO);
						this.CbDisableIO(this.cbChargerDetection, MainWindow.regCharger_IO);
						this.CbDisableIO(this.cbDisplaySpeedSensorInput, MainWindow.regCharger_IO);
					}
				}
				else
				{
					this.CbEnableIO(this.cbChargerSwitchType, MainWindow.regCharger_IO);
					string usage = "";
					// Here the popup title is only the first name returned for "cbLoadWakeup",
					// never a joined pair.
					if (this.is_IO_UsedMultipleTimes(MainWindow.regCharger_IO, ref usage))
						this.ShowPopup(new KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>(this.Get_IO_Name(MainWindow.regCharger_IO, "cbLoadWakeup")[0], new CalvaRo.ZALVATIAComboBoxItem(1, true)), MainWindow.popupModes.sameIO, usage);
				}
				// Same restore rule as for the load switch, keyed on regChargerSTTBS.
				if (MainWindow.regChargerSTTBS && !this.ActiveSettingsFields.Contains(this.cbChargerSwitchType.Name))
				{
					MainWindow.regChargerSTTBS = false;
					this.ActiveSettingsFields.Add(this.cbChargerSwitchType.Name);
				}
			}
			return true;
		}

		/// <summary>
		/// Reacts to the load switch type alone. "FET" locks out every precharge output, and any
		/// other choice re-enables the outputs that are free again. Nothing happens while no load
		/// switch is selected.
		/// </summary>
		public void PrechargeCheckerLoad()
		{
			if (this.cbLoadSwitchType.SelectedItem == null)
				return;
			// With "FET", all nine output entries are disabled, for example leaving only entries
			// such as "Disabled" selectable.
			if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadSwitchType.SelectedItem).Key == "FET")
			{
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
				// Only a selection other than "Disabled" is replaced, so the warning popup appears
				// only when a choice is actually taken away.
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "Disabled")
				{
					// SingleOrDefault looks up the "Disabled" pair by key in the precharge item
					// list and makes it the selection.
					this.cbLoadPrecharge.SelectedItem = this.SettingsFields["cbLoadPrecharge"].comboBoxItems.SingleOrDefault(p => p.Key == "Disabled");
					this.ShowWarningPopup(this.cbLoadPrecharge, "Precharge feature is unawailable if FET is selected as Load Switch Type");
				}
			}
			else
			{
				// Discharge FET comes back only when the charger switch is not "Charge FET", which
				// matches the rule PrechargeCheckerCharger applies from the other side.
				if (!this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled && ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbChargerSwitchType.SelectedItem).Key != "Charge FET")
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = true;
				// An output is not re-enabled while it is the current selection, and only when the
				// pin is free. The Active Low and Active High variants share one pin, so they are
				// re-enabled together.
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIDO1" && this.Is_IO_Available(BMS_IO.AIDO1))
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = true;
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIDO2" && this.Is_IO_Available(BMS_IO.AIDO2))
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = true;
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "DIDO1" && this.Is_IO_Available(BMS_IO.DIDO1))
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = true;
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "DIDO2" && this.Is_IO_Available(BMS_IO.DIDO2))
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = true;
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIHO1 Active Low" && ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIHO1 Active High" && this.Is_IO_Available(BMS_IO.AIHO1))
				{
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
				}
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIHO2 Active Low" && ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "AIHO2 Active High" && this.Is_IO_Available(BMS_IO.AIHO2))
				{
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// Applies the charger-side rule for Discharge FET as precharge, and only in Dual Port
		/// mode. The other modes and an empty mode selection return at once.
		/// </summary>
		private void PrechargeCheckerCharger()
		{
			if (this.cbMode.SelectedItem == null)
				return;
			string key = ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbMode.SelectedItem).Key;
			if (key != "Dual Port")
				return;
			// "Charge FET" on the charger switch excludes Discharge FET as precharge.
			if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbChargerSwitchType.SelectedItem).Key == "Charge FET")
			{
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
				// If Discharge FET is not the current choice, disabling the entry is enough and no
				// error is shown.
				if (((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadPrecharge.SelectedItem).Key != "Discharge FET")
					return;
				// The tooltip that is shown is the one already attached to the combo box.
				this.cbLoadPrecharge.Background = Brushes.Red;
				// The current choice is not replaced. The box is marked red, shows "--" and opens
				// its drop-down so the user picks another output.
				this.cbLoadPrecharge.Text = "--";
				this.cbLoadPrecharge.IsDropDownOpen = true;
				// Without a ToolTip object on the combo box, the red marking is all the user sees.
				if (this.cbLoadPrecharge.ToolTip == null || !(this.cbLoadPrecharge.ToolTip is ToolTip toolTip))
					return;
				toolTip.PlacementTarget = this.cbLoadPrecharge;
				// The message goes into customTooltipMessage rather than into the tooltip, so the
				// error style found by FindResource is what shows it.
				this.customTooltipMessage = "Discharge FET is unawailable if Charge FET is selected as Charger Switch Type";
				toolTip.Style = this.FindResource("CustomSettingsErrorTooltipStyle") as Style;
				toolTip.IsOpen = true;
			}
			else if (!this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled && ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbLoadSwitchType.SelectedItem).Key != "FET")
			{
				// Discharge FET comes back only when the load switch is not "FET", so this does
				// not undo the lockout that PrechargeCheckerLoad applies.
				this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = true;
			}
		}

		/// <summary>
		/// Rebuilds the whole precharge option list from the mode, the switch types, pin
		/// availability and hardware output support. It also turns entries off, which the two
		/// narrower checkers do not. In Single Port, Discharge FET is never offered.
		/// </summary>
		private void PrechargeChecker()
		{
			if (this.cbMode.SelectedItem == null)
				return;
			string mode = this.GetComboBoxSelectedItemName(ref this.cbMode);
			if (mode != "Single Port")
			{
				if (mode != "Dual Port")
					return;
				// Dual Port with a "FET" load switch disables all nine outputs, as
				// PrechargeCheckerLoad does, but warns through a tooltip instead of a popup.
				if (this.GetComboBoxSelectedItemName(ref this.cbLoadSwitchType) == "FET")
				{
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
					// The check runs after the entries are disabled, so a selection among the nine
					// outputs is replaced by "Disabled" with a justInform tooltip.
					if (!this.GetComboBoxSelectedItemKeyValuePair(ref this.cbLoadPrecharge).Value.IsEnabled)
					{
						this.cbLoadPrecharge.SelectedItem = this.SettingsFields["cbLoadPrecharge"].comboBoxItems.SingleOrDefault(p => p.Key == "Disabled");
						this.ShowWarningTooltip(MainWindow.tooltipStyle.justInform, ref this.cbLoadPrecharge, "Precharge feature is unavailable if FET is selected as Load Switch Type");
					}
				}
				else
				{
					// For example, a load switch other than FET, charger "Charge FET" and
					// precharge "Discharge FET" switch the selection to "Disabled" with an
					// askToSelect tooltip.
					if (this.GetComboBoxSelectedItemName(ref this.cbChargerSwitchType) == "Charge FET")
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
						if (this.GetComboBoxSelectedItemName(ref this.cbLoadPrecharge) == "Discharge FET")
						{
							this.cbLoadPrecharge.SelectedItem = this.SettingsFields["cbLoadPrecharge"].comboBoxItems.SingleOrDefault(p => p.Key == "Disabled");
							this.ShowWarningTooltip(MainWindow.tooltipStyle.askToSelect, ref this.cbLoadPrecharge, "Discharge FET is unavailable as Precharge if Charge FET is slected as Charger Switch Type");
						}
					}
					else
					{
						// Any other charger switch type re-enables Discharge FET without checking
						// availability.
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = true;
					}
					// Each output stays enabled only when Is_IO_Available reports the pin and
					// IsIoSupportedByHw confirms the hardware can drive it as an output. Otherwise
					// it is disabled.
					if (this.Is_IO_Available(BMS_IO.AIDO1) && this.IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.AIDO2) && this.IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.DIDO1) && this.IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.DIDO2) && this.IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = false;
					// The Active Low and Active High entries share one pin, so they are switched
					// together.
					if (this.Is_IO_Available(BMS_IO.AIHO1) && this.IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
					}
					else
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
					}
					if (this.Is_IO_Available(BMS_IO.AIHO2) && this.IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
					}
					else
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
					}
				}
			}
			else
			{
				// Single Port with "Internal FET" disables all nine outputs, and a selection among
				// them falls back to "Disabled".
				if (this.GetComboBoxSelectedItemName(ref this.cbSinglePortST) == "Internal FET")
				{
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
					if (!this.GetComboBoxSelectedItemKeyValuePair(ref this.cbLoadPrecharge).Value.IsEnabled)
					{
						this.cbLoadPrecharge.SelectedItem = this.SettingsFields["cbLoadPrecharge"].comboBoxItems.SingleOrDefault(p => p.Key == "Disabled");
						this.ShowWarningTooltip(MainWindow.tooltipStyle.justInform, ref this.cbLoadPrecharge, "Precharge feature is unavailable if FET is selected as Single Port Switch Type");
					}
				}
				else
				{
					// In Single Port, Discharge FET is disabled whatever switch type is chosen,
					// and a current Discharge FET choice is replaced by "Disabled".
					this.SettingsFields["cbLoadPrecharge"].comboBoxItems["Discharge FET"].IsEnabled = false;
					if (this.GetComboBoxSelectedItemName(ref this.cbLoadPrecharge) == "Discharge FET")
					{
						this.cbLoadPrecharge.SelectedItem = this.SettingsFields["cbLoadPrecharge"].comboBoxItems.SingleOrDefault(p => p.Key == "Disabled");
						this.ShowWarningTooltip(MainWindow.tooltipStyle.askToSelect, ref this.cbLoadPrecharge, "Discharge FET is unavailable as Precharge in Single Port mode");
					}
					// The same availability and hardware-output test as in Dual Port decides each
					// output entry.
					if (this.Is_IO_Available(BMS_IO.AIDO1) && this.IsIoSupportedByHw(BMS_IO.AIDO1, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO1"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.AIDO2) && this.IsIoSupportedByHw(BMS_IO.AIDO2, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIDO2"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.DIDO1) && this.IsIoSupportedByHw(BMS_IO.DIDO1, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO1"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.DIDO2) && this.IsIoSupportedByHw(BMS_IO.DIDO2, CalvaRo.ioDirection.Output))
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = true;
					else
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["DIDO2"].IsEnabled = false;
					if (this.Is_IO_Available(BMS_IO.AIHO1) && this.IsIoSupportedByHw(BMS_IO.AIHO1, CalvaRo.ioDirection.Output))
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = true;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = true;
					}
					else
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active Low"].IsEnabled = false;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO1 Active High"].IsEnabled = false;
					}
					if (this.Is_IO_Available(BMS_IO.AIHO2) && this.IsIoSupportedByHw(BMS_IO.AIHO2, CalvaRo.ioDirection.Output))
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = true;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = true;
					}
					else
					{
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active Low"].IsEnabled = false;
						this.SettingsFields["cbLoadPrecharge"].comboBoxItems["AIHO2 Active High"].IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Keys the charger detection box and the Charge FET switch option to the charger type.
		/// Types other than the three named ones, or an empty selection, leave both alone.
		/// </summary>
		public void ChargerTypeSettingsChecker()
		{
			if (this.cbChargerTypes.SelectedItem == null)
				return;
			string key = ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbChargerTypes.SelectedItem).Key;
			// "Generic CC/CV" and "Variable" turn both back on.
			if (key == "Generic CC/CV" || key == "Variable")
			{
				this.cbChargerDetection.IsEnabled = true;
				this.SettingsFields["cbChargerSwitchType"].comboBoxItems["Charge FET"].IsEnabled = true;
			}
			else
			{
				if (key != "CAN")
					return;
				this.cbChargerDetection.IsEnabled = false;
				this.SettingsFields["cbChargerSwitchType"].comboBoxItems["Charge FET"].IsEnabled = false;
				// The error marking runs only when a charger switch is selected and its item
				// reports disabled, for example "Charge FET" right after switching to CAN.
				if (this.cbChargerSwitchType.SelectedItem == null || ((KeyValuePair<string, CalvaRo.ZALVATIAComboBoxItem>)this.cbChargerSwitchType.SelectedItem).Value.IsEnabled)
					return;
				// Only the tooltip already attached to the combo box is styled and opened.
				this.cbChargerSwitchType.Background = Brushes.Red;
				// As in PrechargeCheckerCharger, the selection is kept. The box turns red, shows
				// "--" and drops down to force a new choice.
				this.cbChargerSwitchType.Text = "--";
				this.cbChargerSwitchType.IsDropDownOpen = true;
				if (this.cbChargerSwitchType.ToolTip == null || !(this.cbChargerSwitchType.ToolTip is ToolTip toolTip))
					return;
				toolTip.PlacementTarget = this.cbChargerSwitchType;
				this.customTooltipMessage = "Charge FET switch type is unavailable when charger type is CAN";
				toolTip.Style = this.FindResource("CustomSettingsErrorTooltipStyle") as Style;
				toolTip.IsOpen = true;
			}
		}
    }
}
