/*
 * Holds part of the main window's logic: firmware update over the BMS link, the bootloader status
 * label and progress bar, and the image buttons that switch the four main tabs, plus the window's
 * fields. A firmware file is split by getFileInChunks into fixed-size chunks. BootloaderCom then
 * walks a state machine with string-named states: restart request, wait for the bootloader, send
 * each chunk, wait for done. It does this while holding _interfaceLocker, raising needInterface
 * before it waits for the lock, and clearing it and pulsing the lock at the end. Every UI change
 * made by BootloaderCom is queued through the dispatcher: to setInformation for the status text
 * and progress, and to setFirmwareMode for disabling or re-enabling controls. The tab button
 * handlers share MainTabInfo.mainTabIndex, so hover and leave images stay in step with the
 * selected tab.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Data;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Globalization;
using CalvaRo;

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// Static, so every MainWindow instance shares one link. BootloaderCom changes its read
        /// timeout to 2000 ms and then 1000 ms during an update, and leaves it at 1000 ms when the
        /// update ends.
        /// </summary>
        public static CommunicationInterface bmsInterface;
        /// <summary>
        /// BootloaderCom uses this driver to send the restart command that starts an update, to
        /// CommonConstants.MODBUS_SLAVE_ADDR.
        /// </summary>
        modbus modbusDriver;
        /// <summary>
        /// Carries the rest of the update at CommonConstants.BOOT_SLAVE_ADDR: the started, ready
        /// and done responses, the firmware packets, and the status requests sent when an update is
        /// abandoned.
        /// </summary>
        zalvatiaProtocol zalvatiaDriver;
        BluetoothDriver btSp;
        EnerBus ener;

        #region Constants
        const int REGS_TO_READ = 100;
        const int TAB_REG_LENGTH = 100;
        const int REGS_TO_WRITE = 100;
        const int COM_BAUDRATE = 115200;
        /// <summary>
        /// Together with MAX_CHUNK_COUNT this gives 128 × 1024 = 131072 bytes, the largest file
        /// getFileInChunks accepts when it is given these two values.
        /// </summary>
        const int MAX_CHUNK_SIZE = 128;
        const int MAX_CHUNK_COUNT = 1024;
        /// <summary>
        /// BootloaderCom gives up once this many restart commands have failed in a row; a
        /// successful restart resets the count to zero.
        /// </summary>
        const int MAX_BOOTLOADER_REQUESTS = 5;
        /// <summary>
        /// BootloaderCom counts unanswered data packets in a row and quits when the count passes
        /// this value, so on the 11th miss; any answered packet resets the count.
        /// </summary>
        const int MAX_DATA_LOST_PACKETS = 10;
        const int BMS_RESTART_TIMEOUT = 32000;
        const int BMS_DONE_TIMEOUT = 32000;
        const int BMS_DATA_TIMEOUT = 32000;
        const int MAX_EVENTS_NUM = 49;
        const int MAX_EVENTS_WINDOW = 17;
        const UInt16 SETTNGS_TAB_BASE = 300;
        const UInt16 PACKET_COUNT_TILL_BAD = 4;
        const UInt16 PACKET_COUNT_TILL_NEW = 8;
        const UInt16 MAX_CELL_NUM = 16;
        const UInt16 MIN_CELL_NUM = 4;


        const byte settRegistersCnt = 50;

        // *** Warnings *** (Start)
        bool portModeWarned;
        bool singlePortSwitchTypeWarned;
        bool loadSwitchTypeWarned;
        bool loadWakeupWarned;
        bool loadPrechargeWarned;
        bool loadPrechargeDurationWarned;
        bool chargerTypesWarned;
        bool chargerSwitchTypeWarned;
        bool chargerDetectPinWarned;
        bool displayDistanceUnitWarned;
        bool displaySpeedSensorInputWarned;
        bool displayBroadcastWarned;
        bool displayProtocolWarned;
        bool temperatureSensorTypeWarned;
        // *** Warnings *** (End)
        #endregion Constants

        bool currentSettingsChecked;

        /// <summary>
        /// BootloaderCom runs its loop only while this is false, and sets it on the
        /// BOOTLOADER_FINISHED pass to end the loop after a successful update.
        /// </summary>
        bool bootloaderFinished;

        /// <summary>
        /// Receives the reply to zalvatiaDriver.SendStatusReq, which BootloaderCom sends each time
        /// it abandons an update.
        /// </summary>
        string statusString;

        /// <summary>
        /// Its mainTabIndex holds the selected main tab: 0 LIVEDATA, 1 EVENTS, 2 RECORDS, 3
        /// SETTINGS. MAINBUTTONS_Pressed writes it and MAINBUTTONS_MouseLeave reads it.
        /// </summary>
        tabData MainTabInfo;

        /// <summary>
        /// Handed to leaveHighlighted together with the name of the pressed tab button.
        /// </summary>
        string[] AllButtons;

        bool settingsChanged;

        double activeTextBoxValue;

        int activeComboBoxValue;

        Dictionary<string, int> settingsComboboxes;

        string oldPeripheralsComboBoxValue;

        static BMS_IO regLoad_IO;

        static BMS_IO regCharger_IO;

        string writeStatus;

        bool ask;

        Microsoft.Win32.OpenFileDialog openFirmwareDialog;

        double pValue;

        double pHeight;

        QuattroDictionary SettingsFields;

        TripleDictionary ZeroSettingsFields;

        // Split file to chunks.
        // fileName:chunks - all file chunks
        // maxChunkSize:128
        // maxChunkCount:1024
        // realCount is count of chunks
        byte[][] getFileInChunks(string fileName, int maxChunkSize, int maxChunkCount, ref int realCount, ref int lastChunkSize)
        {
            // i and j live outside the loops because their values after the breaks give realCount
            // and lastChunkSize.
            int i = 0, j = 0;

            // define list with constants 128 X 1024
            byte[][] Chunks = new byte[maxChunkCount][];
            // Every chunk is allocated up front at full size. The returned array therefore always
            // has maxChunkCount entries of maxChunkSize bytes. Only the first realCount hold file
            // data, and the bytes after the file's end stay zero.
            for (int k = 0; k < Chunks.Length; k++)
            {
                Chunks[k] = new byte[maxChunkSize];
            }

            // Any failure shows its message in a box, and the method still returns Chunks. Such
            // failures include a missing file, an oversized file or a read error. realCount and
            // lastChunkSize are assigned only after reading ends, so on failure both keep the
            // values the caller passed in.
            try
            {
                // The file is opened with FileMode.Open, so a missing file throws and is reported
                // by the catch below instead of being created. Read access is enough, so a
                // read-only file opens too.
                using (BinaryReader stream = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    // A file that does not fit in the chunks is refused; the catch below shows why.
                    if (stream.BaseStream.Length > (long)maxChunkSize * maxChunkCount)
                        throw new IOException("The file is larger than " + (maxChunkSize * maxChunkCount) + " bytes");

                    // read position to the beginning of the file
                    stream.BaseStream.Position = 0;

                    // Larger files are refused above, so the inner for reaches the end before it
                    // runs out of chunks and the outer while does not repeat.
                    while (stream.BaseStream.Position != stream.BaseStream.Length)
                    {
                        for (i = 0; i < maxChunkCount; i++)
                        {
                            for (j = 0; j < maxChunkSize; j++)
                            {
                                // The end-of-stream check comes straight after each byte, so no
                                // read is attempted past the last byte.
                                Chunks[i][j] = stream.ReadByte();

                                if (stream.BaseStream.Position == stream.BaseStream.Length)
                                {
                                    // For a 300-byte file and 128-byte chunks, chunks 0 and 1 take
                                    // 256 bytes and chunk 2 stops at j = 43. lastChunkSize is then
                                    // 44 and realCount below becomes 3. A 256-byte file ends at
                                    // chunk 1, j = 127, giving 128 and 2.
                                    lastChunkSize = j + 1;
                                    break;
                                }
                            }

                            // The end check is repeated so that the break above also leaves the
                            // chunk loop. j is unchanged by the break, so lastChunkSize gets the
                            // same value again.
                            if (stream.BaseStream.Position == stream.BaseStream.Length)
                            {
                                lastChunkSize = j + 1;
                                break;
                            }
                        }
                    }
                    // i is the index of the chunk holding the last byte, hence i + 1. An empty
                    // file never enters the while loop: realCount becomes 1 and lastChunkSize
                    // keeps the caller's value.
                    realCount = i + 1;

                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return Chunks;
        }

        // Send file to BMS memory to complete the update process.
        void BootloaderCom(byte[][] dataToSend, int lastPackLength)
        {
            // dataToSend is the caller's chunk array and lastPackLength the byte count of its
            // final chunk. The final chunk is shortened in place before it is sent. The method
            // blocks with Thread.Sleep and waits on driver timeouts, and it touches the UI only
            // through the dispatcher.
            bool exitLoop = false;
            int requestCounter = 0;
            // The states run in this order: UPDATE_REQ, WAIT_FOR_RESTART, SEND_DATA,
            // WAIT_FOR_DONE, BOOTLOADER_FINISHED. Any failure sets exitLoop instead of moving on.
            string curState = "UPDATE_REQ";
            // packetCounter is the 0-based index of the chunk being sent. packetLostCounter counts
            // consecutive unanswered sends of it.
            int packetCounter = 0, packetLostCounter = 0;
            bool isAnswer = false;


            /// Switch the UI into update mode
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Mode 1 disables the update, reset and upload buttons and the logging controls
                // until mode 0 is queued on exit or success.
                setFirmwareMode(this, 1);
            }));

            // A 10 ms sleep gives the UI dispatch a moment before the link is taken.
            Thread.Sleep(10);

            // Raised before the lock is taken, and cleared only after the loop ends, just before
            // the pulse.
            needInterface = true;

            // Acquire interface
            lock (_interfaceLocker)
            {
                // Ends on success through bootloaderFinished or on failure through exitLoop. If
                // bootloaderFinished is already true on entry, the body never runs and only the
                // cleanup after the loop happens.
                while (!bootloaderFinished && !exitLoop)
                {
                    try
                    {
                        // Each pass of the while loop runs one state step. The state for the next
                        // pass is left in curState.
                        switch (curState)
                        {
                            #region "UPDATE_REQ" - reg write cmd
                            case "UPDATE_REQ":
                                {
                                    CommunicationInterface.e_operationStatus status;
                                    /// Set 2000 ms as the new read timeout
                                    status = bmsInterface.SetReadTimeout(2000);

                                    // If new timeout couldn't be set exit from the loop
                                    if (status == CommunicationInterface.e_operationStatus.ioException)
                                    {
                                        exitLoop = true;
                                        break;
                                    }

                                    /// SendFcRestart - sends a command to restart BMS
                                    if (!modbusDriver.SendFcRestart(CommonConstants.MODBUS_SLAVE_ADDR, 1, 5))
                                    {
                                        // A failed and a successful restart show the same status
                                        // text; only the next state and the counter differ.
                                        Dispatcher.BeginInvoke(new System.Action(() =>
                                        {
                                            setInformation("Requesting For Update", 0, dataToSend.Length);
                                        }));

                                        //Go to the restart command again
                                        curState = "UPDATE_REQ";
                                        // Staying in UPDATE_REQ makes the next pass send the
                                        // restart command again, after the read timeout is set
                                        // once more.
                                        requestCounter++;
                                    }
                                    else
                                    {
                                        Dispatcher.BeginInvoke(new System.Action(() =>
                                        {
                                            setInformation("Requesting For Update", 0, dataToSend.Length);
                                        }));

                                        //go to the bootloader code
                                        curState = "WAIT_FOR_RESTART";
                                        requestCounter = 0;
                                    }

                                    //if BMS didn't answer MAX_BOOTLOADER_REQUESTS(5) times exit from the loop
                                    if (requestCounter >= MAX_BOOTLOADER_REQUESTS)
                                    {
                                        Dispatcher.BeginInvoke(new System.Action(() =>
                                        {
                                            setInformation("No Answer To Request", 0, dataToSend.Length);
                                        }));

                                        exitLoop = true;
                                        requestCounter = 0;

                                        // Before giving up, a status request goes to the
                                        // bootloader address, with its reply written to
                                        // statusString; exitLoop is set either way.
                                        if (!zalvatiaDriver.SendStatusReq(CommonConstants.BOOT_SLAVE_ADDR, ref statusString))
                                        {
                                            exitLoop = true;
                                        }
                                    }
                                }
                                break;
                            #endregion "UPDATE_REQ" - reg write cmd

                            #region "WAIT_FOR_RESTART - reg read"
                            // Waits up to 4 s for the firmware-started response. Only if that
                            // arrives does it wait up to 2 s more for ready, because &&
                            // short-circuits. Missing either one ends the update.
                            case "WAIT_FOR_RESTART":

                                // timeout = 4 seconds
                                isAnswer = zalvatiaDriver.getFWStartedResponse(4 * 1000);

                                // timeout = 2 seconds
                                if (isAnswer && zalvatiaDriver.GetReadyResponse(2 * 1000))
                                {
                                    Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        setInformation("Waiting For BMS Restart", 0, dataToSend.Length);
                                    }));

                                    curState = "SEND_DATA";

                                    // Data packets then run with a 1 s read timeout. Failing to
                                    // set it ends the update before any packet is sent.
                                    CommunicationInterface.e_operationStatus status = bmsInterface.SetReadTimeout(1 * 1000);
                                    if (status == CommunicationInterface.e_operationStatus.ioException)
                                    {
                                        exitLoop = true;
                                        break;
                                    }

                                }
                                else
                                {
                                    Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        setInformation("No BMS Ready Signal", 0, dataToSend.Length);
                                    }));

                                    exitLoop = true;

                                    if (!zalvatiaDriver.SendStatusReq(CommonConstants.BOOT_SLAVE_ADDR, ref statusString))
                                    {
                                        exitLoop = true;
                                    }

                                    break;
                                }
                                break;
                            #endregion "WAIT_FOR_RESTART - reg read"

                            #region "SEND_DATA" - reg write data
                            case "SEND_DATA":

                                // If this packet is the last one, resize it to the length it has.
                                if (packetCounter >= (dataToSend.Length - 1))
                                {
                                    // Array.Resize replaces the last element of the caller's
                                    // dataToSend with a shorter array, so the final packet carries
                                    // only lastPackLength bytes. A retry of that packet resizes it
                                    // to the same length.
                                    Array.Resize(ref dataToSend[packetCounter], lastPackLength);
                                }

                                // Data Tx LED
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                        new System.Action(() =>
                                        {
                                            // The Tx box shows bright green for 20 ms before each
                                            // send. Send priority runs these ahead of normal
                                            // dispatcher work so the blink shows while this thread
                                            // sleeps.
                                            tBoxTx.Background = Brushes.LimeGreen;
                                        }));

                                Thread.Sleep(20);

                                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                        new System.Action(() =>
                                        {
                                            tBoxTx.Background = Brushes.DarkGreen;
                                        }));



                                // Each packet goes out with the total chunk count and its 1-based
                                // number; the Tx and Rx boxes are passed through to the driver.
                                isAnswer = zalvatiaDriver.SendFirmData(CommonConstants.BOOT_SLAVE_ADDR, dataToSend[packetCounter], dataToSend.Length, packetCounter + 1, tBoxTx, tBoxRx);
                                

                                //if BMS answers properly - change state for the next data packet
                                if (isAnswer && packetCounter < (dataToSend.Length - 1))
                                {
                                    // The progress shows the count before the increment below, so
                                    // the bar trails the chunks actually answered by one.
                                    Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        setInformation("Sending Data", packetCounter, dataToSend.Length);
                                    }));

                                    // counter + 1
                                    packetCounter++;

                                    // The state stays SEND_DATA, so the next pass sends the next
                                    // chunk. An answered packet clears the run of lost packets.
                                    curState = "SEND_DATA";
                                    packetLostCounter = 0;

                                    // Blink Rx LEDs 20ms
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                        new System.Action(() =>
                                    {
                                        tBoxRx.Background = Brushes.LimeGreen;
                                    }));

                                    Thread.Sleep(20);

                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                        new System.Action(() =>
                                        {
                                            tBoxRx.Background = Brushes.DarkGreen;
                                        }));
                                }
                                else if (!isAnswer)
                                {
                                    // An unanswered chunk is not skipped. packetCounter is
                                    // unchanged, so the same chunk is sent again on the next pass.
                                    packetLostCounter++;

                                    if (packetLostCounter > MAX_DATA_LOST_PACKETS)
                                    {
                                        Dispatcher.BeginInvoke(new System.Action(() =>
                                        {
                                            // totPacks of 0 makes setInformation reset the
                                            // progress bar to its minimum instead of computing a
                                            // percentage.
                                            setInformation("No Answer To Data Packet", packetCounter, 0);
                                        }));

                                        exitLoop = true;

                                        if (!zalvatiaDriver.SendStatusReq(CommonConstants.BOOT_SLAVE_ADDR, ref statusString))
                                        {
                                            exitLoop = true;
                                        }
                                        break;
                                    }
                                    break;
                                }
                                else if (packetCounter >= (dataToSend.Length - 1))
                                {
                                    // Reached only when the last chunk was answered; answered
                                    // chunks before the last are handled by the first branch.
                                    curState = "WAIT_FOR_DONE";
                                    break;
                                }
                                break;
                            #endregion "SEND_DATA" - reg write data

                            #region "WAIT_FOR_DONE" - reg read
                            case "WAIT_FOR_DONE":
                                // Waits up to 1 s for the done response. Missing it ends the
                                // update, still sets isTaskRunning, and sends a status request.
                                if (zalvatiaDriver.GetDoneResponse(1000))
                                {
                                    Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        setInformation("Waiting For Done Signal From BMS", dataToSend.Length, dataToSend.Length);
                                    }));

                                    curState = "BOOTLOADER_FINISHED";
                                    break;
                                }
                                else
                                {
                                    exitLoop = true;
                                    isTaskRunning = true;

                                    if (!zalvatiaDriver.SendStatusReq(CommonConstants.BOOT_SLAVE_ADDR, ref statusString))
                                    {
                                        exitLoop = true;
                                    }
                                    break;
                                }
                            #endregion "WAIT_FOR_DONE" - reg read

                            #region "BOOTLOADER_FINISHED" - some signal for another thread
                            case "BOOTLOADER_FINISHED":
                                //here bootloader finished
                                bootloaderFinished = true;
                                // bootloaderFinished, set above, ends the while loop after this
                                // pass. exitLoop stays false, so the controls are re-enabled by
                                // the mode 0 call queued below rather than by the exit check after
                                // the switch.
                                Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    setInformation("Firmware update succesfully finished!", dataToSend.Length, dataToSend.Length);
                                }));

                                isTaskRunning = true;
                                isPortOpen = true;

                                // The success text stays visible for 1 s before the status returns
                                // to Idle.
                                Thread.Sleep(1000);

                                Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    setInformation("Idle", 0, dataToSend.Length);
                                }));

                                Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    setFirmwareMode(this, 0);
                                }));

                                break;
                            #endregion "BOOTLOADER_FINISHED" - some signal for another thread
                        }

                        // Every failing branch passes here with exitLoop set, which re-enables the
                        // controls before the while condition ends the loop.
                        if (exitLoop)
                        {
                            Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                setFirmwareMode(this, 0);
                            }));
                        }
                    }
                    catch
                    {
                        // no answer from BMS: the link failed, so the update ends here.
                        exitLoop = true;
                        // The pause comes before re-enabling the controls; exitLoop is already
                        // set, so the loop ends after this pass.
                        Thread.Sleep(100);
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            setFirmwareMode(this, 0);
                        }));
                    }
               }

                // Runs on both success and failure while the lock is still held. The read timeout
                // goes back to 1 s and needInterface is cleared. Monitor.Pulse then wakes one
                // thread waiting on _interfaceLocker, if any, which can go on once the lock is
                // released.
                bmsInterface.SetReadTimeout(1000);
                needInterface = false;
                Monitor.Pulse(_interfaceLocker);
            }
        }


        /// <summary>
        /// Queues the status text and the progress value on the UI thread, so the update loop can
        /// call it from its own thread. Progress is curPack / totPacks × 100, clamped to 0–100 and
        /// truncated to int: 37 of 120 gives 30.83, shown as 30. A totPacks of 0 resets the bar to
        /// its Minimum instead.
        /// </summary>
        void setInformation(string infoString, int curPack, int totPacks)
        {
            // set status in app
            lblBootloaderStatus.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                lblBootloaderStatus.Content = "Status: " + infoString;
            }));

            // calculate progress bar value
            if (totPacks != 0)
            {
                float barValue = ((float)curPack / (float)totPacks) * 100;

                if (barValue > 100)
                {
                    barValue = 100;
                }
                else if (barValue < 0)
                {
                    barValue = 0;
                }

                pBarBootloaderStatus.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    pBarBootloaderStatus.Value = (int)barValue;
                }));
            }

            else
            {
                pBarBootloaderStatus.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    pBarBootloaderStatus.Value = pBarBootloaderStatus.Minimum;
                }));
            }
        }

        /// <summary>
        /// true disables btnUpdateFirmware, btnResetBMS, btnUploadSett0, lblLogging and
        /// txtLogStatus; false enables the same five.
        /// </summary>
        void setUpdateMode(bool isEabledUpdate)
        {
            if (isEabledUpdate)
            {
                btnUpdateFirmware.IsEnabled = false;

                btnResetBMS.IsEnabled = false;
                btnUploadSett0.IsEnabled = false;

                lblLogging.IsEnabled = false;
                txtLogStatus.IsEnabled = false;
            }

            //code below are the same as above but enable all the buttons
            else
            {
                btnUpdateFirmware.IsEnabled = true;
                btnResetBMS.IsEnabled = true;
                btnUploadSett0.IsEnabled = true;
                lblLogging.IsEnabled = true;
                txtLogStatus.IsEnabled = true;
            }
        }

        /// <summary>
        /// Mode 1 disables the controls through setUpdateMode and mode 0 enables them; any other
        /// value changes nothing.
        /// </summary>
        void setFirmwareMode(System.Windows.Window mainForm, byte mode)
        {
            // if mode is 1, then isEabledUpdate is true
            if (mode == 0)
            {
                setUpdateMode(false);
            }
            else if (mode == 1)
            {
                setUpdateMode(true);
            }
        }

        /// <summary>
        /// While the pointer is over a tab button, its image is swapped for the variant whose file
        /// name ends in 2. Names other than the four tab names are ignored.
        /// </summary>
        void MAINBUTTONS_MouseEnter(object sender, MouseEventArgs e)
        {
            Image mainTab = (Image)sender;

            switch (mainTab.Name)
            {
                case "LIVEDATA":
                    {
                        mainTab.Source = new BitmapImage(new Uri("Pictures/Live2.png", UriKind.Relative));
                    }

                    break;

                case "EVENTS":
                    {
                        mainTab.Source = new BitmapImage(new Uri("Pictures/Events2.png", UriKind.Relative));
                    }

                    break;

                case "RECORDS":
                    {
                        mainTab.Source = new BitmapImage(new Uri("Pictures/Records2.png", UriKind.Relative));
                    }

                    break;

                case "SETTINGS":
                    {
                        mainTab.Source = new BitmapImage(new Uri("Pictures/Settings2.png", UriKind.Relative));
                    }

                    break;
            }
        }

        /// <summary>
        /// On leave, restores the image ending in 1, except on the button of the selected tab in
        /// MainTabInfo.mainTabIndex, which keeps its hover image as a highlight.
        /// </summary>
        void MAINBUTTONS_MouseLeave(object sender, MouseEventArgs e)
        {
            Image mainTab = (Image)sender;

            switch (mainTab.Name)
            {
                case "LIVEDATA":
                    {
                        if (MainTabInfo.mainTabIndex != 0)
                        {
                            mainTab.Source = new BitmapImage(new Uri("Pictures/Live1.png", UriKind.Relative));
                        }
                    }

                    break;

                case "EVENTS":
                    {
                        if (MainTabInfo.mainTabIndex != 1)
                        {
                            mainTab.Source = new BitmapImage(new Uri("Pictures/Events1.png", UriKind.Relative));
                        }
                    }

                    break;

                case "RECORDS":
                    {
                        if (MainTabInfo.mainTabIndex != 2)
                        {
                            mainTab.Source = new BitmapImage(new Uri("Pictures/Records1.png", UriKind.Relative));
                        }
                    }

                    break;

                case "SETTINGS":
                    {
                        if (MainTabInfo.mainTabIndex != 3)
                        {
                            mainTab.Source = new BitmapImage(new Uri("Pictures/Settings1.png", UriKind.Relative));
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Selects the matching page of tConMainTabs and stores the same index in MainTabInfo,
        /// which MAINBUTTONS_MouseLeave reads. Both use 0 to 3 in the order LIVEDATA, EVENTS,
        /// RECORDS, SETTINGS.
        /// </summary>
        void MAINBUTTONS_Pressed(object sender, MouseButtonEventArgs e)
        {
            Image mainTab = (Image)sender;

            string str = mainTab.Name.ToString();

            switch (mainTab.Name)
            {
                case "LIVEDATA":
                    {
                        tConMainTabs.SelectedIndex = 0;

                        MainTabInfo.mainTabIndex = 0;
                    }

                    break;

                case "EVENTS":
                    {
                        tConMainTabs.SelectedIndex = 1;

                        MainTabInfo.mainTabIndex = 1;
                    }

                    break;

                case "RECORDS":
                    {
                        tConMainTabs.SelectedIndex = 2;

                        MainTabInfo.mainTabIndex = 2;
                    }

                    break;

                case "SETTINGS":
                    {
                        tConMainTabs.SelectedIndex = 3;

                        MainTabInfo.mainTabIndex = 3;
                    }

                    break;
            }

            // Runs on every press, also for a name that matched no case, and passes all button
            // names plus the pressed one.
            leaveHighlighted(AllButtons, mainTab.Name);
        }

        SettingsCheckerDelegate masterSettingsDelegate;

        List<SettingsCheckerDelegate> settingsDelegatesList;

        List<string> comboboxesToCheck;

        readonly EventsRangesStruct eventsRanges;

        System.Windows.Controls.TextBox[] UnusedTextBoxes;

        System.Windows.Controls.CheckBox[] UnusedCheckboxes;

        System.Windows.Controls.ComboBox[] UnusedComboboxes;

        bool settingsFetchFromBmsStoped;

        System.Data.DataRow row;

        #region Variables

        ushort[] tempShort;

        bool isChartAxisSetDone = false;

        ushort cellsPresented;

        float[] cellBuffer;

        ushort firstCellOffset;

        string[] liveDataControls = {"lblPackVoltage", "lblPackCurrent", "lblMinVoltage",
            "lblMaxVoltage", "lblMinTempV", "lblExtTemp0", "lblExtTemp1"};

        DateTime oldTimeRecord;
        DateTime[] oldTimes = new DateTime[19];
        List<Popup> popups = new List<Popup>();
        List<TextBox> textBoxList = new List<TextBox>();
        CultureInfo toolTipCulture;

        #endregion

        #region Variables
        short[] minSettingsValues;
        short[] maxSettingsValues;

        System.Threading.Tasks.Task ModbusTask;
        System.Threading.Tasks.Task BootloaderTask;

        LiveDataTab liveDataWindow;
        RecordsTab recordsWindow;
        EventsTab eventsWindow;
        SettingsTab settingsWindow;

        bool gotSettings;

        LiveDataTab liveDataWindow_Buf;
        RecordsTab recordsWindow_Buf;
        EventsTab eventsWindow_Buf;
        SettingsTab settingsWindow_Buf;

        IDTab idTab;

        bool needRestartBMS;
        bool needCleanEvents;
        bool needCleanRecords;
        /// <summary>
        /// BootloaderCom sets this to true after a successful update.
        /// </summary>
        bool isPortOpen;
        /// <summary>
        /// volatile, so a write such as the one in BootloaderCom is seen by reads on other threads
        /// without taking a lock.
        /// </summary>
        volatile bool isTaskRunning;
        bool needUpdateFirmwareLabel;
        bool isBmsSearchActive;

        ushort[] RxBuffer;
        ushort[] btRxBuffer;
        ushort[] RxBuffer_local;
        ushort[] LogRxBuffer;
        ushort[] LogRxBuffer1;
        ushort[] TxBuffer;

        bool connectionTimeout;
        uint lastKnownFwVer;
        ushort lastKnownHwVer;
        ushort lastKnownHwType;
        ushort lastKnownCurrentSensor;
        bool fwVerChanged;
        bool hwVerChanged;
        bool hwTypeChanged;
        bool currentSensorChanged;
        bool bmsStarted;
        ushort minMaxTriesLeft;
        byte bmsTypeCnt;

        List<string> ActiveSettingsFields;
        Dictionary<string, double> FileSettingsFields;

        int tickToRefreshInactiveTabs;
        int tabToRead;
        DateTime startTime;
        ushort startAddr;
        int tick;
        byte[] events;
        bool EventsEnabled;
        bool firstSettingsRead;
        string dataStringToFile;
        #endregion

        #region Variables
        private bool isNewStringNeeded;
        private string BMSID_last6;
        private byte bmsStartedEvent;

        private List<KeyValuePair<string, RegisterQuattro>> aido1YellowList;
        private List<KeyValuePair<string, RegisterQuattro>> aido2YellowList;
        private List<KeyValuePair<string, RegisterQuattro>> dido1YellowList;
        private List<KeyValuePair<string, RegisterQuattro>> dido2YellowList;
        private List<KeyValuePair<string, RegisterQuattro>> aiho1YellowList;
        private List<KeyValuePair<string, RegisterQuattro>> aiho2YellowList;

        #endregion

        private bool hwTypeUnknownWarned;

        private string lastSelected_SPST_Item;

        private string lastSelected_LST_Item;

        private string lastSelected_LI_Item;

        private string lastSelected_LPC_Item;

        private string lastSelected_CD_Item;

        private string lastSelected_CST_Item;

        private string lastSelected_DSI_Item;
        #region Variables
        public List<ZalvatiaTooltip> activeTooltipList;
        #endregion variables


        ushort startupDelayCounter;

        DispatcherTimer dTimerDateTime;

        DispatcherTimer BlinkTimer;

        System.Windows.Forms.Timer dGUITimer;

        int blinkDelay;

        TextBox blinkTextBox;

        double oldBoxValue;

        CultureInfo cultInfo;

        bool deviceManagerAdded;

        private System.Windows.Forms.DataGridViewImageColumn Picture;
        private System.Windows.Forms.DataGridViewTextBoxColumn EventTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn EventMessage;
        private System.Windows.Forms.DataGridViewTextBoxColumn EventCode;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;

        logger StatusLog;
        logger DataLog;

        bool[] vaidoError;

        // One flag a communication step, set the first time that step fails.
        bool[] lorratoError = new bool[17];

        string customTooltipMessage;

        List<SolidColorBrush> SeriesColors;

    }
}
