/*
 * Turns the settings typed into this window's text boxes and its charger-type combo box into a
 * flat array of 16-bit register values. It also copies a prepared list of values into a send
 * buffer. The two tab-driven methods share one fixed layout of 33 registers, written in the same
 * order from the same controls when usedTab is 3. Tabs 1 and 2 only zero a leading part of the
 * buffer, and any other tab leaves the buffer untouched. Each number is read as text, given a dot
 * decimal separator, parsed with the invariant culture, scaled and truncated into the next slot.
 * All three methods write into arrays owned by the caller, which must already be large enough, and
 * only the two smart variants report how many registers they filled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Management;
using System.Windows.Forms;
using SND = System.Drawing;
using SWF = System.Windows.Forms;

namespace Battery_Insider
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the 33-register settings block for tab 3 and returns its length through
        /// regsToSend. For tabs 1 and 2, regsToSend is read as an input count instead: that many
        /// leading entries are set to 0 and regsToSend is left unchanged. If any parse throws, the
        /// registers already written stay in txBuffer and regsToSend keeps its incoming value, so a
        /// caller that catches the exception should not send the buffer. txBuffer needs at least 33
        /// entries for tab 3 and at least regsToSend entries for tabs 1 and 2.
        /// </summary>
        private void fillSmartModbusTransmitBuf11(int usedTab, ref ushort[] txBuffer, ref int regsToSend)
        {
            // Write cursor: each store uses it and then advances it by one, so its final value
            // equals the number of registers filled.
            ushort PUSH_ARR_INDEX = 0;
            double tmpDouble = 0;
            // All sixteen bits set (0xFFFF); it is written as-is into several fixed slots of the
            // layout and never comes from user input.
            ushort zeroRegNum = 65535;

            //number formatting with culture info avoids problems caused by different regional settings on the PC, the same decimal separator is used everywhere to display prompt values
            System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
            format.NegativeSign = "−";    //minus or hypen-minus 

            //BatteryInsider default charging algorithm
            switch (usedTab)
            {
                // Tabs 1 and 2 send an all-zero block of the caller's requested length instead of
                // parsed settings; the early return skips all parsing below.
                case 2: for (PUSH_ARR_INDEX = 0; PUSH_ARR_INDEX < regsToSend; PUSH_ARR_INDEX++) txBuffer[PUSH_ARR_INDEX] = 0; return;
                case 1: for (PUSH_ARR_INDEX = 0; PUSH_ARR_INDEX < regsToSend; PUSH_ARR_INDEX++) txBuffer[PUSH_ARR_INDEX] = 0; return;
                case 3: break;
                // Any tab other than 1, 2 or 3 returns with txBuffer and regsToSend exactly as
                // passed in.
                default: return;
            }

            // Reset so the first parsed register lands at txBuffer[0]; only the tab 3 path reaches
            // this point.
            PUSH_ARR_INDEX = 0;
            tmpDouble = 0;

           
            // Commas are swapped for dots before parsing with the invariant culture, so "3,65" and
            // "3.65" both give 3.65 whatever the PC's regional settings. The allowed styles admit
            // surrounding spaces, a leading sign and one decimal point, but no thousands separator
            // or exponent. Empty or other text throws FormatException. The ×1000 scale then
            // truncates toward zero: 3.65 becomes 3650 and 3.6547 becomes 3654.
            tmpDouble = double.Parse(txtFullCharVolt.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // A result outside 0 to 65535, such as a negative entry or anything above 65.535 at
            // this scale, does not throw in an unchecked context; C# leaves the converted value
            // unspecified.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtFullDischVolt.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Same ×1000 scale as the register before it, so "2,8" is stored as 2800.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtFastChargingCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Stored without scaling, so the fraction is dropped: "12.7" is sent as 12.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtEarlyBalanThresh.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // ×1000 scale like the first two registers: "3.4" becomes 3400.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtChargeFinCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // This one text box fills two consecutive registers, first scaled by 1000 and then
            // truncated unscaled. So "0.5" gives 500 followed by 0, and "2.25" gives 2250 followed
            // by 2.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)tmpDouble;

            tmpDouble = double.Parse(txtBattCapacity.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Scaled by 100 rather than 1000, keeping two decimals: "12.5" becomes 1250, and the
            // largest value that fits is 655.35.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 100);

            tmpDouble = double.Parse(txtNumSeriesCells.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Parsed as a double like the other fields, so "16.9" is accepted and truncated to 16
            // rather than rejected.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtAllowDisbalace.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Unscaled; any fractional part typed is discarded.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            // Three fixed 0xFFFF registers at indices 9 to 11 keep the following values at their
            // positions in the layout.
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;

            // flags is a constant 0, so the two registers below are always 0. The masks put bits
            // 0–7 into the first register and bits 8–15, shifted down, into the second; for
            // example 0x1234 would give 0x34 then 0x12.
            uint flags = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(flags & 0x0000FF);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)((flags & 0x00FF00) >> 8);
            // A constant zero at index 14 completes this group before the cut-off values.
            txBuffer[PUSH_ARR_INDEX++] = 0;

            //cut-offs
            tmpDouble = double.Parse(txtOverVoltCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Cut-off values start at index 15; the first two use the ×1000 scale and the next
            // four are sent unscaled.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtUnderVoltCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Second cut-off, also ×1000: "2.5" becomes 2500.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtDischOverCurCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Unscaled, so "150.9" goes out as 150.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtCharOverCurCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtOverHeatCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtLowTempCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Parsing accepts a leading sign, and the result then goes through the same ushort
            // conversion as every other value.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            //power limitation
            tmpDouble = double.Parse(txtLowVoltRed.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // The power-limitation group begins at index 21, and only this first value carries the
            // ×1000 scale.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtHighTempRed.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            // A fixed 0 register at index 23; no control feeds it.
            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtReducedCharTemp.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Unscaled, truncated toward zero like the other temperature values.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtRedCharCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Unscaled current value at index 25.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            // Two more fixed 0 registers, at indices 26 and 27, keep the next value at index 28.
            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            //new SOC
            tmpDouble = double.Parse(txtNewSOC.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Scaled by 500, so each unit typed is worth 500 counts: "50" becomes 25000 and "100"
            // becomes 50000. Entries above 131.07 exceed the 65535 ceiling of a register.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 500);

            Int16 TCC_Char_interface1_not_defined_untill_firmware_version_3_14_timestamp_15122014 = 0x0000;
            // A zero from the Int16 local fills index 29; no control feeds it.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)TCC_Char_interface1_not_defined_untill_firmware_version_3_14_timestamp_15122014;

            // The combo box index is round-tripped through a string. With nothing selected,
            // SelectedIndex is -1 and UInt16.Parse throws OverflowException, leaving the registers
            // above already written.
            txBuffer[PUSH_ARR_INDEX++] = (UInt16.Parse(cbChargerTypes.SelectedIndex.ToString()));
            // Another fixed 0xFFFF register, at index 31.
            txBuffer[PUSH_ARR_INDEX++] = (zeroRegNum);

            tmpDouble = double.Parse(txtAutoRecovery.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Final register, at index 32, sent unscaled.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            // The cursor now equals 33, the count the caller should transmit.
            regsToSend = PUSH_ARR_INDEX;
        }

        /// <summary>
        /// Writes the same 33-register tab 3 layout as fillSmartModbusTransmitBuf11, in the same
        /// order and with the same scales, but reports no count, so the caller must know the length
        /// itself. For tabs 1 and 2 it zeroes a fixed 100 entries instead of a caller-given count,
        /// so txBuffer needs at least 100 elements on that path. On the tab 3 path, entries from
        /// index 33 upward are not touched. A parse failure leaves the registers written so far in
        /// place.
        /// </summary>
        private void fillFullModbusTransmitBuf(int usedTab, ref ushort[] txBuffer)
        {
            ushort PUSH_ARR_INDEX = 0;
            double tmpDouble = 0;
            ushort zeroRegNum = 65535;

            //number formatting with culture info avoids problems caused by different regional settings on the PC, the same decimal separator is used everywhere to display prompt values
            System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
            format.NegativeSign = "−";    //minus or hypen-minus 


            switch (usedTab)
            {
                // Fixed length of 100 here, whereas the smart variant clears only regsToSend
                // entries.
                case 2: for (PUSH_ARR_INDEX = 0; PUSH_ARR_INDEX < 100; PUSH_ARR_INDEX++) txBuffer[PUSH_ARR_INDEX] = 0; return;
                case 1: for (PUSH_ARR_INDEX = 0; PUSH_ARR_INDEX < 100; PUSH_ARR_INDEX++) txBuffer[PUSH_ARR_INDEX] = 0; return;
                case 3: break;     //BatteryInsider default charging algorithm
                // Any other tab returns with the buffer untouched.
                default: return;
            }

            PUSH_ARR_INDEX = 0;
            tmpDouble = 0;

            // Same comma-to-dot normalisation and invariant-culture parse as the smart builder;
            // "4,2" yields 4200 after the ×1000 scale.
            tmpDouble = double.Parse(txtFullCharVolt.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtFullDischVolt.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtFastChargingCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Unscaled; "10.8" is sent as 10.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtEarlyBalanThresh.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtChargeFinCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Two registers from one box again, ×1000 then unscaled: "1.5" gives 1500 and then 1.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)tmpDouble;

            tmpDouble = double.Parse(txtBattCapacity.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // ×100 scale: "20" becomes 2000.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 100);

            tmpDouble = double.Parse(txtNumSeriesCells.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtAllowDisbalace.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            // Same three 0xFFFF registers at indices 9 to 11.
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;
            txBuffer[PUSH_ARR_INDEX++] = zeroRegNum;

            // Constant zero flags are split into low-byte and high-byte registers, so indices 12
            // and 13 are always 0, followed by a zero at 14.
            uint flags = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(flags & 0x0000FF);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)((flags & 0x00FF00) >> 8);
            txBuffer[PUSH_ARR_INDEX++] = 0;

            //cut-offs
            tmpDouble = double.Parse(txtOverVoltCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Cut-offs occupy indices 15 to 20, as in the smart builder.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtUnderVoltCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtDischOverCurCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtCharOverCurCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtOverHeatCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtLowTempCutOff.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            //power limitation
            tmpDouble = double.Parse(txtLowVoltRed.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Power-limitation values occupy indices 21 to 27, with fixed zeros at 23, 26 and 27.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 1000);

            tmpDouble = double.Parse(txtHighTempRed.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtReducedCharTemp.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = double.Parse(txtRedCharCur.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            tmpDouble = 0;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);

            //new SOC
            tmpDouble = double.Parse(txtNewSOC.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // ×500 scale: "80" becomes 40000.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble * 500);

            Int16 TCC_Char_interface1_not_defined_untill_firmware_version_3_14_timestamp_15122014 = 0x0000;
            txBuffer[PUSH_ARR_INDEX++] = (ushort)TCC_Char_interface1_not_defined_untill_firmware_version_3_14_timestamp_15122014;

            // Throws OverflowException when no charger type is selected (SelectedIndex -1).
            txBuffer[PUSH_ARR_INDEX++] = (UInt16.Parse(cbChargerTypes.SelectedIndex.ToString()));
            txBuffer[PUSH_ARR_INDEX++] = (zeroRegNum);

            tmpDouble = double.Parse(txtAutoRecovery.Text.Replace(",", ".")
                , System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowDecimalPoint
                , System.Globalization.CultureInfo.InvariantCulture);
            // Last of the 33 registers; unlike the smart variant, nothing records how many were
            // filled.
            txBuffer[PUSH_ARR_INDEX++] = (ushort)(tmpDouble);
        }
        
        /// <summary>
        /// Copies activeFields into txBuffer in list order starting at index 0, then sets
        /// regsToBeSent to the number copied; an empty list leaves the buffer unchanged and the
        /// count at 0. If txBuffer is shorter than the list, the store throws
        /// IndexOutOfRangeException after the earlier values are copied, and regsToBeSent keeps its
        /// incoming value. Entries past the copied range keep whatever they held before. Unlike the
        /// other two builders, this one handles signed shorts and reads no controls.
        /// </summary>
        private void fillSmartModbusTransmitBuf9(ref short[] txBuffer, System.Collections.Generic.List< short> activeFields , ref int regsToBeSent)
        {
            int currentIndex = 0;

            foreach (short pushedValue in activeFields)
            {
                txBuffer[currentIndex] = pushedValue;
                currentIndex++;
            }
            // Set after the loop, so it equals the number of list items; a five-item list gives 5.
            regsToBeSent = currentIndex;
        }  
    }
}
