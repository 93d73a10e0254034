/*
 * Finds, for one BMS I/O line, the settings combo boxes whose current selection assigns that line.
 * It returns their SettingsFields entries and also appends them to that line's yellow list field.
 * Each case reads a fixed set of combo boxes and counts a box only when its selected item is
 * enabled and its name matches the line; for AIHO lines some boxes match an Active Low or Active
 * High form instead. After the checks, the yellow list is emptied unless it holds at least two
 * entries, so it stays filled only when several settings claim the same line. All reads and writes
 * happen while _locker is held.
 */
using System.Collections.Generic;
using System.Linq;
using CalvaRo;

namespace Battery_Insider {
public partial class MainWindow : System.Windows.Window {
	/// <summary>
	/// Any BMS_IO value without a case below gives an empty list. The returned list is new on each
	/// call, while the yellow lists are fields that this method appends to.
	/// </summary>
	private List<KeyValuePair<string, RegisterQuattro>> ioUsedByElement(BMS_IO io){
		// Entries go in check order: single port, load switch, wakeup, precharge, charger
		// detection and charger switch, then speed sensor for the DIDO lines.
		List<KeyValuePair<string, RegisterQuattro>> returnRegList = new List<KeyValuePair<string, RegisterQuattro>>();
		// The lock spans every combo box read and every yellow list change, so code that also
		// locks _locker never sees a yellow list between its adds and its final clear.
		lock (_locker) {
			switch (io)
			{
			case BMS_IO.AIDO1: {
				// In this case the single port box is read even while its control is disabled. The
				// control's state is tested in the same condition, and the match uses the selected
				// pair's key rather than GetComboBoxSelectedItemName.
				KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
				if (cbSinglePortST.IsEnabled && singlePortItem.Value.IsEnabled && singlePortItem.Key == "AIDO1") {
					// SingleOrDefault adds a default pair, with a null key and value, when no
					// SettingsFields entry has the box's name. It throws InvalidOperationException
					// when more than one entry does. The same holds for every lookup below.
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					// The pair is looked up a second time rather than reused; under the lock both
					// lookups see the same SettingsFields, so both lists get equal entries.
					aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
				}
				// The load switch and charger switch boxes count only while their controls are
				// enabled. A disabled box adds nothing, even if its selected item names this line.
				if (cbLoadSwitchType.IsEnabled)
				{
					// The selected pair is read only after the control check, so a disabled box is
					// never queried here.
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIDO1")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				// The wakeup, precharge and charger detection boxes are checked whatever the
				// control's own enabled state. Only the selected item's IsEnabled gates them.
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				// The name test is an exact, case-sensitive string comparison, so the item name
				// must be "AIDO1" character for character.
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "AIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "AIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIDO1")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						aido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				// The count covers everything in the field list, not only this call's additions.
				// For example, if only cbLoadWakeup selects AIDO1, the list holds one entry and is
				// cleared, while the returned list still holds it. If cbLoadWakeup and
				// cbChargerDetection both select AIDO1, both entries stay.
				if (aido1YellowList.Count < 2)
				{
					aido1YellowList.Clear();
				}
				break; }
			case BMS_IO.AIDO2: {
				// From here on, each case checks the single port box only while its control is
				// enabled and matches it through GetComboBoxSelectedItemName. Apart from the line
				// name and the target list, AIDO2 repeats the AIDO1 checks.
				if (cbSinglePortST.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
					if (singlePortItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbSinglePortST) == "AIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
						aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					}
				}
				if (cbLoadSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				// A disabled selected item is skipped even when its name matches, so an item
				// marked not pickable never counts as a use of the line.
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "AIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "AIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						aido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				// As for AIDO1, fewer than two entries empties aido2YellowList, while
				// returnRegList keeps what was found.
				if (aido2YellowList.Count < 2)
				{
					aido2YellowList.Clear();
				}
				break; }
			// The DIDO cases also check cbDisplaySpeedSensorInput, which the AIDO and AIHO cases
			// skip, so up to seven settings can land in dido1YellowList.
			case BMS_IO.DIDO1: {
				if (cbSinglePortST.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
					if (singlePortItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbSinglePortST) == "DIDO1")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
						dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					}
				}
				if (cbLoadSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "DIDO1")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "DIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "DIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "DIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "DIDO1")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				// Like the wakeup box, the speed sensor box is checked whatever its control's
				// enabled state.
				KeyValuePair<string, ZALVATIAComboBoxItem> speedSensorItem = GetComboBoxSelectedItemKeyValuePair(ref cbDisplaySpeedSensorInput);
				if (speedSensorItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbDisplaySpeedSensorInput) == "DIDO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbDisplaySpeedSensorInput.Name));
					dido1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbDisplaySpeedSensorInput.Name));
				}
				// With seven possible sources, the list survives once any two of them select
				// DIDO1.
				if (dido1YellowList.Count < 2)
				{
					dido1YellowList.Clear();
				}
				break; }
			// DIDO2 mirrors DIDO1, with "DIDO2" as the match and dido2YellowList as the target.
			case BMS_IO.DIDO2: {
				if (cbSinglePortST.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
					if (singlePortItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbSinglePortST) == "DIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
						dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					}
				}
				if (cbLoadSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "DIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "DIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "DIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "DIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "DIDO2")
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> speedSensorItem = GetComboBoxSelectedItemKeyValuePair(ref cbDisplaySpeedSensorInput);
				if (speedSensorItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbDisplaySpeedSensorInput) == "DIDO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbDisplaySpeedSensorInput.Name));
					dido2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbDisplaySpeedSensorInput.Name));
				}
				// Same threshold: one entry or none empties dido2YellowList.
				if (dido2YellowList.Count < 2)
				{
					dido2YellowList.Clear();
				}
				break; }
			// AIHO1 matches take two forms. The single port, load switch, load precharge and
			// charger switch boxes name the line as "AIHO1 Active Low" or "AIHO1 Active High". The
			// wakeup and charger detection boxes must hold the bare "AIHO1".
			case BMS_IO.AIHO1: {
				if (cbSinglePortST.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
					// Either polarity counts as a use of the line. GetComboBoxSelectedItemName is
					// called a second time only when the first comparison fails.
					if (singlePortItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbSinglePortST) == "AIHO1 Active Low" || GetComboBoxSelectedItemName(ref cbSinglePortST) == "AIHO1 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
						aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					}
				}
				if (cbLoadSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIHO1 Active Low" || GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIHO1 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				// The bare name is required here, so a wakeup item named "AIHO1 Active Low" would
				// not match.
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "AIHO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIHO1 Active Low" || GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIHO1 Active High"))
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				// Like wakeup, charger detection matches only the bare line name.
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "AIHO1")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIHO1 Active Low" || GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIHO1 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						aiho1YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				// Both polarities add to the same list, so an Active Low and an Active High
				// selection on two boxes together keep aiho1YellowList filled.
				if (aiho1YellowList.Count < 2)
				{
					aiho1YellowList.Clear();
				}
				break; }
			// AIHO2 repeats the AIHO1 checks, with "AIHO2" names and aiho2YellowList.
			case BMS_IO.AIHO2: {
				if (cbSinglePortST.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> singlePortItem = GetComboBoxSelectedItemKeyValuePair(ref cbSinglePortST);
					if (singlePortItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbSinglePortST) == "AIHO2 Active Low" || GetComboBoxSelectedItemName(ref cbSinglePortST) == "AIHO2 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
						aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbSinglePortST.Name));
					}
				}
				if (cbLoadSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> loadSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadSwitchType);
					if (loadSwitchItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIHO2 Active Low" || GetComboBoxSelectedItemName(ref cbLoadSwitchType) == "AIHO2 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
						aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadSwitchType.Name));
					}
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadWakeupItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadWakeup);
				if (loadWakeupItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbLoadWakeup) == "AIHO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
					aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadWakeup.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> loadPrechargeItem = GetComboBoxSelectedItemKeyValuePair(ref cbLoadPrecharge);
				if (loadPrechargeItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIHO2 Active Low" || GetComboBoxSelectedItemName(ref cbLoadPrecharge) == "AIHO2 Active High"))
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
					aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbLoadPrecharge.Name));
				}
				KeyValuePair<string, ZALVATIAComboBoxItem> chargerDetectionItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerDetection);
				if (chargerDetectionItem.Value.IsEnabled && GetComboBoxSelectedItemName(ref cbChargerDetection) == "AIHO2")
				{
					returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
					aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerDetection.Name));
				}
				if (cbChargerSwitchType.IsEnabled)
				{
					KeyValuePair<string, ZALVATIAComboBoxItem> chargerSwitchItem = GetComboBoxSelectedItemKeyValuePair(ref cbChargerSwitchType);
					if (chargerSwitchItem.Value.IsEnabled && (GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIHO2 Active Low" || GetComboBoxSelectedItemName(ref cbChargerSwitchType) == "AIHO2 Active High"))
					{
						returnRegList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
						aiho2YellowList.Add(SettingsFields.SingleOrDefault(p => p.Key == cbChargerSwitchType.Name));
					}
				}
				// Fewer than two entries empties aiho2YellowList.
				if (aiho2YellowList.Count < 2)
				{
					aiho2YellowList.Clear();
				}
				break; }
			}
		}
		// The list holds one pair for each matching box, including default pairs from lookups that
		// found no key.
		return returnRegList;
	}
}
}
