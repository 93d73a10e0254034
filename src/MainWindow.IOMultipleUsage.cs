/*
 * Checks six IO function combo boxes in the main window for two functions that are set to the same
 * IO, and calls ShowPopup in sameIO mode for each clash it finds. The six boxes are load switch
 * type, load wakeup, load precharge, charger detection, charger switch type and speed sensor
 * input. One switch statement per box runs in that fixed order, and each one compares the box's
 * selected key with the keys of the other boxes. A shared IO can be tested from both boxes'
 * switches, so one clash may produce more than one popup. The method only reads SelectedItem keys
 * and returns nothing; its whole output is the ShowPopup calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Security.Permissions;
using System.Windows.Media.Effects;
using System.Windows.Input;
using Microsoft.Win32;
using System.Management;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using CalvaRo;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

#pragma warning disable CA1416 // Validate platform compatibility

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gets its result by reading the Key of each box's selected KeyValuePair and comparing it
        /// with the keys of the other boxes, either by direct equality or against a string literal.
        /// There is no early return and no collecting of results, so every test that matches fires
        /// its own ShowPopup call. Example: load switch type and load wakeup both set to DIDO1 give
        /// a popup for the load switch type item in the first switch and another for the load
        /// wakeup item in the second switch.
        /// </summary>
        public void CheckIOMultipleUsage()
        {

            // This unboxes SelectedItem straight into a KeyValuePair, so an item must already be
            // selected in cbLoadSwitchType. A null SelectedItem throws here. Only charger
            // detection and charger switch type may have no selection: they are guarded by a null
            // check further down and read as nullable elsewhere, where no selection matches nothing.
            switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)
            {
                // FET has no pin key that another box could repeat, so its only clash is a
                // precharge set to Discharge FET. Wakeup, charger and speed sensor boxes are not
                // tested for this case.
                case "FET":
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "Discharge FET")
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }
                    break;

                // These four keys appear in the same form in the cases of each box, so plain key
                // equality finds a clash with any other box set to the same key.
                case "AIDO1":
                case "AIDO2":
                case "DIDO1":
                case "DIDO2":

                    //Load Switch Type compared to Other Functions
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)        //load switch type / load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)      //load switch type / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    // The charger detection box is read through the nullable cast. An empty
                    // selection makes the right side null, and a key such as "AIDO1" compared with
                    // null is false, so no popup is shown.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key)    //load switch type / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key)   //load switch type / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    // Only an identical key counts here. For example, DIDO2 against DIDO2 raises
                    // the popup, while DIDO2 against DIDO1 does not.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key) //load switch type / speed sensor input
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    break;

                // In this box, precharge and charger switch type, the AIHO options carry an Active
                // Low or Active High suffix. Load wakeup and charger detection use the bare pin
                // name. Tests against those two boxes therefore use a literal, and tests against
                // the suffixed boxes use key equality.
                case "AIHO1 Active Low":
                case "AIHO1 Active High":

                    // Load wakeup holds the bare pin name, so either polarity of the load switch
                    // type clashes with a wakeup of AIHO1.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO1")       //load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    // Precharge uses the same suffixed keys as this box, so a whole-key equality
                    // test is used instead of a literal.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)    //load precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    // Charger detection uses the bare pin name, so it is matched against the
                    // literal. With nothing selected, the lifted ?.Key is null and the test is
                    // false.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO1")   //charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    // Charger switch type shares the suffixed form, so a whole-key match means
                    // both functions name the same pin and polarity.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key) //charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    break;

                // Same four tests as the AIHO1 group, with AIHO2 in the literals.
                case "AIHO2 Active Low":
                case "AIHO2 Active High":

                    // Either AIHO2 polarity in the load switch type clashes with a load wakeup of
                    // AIHO2.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO2")      //load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }


                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)   //load precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO2")   //charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key) //charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem, popupModes.sameIO);
                    }

                    break;
            }


            // Second pass, keyed on load wakeup. Some pairs, such as load wakeup against load
            // switch type, were already tested in the first switch. Testing them again here means
            // a clash can raise a popup naming the wakeup item as well.
            switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)
            {
                // A wakeup on one of these four keys is compared by equality with all five other
                // boxes, including the speed sensor input.
                case "AIDO1":
                case "AIDO2":
                case "DIDO1":
                case "DIDO2":

                    //Load wakeup vs Other Functions
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)        //load wakeup / load switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)      //load wakeup / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key)   //load wakeup / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key) //load wakeup / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key) //load wakeup / speed sensor input
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    break;


                // Example: wakeup AIHO1 with load switch type AIHO1 Active High makes the second
                // half of the first test true, and a popup is shown for the wakeup item.
                case "AIHO1":

                    //Load wakeup is AIHO1, so everything else needs to be compared to AIHO1 Active Low/High

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active High")        //load wakeup / load switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    // Precharge carries the suffix, so both polarities are spelled out, just as
                    // for the load switch type above.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active High")      //load wakeup / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    // Charger detection uses the same bare name as wakeup, so one literal is
                    // enough. The nullable read makes an empty charger detection box fail this
                    // test.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO1")   //load wakeup / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    // Both halves use the nullable read, so an empty charger switch type box makes
                    // both comparisons false and no popup is shown.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO1 Active High") //load wakeup / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }
                    break;


                // Mirror of the AIHO1 case, with AIHO2 in every literal.
                case "AIHO2":

                    //Load wakeup is AIHO2, so everything else needs to be compared to AIHO2 Active Low/High

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active High")        //load wakeup / load switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active High")      //load wakeup / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO2")   //load wakeup / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }


                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO2 Active High") //load wakeup / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem, popupModes.sameIO);
                    }
                    break;
            }




            //PRECHARGE BUTTON
            switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)
            {
                // Third pass, keyed on precharge. Discharge FET clashes only with a FET load
                // switch type, which mirrors the FET case of the first switch; here the popup
                // names the precharge item.
                case "Discharge FET":
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "FET")
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }
                    break;


                // Same five equality tests as the load switch type group in the first switch, with
                // the precharge item passed to each popup.
                case "AIDO1":
                case "AIDO2":
                case "DIDO1":
                case "DIDO2":

                    //Precharge vs Other Functions
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)               //precharge / load switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)       //precharge / load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    // Nullable read of charger detection: no selection gives null, which never
                    // equals a precharge key.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key)       //precharge / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key)      //precharge / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key)  //load precharge / speed sensor input
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    break;


                // Load switch type and charger switch type share the suffixed form and are
                // compared by key. Load wakeup and charger detection hold the bare name and are
                // compared with the AIHO1 literal.
                case "AIHO1 Active Low":
                case "AIHO1 Active High":

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)            //load switch type / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO1")          //load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    // Example: precharge AIHO1 Active Low with charger detection AIHO1 makes this
                    // true, and a popup is shown for the precharge item.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO1")     //charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key)      //charger switch type       
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    break;



                // Same four tests as the AIHO1 group, with AIHO2 in the literals.
                case "AIHO2 Active Low":
                case "AIHO2 Active High":

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)            //load switch type / precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO2")      //load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO2")   //charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key)  //charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem, popupModes.sameIO);
                    }

                    break;

            }



            //CHARGER DETECTION Button
            //Charger Detection vs Other Functions
            if (cbChargerDetection.SelectedItem != null)       //nothing selected yet, so don't check it
            {
                // Runs only when charger detection has a selection, so this cast does not see
                // null. Inside this switch, the charger detection item is the one passed to every
                // popup.
                switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key)
                {
                    case "AIDO1":
                    case "AIDO2":
                    case "DIDO1":
                    case "DIDO2":

                        // The load switch type, wakeup, precharge and speed sensor boxes are read
                        // with casts that are not nullable, so each of them must still have a
                        // selection when this block runs.
                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)               //charger detection / load switch type
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)       //charger detection / load wakeup
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)       //charger detection / precharge
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        // Charger switch type keeps the nullable read, because the outer guard
                        // covers only charger detection. An empty charger switch type box gives
                        // null and no match.
                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key)      //charger detection / charger switch type
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key)  //charger detection / speed sensor input
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        break;



                    // Charger detection holds the bare pin name. Load switch type, precharge and
                    // charger switch type carry a polarity suffix, so each is checked against both
                    // suffixed literals, while load wakeup is checked against the bare literal.
                    case "AIHO1":

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO1 Active High")            //load switch type / charger detection
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO1")          //load wakeup
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO1 Active High")      //precharge
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        // Charger switch type may still be empty here. Both halves then yield
                        // null, neither equals a literal, and no popup is shown.
                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO1 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO1 Active High") //charger switch type
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        break;


                    // AIHO2 copy of the AIHO1 case above, with each literal changed to AIHO2.
                    case "AIHO2":

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key == "AIHO2 Active High")            //load switch type / charger detection
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO2")          //load wakeup
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key == "AIHO2 Active High")      //precharge
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO2 Active Low" || ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerSwitchType.SelectedItem)?.Key == "AIHO2 Active High") //charger switch type
                        {
                            ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerDetection.SelectedItem, popupModes.sameIO);
                        }

                        break;
                }
            }



            //CHARGER Switch TYPE Button
            //charger switch type vs Other Functions

            if (cbChargerSwitchType.SelectedItem != null)       //nothing selected yet, so don't check it
            {
                // Runs only when charger switch type has a selection. Inside this switch, the
                // charger switch type item is passed to each popup, and charger detection is still
                // read as nullable because its own guard does not apply here.
                switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key)
                    {
                        case "AIDO1":
                        case "AIDO2":
                        case "DIDO1":
                        case "DIDO2":

                            // Equality against load switch type, wakeup, precharge and speed
                            // sensor uses casts that are not nullable, so those boxes must have
                            // selections for this block to complete.
                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)               //charger switch type / load switch type
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)       //charger switch type / load wakeup
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)       //charger switch type / precharge
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            // An empty charger detection box gives null through the lifted access,
                            // so this test fails and no popup is shown.
                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key)      //charger switch type / charger detection
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key)  //charger switch type / speed sensor input
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            break;



                        // Load switch type and precharge share the suffixed form and are compared
                        // by key. Wakeup and charger detection hold the bare name and are compared
                        // with the AIHO1 literal.
                        case "AIHO1 Active Low":
                        case "AIHO1 Active High":

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)            //load switch type / charger switch type
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO1")          //load wakeup
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)      //charger switch type / load precharge
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            // Example: charger switch type AIHO1 Active Low with charger detection
                            // AIHO1 makes this true, and a popup is shown for the charger switch
                            // type item.
                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO1")     //charger detection / charger switch type
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            break;



                        // AIHO2 copy of the AIHO1 case, with the same four tests.
                        case "AIHO2 Active Low":
                        case "AIHO2 Active High":

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)            //load switch type / charger switch type
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key == "AIHO2")      //load wakeup
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }



                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)  //charger switch type / load precharge
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            if (((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key == "AIHO2")   //charger detection / charger switch type 
                            {
                                ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem, popupModes.sameIO);
                            }

                            break;
                    }
                }


            //speed sensor input 
            switch (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key)
            {
                // Only DIDO1 and DIDO2 have cases for the speed sensor input. Any other key skips
                // this switch without a test, although the earlier switches still compare their
                // own keys against this box.
                case "DIDO1":
                case "DIDO2":

                    //Speed Sensor Input vs Other Functions
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadSwitchType.SelectedItem).Key)               //speed sensor input / load switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadWakeup.SelectedItem).Key)       //speed sensor input / load wakeup
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbLoadPrecharge.SelectedItem).Key)       //speed sensor input / load precharge
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem, popupModes.sameIO);
                    }

                    // Charger detection is read as nullable, so an empty selection gives null and
                    // never matches a DIDO key.
                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>?)cbChargerDetection.SelectedItem)?.Key)      //speed sensor input / charger detection
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem, popupModes.sameIO);
                    }

                    if (((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem).Key == ((KeyValuePair<string, ZALVATIAComboBoxItem>)cbChargerSwitchType.SelectedItem).Key)  //speed sensor input / charger switch type
                    {
                        ShowPopup((KeyValuePair<string, ZALVATIAComboBoxItem>)cbDisplaySpeedSensorInput.SelectedItem, popupModes.sameIO);
                    }

                    // Last of the six passes. Nothing is returned, and any number of popups from
                    // zero up may have been requested during this one call.
                    break;
            }

        }

    }
}
