/*
 * Finds a BMS on the PC's COM ports and carries raw bytes to and from it over one SerialPort.
 * SearchForInterface lists wired and Bluetooth ports through WMI, and CheckComPorts opens each in
 * turn. It probes each port first with a Modbus register read and then with a ZALVATIA status
 * request, and leaves the port open as operating or inBootloader on the first answer. After that,
 * SendData, ReceiveData and ReadByte share one consecutive-timeout counter that first marks the
 * link lost and then closes the port. Close resets goodPort to "None", so the next
 * SearchForInterface call scans again; probe results are posted to WPF controls through the
 * dispatcher captured at construction.
 */
namespace Battery_Insider
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using CalvaRo;


    /// <summary>
    /// Every I/O member switches on interfaceType, which defaults to serialPort as the first enum
    /// member; only the serialPort case moves data, while the other types get notImplemented,
    /// false, 0 or no action.
    /// </summary>
    public class CommunicationInterface
    {
        /**** variables and constants ****/

        // public variables
        public enum e_tasksUsingInterface {noTask, communicationTask, bootloaderTask};
        /// <summary>
        /// Starts at noTask and is changed only by StartSession, which moves it only to a later
        /// member of e_tasksUsingInterface.
        /// </summary>
        public e_tasksUsingInterface taskUsingInterface { get; private set; }

        private List<e_tasksUsingInterface> taskStack = new List<e_tasksUsingInterface>();

        public enum e_operationStatus
        {
            /// <summary>
            /// Returned by the buffer, send and read methods; probe helpers treat portClosed,
            /// timeout, ioException and timeoutsCountReached as failure, and every other value as
            /// carrying on.
            /// </summary>
            notSet, portClosed, success, timeout, ioException, otherReadException, badCRC, badResponse, timeoutsCountReached, notImplemented
        };

        public enum e_interfaceType
        {
            serialPort, bluetoothSocket, bluetoothLowPower, ethernetSocket
        }

        public enum e_linkStatus
        {
            down, searchingForPeer, lost, up
        }

        // communication interfaces
        public e_interfaceType interfaceType;       // interface type
        public enum e_intefaceStates
        {
            notInitialised, searching, opened, operating, inBootloader, closed
        };
        /// <summary>
        /// Starts as notInitialised. SearchForInterface sets searching, Open sets opened,
        /// CheckComPorts raises it to operating or inBootloader, and Close sets closed; IsOpen and
        /// the other flags read only this field, not sp.
        /// </summary>
        public e_intefaceStates interfaceState;     // status of the interface
        public enum e_deviceStates
        {
            disconnected, operating, inBootloader
        };
        public e_deviceStates deviceState;

        /**** MAIN part of logic - port handler - interface with UI ****/

        // handler variables
        private const byte AVAILABLE_PORTS = 100;  //max number of COM ports to scan

        /// <summary>
        /// Rebuilt on each scan; each entry pairs a port name with the number of probe rounds
        /// CheckComPorts gives it.
        /// </summary>
        private List<Tuple<string, byte>> ComPortsList = new List<Tuple<string, byte>>();

        /// <summary>
        /// Counts timeouts in a row from SendData, ReceiveData and ReadByte while not searching for
        /// a peer; a successful read, Open and Close set it back to 0, but a successful send does
        /// not.
        /// </summary>
        private ushort subsequentTimeoutsCount;

        /// <summary>
        /// CheckComPorts writes the answering port here, and also through its ref parameter, which
        /// is this same field when called from SearchForInterface; the string "None" means no
        /// linked device.
        /// </summary>
        public string goodPort = "None";

        /// <summary>
        /// Set only by a successful serial Open and kept after Close, so debug messages after a
        /// close still name the last port.
        /// </summary>
        private string openPort = "";
        public enum e_portCloseReason
        {
            unknown, timeoutCountsReached, ioException, programClose, noResponseWhileSearching
        };
        /// <summary>
        /// Close does not write this field on success, so callers set it right after calling Close;
        /// Open never clears it, so an old reason stays until a new one is written.
        /// </summary>
        private e_portCloseReason portCloseReason = e_portCloseReason.unknown;

        public static readonly object _locker = new object();
        private volatile bool usbSerialPortFound = false;
        private byte selectedPhysicalInterface = 0;
        private TextBox tBoxTx;
        private TextBox tBoxRx;
        public e_linkStatus linkStatus;
        private Label lblComStatus;
        private Label lblOnlineStatus;
        /// <summary>
        /// Taken from the thread that runs the constructor; CheckComPorts posts its label updates
        /// through it, so the object should be built on the UI thread that owns those labels.
        /// </summary>
        private Dispatcher mainWindowDispatcher;

        private volatile bool foundBluetoothPort = false;

        private static BackgroundWorker _bw;
        private SerialPort sp = new SerialPort();

        /// <summary>
        /// Only stores the four controls and sets the link down; no port is listed or opened until
        /// SearchForInterface runs.
        /// </summary>
        public CommunicationInterface(TextBox BoxTx, TextBox BoxRx, ref Label comStatus, ref Label onlineStatus)
        {
            this.tBoxTx = BoxTx;
            this.tBoxRx = BoxRx;
            this.lblComStatus = comStatus;
            this.lblOnlineStatus = onlineStatus;
            this.linkStatus = e_linkStatus.down;
            this.mainWindowDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs Close at collection; when the interface is not open, Close only prints a debug line
        /// and returns false.
        /// </summary>
        ~CommunicationInterface()
        {
            Close();
        }

        /**** property accesors ****/

        public bool IsOpen   // This will determine whether the serial port is open or not.
        {
            // Only opened, operating and inBootloader count as open; notInitialised, searching and
            // closed do not, which is why the send and read methods return portClosed in those
            // states.
            get
            {
                if (interfaceState == CommunicationInterface.e_intefaceStates.opened ||
                    interfaceState == e_intefaceStates.operating ||
                    interfaceState == e_intefaceStates.inBootloader)
                {
                    return true;
                }
                else
                    return false;
            }
        }


        public bool InBootloader //communication interface is in bootloader mode (jump to bootloader command was sent to device)
        {
            get
            {
                if (interfaceState == e_intefaceStates.inBootloader)
                {
                    return true;
                }
                else
                    return false;
            }
        }


        public bool IsOperating  // This determines whether the interface is operating.
        {
            get
            {
                if (interfaceState == e_intefaceStates.operating)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public bool IsSearching  // This determines whether the interface is searching for a device.
        {
            get
            {
                if (interfaceState == e_intefaceStates.searching)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// True only when the last recorded close came from too many timeouts in a row; an I/O
        /// failure or any other reason gives false.
        /// </summary>
        public bool portTimeouted
        {
            get
            {
                if (CommunicationInterface.e_portCloseReason.timeoutCountsReached == this.portCloseReason)
                {
                    return true;
                }

                return false;
            }
        }

        public int ReadTimeout
        {
            get
            {
                // Non-serial interface types fall through to return 0, meaning no timeout value is
                // known for them.
                switch (this.interfaceType)
                {
                    case e_interfaceType.serialPort:
                        {
                            return this.sp.ReadTimeout;
                        }
                    case e_interfaceType.bluetoothSocket:
                        {
                            break;
                        }
                    case e_interfaceType.bluetoothLowPower:
                        {
                            break;
                        }
                    case e_interfaceType.ethernetSocket:
                        {
                            break;
                        }
                }

                return 0;
            }
            set
            {

                // For the serial port the value is in milliseconds and is passed straight to
                // SerialPort, which can throw; SetReadTimeout and CheckComPorts catch that, while
                // a direct set does not.
                switch (this.interfaceType)
                {
                    case e_interfaceType.serialPort:
                        {
                            this.sp.ReadTimeout = value;
                            break;
                        }
                    case e_interfaceType.bluetoothSocket:
                        {
                            break;
                        }
                    case e_interfaceType.bluetoothLowPower:
                        {
                            break;
                        }
                    case e_interfaceType.ethernetSocket:
                        {
                            break;
                        }
                }
            }
        }

        public int WriteTimeout
        {
            get
            {
                switch (this.interfaceType)
                {
                    case e_interfaceType.serialPort:
                        {
                            return this.sp.WriteTimeout;
                        }
                    case e_interfaceType.bluetoothSocket:
                        {
                            break;
                        }
                    case e_interfaceType.bluetoothLowPower:
                        {
                            break;
                        }
                    case e_interfaceType.ethernetSocket:
                        {
                            break;
                        }
                }

                return 0;
            }
            set
            {
                switch (this.interfaceType)
                {
                    case e_interfaceType.serialPort:
                        {
                            this.sp.WriteTimeout = value;
                            break;
                        }
                    case e_interfaceType.bluetoothSocket:
                        {
                            break;
                        }
                    case e_interfaceType.bluetoothLowPower:
                        {
                            break;
                        }
                    case e_interfaceType.ethernetSocket:
                        {
                            break;
                        }
                }
            }
        }

        // just excapsulate the read timeout accesor
        public e_operationStatus SetReadTimeout(int timeout)
        {
            try
            {
                ReadTimeout = timeout;
            }
            catch(Exception e)
            {
                // Only InvalidOperationException closes the port. Any other exception leaves the
                // port open but is not reported as success.
                if(e is InvalidOperationException)
                {
                    Close();
                    this.portCloseReason = e_portCloseReason.ioException;
                    return e_operationStatus.ioException;
                }
                return e_operationStatus.otherReadException;
            }
            return e_operationStatus.success;
        }

        /// <summary>
        /// Returns true for every task value without looking at the interface state or at
        /// taskUsingInterface.
        /// </summary>
        public bool GetAccess(e_tasksUsingInterface task)
        {
            return true;
        }

        // just encapsulate the interface accesor
        public void SetStateOperating()
        {
            // Sets the state without touching sp, so IsOpen and IsOperating become true even if
            // the port was never opened.
            this.interfaceState = e_intefaceStates.operating;
        }

        /*****  communication interface methods  *****/

        public bool SearchForInterface(ref bool taskRunning)
        {
            // While linkStatus is searchingForPeer, the send and read methods do not count
            // timeouts, so a silent port cannot be closed by the counter during the scan. A single
            // successful read sets linkStatus to up, however, and from then on later timeouts in
            // the same scan are counted.
            this.linkStatus = e_linkStatus.searchingForPeer;
            this.ComPortsList.Clear();
            // Ports are scanned only while goodPort is "None". Close sets it back to "None", so a
            // closed link triggers a fresh scan. With goodPort already set, this returns true
            // without probing and keeps the interface state.
            if (this.goodPort == "None")
            {
                this.interfaceState = e_intefaceStates.searching;
                this.ComPortsList = this.getComPorts(AVAILABLE_PORTS);
                this.CheckComPorts(ComPortsList, ref goodPort, ref taskRunning);
            }
            // Succeeds on a goodPort left from an earlier scan as well as on a fresh one;
            // linkStatus becomes up in both cases.
            if ((goodPort != null) && (this.goodPort != "None"))
            {
                this.linkStatus = e_linkStatus.up;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Configures and opens sp for a serial name and sets the state to opened; every other
        /// interface type returns false. The timeout counter is reset before anything else, even
        /// when opening then fails.
        /// </summary>
        private bool Open(string interfaceName, e_interfaceType type)
        {
            subsequentTimeoutsCount = 0;

            switch (type)
            {
                case e_interfaceType.serialPort:

                    if (!sp.IsOpen)
                    {
                        try
                        {
                            // Frame settings are fixed at 115200 baud, 8 data bits, no parity and
                            // 1 stop bit, with 500 ms read and write timeouts; an invalid name
                            // such as an empty string throws here and ends in the generic catch,
                            // which returns false.
                            sp.PortName = interfaceName;
                            sp.BaudRate = 115200;
                            sp.DataBits = 8;
                            sp.Parity = Parity.None;
                            sp.StopBits = StopBits.One;
                            sp.ReadTimeout = 500;
                            sp.WriteTimeout = 500;

                            Thread.Sleep(100);

                            sp.Open();

                            openPort = interfaceName;

                            CommonFunctions.DebugPrint(openPort + " opened successfully");
                            this.interfaceState = CommunicationInterface.e_intefaceStates.opened;

                            return true;
                        }
                        catch (Exception e)
                        {
                            if (e is InvalidOperationException)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.ioException;
                                CommonFunctions.DebugPrint("USB kabelis istrauktas");
                                return false;
                            }
                            else
                                Console.Write("Error opening " + interfaceName + ": " + e.Message);
                            return false;
                        }
                    }
                    else
                    {
                        // When sp is already open on another name, it is closed and false is
                        // returned without opening the requested port, so a second call with that
                        // name opens it fresh.
                        if(interfaceName != sp.PortName)
                        {
                            sp.Close();
                            return false;
                        }
                        Console.Write(interfaceName + " already opened" + Environment.NewLine);
                        return true;
                    }

                case e_interfaceType.bluetoothSocket:
                    {
                        return false;
                    }
                case e_interfaceType.bluetoothLowPower:
                    {
                        return false;
                    }
                case e_interfaceType.ethernetSocket:
                    {
                        return false;
                    }
            }
            return false;
        }

        public bool Close()
        {
            // Acts only when IsOpen is true; it then closes sp if needed and clears goodPort, the
            // state, the timeout counter and the link status. On a close exception it returns
            // false and leaves all of these as they were.
            if (IsOpen)
            {
                try
                {
                    switch (this.interfaceType)
                    {
                        case e_interfaceType.serialPort:
                            {
                                if (sp.IsOpen)
                                {
                                    sp.Close();
                                }
                                // Brings the read timeout back to Open's 500 ms, so the 1000 ms
                                // set by CheckComPorts after a successful probe does not carry
                                // over to the next port.
                                sp.ReadTimeout = 500;
                                break;
                            }
                        case e_interfaceType.bluetoothSocket:
                            {
                                break;
                            }
                        case e_interfaceType.bluetoothLowPower:
                            {
                                break;
                            }
                        case e_interfaceType.ethernetSocket:
                            {
                                break;
                            }
                    }
                }
                catch (Exception e)
                {
                    // Only the invalid-operation case records a close reason; the other exceptions
                    // are just logged. Both return false with the state still marked open.
                    if (e is InvalidOperationException)
                    {
                        this.portCloseReason = e_portCloseReason.ioException;
                    }
                    else
                    {
                        CalvaRo.CommonFunctions.DebugPrint("Error closing " + openPort + ": " + e.Message);
                    }

                    return false;
                }

                CalvaRo.CommonFunctions.DebugPrint(openPort + " closed successfully");
                // Clearing goodPort here is what lets the next SearchForInterface call rescan the
                // ports.
                this.goodPort = "None";
                this.interfaceState = e_intefaceStates.closed;
                subsequentTimeoutsCount = 0;
                
                this.linkStatus = e_linkStatus.down;

                return true;
            }
            else
            {
                CalvaRo.CommonFunctions.DebugPrint(openPort + " is not open");
                return false;
            }
        }

        public bool StartSession(e_tasksUsingInterface task)
        {
            // Keeps the later of the current and requested task, so a bootloaderTask request is
            // not overwritten by a later communicationTask request; EndSession leaves the value
            // unchanged.
            if(task > this.taskUsingInterface)
            {
                this.taskUsingInterface = task;
            }

            return true;
        }

        public bool EndSession()
        {
            return true;
        }

        public bool WaitForQueue()
        {
            return true;
        }

        public bool OutOffQueue()
        {
            return true;
        }

        public e_operationStatus DiscardOutBuffer()
        {
            // Clears unsent bytes so that an earlier frame cannot run into the next probe request;
            // non-serial types return notImplemented.
            switch (this.interfaceType)
            {
                case e_interfaceType.serialPort:
                    {
                        try
                        {
                            sp.DiscardOutBuffer();
                        }
                        catch (Exception e)
                        {
                            // A pulled cable shows up as InvalidOperationException and closes the
                            // interface. Any other exception is swallowed, and the method still
                            // returns success.
                            if (e is InvalidOperationException)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.ioException;
                                CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                                return e_operationStatus.ioException;
                            }
                        }
                        break;
                    }
                case e_interfaceType.bluetoothSocket:
                    {
                        return e_operationStatus.notImplemented;
                        
                    }
                case e_interfaceType.bluetoothLowPower:
                    {
                        return e_operationStatus.notImplemented;
                        
                    }
                case e_interfaceType.ethernetSocket:
                    {
                        return e_operationStatus.notImplemented;
                    }
                default:
                    {
                        return e_operationStatus.notImplemented;
                    }
            }

            return e_operationStatus.success;
        }

        public e_operationStatus DiscardInBuffer()
        {
            switch (this.interfaceType)
            {
                case e_interfaceType.serialPort:
                    {
                        try
                        {
                            sp.DiscardInBuffer();
                        }
                        catch (Exception e)
                        {
                            if (e is InvalidOperationException)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.ioException;
                                CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                                return e_operationStatus.ioException;
                            }
                        }
                        break;
                    }
                case e_interfaceType.bluetoothSocket:
                    {
                        return e_operationStatus.notImplemented;
                    }
                case e_interfaceType.bluetoothLowPower:
                    {
                        return e_operationStatus.notImplemented;

                    }
                case e_interfaceType.ethernetSocket:
                    {
                        return e_operationStatus.notImplemented;
                    }
                default:
                    {
                        return e_operationStatus.notImplemented;
                    }
            }

            return e_operationStatus.success;
        }


        /// <summary>
        /// Writes the first count bytes of buffer to sp; on a closed interface it returns
        /// portClosed without writing anything.
        /// </summary>
        public e_operationStatus SendData(byte[] buffer, int count)
        {
            if (IsOpen)           //Checks port 
            {
                try
                {
                    switch (this.interfaceType)
                    {
                        case e_interfaceType.serialPort:
                            {
                                this.sp.Write(buffer, 0, count);
                                break;
                            }
                        case e_interfaceType.bluetoothSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        case e_interfaceType.bluetoothLowPower:
                            {
                                return e_operationStatus.notImplemented;

                            }
                        case e_interfaceType.ethernetSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        default:
                            {
                                return e_operationStatus.notImplemented;
                            }
                    }
                }
                catch (Exception e)     //Checks exceptions
                {
                    // A write timeout is counted like a read timeout, but unlike the read paths
                    // this branch does not discard the input buffer.
                    if (e is TimeoutException)
                    {
                        if (this.linkStatus != e_linkStatus.searchingForPeer)
                        {
                            this.subsequentTimeoutsCount++;
                            // Suppose MAX_ALLOWED_SUBSEQUENT_TIMEOUT were N. Timeouts 1 to N
                            // return timeout, and timeout N+1 closes the port and returns
                            // timeoutsCountReached; the link is marked lost once, when the count
                            // equals LINK_LOST_SUBSEQUENT_TIMEOUT.
                            if (this.subsequentTimeoutsCount > CommonConstants.MAX_ALLOWED_SUBSEQUENT_TIMEOUT)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.timeoutCountsReached;
                                return e_operationStatus.timeoutsCountReached;
                            }
                            else if (this.subsequentTimeoutsCount == CommonConstants.LINK_LOST_SUBSEQUENT_TIMEOUT)
                            {
                                this.linkStatus = e_linkStatus.lost;
                            }
                        }

                        CalvaRo.CommonFunctions.DebugPrint("send" + e.Message + subsequentTimeoutsCount.ToString());
                        return e_operationStatus.timeout;
                    }
                    else if (e is InvalidOperationException)
                    {
                        // Close runs before the reason is written, so ioException stays as the
                        // recorded reason even if Close itself fails.
                        Close();
                        CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                        this.portCloseReason = e_portCloseReason.ioException;
                        return e_operationStatus.ioException;
                    }
                    else
                    {
                        CalvaRo.CommonFunctions.DebugPrint("not timeout exception" + e.Message);
                        return e_operationStatus.otherReadException;
                    }

                }
                // A successful write does not reset the timeout counter or bring the link up; only
                // a successful read does that.
                return e_operationStatus.success;
            }
            else
            {
                return e_operationStatus.portClosed;
            }
        }

        /// <summary>
        /// Reads byteCnt bytes one at a time into buffer, which must hold at least byteCnt entries.
        /// If a timeout happens partway, the bytes read so far stay in buffer and the call still
        /// returns timeout.
        /// </summary>
        public e_operationStatus ReceiveData(ref byte[] buffer, int byteCnt)
        {
            if (IsOpen)
            {
                try
                {
                    switch(this.interfaceType)
                    {
                        case e_interfaceType.serialPort:
                            {
                                // Each ReadByte call waits up to ReadTimeout, so a frame of
                                // byteCnt bytes can take up to byteCnt times that long when bytes
                                // arrive slowly.
                                for(int i = 0; i < byteCnt; i++)
                                {
                                    buffer[i] = (byte)sp.ReadByte();
                                }
                                break;
                            }
                        case e_interfaceType.bluetoothSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        case e_interfaceType.bluetoothLowPower:
                            {
                                return e_operationStatus.notImplemented;

                            }
                        case e_interfaceType.ethernetSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        default:
                            {
                                return e_operationStatus.notImplemented;
                            }
                    }
                    // A complete frame proves the peer is alive, so the counter is cleared and a
                    // lost link goes back to up.
                    subsequentTimeoutsCount = 0;
                    this.linkStatus = e_linkStatus.up;
                    return e_operationStatus.success;
                }
                catch (Exception e)
                {
                    if (e is TimeoutException)
                    {
                        if (this.linkStatus != e_linkStatus.searchingForPeer)
                        {
                            this.subsequentTimeoutsCount++;
                            if (this.subsequentTimeoutsCount > CommonConstants.MAX_ALLOWED_SUBSEQUENT_TIMEOUT)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.timeoutCountsReached;
                                return e_operationStatus.timeoutsCountReached;
                            }
                            else if (this.subsequentTimeoutsCount == CommonConstants.LINK_LOST_SUBSEQUENT_TIMEOUT)
                            {
                                this.linkStatus = e_linkStatus.lost;
                            }
                            // Drops any partial frame left in the input buffer so that the next
                            // read starts on fresh bytes; this is skipped during a scan.
                            this.DiscardInBuffer();
                        }
                        
                        CalvaRo.CommonFunctions.DebugPrint(e.Message + subsequentTimeoutsCount.ToString());
                        return e_operationStatus.timeout;
                    }
                    else if (e is InvalidOperationException)
                    {
                        Close();
                        CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                        this.portCloseReason = e_portCloseReason.ioException;
                        return e_operationStatus.ioException;
                    }
                    else
                    {
                        CalvaRo.CommonFunctions.DebugPrint("not timeout exception" + e.Message);
                        return e_operationStatus.otherReadException;
                    }
                }
            }
            else
            {
                return e_operationStatus.portClosed;
            }

        }

        /// <summary>
        /// Single-byte read with the same status, counter and link rules as ReceiveData; the probe
        /// helpers build their frames from calls to it.
        /// </summary>
        public e_operationStatus ReadByte(ref byte rxByte)
        {
            if (IsOpen)
            {
                try
                {
                    switch (this.interfaceType)
                    {
                        case e_interfaceType.serialPort:
                            {
                                rxByte = (byte)sp.ReadByte();
                                break;
                            }
                        case e_interfaceType.bluetoothSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        case e_interfaceType.bluetoothLowPower:
                            {
                                return e_operationStatus.notImplemented;

                            }
                        case e_interfaceType.ethernetSocket:
                            {
                                return e_operationStatus.notImplemented;
                            }
                        default:
                            {
                                return e_operationStatus.notImplemented;
                            }
                    }
                    // One good byte is enough to clear the timeout run and set the link up, and
                    // this is also how a scan leaves searchingForPeer.
                    subsequentTimeoutsCount = 0;
                    this.linkStatus = e_linkStatus.up;
                    return e_operationStatus.success;
                }
                catch (Exception e)
                {
                    if (e is TimeoutException)
                    {
                        if (this.linkStatus != e_linkStatus.searchingForPeer)
                        {
                            this.subsequentTimeoutsCount++;
                            // Same counting rule as ReceiveData. ProbeGetResponse and
                            // GetResponseSkippingZero call this once per byte, so one silent frame
                            // adds only one timeout, because they stop at the first one.
                            if (this.subsequentTimeoutsCount > CommonConstants.MAX_ALLOWED_SUBSEQUENT_TIMEOUT)
                            {
                                Close();
                                this.portCloseReason = e_portCloseReason.timeoutCountsReached;
                                return e_operationStatus.timeoutsCountReached;
                            }
                            else if (this.subsequentTimeoutsCount == CommonConstants.LINK_LOST_SUBSEQUENT_TIMEOUT)
                            {
                                this.linkStatus = e_linkStatus.lost;
                            }
                            this.DiscardInBuffer();
                        }

                        CalvaRo.CommonFunctions.DebugPrint(e.Message + subsequentTimeoutsCount.ToString());
                        return e_operationStatus.timeout;
                    }
                    else if (e is InvalidOperationException)
                    {
                        Close();
                        CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                        this.portCloseReason = e_portCloseReason.ioException;
                        return e_operationStatus.ioException;
                    }
                    else
                    {
                        CalvaRo.CommonFunctions.DebugPrint("not timeout exception" + e.Message);
                        return e_operationStatus.otherReadException;
                    }
                }
            }
            else
            {
                return e_operationStatus.portClosed;
            }

        }

        /// <summary>
        /// comNum only sizes arrays that are replaced straight away, so the list length comes from
        /// the ports actually found.
        /// </summary>
        private List<Tuple<string, byte>> getComPorts(byte comNum)
        {
            string[] allBluetoothNames = new string[comNum];
            string[] goodBluetoothNames = new string[comNum];

            string[] allPortNames = SerialPort.GetPortNames();
            allBluetoothNames = CommunicationInterface.GetAllBluetoothSerialPorts();

            goodBluetoothNames = CommunicationInterface.GetGoodBluetoothSerialPorts();

            // Except removes every name listed as a Bluetooth port and also drops duplicate names,
            // leaving the wired ports once each.
            string[] usbPortNames = allPortNames.Except(allBluetoothNames).ToArray();

            List<Tuple<string, byte>> foundPorts = new List<Tuple<string, byte>>();
            foreach (var port in usbPortNames)
            {
                // Item2 is the number of probe attempts for the port, not a baud rate. USB ports
                // get PORT_REQUEST_NUM attempts; Bluetooth ports get BT_PORT_REQUEST_NUM below.
                foundPorts.Add(new Tuple<string, byte>(port, CommonConstants.PORT_REQUEST_NUM));
            }

            // The Bluetooth ports come after the wired ports, so a device on a wired port is found
            // first; the filtered list can hold an empty name, which then fails in Open.
            foreach (var port in goodBluetoothNames)
            {
                foundPorts.Add(new Tuple<string, byte>(port, CommonConstants.BT_PORT_REQUEST_NUM));
            }

            return foundPorts;
        }

        /// <summary>
        /// For each port in order: open it, then alternate Modbus and ZALVATIA probes for the
        /// port's attempt count, and close it if none answers. The first answer leaves the port
        /// open and returns true. A port with 3 attempts gets at most 3 Modbus and 3 ZALVATIA
        /// probes, interleaved.
        /// </summary>
        private bool CheckComPorts(List<Tuple<string, byte>> portNames, ref string availablePort, ref bool taskRunning)
        {
            // try all available ports, set available port value to goodPort if available
            foreach (var portAndAttempts in portNames)
            {
                // taskRunning is passed by ref, so a change the caller makes to its variable is
                // seen at the next check and stops the scan before the next port or probe.
                if (taskRunning == false)
                    break;
                // A null entry ends the whole scan with false and skips any ports after it.
                if (portAndAttempts == null)
                    return false;
                // if attempts to read from a bootloader are 0, set it to 1 (bootloader doesn't have timeout)
                byte attempts = portAndAttempts.Item2;
                if (attempts < 1)
                    attempts = 1;
                // try to open the port and check if there is a BMS
                if (Open(portAndAttempts.Item1.ToString(), e_interfaceType.serialPort))
                {
                    // byte counter and byte attempts keep the loop within 0 to 255 rounds.
                    for (byte i = 0; i < attempts; i++)
                    {
                        //if in app then do Modbus
                        if (taskRunning == true && ModbusProbe() == true)
                        {
                            // Called from SearchForInterface, availablePort aliases goodPort, so
                            // both assignments write the same field.
                            availablePort = portAndAttempts.Item1;
                            goodPort = this.openPort;
                            
                            try
                            {
                                ReadTimeout = 1000;
                            }
                            catch (Exception e)
                            {
                                if(e is InvalidOperationException)
                                {
                                    CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                                    // The break leaves the attempt loop and falls through to the
                                    // Close below; when that close succeeds, goodPort goes back to
                                    // "None" before the next port is tried.
                                    break;
                                }
                            }

                            // Modbus answered, so the device runs its application. The ZALVATIA branch
                            // below ends in inBootloader instead.
                            this.interfaceState = e_intefaceStates.operating;
                            
                            return true;
                        }
                        if (taskRunning == false)
                            break;
                        // try to talk ZALVATIA if in app failed
                        string volts = null;
                        // A ZALVATIA reply from the boot slave address means the device is in its
                        // bootloader; volts receives the status text, which is only logged.
                        if (ZalvatiaProbe(CommonConstants.BOOT_SLAVE_ADDR, ref volts) == true)
                        {
                            goodPort = this.openPort;

                            // Posted asynchronously, so the labels change later on the UI thread,
                            // while the scan thread goes on without waiting.
                            this.mainWindowDispatcher.BeginInvoke(new Action(() => { this.lblComStatus.Content = "Connected to BMS on " + goodPort; }));
                            this.mainWindowDispatcher.BeginInvoke(new Action(() => { this.lblOnlineStatus.Content = "In bootloader"; }));
                            
                            try
                            {
                                ReadTimeout = 1000;
                            }
                            catch (Exception e)
                            {
                                if (e is InvalidOperationException)
                                {
                                    CalvaRo.CommonFunctions.DebugPrint("USB kabelis istrauktas");
                                    break;
                                }
                            }

                            this.interfaceState = e_intefaceStates.inBootloader;
                            return true;
                        }

                    }

                    // Reached when every attempt failed or the timeout set failed; the port is
                    // released so that the next Open can use sp for another name.
                    Close();
                }

            }

            return false;
        }

        /// <summary>
        /// Returns true only when an open interface answers a Modbus read of two holding registers
        /// with a reply that modbus.CheckResponse accepts; any buffer, send or read failure returns
        /// false.
        /// </summary>
        public bool ModbusProbe()
        {
            if (IsOpen)
            {
                // Both buffers are cleared before sending, so stale bytes from an earlier probe or
                // from another protocol cannot be read as this reply.
                if (DiscardOutBuffer() == e_operationStatus.ioException || DiscardInBuffer() == e_operationStatus.ioException)
                {
                    return false;
                }

                //read 2 holding registers from address 0
                byte[] txBuffer = new byte[] { CommonConstants.MODBUS_SLAVE_ADDR, 0x03, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00 };
                // Bytes 6 and 7 of the frame are filled from GetCRC. The 9-byte reply buffer fits
                // the standard answer for two registers: address, function, byte count 4, four
                // data bytes and two CRC bytes.
                byte[] crc = new byte[2];
                modbus.GetCRC(txBuffer, ref crc);
                txBuffer[6] = crc[0];
                txBuffer[7] = crc[1];
                byte[] rxBuffer = new byte[9];

                try
                {
                    // Flashes the Tx box bright and then dark green; the 30 ms sleep blocks the
                    // calling thread, not the UI.
                    this.tBoxTx.Dispatcher.BeginInvoke(new Action(() => { this.tBoxTx.Background = Brushes.LimeGreen; }));
                    System.Threading.Thread.Sleep(30);
                    this.tBoxTx.Dispatcher.BeginInvoke(new Action(() => { this.tBoxTx.Background = Brushes.DarkGreen; }));

                    // Only an I/O failure stops the probe here; a send timeout still goes on to
                    // try reading a reply.
                    if (SendData(txBuffer, txBuffer.Length) == e_operationStatus.ioException)
                    {
                        return false;
                    }

                    // ProbeGetResponse may shrink rxBuffer to 6 bytes, and CheckResponse then
                    // checks that shorter frame.
                    if (ProbeGetResponse(ref rxBuffer) == false)
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    CalvaRo.CommonFunctions.DebugPrint("Error in read event: " + e.Message);

                    return false;
                }

                // Any failure from CheckResponse is logged as a CRC error, whatever the actual
                // cause.
                if (modbus.CheckResponse(rxBuffer) == true)
                {

                    this.tBoxRx.Dispatcher.BeginInvoke(new Action(() => { this.tBoxRx.Background = Brushes.LimeGreen; }));
                    System.Threading.Thread.Sleep(30);
                    this.tBoxRx.Dispatcher.BeginInvoke(new Action(() => { this.tBoxRx.Background = Brushes.DarkGreen; }));

                    CalvaRo.CommonFunctions.DebugPrint("Read successful");
                    return true;
                }
                else
                {
                    CalvaRo.CommonFunctions.DebugPrint("CRC error");
                    return false;
                }
            }
            else
            {
                CalvaRo.CommonFunctions.DebugPrint("Serial port not open");
                return false;
            }

        }

        /// <summary>
        /// Sends a ZALVATIA request to slaveAddr and expects first an ACK of ACK_LENGTH bytes and
        /// then a status frame of STATUS_LENGTH bytes. It returns true, with the status text in
        /// status, only if both pass the CRC check.
        /// </summary>
        public bool ZalvatiaProbe(int slaveAddr, ref string status)
        {
            byte[] txBuffer = new byte[CommonConstants.MAX_FIRMWARE_PACKET];
            byte[] rxBuffer = new byte[CommonConstants.ACK_LENGTH];
            int cmdIdHigh = 0;
            int txLength = 0;
            int startFlag = 1;
            int endFlag = 1;

            if (IsOpen)
            {
                //make ZALVATIA command
                zalvatiaProtocol.AddDataLinkHeader(5, CommonConstants.PC_ADDRESS, slaveAddr, ref txBuffer, ref txLength);
                // The data-link header, the transport header and the CRC are appended in that
                // order, each extending txBuffer through the shared txLength.
                zalvatiaProtocol.AddTransportHeader(5, cmdIdHigh, startFlag, endFlag, ref txBuffer, ref txLength);
                zalvatiaProtocol.AddCRC(ref txBuffer, ref txLength);

                if (DiscardOutBuffer() == e_operationStatus.ioException || DiscardInBuffer() == e_operationStatus.ioException)
                {
                    return false;
                }

                try
                {
                    // The whole txBuffer array, MAX_FIRMWARE_PACKET bytes long, is passed to
                    // SendData.
                    if(SendData(txBuffer, txBuffer.Length) == e_operationStatus.ioException)
                    {
                        return false;
                    }

                    if(GetResponseSkippingZero(ref rxBuffer) == false)
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    CalvaRo.CommonFunctions.DebugPrint("Error in write event: " + e.Message);

                    return false;
                }

                // The ACK is accepted only if its CRC is valid, its link-info prefix matches
                // ACK_LSB_NIBBLE and its source ID equals the address that was asked, so a reply
                // from another slave counts as a failure.
                if (zalvatiaProtocol.CheckResponseCRC(rxBuffer) == true && zalvatiaProtocol.getLinkInfoPrefix(rxBuffer) == CommonConstants.ACK_LSB_NIBBLE && zalvatiaProtocol.getLinkSourceID(rxBuffer) == (byte)slaveAddr)
                {
                    CalvaRo.CommonFunctions.DebugPrint("Write successful");
                    //if ACKed then get rest of status
                    Array.Resize<byte>(ref rxBuffer, CommonConstants.STATUS_LENGTH);
                    // After the resize, GetResponseSkippingZero reads a fresh STATUS_LENGTH bytes
                    // from index 0 over the ACK bytes, so the CRC check below covers only the
                    // status frame.
                    try
                    {
                        if(GetResponseSkippingZero(ref rxBuffer) == false)
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        CalvaRo.CommonFunctions.DebugPrint("Error in read event: " + e.Message);

                        return false;
                    }

                    if (zalvatiaProtocol.CheckResponseCRC(rxBuffer) == true)
                    {
                        // status is written only on this path; every false return leaves the
                        // caller's string as it was.
                        status = zalvatiaProtocol.getStatusString(rxBuffer);
                        CalvaRo.CommonFunctions.DebugPrint(status);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    CalvaRo.CommonFunctions.DebugPrint("CRC error or got NACK");
                    return false;
                }
            }
            else
            {
                CalvaRo.CommonFunctions.DebugPrint("Serial port not open");
                return false;
            }
        }

        /// <summary>
        /// Fills response one byte at a time and returns false at the first portClosed, timeout,
        /// ioException or timeoutsCountReached. The caller gets true only when every byte arrived.
        /// </summary>
        private bool ProbeGetResponse(ref byte[] response)
        {
            e_operationStatus status = e_operationStatus.notSet;

            for (int i = 0; i < response.Length; i++)
            {
                status = this.ReadByte(ref response[i]);

                switch (status)
                {
                    case e_operationStatus.portClosed:
                        return false;
                    case e_operationStatus.success:
                        break;
                    case e_operationStatus.timeout:
                        return false;
                    case e_operationStatus.ioException:
                        return false;
                    case e_operationStatus.timeoutsCountReached:
                        return false;
                    default:
                        break;
                }
                // Checked right after the second byte: with a 9-byte buffer and response[1] equal
                // to 0, the array becomes 6 long, so only indices 2 to 5 are read and a 6-byte
                // frame returns true.
                if (response[1] == 0 && i == 1)
                {
                    Array.Resize<byte>(ref response, 6); //if ZALVATIA returned error then the status length is only 6 bytes (2 add addr, 2 for cmdId + ACK, 2 for CRC)
                }
            }

            return true;

        }

        /// <summary>
        /// Reads response.Length bytes but drops one leading 0x00. If the first byte is 0, the next
        /// byte overwrites index 0, so a buffer of 4 receiving 00 A1 B2 C3 D4 ends as A1 B2 C3 D4
        /// after five reads. Only that first byte is checked, so a second zero is kept.
        /// </summary>
        private bool GetResponseSkippingZero(ref byte[] response)
        {
            e_operationStatus status = e_operationStatus.notSet;
            try
            {
                int i = 0;
                status = this.ReadByte(ref response[0]);


                switch (status)
                {
                    case e_operationStatus.portClosed:
                        return false;
                    case e_operationStatus.success:
                        break;
                    case e_operationStatus.timeout:
                        return false;
                    case e_operationStatus.ioException:
                        return false;
                    case e_operationStatus.timeoutsCountReached:
                        return false;
                    default:
                        break;
                }

                // A nonzero first byte is kept as part of the frame, so the loop goes on at index
                // 1 and exactly response.Length bytes are read.
                if (response[0] != 0x00)
                {
                    i = 1;
                }

                while (i < response.Length)
                {
                    status = this.ReadByte(ref response[i]);

                    switch (status)
                    {
                        case e_operationStatus.portClosed:
                            return false;
                        case e_operationStatus.success:
                            break;
                        case e_operationStatus.timeout:
                            return false;
                        case e_operationStatus.ioException:
                            return false;
                        case e_operationStatus.timeoutsCountReached:
                            return false;
                        default:
                            break;
                    }
                    i++;
                }

                return true;
            }
            catch (Exception e)
            {
                // Any exception from the reads ends in false, so a caller cannot tell it apart
                // from a timeout.
                return false;
            }
        }

        /// <summary>
        /// Uses WMI to list the COM names of Bluetooth-enumerated serial devices that have a
        /// nonzero remote address; these are the only Bluetooth ports the scan probes.
        /// </summary>
        public static string[] GetGoodBluetoothSerialPorts()
        {
            Regex regex = new Regex(@"(COM\d+)");

            var comList = new List<string>();

            using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            using (ManagementObjectCollection devices = search.Get())
            {
                foreach (var device in devices)
                {
                    string caption = device["Name"] as string;
                    string classGuid = device["ClassGuid"] as string;
                    string deviceId = device["DeviceID"] as string;

                    if (classGuid != null && deviceId != null)
                    {
                        // Only devices whose ClassGuid equals this exact string, compared
                        // case-sensitively, go on to the address check.
                        if (string.Equals(classGuid, "{4d36e978-e325-11ce-bfc1-08002be10318}", StringComparison.InvariantCulture))
                        {
                            string remoteBtAddr = null;
                            string[] deviceIdParts = deviceId.Split('&');
                            // The DeviceID must contain BTHENUM and split on '&' into at least
                            // five parts, because the address is taken from the fifth part.
                            if (deviceIdParts.Length > 4 && deviceId.Contains("BTHENUM"))
                            {
                                string address = deviceIdParts[4].Split('_')[0];       // RSSI separator ?
                                System.Text.RegularExpressions.Match match = regex.Match(caption);
                                string comPort = "";
                                if (match.Success)
                                {
                                    comPort = match.Groups[1].ToString();
                                }

                                // The text before the first '_' in the fifth part is parsed as
                                // hex, so a part such as ABC_1 gives 0xABC and is kept, and an
                                // all-zero value is skipped. Text that is not hex makes Convert
                                // throw, and nothing up to SearchForInterface catches it.
                                if (Convert.ToUInt64(address, 16) > 0)      // Address 0x000000000000 is special
                                {
                                    string bluetoothName = GetBluetoothRegistryName(address);
                                    // comPort stays empty when the Name has no COM number, and
                                    // that empty entry is still added.
                                    comList.Add(comPort);
                                }
                            }
                        }
                    }
                }
            }


            return comList.ToArray();
        }

        /// <summary>
        /// Reads the Name value, stored as bytes, from the key for this address under the Bluetooth
        /// device registry path and decodes it as ASCII; a missing key or value gives an empty
        /// string.
        /// </summary>
        private static string GetBluetoothRegistryName(string address)
        {
            RegistryKey regKeyDevices;

            String retval = "";

            // Open the key where all the BT devices are stored.
            String regPathForDevices = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
            String regFullPathofTheDevice = string.Format(@"{0}\{1}", regPathForDevices, address);

            using (regKeyDevices = Registry.LocalMachine.OpenSubKey(regFullPathofTheDevice))
            {
                if (regKeyDevices != null)
                {
                    byte[] bluetoothName = regKeyDevices.GetValue("Name") as byte[];
                    if (bluetoothName != null)
                    {
                        retval = System.Text.Encoding.ASCII.GetString(bluetoothName);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Lists the COM names of every BTHENUM device whose Name contains "(COM"; getComPorts
        /// removes these from the full port list to leave the wired ports.
        /// </summary>
        public static string[] GetAllBluetoothSerialPorts()
        {
            List<string> btComPorts = new List<string>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            using (ManagementObjectCollection devices = searcher.Get())
            {
                foreach (ManagementObject obj in devices)
                {
                    if (obj != null)
                    {
                        // A device with no PNPDeviceID value makes ToString throw here, and the
                        // exception leaves this method.
                        if (obj["PNPDeviceID"].ToString().Contains("BTHENUM"))
                        {
                            if (obj["Name"] != null)
                            {
                                if (obj["Name"].ToString().Contains("(COM"))
                                {
                                    // Splitting on both parentheses puts the port name at index 1;
                                    // for example "Serial link (COM5)" gives "Serial link ",
                                    // "COM5" and an empty string, so COM5 is added.
                                    string[] splitted = ((string)obj["Caption"]).Split(new char[] { ')', '(' });
                                    if ((splitted.Count() > 0) )
                                    {
                                        if(splitted[1].Contains("COM"))
                                        btComPorts.Add(splitted[1]);
                                    }
                                }
                            }
                            else
                            {
                                if (obj["Caption"] != null)
                                {
                                    Console.WriteLine("Found BT: {0}", obj["Caption"]);
                                }
                            }
                        }
                    }
                }
            }
            return btComPorts.ToArray();
        }
    }
}
