using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using Battery_Insider.Properties;
using System.Threading;
using System.Windows.Media;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using WinForms = System.Windows.Forms;
using FontStyle = System.Drawing.FontStyle;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using CellViewComponent;
using static Battery_Insider.MainWindow;
namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables Region

        public static settingsState_e settingsState = settingsState_e.settingsBufferEmpty;

        /// <summary>
        /// These flags are static, so their values are shared by all instances and persist for the
        /// life of the process.
        /// </summary>
        static bool regLoadSTTBS = false, regChargerSTTBS = false, regSPST = false, regLoad_IO_Used = false, regCharger_IO_Used = false, regSinglePort_IO_Used = false;
        static BMS_IO regSinglePort_IO = BMS_IO.unknown;

        /// <summary>
        /// Maps each event text to its numeric code. The codes are not contiguous (8, 9, 16–48 and
        /// others are absent), so a code cannot be used as an index and finding text for a code
        /// means searching the values. Keys from 144 up end in a trailing space, so an exact lookup
        /// by text must include that space. A duplicate key would throw when the type is
        /// initialised.
        /// </summary>
        static Dictionary<string, int> eventMessage = new Dictionary<string, int>
        {
            {"-" ,0},
            {"Permanent fault Occured" ,1},
            {"Undervoltage Cutoff Occurred" ,2},
            {"Overvoltage Cutoff Occurred" ,3},
            {"Overtemperature Cutoff Occurred" ,4},
            {"Discharging Overcurrent Cutoff Ocurred" ,5},
            {"Charging Overcurrent Cutoff Occurred" ,6},
            {"Regeneration Overcurrent Cutoff Ocurred" ,7},
            {"Low Temperature Cutoff Ocurred" ,10},
            {"Charge Gate Error Detected" ,11},
            {"Discharge Gate Error Detected", 12},
            {"One Port Gate Error Detected", 13},
            {"External Current Sensor Disconnected (BMS restart required)", 14},
            {"External Current Sensor Connected (BMS restart required)", 15},

            {"Undervoltage Cutoff Occurred (Fully Discharged Voltage)", 49},
            {"Overvoltage Occured (Fully Charged Voltage)" ,50},
            {"Reduced Charging Current at High Temperature" ,51},
            {"Reduced Charging Current at Low Temperature" ,52},
            {"Shunted Accelerator Pedal (Low Voltage Reduction)", 53},
            {"High Temperature Charging disabled" ,54},
            {"Low Temperature Charging Cutoff Occurred" ,55},
            {"Charging Done (Charger voltage too high)" ,56},
            {"Charging Done (Charger voltage too low)" ,57},

            {"System Started" ,97},
            {"Charging Started" , 98},
            {"Charging Done" ,99},
            {"Charger Connected" ,100},
            {"Charger Disconnected" ,101},
            {"Dual Port Operation Mode Activated" ,102},
            {"One Port Operation Mode Activated" ,103},
            {"Fan Switched Off" , 104},
            {"Heater Switched On" ,105},
            {"Heater Switched Off" ,106},
            {"Going To Sleep" ,107},
            {"Resuming From Sleep" ,108},
            {"Unexpected Restart" ,109},
            {"Output Lock" ,110},
            {"Output Unlock" ,111},

            {"Recovered From Fault Condition" ,114},
            {"Recovered From Overtemperature Fault Condition" ,115},
            {"Recovered From Low Temperature Warning Condition" ,116},
            {"Recovered From Low Temperature Fault Condition" ,117},
            {"Recovered From Charging Overcurrent Fault Condition" ,118},
            {"Recovered From Discharging Overcurrent Fault Condition" ,119},
            {"Recovered From Regeneration Overcurrent Fault Condition" ,120},
            {"Recovered From Overvoltage Fault Condition" ,121},
            {"Recovered From Fully Discharged Voltage Warning Condition" ,122},
            {"Recovered From Undervoltage Fault Condition" ,123},
            {"External Current Sensor Connected", 124},
            {"External Current Sensor Disconnected", 125},

            {"Recover from Fully Discharged condition"  ,128},
            {"Recover from UnderVoltage condition"  ,129},

            {"Permanent Fault "   ,144},
            {"Charging "  ,145},
            {"Fully Charged "   ,146},
            {"Discharging "   ,147},
            {"Fully Discharged "   ,148},
            {"Sleep "   ,149},
            {"Regeneration "   ,150},
            {"Idle "   ,151},
            {"Overvoltage "   ,152},
            {"Over-Temperature "   ,153},
            {"Overcurrent "   ,154},
            {"Fault "   ,155}
        };


        /// <summary>
        /// Holds three separate flags, and more than one can be true at the same time.
        /// </summary>
        public class PCCommStatus
        {
            public bool isCommWorking { get; set; }
            public bool isCommSearching { get; set; }
            public bool inBootloader { get; set; }
        }

        public static bool isSettingsReadOnly = false;
        public static bool isMainFocus = false;
        public static bool isFocusChanged = false;
        /// <summary>
        /// Starts at 0, so any comparison against a non-zero cell count differs on the first check.
        /// </summary>
        private static ushort oldCellCount = 0;
        private static readonly object _locker = new object();

        private void ga()
        {
            ModbusCommunication();
        }

        /// <summary>
        /// Marked volatile so that a write on one thread is seen by reads on other threads.
        /// </summary>
        private static volatile uint convertedPulsesPerKilometer = 0;

        static bool SPSTMessageSwown = false, LSTMessageShown = false, LWMessageShown = false, CTMessageShown = false, CDMessageShown = false, CSTMessageShown = false;

        #endregion Variables Region

        #region UI Settings Entry

        /// <summary>
        /// Pairs a WPF tooltip with its message text and a ushort counter that cannot go below 0 or
        /// above 65535.
        /// </summary>
        public class ZalvatiaTooltip
        {
            public System.Windows.Controls.ToolTip tooltipObject;
            public ushort tooltipAliveCount;
            public string tooltipMessage;
        }

        #endregion

        #region Modbus Comm.

        private static readonly object _interfaceLocker = new object();
        /// <summary>
        /// Both events are AutoResetEvents created unsignalled. A waiter blocks until Set is
        /// called, and each Set releases only one waiter before the event resets.
        /// </summary>
        private static System.Threading.EventWaitHandle interfaceNotNeeded = new System.Threading.AutoResetEvent(false);
        private static System.Threading.EventWaitHandle interfaceCanBeUsed = new System.Threading.AutoResetEvent(false);
        private static bool needInterface = false;


        #endregion

        #region Layout

        internal Grid gridLiveData;
        internal TabControl tConMainTabs;
        internal TabItem tabLiveData;
        internal TabControl tConMainNew;
        internal CellView chartVoltages;
        internal Popup tooltip1;
        internal TextBlock tooltip_text;
        internal Grid currentBars;
        internal ColumnDefinition leftCurrentBar;
        internal ColumnDefinition rightCurrentBar;
        internal Label lblCurrentBarLabel;
        internal ProgressBar pBarDischargingCur;
        internal ProgressBar pBarChargingCur;
        internal Label lblOnlineStatus;
        internal Label lblLastEvent;
        internal Label btnSOC;
        internal Label lblPackVoltage;
        internal Label lblPackCurrent;
        internal Label lblMinVoltage;
        internal Label lblMaxVoltage;
        internal Label lblMinTempV;
        internal Label lblExtTemp0;
        internal Label lblExtTemp1;
        internal WinForms.DataGridView dgvEvents;
        internal Button btnRemoveEvents;
        internal WinForms.DataGridView dgvRecords;
        internal Button btnRemoveRecords;
        internal Grid grdCellSettings;
        internal Grid grdCSCharging;
        internal TextBox txtFullCharVolt;
        internal TextBox txtFastChargingCur;
        internal TextBox txtChargeFinCur;
        internal TextBox txtFullDischVolt;
        internal TextBox txtEarlyBalanThresh;
        internal TextBox txtAllowDisbalace;
        internal TextBox txtNumSeriesCells;
        internal TextBox txtBattCapacity;
        internal TextBox txtNewSOC;
        internal Button btnUploadSett0;
        internal Grid grdSafetySettings;
        internal Grid grdCriticalEvents;
        internal TextBox txtOverVoltCutOff;
        internal TextBox txtUnderVoltCutOff;
        internal TextBox txtDischOverCurCutOff;
        internal TextBox txtCharOverCurCutOff;
        internal TextBox txtOverHeatCutOff;
        internal TextBox txtLowTempCutOff;
        internal TextBox txtAutoRecovery;
        internal Grid grdPowerReduct0;
        internal TextBox txtLowVoltRed;
        internal TextBox txtHighTempRed;
        internal CheckBox chBoxLowVoltRed;
        internal CheckBox chBoxHighTempRed;
        internal Grid grdPowerReduct1;
        internal TextBox txtReducedCharTemp;
        internal TextBox txtRedCharCur;
        internal CheckBox chBoxReducedCharTemp;
        internal CheckBox chBoxRedCharCur;
        internal Button btnUploadSett1;
        internal Grid grdPeriphSettings;
        internal Grid grdMode;
        internal Label txtMode;
        internal ComboBox cbMode;
        internal Label txtSinglePortST;
        internal ComboBox cbSinglePortST;
        internal Grid grdLoad0;
        internal Label txtChargerType1;
        internal Label txtWakeUp;
        internal Label txtPrecharge;
        internal Label txtPrechargeDuration;
        internal ComboBox cbLoadSwitchType;
        internal ComboBox cbLoadWakeup;
        internal ComboBox cbLoadPrecharge;
        internal ComboBox cbLoadPrechargeDuration;
        internal Grid grdCharger0;
        internal Label txtChargerType;
        internal Label txtSwitchType;
        internal Label txtACSencePort;
        internal ComboBox cbChargerTypes;
        internal ComboBox cbChargerDetection;
        internal ComboBox cbChargerSwitchType;
        internal Grid grdDisplay0;
        internal Label txtSpeedInput;
        internal Label txtDistanceUnit;
        internal Label txtPulsesPerUnit;
        internal Label txtProtocol;
        internal Label txtBroadcast;
        internal ComboBox cbDisplaySpeedSensorInput;
        internal ComboBox cbDisplayDistanceUnit;
        internal TextBox txtDisplayPulsesPerUnit;
        internal ComboBox cbDisplayProtocol;
        internal ComboBox cbDisplayBroadcast;
        internal Grid grdTemperature0;
        internal Label txtTemperatureSensorType;
        internal ComboBox cbTemperatureSensorType;
        internal Grid settingsButtons;
        internal Button btnUploadSett2;
        internal TabItem tPageDataLog;
        internal Grid gridDataLog;
        internal Grid gridLogParameters;
        internal CheckBox cBoxLogCellVoltage;
        internal CheckBox cBoxLogPackVoltage;
        internal CheckBox cBoxLogPackCurrent;
        internal CheckBox cBoxLogSOC;
        internal CheckBox cBoxLogOnlineStatus;
        internal CheckBox cBoxLogMinCellVolt;
        internal CheckBox cBoxLogMaxCellVolt;
        internal CheckBox cBoxLogMinPackTemp;
        internal CheckBox cBoxLogMaxPackTemp;
        internal Grid grdLogCommunication;
        internal CheckBox cBoxLogAvailPorts;
        internal CheckBox cBoxLogActivePort;
        internal CheckBox cBoxLogCommErrors;
        internal Grid grdLogFile;
        internal TextBox txtLogTimeout;
        internal CheckBox cBoxLogLimitFile;
        internal TextBox txtLogMaxSize;
        internal Button btnStartLog;
        internal Label lblDataLogFilename;
        internal TextBox txtStatusFileName;
        internal TextBox txtDataFileName;
        internal TextBox lblHardwareVersion;
        internal TextBox lblFirmwareVersion;
        internal TextBox lblScadaVersionClone;
        internal TextBox lblProductNumber;
        internal Grid settingsButtons0;
        internal Button btnLoadSett0;
        internal Button btnSaveSett0;
        internal Button btnUploadSett3;
        internal Label lblConfigurationStatus;
        internal Button btnUpdateFirmware;
        internal Label lblBootloaderStatus;
        internal ProgressBar pBarBootloaderStatus;
        internal Button btnResetBMS;
        internal Label lblComStatus;
        internal TextBox tBoxTx;
        internal TextBox tBoxRx;
        internal Label lblScadaName;
        internal Label lblLogging;
        internal TextBox txtLogStatus;
        internal Label lblDateAndTime;

        /// <summary>
        /// Builds the whole window in code rather than from markup. Each control is created before
        /// the grid that contains it, because StackedGrid places its children immediately. The
        /// order of Items.Add calls sets the tab order: live data, events, records, cell settings,
        /// safety settings, then peripheral settings.
        /// </summary>
        private void InitializeComponent()
        {
            Closing += OnMainWindowClosing;

            // Live data
            chartVoltages = new CellView { Name = "chartVoltages" };
            tooltip_text = new TextBlock { Name = "tooltip_text" };
            tooltip1 = new Popup { Name = "tooltip1", Child = tooltip_text };

            leftCurrentBar = new ColumnDefinition { Name = "leftCurrentBar" };
            rightCurrentBar = new ColumnDefinition { Name = "rightCurrentBar" };
            lblCurrentBarLabel = new Label { Name = "lblCurrentBarLabel" };
            pBarDischargingCur = new ProgressBar { Name = "pBarDischargingCur" };
            pBarChargingCur = new ProgressBar { Name = "pBarChargingCur" };
            currentBars = new Grid { Name = "currentBars" };
            currentBars.ColumnDefinitions.Add(leftCurrentBar);
            currentBars.ColumnDefinitions.Add(rightCurrentBar);
            Grid.SetColumn(pBarChargingCur, 1);
            Grid.SetColumnSpan(lblCurrentBarLabel, 2);
            currentBars.Children.Add(pBarDischargingCur);
            currentBars.Children.Add(pBarChargingCur);
            currentBars.Children.Add(lblCurrentBarLabel);

            lblOnlineStatus = new Label { Name = "lblOnlineStatus" };
            lblLastEvent = new Label { Name = "lblLastEvent" };
            btnSOC = new Label { Name = "btnSOC" };
            lblPackVoltage = new Label { Name = "lblPackVoltage" };
            lblPackCurrent = new Label { Name = "lblPackCurrent" };
            lblMinVoltage = new Label { Name = "lblMinVoltage" };
            lblMaxVoltage = new Label { Name = "lblMaxVoltage" };
            lblMinTempV = new Label { Name = "lblMinTempV" };
            lblExtTemp0 = new Label { Name = "lblExtTemp0" };
            lblExtTemp1 = new Label { Name = "lblExtTemp1" };

            // Events and records
            dgvEvents = new WinForms.DataGridView { Name = "dgvEvents" };
            btnRemoveEvents = NamedButton("btnRemoveEvents", btnRemoveRecords_Events_Click);
            dgvRecords = new WinForms.DataGridView { Name = "dgvRecords" };
            btnRemoveRecords = NamedButton("btnRemoveRecords", btnRemoveRecords_Events_Click);

            // Cell settings
            txtFullCharVolt = SettingsTextBox("txtFullCharVolt");
            txtFastChargingCur = SettingsTextBox("txtFastChargingCur");
            txtChargeFinCur = SettingsTextBox("txtChargeFinCur");
            txtFullDischVolt = SettingsTextBox("txtFullDischVolt");
            txtEarlyBalanThresh = SettingsTextBox("txtEarlyBalanThresh");
            txtAllowDisbalace = SettingsTextBox("txtAllowDisbalace");
            txtNumSeriesCells = SettingsTextBox("txtNumSeriesCells");
            txtBattCapacity = SettingsTextBox("txtBattCapacity");
            txtNewSOC = SettingsTextBox("txtNewSOC");
            grdCSCharging = StackedGrid("grdCSCharging", txtFullCharVolt, txtFastChargingCur, txtChargeFinCur, txtFullDischVolt,
                txtEarlyBalanThresh, txtAllowDisbalace, txtNumSeriesCells, txtBattCapacity, txtNewSOC);
            btnUploadSett0 = NamedButton("btnUploadSett0", btnUploadSettingsClick);
            grdCellSettings = StackedGrid("grdCellSettings", grdCSCharging, btnUploadSett0);

            // Safety settings
            txtOverVoltCutOff = SettingsTextBox("txtOverVoltCutOff");
            txtUnderVoltCutOff = SettingsTextBox("txtUnderVoltCutOff");
            txtDischOverCurCutOff = SettingsTextBox("txtDischOverCurCutOff");
            txtCharOverCurCutOff = SettingsTextBox("txtCharOverCurCutOff");
            txtOverHeatCutOff = SettingsTextBox("txtOverHeatCutOff");
            txtLowTempCutOff = SettingsTextBox("txtLowTempCutOff");
            txtAutoRecovery = SettingsTextBox("txtAutoRecovery");
            grdCriticalEvents = StackedGrid("grdCriticalEvents", txtOverVoltCutOff, txtUnderVoltCutOff, txtDischOverCurCutOff,
                txtCharOverCurCutOff, txtOverHeatCutOff, txtLowTempCutOff, txtAutoRecovery);

            txtLowVoltRed = new TextBox { Name = "txtLowVoltRed" };
            txtHighTempRed = new TextBox { Name = "txtHighTempRed" };
            chBoxLowVoltRed = new CheckBox { Name = "chBoxLowVoltRed" };
            chBoxHighTempRed = new CheckBox { Name = "chBoxHighTempRed" };
            grdPowerReduct0 = StackedGrid("grdPowerReduct0", txtLowVoltRed, txtHighTempRed, chBoxLowVoltRed, chBoxHighTempRed);

            txtReducedCharTemp = new TextBox { Name = "txtReducedCharTemp" };
            txtRedCharCur = new TextBox { Name = "txtRedCharCur" };
            chBoxReducedCharTemp = new CheckBox { Name = "chBoxReducedCharTemp" };
            chBoxRedCharCur = new CheckBox { Name = "chBoxRedCharCur" };
            grdPowerReduct1 = StackedGrid("grdPowerReduct1", txtReducedCharTemp, txtRedCharCur, chBoxReducedCharTemp, chBoxRedCharCur);

            btnUploadSett1 = NamedButton("btnUploadSett1", btnUploadSettingsClick);
            grdSafetySettings = StackedGrid("grdSafetySettings", grdCriticalEvents, grdPowerReduct0, grdPowerReduct1, btnUploadSett1);

            // Peripheral settings
            txtMode = new Label { Name = "txtMode" };
            cbMode = PeripheralsComboBox("cbMode");
            txtSinglePortST = new Label { Name = "txtSinglePortST" };
            cbSinglePortST = PeripheralsComboBox("cbSinglePortST");
            grdMode = StackedGrid("grdMode", txtMode, cbMode, txtSinglePortST, cbSinglePortST);

            txtChargerType1 = new Label { Name = "txtChargerType1" };
            txtWakeUp = new Label { Name = "txtWakeUp" };
            txtPrecharge = new Label { Name = "txtPrecharge" };
            txtPrechargeDuration = new Label { Name = "txtPrechargeDuration" };
            cbLoadSwitchType = PeripheralsComboBox("cbLoadSwitchType");
            cbLoadWakeup = PeripheralsComboBox("cbLoadWakeup");
            cbLoadPrecharge = PeripheralsComboBox("cbLoadPrecharge");
            cbLoadPrechargeDuration = PeripheralsComboBox("cbLoadPrechargeDuration");
            grdLoad0 = StackedGrid("grdLoad0", txtChargerType1, txtWakeUp, txtPrecharge, txtPrechargeDuration,
                cbLoadSwitchType, cbLoadWakeup, cbLoadPrecharge, cbLoadPrechargeDuration);

            txtChargerType = new Label { Name = "txtChargerType" };
            txtSwitchType = new Label { Name = "txtSwitchType" };
            txtACSencePort = new Label { Name = "txtACSencePort" };
            cbChargerTypes = PeripheralsComboBox("cbChargerTypes");
            cbChargerDetection = PeripheralsComboBox("cbChargerDetection");
            cbChargerSwitchType = PeripheralsComboBox("cbChargerSwitchType");
            grdCharger0 = StackedGrid("grdCharger0", txtChargerType, txtSwitchType, txtACSencePort,
                cbChargerTypes, cbChargerDetection, cbChargerSwitchType);

            txtSpeedInput = new Label { Name = "txtSpeedInput" };
            txtDistanceUnit = new Label { Name = "txtDistanceUnit" };
            txtPulsesPerUnit = new Label { Name = "txtPulsesPerUnit" };
            txtProtocol = new Label { Name = "txtProtocol" };
            txtBroadcast = new Label { Name = "txtBroadcast" };
            cbDisplaySpeedSensorInput = PeripheralsComboBox("cbDisplaySpeedSensorInput");
            cbDisplayDistanceUnit = PeripheralsComboBox("cbDisplayDistanceUnit");
            txtDisplayPulsesPerUnit = SettingsTextBox("txtDisplayPulsesPerUnit");
            cbDisplayProtocol = PeripheralsComboBox("cbDisplayProtocol");
            cbDisplayBroadcast = PeripheralsComboBox("cbDisplayBroadcast");
            grdDisplay0 = StackedGrid("grdDisplay0", txtSpeedInput, txtDistanceUnit, txtPulsesPerUnit, txtProtocol, txtBroadcast,
                cbDisplaySpeedSensorInput, cbDisplayDistanceUnit, txtDisplayPulsesPerUnit, cbDisplayProtocol, cbDisplayBroadcast);

            txtTemperatureSensorType = new Label { Name = "txtTemperatureSensorType" };
            cbTemperatureSensorType = PeripheralsComboBox("cbTemperatureSensorType");
            grdTemperature0 = StackedGrid("grdTemperature0", txtTemperatureSensorType, cbTemperatureSensorType);

            btnUploadSett2 = NamedButton("btnUploadSett2", btnUploadSettingsClick);
            settingsButtons = StackedGrid("settingsButtons", btnUploadSett2);

            grdPeriphSettings = StackedGrid("grdPeriphSettings", grdMode, grdLoad0, grdCharger0, grdDisplay0, grdTemperature0, settingsButtons);

            tConMainNew = new TabControl { Name = "tConMainNew" };
            tConMainNew.SelectionChanged += tConMainNew_SelectionChanged;
            tConMainNew.Items.Add(new TabItem
            {
                Content = StackedGrid(null, chartVoltages, tooltip1, currentBars, lblOnlineStatus, lblLastEvent, btnSOC,
                    lblPackVoltage, lblPackCurrent, lblMinVoltage, lblMaxVoltage, lblMinTempV, lblExtTemp0, lblExtTemp1)
            });
            tConMainNew.Items.Add(new TabItem { Content = StackedGrid(null, FormsHost(dgvEvents), btnRemoveEvents) });
            tConMainNew.Items.Add(new TabItem { Content = StackedGrid(null, FormsHost(dgvRecords), btnRemoveRecords) });
            tConMainNew.Items.Add(new TabItem { Content = grdCellSettings });
            tConMainNew.Items.Add(new TabItem { Content = grdSafetySettings });
            tConMainNew.Items.Add(new TabItem { Content = grdPeriphSettings });

            tabLiveData = new TabItem { Name = "tabLiveData", Content = tConMainNew };

            // Data log
            cBoxLogCellVoltage = new CheckBox { Name = "cBoxLogCellVoltage" };
            cBoxLogPackVoltage = new CheckBox { Name = "cBoxLogPackVoltage" };
            cBoxLogPackCurrent = new CheckBox { Name = "cBoxLogPackCurrent" };
            cBoxLogSOC = new CheckBox { Name = "cBoxLogSOC" };
            cBoxLogOnlineStatus = new CheckBox { Name = "cBoxLogOnlineStatus" };
            cBoxLogMinCellVolt = new CheckBox { Name = "cBoxLogMinCellVolt" };
            cBoxLogMaxCellVolt = new CheckBox { Name = "cBoxLogMaxCellVolt" };
            cBoxLogMinPackTemp = new CheckBox { Name = "cBoxLogMinPackTemp" };
            cBoxLogMaxPackTemp = new CheckBox { Name = "cBoxLogMaxPackTemp" };
            gridLogParameters = StackedGrid("gridLogParameters", cBoxLogCellVoltage, cBoxLogPackVoltage, cBoxLogPackCurrent, cBoxLogSOC,
                cBoxLogOnlineStatus, cBoxLogMinCellVolt, cBoxLogMaxCellVolt, cBoxLogMinPackTemp, cBoxLogMaxPackTemp);

            cBoxLogAvailPorts = new CheckBox { Name = "cBoxLogAvailPorts" };
            cBoxLogActivePort = new CheckBox { Name = "cBoxLogActivePort" };
            cBoxLogCommErrors = new CheckBox { Name = "cBoxLogCommErrors" };
            grdLogCommunication = StackedGrid("grdLogCommunication", cBoxLogAvailPorts, cBoxLogActivePort, cBoxLogCommErrors);

            txtLogTimeout = new TextBox { Name = "txtLogTimeout" };
            cBoxLogLimitFile = new CheckBox { Name = "cBoxLogLimitFile" };
            txtLogMaxSize = new TextBox { Name = "txtLogMaxSize" };
            btnStartLog = NamedButton("btnStartLog", btnStartLog_Click);
            lblDataLogFilename = new Label { Name = "lblDataLogFilename" };
            txtStatusFileName = new TextBox { Name = "txtStatusFileName" };
            txtDataFileName = new TextBox { Name = "txtDataFileName" };
            grdLogFile = StackedGrid("grdLogFile", txtLogTimeout, cBoxLogLimitFile, txtLogMaxSize, btnStartLog,
                lblDataLogFilename, txtStatusFileName, txtDataFileName);

            lblHardwareVersion = new TextBox { Name = "lblHardwareVersion" };
            lblFirmwareVersion = new TextBox { Name = "lblFirmwareVersion" };
            lblScadaVersionClone = new TextBox { Name = "lblScadaVersionClone" };
            lblProductNumber = new TextBox { Name = "lblProductNumber" };

            btnLoadSett0 = NamedButton("btnLoadSett0", btnLoadSettingsClick);
            btnSaveSett0 = NamedButton("btnSaveSett0", btnSaveSettingsClick);
            btnUploadSett3 = NamedButton("btnUploadSett3", btnUploadSettingsClick);
            settingsButtons0 = StackedGrid("settingsButtons0", btnLoadSett0, btnSaveSett0, btnUploadSett3);

            lblConfigurationStatus = new Label { Name = "lblConfigurationStatus" };
            btnUpdateFirmware = NamedButton("btnUpdateFirmware", btnUpdateFirmware_Click);
            lblBootloaderStatus = new Label { Name = "lblBootloaderStatus" };
            pBarBootloaderStatus = new ProgressBar { Name = "pBarBootloaderStatus" };
            btnResetBMS = NamedButton("btnResetBMS", btnResetBMS_Click);

            gridDataLog = StackedGrid("gridDataLog", gridLogParameters, grdLogCommunication, grdLogFile,
                lblHardwareVersion, lblFirmwareVersion, lblScadaVersionClone, lblProductNumber, settingsButtons0,
                lblConfigurationStatus, btnUpdateFirmware, lblBootloaderStatus, pBarBootloaderStatus, btnResetBMS);

            tPageDataLog = new TabItem { Name = "tPageDataLog", Content = gridDataLog };

            tConMainTabs = new TabControl { Name = "tConMainTabs" };
            tConMainTabs.Items.Add(tabLiveData);
            tConMainTabs.Items.Add(tPageDataLog);

            // Status line
            lblComStatus = new Label { Name = "lblComStatus" };
            tBoxTx = new TextBox { Name = "tBoxTx" };
            tBoxRx = new TextBox { Name = "tBoxRx" };
            lblScadaName = new Label { Name = "lblScadaName" };
            lblScadaName.PreviewMouseLeftButtonDown += lblScadaName_Click;
            lblLogging = new Label { Name = "lblLogging" };
            lblLogging.PreviewMouseLeftButtonDown += lblLogging_Click;
            txtLogStatus = new TextBox { Name = "txtLogStatus" };
            lblDateAndTime = new Label { Name = "lblDateAndTime" };

            StackPanel statusLine = new StackPanel { Orientation = Orientation.Horizontal };
            statusLine.Children.Add(lblComStatus);
            statusLine.Children.Add(tBoxTx);
            statusLine.Children.Add(tBoxRx);
            statusLine.Children.Add(lblScadaName);
            statusLine.Children.Add(lblLogging);
            statusLine.Children.Add(txtLogStatus);
            statusLine.Children.Add(lblDateAndTime);

            gridLiveData = StackedGrid("gridLiveData", tConMainTabs, statusLine);
            gridLiveData.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);

            Content = gridLiveData;
        }

        /// <summary>
        /// Every text box made here gets the same focus, key, click and select-all handlers, so
        /// they behave alike. The power-reduction and log text boxes are created directly and do
        /// not get these handlers.
        /// </summary>
        private TextBox SettingsTextBox(string name)
        {
            TextBox textBox = new TextBox { Name = name };
            textBox.GotFocus += SettingstextBoxEnter;
            textBox.KeyDown += txtPulsesPerDist_KeyPress;
            textBox.LostFocus += SettingstextBoxLeave;
            textBox.PreviewMouseLeftButtonDown += SelectAll;
            return textBox;
        }

        /// <summary>
        /// Every peripheral combo box gets the same click handler on PreviewMouseLeftButtonDown,
        /// which runs before the combo box handles the click itself.
        /// </summary>
        private ComboBox PeripheralsComboBox(string name)
        {
            ComboBox comboBox = new ComboBox { Name = name };
            comboBox.PreviewMouseLeftButtonDown += PeripheralsComboBoxClick;
            return comboBox;
        }

        /// <summary>
        /// The four upload buttons share btnUploadSettingsClick, and both remove buttons share
        /// btnRemoveRecords_Events_Click, so those handlers are reached from more than one button.
        /// </summary>
        private static Button NamedButton(string name, RoutedEventHandler click)
        {
            Button button = new Button { Name = name };
            button.Click += click;
            return button;
        }

        private static UIElement FormsHost(WinForms.Control control)
        {
            // The event and record tables are Windows Forms grids, so they need this host to sit
            // inside a WPF layout.
            return new System.Windows.Forms.Integration.WindowsFormsHost { Child = control };
        }

        /// <summary>
        /// Stacks the given elements top to bottom, one Auto-height row each, in argument order, so
        /// the order of the arguments is the on-screen order. Nested grids work the same way, since
        /// each one becomes a single row of its parent. A null name leaves Name unset. An element
        /// that already has a parent cannot be added again.
        /// </summary>
        private static Grid StackedGrid(string name, params UIElement[] rows)
        {
            Grid grid = new Grid();
            if (name != null)
                grid.Name = name;
            foreach (UIElement row in rows)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The row just added is the last one, so Count - 1 is its index. For example, the
                // third element lands in row 2.
                Grid.SetRow(row, grid.RowDefinitions.Count - 1);
                grid.Children.Add(row);
            }
            return grid;
        }

        #endregion
    }
}
