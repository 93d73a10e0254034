/*
 * Declares the enums MainWindow uses to name I/O choices, table rows and columns, popup and
 * tooltip styles, update and hardware modes and the progress of reading settings, plus a small
 * struct that holds the main tab index.
 */
#pragma warning disable 1591

using System.Windows;

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Public, so code outside the window can refer to these I/O choices; 0 is the value of any
        /// unassigned field of this type.
        /// </summary>
        public enum BMS_IO
        {
            unknown = 0,
            AIDO1 = 1,
            AIDO2 = 2,
            DIDO1 = 3,
            DIDO2 = 4,
            AIHO1 = 5,
            AIHO2 = 6,
        }

        private enum SettingsMode
        {
            ReadOnly = 0,
            WriteEnebled = 1,
        }

        /// <summary>
        /// Backed by a byte, with OFF as 0, so a zero-initialised value reads as OFF.
        /// </summary>
        private enum UpdateMode : byte
        {
            ON = 1,
            OFF = 0,
        }

        private enum eventsColumn
        {
            PICTURE = 0,
            TIMESTAMP = 1,
            MESSAGE = 2,
            EVENTCODE = 3,
        }

        private enum hardwareType
        {
            LowPower = 1,
            HighPower = 2,
        }

        private enum popupModes
        {
            sameIO = 0,
            warning = 1,
        }

        /// <summary>
        /// Numbering starts at 1, so column 0 has no name here.
        /// </summary>
        private enum recordColumn
        {
            VALUE = 1,
            COMMENT = 2,
        }

        private enum recordRow
        {
            LAST_CLEARED = 0,
            MAX_DIS_CUR = 1,
            MAX_CH_CUR = 2,
            MAX_CELL_V_DIF = 3,
            UND_V_PR_CNT = 4,
            OV_V_PROT_CNT = 5,
            DIS_OV_C_PROT_CNT = 6,
            CH_OV_C_PROT_CNT = 7,
            OV_HEAT_PROT_CNT = 8,
            CHAR_CNT = 9,
            FULL_CH_CNT = 10,
            MIN_PACK_TEMP = 11,
            MAX_PACK_TEMP = 12,
            TOTAL_DIST = 13,
        }

        /// <summary>
        /// Public and ordered by progress. SettingsTab.FillData parses only while
        /// MainWindow.settingsState is settingsInBuffer, and then moves it to settingsFilledIn.
        /// </summary>
        public enum settingsState_e
        {
            settingsBufferEmpty = 0,
            settingsInBuffer = 1,
            settingsFilledIn = 2,
            settingsViewUpdated = 3,
            settingsChecked = 4,
        }

        /// <summary>
        /// Live data rows refreshed by the communication loop; Temp1 to Debug_rst + 1 is the
        /// same range that the GUI timer passes to fillLiveDataWindow.
        /// </summary>
        private enum LiveDataField
        {
            Temp1 = 4,
            Debug_rst = 15,
        }

        private struct tabData
        {
            public ushort mainTabIndex;
        }

        private enum tooltipStyle
        {
            justInform = 0,
            askToSelect = 1,
        }
    }
}
#pragma warning restore 1591
