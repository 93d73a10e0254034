/*
 * Builds the main window's whole control tree in code, then creates the communication interface,
 * protocol drivers, tab objects, buffers, loggers and timers, and starts the communication loop on
 * a background task. The constructor must call InitializeComponent first, because every later step
 * uses the control fields it fills. InitializeComponent nests controls through small helpers.
 * PeripheralsComboBox also records each combo box in settingsComboboxes, so that dictionary has to
 * exist beforehand. After the tree is built, RegisterNames walks it so FindName can resolve each
 * named control. Static tables, flags, locks and wait handles here are shared by the whole partial
 * class.
 */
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

        static bool regLoadSTTBS = false, regChargerSTTBS = false, regSPST = false, regLoad_IO_Used = false, regCharger_IO_Used = false, regSinglePort_IO_Used = false;
        static BMS_IO regSinglePort_IO = BMS_IO.unknown;

        /// <summary>
        /// Maps display text to event code, so lookups go from text to number, as the constructor
        /// does for "System Started" (97). Codes fall in bands: 1–15 are faults, 49–57 warnings,
        /// 97–129 information and 144–155 online states. The first three bands sit inside the
        /// ranges the constructor assigns to eventsRanges. Keys must be unique, or the initializer
        /// throws when the type is first used. Several keys end in a space, and a lookup must
        /// include it to match.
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


        public class PCCommStatus
        {
            public bool isCommWorking { get; set; }
            public bool isCommSearching { get; set; }
            public bool inBootloader { get; set; }
        }

        public static bool isSettingsReadOnly = false;
        public static bool isMainFocus = false;
        public static bool isFocusChanged = false;
        private static ushort oldCellCount = 0;
        private static readonly object _locker = new object();

        /// <summary>
        /// Runs the communication loop on the calling thread and returns only when it returns,
        /// unlike the constructor, which starts it on a Task.
        /// </summary>
        private void RunModbusCommunication()
        {
            ModbusCommunication();
        }

        private static volatile uint convertedPulsesPerKilometer = 0;

        static bool SPSTMessageShown = false, LSTMessageShown = false, LWMessageShown = false, CTMessageShown = false, CDMessageShown = false, CSTMessageShown = false;

        #endregion Variables Region

        #region UI Settings Entry

        /// <summary>
        /// Entries of activeTooltipList pair a WPF ToolTip with its text and a counter held as an
        /// unsigned 16-bit value.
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
        /// Both events start unsignaled. Each Set lets one waiting thread through and then resets.
        /// A Set made while no thread waits stays pending until the next WaitOne.
        /// </summary>
        private static System.Threading.EventWaitHandle interfaceNotNeeded = new System.Threading.AutoResetEvent(false);
        private static System.Threading.EventWaitHandle interfaceCanBeUsed = new System.Threading.AutoResetEvent(false);
        private static bool needInterface = false;


        #endregion

        #region Layout

        /// <summary>
        /// Each control field below is assigned once in InitializeComponent, with a Name equal to
        /// the field name, which is what RegisterNames registers for FindName.
        /// </summary>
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
        /// Builds the window, creates the interface, protocol drivers, decoders, buffers and loggers,
        /// then starts the timers and the communication loop. The interface is created here, on the
        /// UI thread, because it keeps this thread's Dispatcher.
        /// </summary>
        public MainWindow()
        {
            // Created before InitializeComponent, because PeripheralsComboBox adds every combo box
            // to it while the tree is built.
            settingsComboboxes = new Dictionary<string, int>();
            InitializeComponent();
            // The controls are made in code, so their names are registered here for FindName.
            NameScope.SetNameScope(this, new NameScope());
            // Runs after SetNameScope, so the names land in the window's new scope. Registering
            // the same name twice makes RegisterName throw.
            RegisterNames(this);
            // Shows the executing assembly's version in its four-part form, such as
            // major.minor.build.revision.
            lblScadaVersionClone.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Needs tBoxTx, tBoxRx, lblComStatus and lblOnlineStatus to exist, so it must follow
            // InitializeComponent.
            bmsInterface = new CommunicationInterface(tBoxTx, tBoxRx, ref lblComStatus, ref lblOnlineStatus);
            // The three protocol drivers are all built on the same bmsInterface.
            modbusDriver = new modbus(ref bmsInterface);
            zalvatiaDriver = new zalvatiaProtocol(ref bmsInterface);
            ener = new EnerBus(ref bmsInterface);

            liveDataWindow = new LiveDataTab();
            liveDataWindow_Buf = liveDataWindow;
            recordsWindow = new RecordsTab();
            eventsWindow = new EventsTab();
            settingsWindow = new SettingsTab();
            idTab = new IDTab();

            // The three receive buffers share the length REGS_TO_READ. The minimum and maximum
            // limit arrays hold one entry per settings register.
            RxBuffer = new ushort[REGS_TO_READ];
            RxBuffer_local = new ushort[REGS_TO_READ];
            LogRxBuffer = new ushort[REGS_TO_READ];
            TxBuffer = new ushort[REGS_TO_WRITE];
            minSettingsValues = new short[settRegistersCnt];
            maxSettingsValues = new short[settRegistersCnt];
            events = new byte[1];

            ActiveSettingsFields = new List<string>();
            comboboxesToCheck = new List<string>();
            aido1YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            aido2YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            dido1YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            dido2YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            aiho1YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            aiho2YellowList = new List<KeyValuePair<string, RegisterQuattro>>();
            activeTooltipList = new List<ZalvatiaTooltip>();

            // Event code ranges as eventMessage and BMSOnline lay them out.
            eventsRanges.Fault = new eventRangeMinMax(1, 48);
            eventsRanges.Warning = new eventRangeMinMax(49, 96);
            eventsRanges.Information = new eventRangeMinMax(97, 143);
            eventsRanges.OnlineStatus = new eventRangeMinMax((byte)BMSOnline.Permanent_Fault, (byte)BMSOnline.Fault);
            // Reads code 97 from eventMessage. Renaming that key would make this lookup throw
            // KeyNotFoundException during construction.
            bmsStartedEvent = (byte)eventMessage["System Started"];

            // The same start values as InitAfterBmsConnected gives for a new connection.
            lastKnownHwType = 0xFFFF;
            lastKnownCurrentSensor = 0xFFFF;
            minMaxTriesLeft = 5;
            bmsTypeCnt = 5;
            oldPeripheralsComboBoxValue = "";
            ask = true;

            StatusLog = new logger();
            DataLog = new logger();
            openFirmwareDialog = new OpenFileDialog();

            // These steps come after the controls, lists and event ranges are set up.
            prepareSettingsData();
            EnableEventsTxtCb();
            prepareTableEvents();
            prepareTableRecords();

            // Both DispatcherTimers use this thread's Dispatcher, and the Forms timer ticks
            // through the message loop, so all three raise their ticks on the UI thread.
            dTimerDateTime = new DispatcherTimer();
            initClockTimer(dTimerDateTime);
            BlinkTimer = new DispatcherTimer();
            initBlinkTimer(BlinkTimer);
            dGUITimer = new Forms.Timer();
            initGUITimer(dGUITimer);

            // Set before StartNew, so the flag is already true when ModbusCommunication begins.
            isTaskRunning = true;
            // The loop runs on a thread-pool task, and the constructor returns without waiting for
            // it.
            ModbusTask = System.Threading.Tasks.Task.Factory.StartNew(() => { ModbusCommunication(); });
        }

        /// <summary>
        /// Registers every named element below parent in the window's NameScope.
        /// </summary>
        private void RegisterNames(DependencyObject parent)
        {
            // Walks the logical tree depth-first. GetChildren also yields plain objects, such as a
            // Label's string Content.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                // Non-FrameworkElement children are skipped together with everything beneath them.
                if (element == null)
                    continue;
                // Grids built by StackedGrid with a null name are not registered. They are still
                // descended into, so named controls inside them are found.
                if (element.Name != "")
                    RegisterName(element.Name, element);
                RegisterNames(element);
            }
        }

        /// <summary>
        /// Creates every control in code, gives each one its field's name, and wires the event
        /// handlers, including the window's Closing handler. It nests the controls through
        /// StackedGrid into the inner tabs: Live Data, Events, Records, Cell, Safety and Peripheral
        /// Settings. Those sit under the outer BMS and Data Log tabs. The root grid has two rows:
        /// its first row is set to star, so the tabs fill the window, and the status line keeps its
        /// auto height. Labels with ContentStringFormat show later Content through the format, so
        /// setting btnSOC.Content to 80 displays "SOC: 80". The four upload buttons share
        /// btnUploadSettingsClick, and both clear buttons share one handler.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Battery Insider";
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

            lblOnlineStatus = new Label { Name = "lblOnlineStatus", ContentStringFormat = "Online Status: {0}" };
            lblLastEvent = new Label { Name = "lblLastEvent", ContentStringFormat = "Last Event: {0}" };
            btnSOC = new Label { Name = "btnSOC", ContentStringFormat = "SOC: {0}" };
            lblPackVoltage = new Label { Name = "lblPackVoltage", ContentStringFormat = "Pack Voltage: {0}" };
            lblPackCurrent = new Label { Name = "lblPackCurrent", ContentStringFormat = "Pack Current: {0}" };
            lblMinVoltage = new Label { Name = "lblMinVoltage", ContentStringFormat = "Min Cell Voltage: {0}" };
            lblMaxVoltage = new Label { Name = "lblMaxVoltage", ContentStringFormat = "Max Cell Voltage: {0}" };
            lblMinTempV = new Label { Name = "lblMinTempV", ContentStringFormat = "BMS Temperature: {0}" };
            lblExtTemp0 = new Label { Name = "lblExtTemp0", ContentStringFormat = "Min Pack Temperature: {0}" };
            lblExtTemp1 = new Label { Name = "lblExtTemp1", ContentStringFormat = "Max Pack Temperature: {0}" };

            // Events and records
            // Column order follows the eventsColumn enum.
            Picture = new WinForms.DataGridViewImageColumn { Name = "Picture", HeaderText = "" };
            EventTime = new WinForms.DataGridViewTextBoxColumn { Name = "EventTime", HeaderText = "Time" };
            EventMessage = new WinForms.DataGridViewTextBoxColumn { Name = "EventMessage", HeaderText = "Event" };
            EventCode = new WinForms.DataGridViewTextBoxColumn { Name = "EventCode", HeaderText = "Code" };
            dgvEvents = new WinForms.DataGridView { Name = "dgvEvents", AllowUserToAddRows = false, ReadOnly = true };
            dgvEvents.Columns.AddRange(Picture, EventTime, EventMessage, EventCode);
            btnRemoveEvents = NamedButton("btnRemoveEvents", "Clear Events", btnRemoveRecords_Events_Click);
            Description = new WinForms.DataGridViewTextBoxColumn { Name = "Description", HeaderText = "Record" };
            Value = new WinForms.DataGridViewTextBoxColumn { Name = "Value", HeaderText = "Value" };
            dgvRecords = new WinForms.DataGridView { Name = "dgvRecords", AllowUserToAddRows = false, ReadOnly = true };
            dgvRecords.Columns.AddRange(Description, Value);
            btnRemoveRecords = NamedButton("btnRemoveRecords", "Clear Records", btnRemoveRecords_Events_Click);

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
            btnUploadSett0 = NamedButton("btnUploadSett0", "Upload Settings", btnUploadSettingsClick);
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

            txtLowVoltRed = SettingsTextBox("txtLowVoltRed");
            txtHighTempRed = SettingsTextBox("txtHighTempRed");
            chBoxLowVoltRed = new CheckBox { Name = "chBoxLowVoltRed", Content = "Low Voltage Reduction" };
            chBoxHighTempRed = new CheckBox { Name = "chBoxHighTempRed", Content = "High Temperature Reduction" };
            chBoxLowVoltRed.Click += SettingsCheckBoxClick;
            chBoxHighTempRed.Click += SettingsCheckBoxClick;
            grdPowerReduct0 = StackedGrid("grdPowerReduct0", txtLowVoltRed, txtHighTempRed, chBoxLowVoltRed, chBoxHighTempRed);

            txtReducedCharTemp = SettingsTextBox("txtReducedCharTemp");
            txtRedCharCur = SettingsTextBox("txtRedCharCur");
            chBoxReducedCharTemp = new CheckBox { Name = "chBoxReducedCharTemp", Content = "Reduced Charging Temperature" };
            chBoxReducedCharTemp.Click += SettingsCheckBoxClick;
            chBoxRedCharCur = new CheckBox { Name = "chBoxRedCharCur", Content = "Reduced Charging Current" };
            grdPowerReduct1 = StackedGrid("grdPowerReduct1", txtReducedCharTemp, txtRedCharCur, chBoxReducedCharTemp, chBoxRedCharCur);

            btnUploadSett1 = NamedButton("btnUploadSett1", "Upload Settings", btnUploadSettingsClick);
            grdSafetySettings = StackedGrid("grdSafetySettings", grdCriticalEvents, grdPowerReduct0, grdPowerReduct1, btnUploadSett1);

            // Peripheral settings
            txtMode = new Label { Name = "txtMode", Content = "Port Mode" };
            cbMode = PeripheralsComboBox("cbMode");
            txtSinglePortST = new Label { Name = "txtSinglePortST", Content = "Single Port Switch Type" };
            cbSinglePortST = PeripheralsComboBox("cbSinglePortST");
            grdMode = StackedGrid("grdMode", txtMode, cbMode, txtSinglePortST, cbSinglePortST);

            txtChargerType1 = new Label { Name = "txtChargerType1", Content = "Load Switch Type" };
            txtWakeUp = new Label { Name = "txtWakeUp", Content = "Load Wake-up" };
            txtPrecharge = new Label { Name = "txtPrecharge", Content = "Precharge" };
            txtPrechargeDuration = new Label { Name = "txtPrechargeDuration", Content = "Precharge Duration" };
            cbLoadSwitchType = PeripheralsComboBox("cbLoadSwitchType");
            cbLoadWakeup = PeripheralsComboBox("cbLoadWakeup");
            cbLoadPrecharge = PeripheralsComboBox("cbLoadPrecharge");
            cbLoadPrechargeDuration = PeripheralsComboBox("cbLoadPrechargeDuration");
            grdLoad0 = StackedGrid("grdLoad0", txtChargerType1, txtWakeUp, txtPrecharge, txtPrechargeDuration,
                cbLoadSwitchType, cbLoadWakeup, cbLoadPrecharge, cbLoadPrechargeDuration);

            txtChargerType = new Label { Name = "txtChargerType", Content = "Charger Type" };
            txtSwitchType = new Label { Name = "txtSwitchType", Content = "Charger Switch Type" };
            txtACSencePort = new Label { Name = "txtACSencePort", Content = "Charger Detection" };
            cbChargerTypes = PeripheralsComboBox("cbChargerTypes");
            cbChargerDetection = PeripheralsComboBox("cbChargerDetection");
            cbChargerSwitchType = PeripheralsComboBox("cbChargerSwitchType");
            grdCharger0 = StackedGrid("grdCharger0", txtChargerType, txtSwitchType, txtACSencePort,
                cbChargerTypes, cbChargerDetection, cbChargerSwitchType);

            txtSpeedInput = new Label { Name = "txtSpeedInput", Content = "Speed Sensor Input" };
            txtDistanceUnit = new Label { Name = "txtDistanceUnit", Content = "Distance Unit" };
            txtPulsesPerUnit = new Label { Name = "txtPulsesPerUnit", Content = "Pulses Per Unit" };
            txtProtocol = new Label { Name = "txtProtocol", Content = "Display Protocol" };
            txtBroadcast = new Label { Name = "txtBroadcast", Content = "Broadcast Interval" };
            cbDisplaySpeedSensorInput = PeripheralsComboBox("cbDisplaySpeedSensorInput");
            cbDisplayDistanceUnit = PeripheralsComboBox("cbDisplayDistanceUnit");
            txtDisplayPulsesPerUnit = SettingsTextBox("txtDisplayPulsesPerUnit");
            cbDisplayProtocol = PeripheralsComboBox("cbDisplayProtocol");
            cbDisplayBroadcast = PeripheralsComboBox("cbDisplayBroadcast");
            grdDisplay0 = StackedGrid("grdDisplay0", txtSpeedInput, txtDistanceUnit, txtPulsesPerUnit, txtProtocol, txtBroadcast,
                cbDisplaySpeedSensorInput, cbDisplayDistanceUnit, txtDisplayPulsesPerUnit, cbDisplayProtocol, cbDisplayBroadcast);

            txtTemperatureSensorType = new Label { Name = "txtTemperatureSensorType", Content = "Temperature Sensor Type" };
            cbTemperatureSensorType = PeripheralsComboBox("cbTemperatureSensorType");
            grdTemperature0 = StackedGrid("grdTemperature0", txtTemperatureSensorType, cbTemperatureSensorType);

            btnUploadSett2 = NamedButton("btnUploadSett2", "Upload Settings", btnUploadSettingsClick);
            settingsButtons = StackedGrid("settingsButtons", btnUploadSett2);

            grdPeriphSettings = StackedGrid("grdPeriphSettings", grdMode, grdLoad0, grdCharger0, grdDisplay0, grdTemperature0, settingsButtons);

            tConMainNew = new TabControl { Name = "tConMainNew" };
            tConMainNew.SelectionChanged += tConMainNew_SelectionChanged;
            tConMainNew.Items.Add(new TabItem
            {
                Header = "Live Data",
                Content = StackedGrid(null, chartVoltages, tooltip1, currentBars, lblOnlineStatus, lblLastEvent, btnSOC,
                    lblPackVoltage, lblPackCurrent, lblMinVoltage, lblMaxVoltage, lblMinTempV, lblExtTemp0, lblExtTemp1)
            });
            tConMainNew.Items.Add(new TabItem { Header = "Events", Content = StackedGrid(null, FormsHost(dgvEvents), btnRemoveEvents) });
            tConMainNew.Items.Add(new TabItem { Header = "Records", Content = StackedGrid(null, FormsHost(dgvRecords), btnRemoveRecords) });
            tConMainNew.Items.Add(new TabItem { Header = "Cell Settings", Content = grdCellSettings });
            tConMainNew.Items.Add(new TabItem { Header = "Safety Settings", Content = grdSafetySettings });
            tConMainNew.Items.Add(new TabItem { Header = "Peripheral Settings", Content = grdPeriphSettings });

            tabLiveData = new TabItem { Name = "tabLiveData", Header = "BMS", Content = tConMainNew };

            // Data log
            cBoxLogCellVoltage = new CheckBox { Name = "cBoxLogCellVoltage", Content = "Cell Voltages" };
            cBoxLogPackVoltage = new CheckBox { Name = "cBoxLogPackVoltage", Content = "Pack Voltage" };
            cBoxLogPackCurrent = new CheckBox { Name = "cBoxLogPackCurrent", Content = "Pack Current" };
            cBoxLogSOC = new CheckBox { Name = "cBoxLogSOC", Content = "SOC" };
            cBoxLogOnlineStatus = new CheckBox { Name = "cBoxLogOnlineStatus", Content = "Online Status" };
            cBoxLogMinCellVolt = new CheckBox { Name = "cBoxLogMinCellVolt", Content = "Min Cell Voltage" };
            cBoxLogMaxCellVolt = new CheckBox { Name = "cBoxLogMaxCellVolt", Content = "Max Cell Voltage" };
            cBoxLogMinPackTemp = new CheckBox { Name = "cBoxLogMinPackTemp", Content = "Min Pack Temperature" };
            cBoxLogMaxPackTemp = new CheckBox { Name = "cBoxLogMaxPackTemp", Content = "Max Pack Temperature" };
            gridLogParameters = StackedGrid("gridLogParameters", cBoxLogCellVoltage, cBoxLogPackVoltage, cBoxLogPackCurrent, cBoxLogSOC,
                cBoxLogOnlineStatus, cBoxLogMinCellVolt, cBoxLogMaxCellVolt, cBoxLogMinPackTemp, cBoxLogMaxPackTemp);

            cBoxLogAvailPorts = new CheckBox { Name = "cBoxLogAvailPorts", Content = "Available Ports" };
            cBoxLogActivePort = new CheckBox { Name = "cBoxLogActivePort", Content = "Active Port" };
            cBoxLogCommErrors = new CheckBox { Name = "cBoxLogCommErrors", Content = "Communication Errors" };
            grdLogCommunication = StackedGrid("grdLogCommunication", cBoxLogAvailPorts, cBoxLogActivePort, cBoxLogCommErrors);

            txtLogTimeout = new TextBox { Name = "txtLogTimeout", ToolTip = "Log Interval (s)" };
            cBoxLogLimitFile = new CheckBox { Name = "cBoxLogLimitFile", Content = "Limit File Size (MB)" };
            txtLogMaxSize = new TextBox { Name = "txtLogMaxSize", ToolTip = "Max File Size (MB)" };
            btnStartLog = NamedButton("btnStartLog", "Start Logging", btnStartLog_Click);
            lblDataLogFilename = new Label { Name = "lblDataLogFilename", Content = "Data Log File Name: -" };
            txtStatusFileName = new TextBox { Name = "txtStatusFileName", ToolTip = "Status Log File Name" };
            txtDataFileName = new TextBox { Name = "txtDataFileName", ToolTip = "Data Log File Name", Text = "DataLog.csv" };
            grdLogFile = StackedGrid("grdLogFile", txtLogTimeout, cBoxLogLimitFile, txtLogMaxSize, btnStartLog,
                lblDataLogFilename, txtStatusFileName, txtDataFileName);

            lblHardwareVersion = new TextBox { Name = "lblHardwareVersion", ToolTip = "Hardware Version" };
            lblFirmwareVersion = new TextBox { Name = "lblFirmwareVersion", ToolTip = "Firmware Version" };
            lblScadaVersionClone = new TextBox { Name = "lblScadaVersionClone", ToolTip = "Battery Insider Version" };
            lblProductNumber = new TextBox { Name = "lblProductNumber", ToolTip = "Product Number" };

            btnLoadSett0 = NamedButton("btnLoadSett0", "Load Settings", btnLoadSettingsClick);
            btnSaveSett0 = NamedButton("btnSaveSett0", "Save Settings", btnSaveSettingsClick);
            btnUploadSett3 = NamedButton("btnUploadSett3", "Upload Settings", btnUploadSettingsClick);
            settingsButtons0 = StackedGrid("settingsButtons0", btnLoadSett0, btnSaveSett0, btnUploadSett3);

            lblConfigurationStatus = new Label { Name = "lblConfigurationStatus", Content = "Status: -" };
            btnUpdateFirmware = NamedButton("btnUpdateFirmware", "Update Firmware", btnUpdateFirmware_Click);
            lblBootloaderStatus = new Label { Name = "lblBootloaderStatus", Content = "Status: Idle" };
            pBarBootloaderStatus = new ProgressBar { Name = "pBarBootloaderStatus" };
            btnResetBMS = NamedButton("btnResetBMS", "Reset BMS", btnResetBMS_Click);

            gridDataLog = StackedGrid("gridDataLog", gridLogParameters, grdLogCommunication, grdLogFile,
                lblHardwareVersion, lblFirmwareVersion, lblScadaVersionClone, lblProductNumber, settingsButtons0,
                lblConfigurationStatus, btnUpdateFirmware, lblBootloaderStatus, pBarBootloaderStatus, btnResetBMS);

            tPageDataLog = new TabItem { Name = "tPageDataLog", Header = "Data Log", Content = gridDataLog };

            tConMainTabs = new TabControl { Name = "tConMainTabs" };
            tConMainTabs.Items.Add(tabLiveData);
            tConMainTabs.Items.Add(tPageDataLog);

            // Status line
            lblComStatus = new Label { Name = "lblComStatus", Content = "Not Connected" };
            tBoxTx = new TextBox { Name = "tBoxTx" };
            tBoxRx = new TextBox { Name = "tBoxRx" };
            lblScadaName = new Label { Name = "lblScadaName", Content = "Battery Insider" };
            lblScadaName.PreviewMouseLeftButtonDown += lblScadaName_Click;
            lblLogging = new Label { Name = "lblLogging", Content = "Logging" };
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
        /// they behave alike. The log text boxes are created directly and do not get these
        /// handlers.
        /// </summary>
        private TextBox SettingsTextBox(string name)
        {
            // Every settings text box gets the same four handlers. The KeyDown handler is shared
            // by all of them, not only the pulses box.
            TextBox textBox = new TextBox { Name = name };
            textBox.GotFocus += SettingstextBoxEnter;
            textBox.KeyDown += txtPulsesPerDist_KeyPress;
            textBox.LostFocus += SettingstextBoxLeave;
            // PreviewMouseLeftButtonDown is raised before the text box handles the click itself.
            textBox.PreviewMouseLeftButtonDown += SelectAll;
            return textBox;
        }

        /// <summary>
        /// Besides creating the box, records its creation order in settingsComboboxes.
        /// </summary>
        private ComboBox PeripheralsComboBox(string name)
        {
            ComboBox comboBox = new ComboBox { Name = name };
            comboBox.PreviewMouseLeftButtonDown += PeripheralsComboBoxClick;
            // The index is the dictionary's count before the add. cbMode gets 0 and cbSinglePortST
            // gets 1, and so on up to cbTemperatureSensorType at 13; the text box
            // txtDisplayPulsesPerUnit takes no slot. Reordering the calls in InitializeComponent
            // renumbers them. A repeated name makes Dictionary.Add throw ArgumentException.
            settingsComboboxes.Add(name, settingsComboboxes.Count);
            return comboBox;
        }

        private static Button NamedButton(string name, string caption, RoutedEventHandler click)
        {
            Button button = new Button { Name = name, Content = caption };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Wraps a WinForms control, here the event and record grids, so it can sit in the WPF
        /// tree.
        /// </summary>
        private static UIElement FormsHost(WinForms.Control control)
        {
            return new System.Windows.Forms.Integration.WindowsFormsHost { Child = control };
        }

        /// <summary>
        /// Places each element in its own auto-height row, in argument order. The third element,
        /// for example, lands in row 2. A null name leaves the grid unnamed. An element that
        /// already has a parent cannot be added again: Children.Add throws for it.
        /// </summary>
        private static Grid StackedGrid(string name, params UIElement[] rows)
        {
            Grid grid = new Grid();
            if (name != null)
                grid.Name = name;
            foreach (UIElement row in rows)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The new row's index is the row count minus one, so after the first add it is 0.
                Grid.SetRow(row, grid.RowDefinitions.Count - 1);
                grid.Children.Add(row);
            }
            return grid;
        }

        #endregion
    }
}
