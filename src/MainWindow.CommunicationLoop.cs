/*
 * Runs a background polling loop that finds and opens the interface to the BMS, checks whether the
 * device answers as normal Modbus firmware or as its bootloader, and then reads its registers for
 * as long as the port stays open. Each operating cycle runs these stages in order: read identity
 * and serial until the device is known, read chart and settings ranges, carry out pending restart
 * or clear requests, read the block for the shown tab, fill that tab's model, refresh one hidden
 * tab in turn, and write CSV log rows on a timer. Other threads borrow the interface by setting
 * needInterface; the loop then sets interfaceCanBeUsed and releases _interfaceLocker inside
 * Monitor.Wait until the lock object is pulsed. Exceptions in each stage are caught and only raise
 * that stage's flag in lorratoError. The file also holds rounding helpers, a reflection-based
 * property copier and the mapping between IO names and settings combo box items.
 */
using CalvaRo;
using Microsoft.Win32;
using System;
using System.Windows;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region App start

        #region Common main thread

        /// <summary>
        /// Every UI change here goes through the Dispatcher, and the method blocks with sleeps,
        /// probes and Monitor.Wait, so calling it on the UI thread would freeze the window. It
        /// returns only after isTaskRunning turns false.
        /// </summary>
        private void ModbusCommunication()
        {
            // Each outer pass takes the lock, connects, and then stays in the inner loops until
            // the port closes. Only then is the lock briefly released before the next reconnect.
            while (isTaskRunning)
            {
                // The lock is held through all the polling below and is otherwise given up only
                // inside Monitor.Wait. Code that wants the interface therefore has to set
                // needInterface and wait for interfaceCanBeUsed. A plain lock on _interfaceLocker
                // would wait until the port drops.
                lock (_interfaceLocker)
                {
                    try
                    {
                        // The link is marked as searching before every connect attempt. It is
                        // raised to up only when the port is open and goodPort holds a name other
                        // than "None". If the search throws, the status stays at searching.
                        bmsInterface.linkStatus = CommunicationInterface.e_linkStatus.searchingForPeer;
                        // wait till port is opened
                        while (!bmsInterface.IsOpen || bmsInterface.goodPort == "None")
                        {
                            // Without this check a shutdown requested during the search would
                            // never be noticed. isTaskRunning is passed by ref so the search sees,
                            // and can change, the live flag.
                            if (!isTaskRunning)
                                break;
                            bmsInterface.SearchForInterface(ref isTaskRunning);
                        }
                        // This is checked again because the loop above may have ended on shutdown
                        // with no port open.
                        if (bmsInterface.IsOpen && bmsInterface.goodPort != "None")
                            bmsInterface.linkStatus = CommunicationInterface.e_linkStatus.up;
                    }
                    catch (Exception) { if (!lorratoError[1]) { lorratoError[1] = true; } }
                    // In the bootloader state the version and product labels are set back to
                    // placeholders. Invoke waits until the UI thread has done this, and
                    // _interfaceLocker stays held during the wait.
                    if (bmsInterface.interfaceState == CommunicationInterface.e_intefaceStates.inBootloader)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            lblHardwareVersion.Text = "-- --";
                            lblFirmwareVersion.Text = "-- --";
                            lblProductNumber.Text = "-- -- -- --";
                        });
                    }
                    // Set on every new connection. Only a successful identity read clears it.
                    needUpdateFirmwareLabel = true;
                    // As long as the port stays open, interfaceState picks what runs: the
                    // bootloader wait loop, the operating poll loop, or the probe for the opened
                    // state at the end. One state change can move through several of them in the
                    // same pass.
                    while (bmsInterface.IsOpen && isTaskRunning)
                    {
                        // disp only receives text from ZalvatiaProbe by ref and is reset on each
                        // pass.
                        string disp = "";
                        // Holds here while the device is in its bootloader, probing about once a
                        // second until the normal Modbus probe answers again.
                        while ((bmsInterface.interfaceState == CommunicationInterface.e_intefaceStates.inBootloader) && isTaskRunning)
                        {
                            if (needInterface)
                            {
                                // This hands over the interface: the event wakes the thread that
                                // asked for it, and Monitor.Wait releases _interfaceLocker and
                                // blocks until the object is pulsed. After waking, the loop checks
                                // its conditions again. If needInterface is still true then, the
                                // interface is handed over a second time, so the borrower has to
                                // clear it before pulsing.
                                interfaceCanBeUsed.Set();
                                Monitor.Wait(_interfaceLocker);
                            }
                            // probe if previously discovered device is still operating properly
                            else if (bmsInterface.ModbusProbe())
                            {
                                // If setting the 1000 ms read timeout fails with an IO exception,
                                // the loop is left with the state still inBootloader. The inner
                                // loop then enters this bootloader loop again as long as the port
                                // is open.
                                if (bmsInterface.SetReadTimeout(1000) == CommunicationInterface.e_operationStatus.ioException)
                                    break;
                                // Changing the state ends this loop, so the operating loop below
                                // starts in the same pass.
                                bmsInterface.interfaceState = CommunicationInterface.e_intefaceStates.operating;
                            }
                            else
                            {
                                if (bmsInterface.ZalvatiaProbe(CommonConstants.BOOT_SLAVE_ADDR, ref disp))
                                {
                                    bmsInterface.interfaceState = CommunicationInterface.e_intefaceStates.inBootloader;
                                }
                                // A new AutoResetEvent that nothing sets serves as a 1000 ms pause
                                // between probes and is then disposed.
                                AutoResetEvent are = new AutoResetEvent(false);
                                are.WaitOne(1000);
                                are.Dispose();
                            }
                        }

                        // One pass of this loop is one polling cycle. Each stage has its own
                        // IsOpen check and try/catch, so an exception in one stage does not stop
                        // the later ones.
                        while (bmsInterface.interfaceState == CommunicationInterface.e_intefaceStates.operating && isTaskRunning)
                        {
                            if (needInterface)
                            {
                                interfaceCanBeUsed.Set();
                                Monitor.Wait(_interfaceLocker);
                            }

                            // Maps the shown tab to the first register of its block: 0→0, 1→100,
                            // 2→100, 3→300. Index 2 uses 100 rather than 200 for the reason given
                            // at the inactive-tab rotation below. Index 1, the events tab, does
                            // not use startAddr in this loop.
                            ushort index = MainTabInfo.mainTabIndex;
                            if (index == 2) { startAddr = 100; }
                            else { startAddr = (ushort)(index * 100); }
                            // A 30 ms gap at the start of every cycle spaces out bus requests.
                            System.Threading.Thread.Sleep(30);
                            // Whether the fill, rotation and logging stages run depends on the
                            // value this flag has after the tab read stage.
                            bool canFillBuffer = false;

                            if (bmsInterface.IsOpen)
                            {
                                try
                                {
                                    // The identity stage runs only until deviceKnown is set. Each
                                    // try reads 4 registers starting at 500 from address 170, the
                                    // same address that the reset and settings calls use.
                                    if (IDTab.deviceKnown == false)
                                    {
                                        canFillBuffer = false;
                                        canFillBuffer = modbusDriver.SendFc3(170, 500, 4, ref RxBuffer, tBoxTx, tBoxRx); //id read

                                        if (canFillBuffer == true)
                                        {
                                            needUpdateFirmwareLabel = false;
                                            canFillBuffer = false;
                                            // Register 2 holds the firmware version. Register 0
                                            // holds the hardware version in its low byte and the
                                            // revision in its high byte. In register 1, bit 8
                                            // gives the power type and bits 9–10 give the current
                                            // sensor. Example: register 1 = 0x0300 gives
                                            // (0x300>>8)&1 = 1, HighPower, and (0x300>>9)&3 = 1,
                                            // internallHall. Register 0 = 0x0203 is shown as
                                            // "3.2".
                                            UInt16 bmsFirmwareVersion = RxBuffer[2];
                                            UInt16 hwV = RxBuffer[0];
                                            UInt16 bmsHwType = (UInt16)((RxBuffer[1] >> 8) & (0x0001));
                                            UInt16 bmsCurrentSensor = (UInt16)((RxBuffer[1] >> 9) & (0x0003));

                                            byte bmsHardwareVersion = (byte)(hwV & (0x00FF));
                                            byte bmsHardwareRevision = (byte)(hwV >> 8 & (0x00FF));
                                            // bmsTypeCnt counts identity reads in a row that match
                                            // the last one. Any change sets it back to 0. The
                                            // device counts as known only when the count is above
                                            // 4, which means five matching reads after the last
                                            // change.
                                            bmsTypeCnt++;
                                            if (lastKnownFwVer != bmsFirmwareVersion)
                                            {
                                                lastKnownFwVer = bmsFirmwareVersion;
                                                fwVerChanged = true;
                                                bmsTypeCnt = 0;
                                            }
                                            if (lastKnownHwVer != hwV)
                                            {
                                                lastKnownHwVer = hwV;
                                                hwVerChanged = true;
                                                bmsTypeCnt = 0;
                                            }
                                            if (lastKnownHwType != bmsHwType)
                                            {
                                                lastKnownHwType = bmsHwType;
                                                // The power type is masked to one bit, so only cases
                                                // 0 and 1 can occur.
                                                switch (lastKnownHwType)
                                                {
                                                    case 0: IDTab.bmsType = CalvaRo.bmsPowerType.LowPower; break;    //bms type ==0 - 100A bms
                                                    case 1: IDTab.bmsType = CalvaRo.bmsPowerType.HighPower; break;   //bms type ==1 - 200A bms
                                                }
                                                hwTypeChanged = true;
                                                bmsTypeCnt = 0;
                                            }
                                            if (lastKnownCurrentSensor != bmsCurrentSensor)
                                            {
                                                currentSensorChanged = true;
                                                lastKnownCurrentSensor = bmsCurrentSensor;
                                                // The sensor field is two bits wide. A value of 3
                                                // has no case here, so IDTab.currentSensor keeps its
                                                // old value. If that value is unknown, deviceKnown
                                                // is never set.
                                                switch (lastKnownCurrentSensor)
                                                {
                                                    case 0: IDTab.currentSensor = CalvaRo.currentSensorType.internalShunt; break;
                                                    case 1: IDTab.currentSensor = CalvaRo.currentSensorType.internallHall; break;
                                                    case 2: IDTab.currentSensor = CalvaRo.currentSensorType.externalHall; break;
                                                }
                                                bmsTypeCnt = 0;
                                            }
                                            // BeginInvoke only queues the work and returns.
                                            // Capturing the values in locals now means that later
                                            // writes to RxBuffer cannot change the text the UI
                                            // shows.
                                            string FW = bmsFirmwareVersion.ToString();
                                            lblFirmwareVersion.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                lblFirmwareVersion.Text = FW;
                                            }));
                                            lblHardwareVersion.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                lblHardwareVersion.Text = bmsHardwareVersion.ToString() + '.' + bmsHardwareRevision.ToString();
                                            }));
                                        }
                                        // The serial read is inside the block that runs while the
                                        // device is unknown. It runs there until it first
                                        // succeeds, reading 12 registers from address 500.
                                        if (IDTab.serialKnown == false)
                                        {
                                            canFillBuffer = false;
                                            canFillBuffer = modbusDriver.SendFc3(170, 500, 12, ref RxBuffer, tBoxTx, tBoxRx); //probe, give id
                                            if (canFillBuffer)
                                            {
                                                canFillBuffer = false;
                                                // The serial text must encode to at least 12 UTF-8
                                                // bytes. If it is shorter, the index throws and the
                                                // stage's catch raises lorratoError[2].
                                                string s = idTab.getSerialNumber(RxBuffer);

                                                byte[] serialBytes = Encoding.UTF8.GetBytes(s);
                                                s = "";
                                                BMSID_last6 = "";
                                                // Each of the first 12 bytes becomes two hex digits
                                                // followed by a dash. Bytes 9, 10 and 11 also go
                                                // into BMSID_last6, which gives 6 hex characters.
                                                // Example: bytes 0x41..0x4C give "41-42-…-4C" and
                                                // BMSID_last6 "4A4B4C".
                                                for (int i = 0; i < 12; i++)
                                                {
                                                    s += serialBytes[i].ToString("X2") + "-";
                                                    if (i > 8)
                                                    {
                                                        BMSID_last6 += serialBytes[i].ToString("X2");
                                                    }
                                                }
                                                // With 12 bytes the text is 36 characters long, and
                                                // this removes the dash at index 35.
                                                s = s.Remove(s.Length - 1);               //remove last "-" character

                                                lblProductNumber.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    lblProductNumber.Text = s;
                                                }));
                                                IDTab.serialKnown = true;
                                            }
                                        }

                                        // The device counts as known only after stable repeated
                                        // reads with a nonzero firmware and hardware version and
                                        // both types resolved. Until then each cycle waits another
                                        // 100 ms.
                                        if (bmsTypeCnt > 4 && (lastKnownFwVer) != 0x00000000 && (lastKnownHwVer) != 0x0000
                                            && IDTab.bmsType != CalvaRo.bmsPowerType.unknown && IDTab.currentSensor != CalvaRo.currentSensorType.unknown)
                                            IDTab.deviceKnown = true;
                                        else System.Threading.Thread.Sleep(100);
                                    }
                                }
                                catch (Exception) { if (!lorratoError[2]) { lorratoError[2] = true; } }

                            }

                            if (bmsInterface.IsOpen)
                            {
                                try
                                {
                                    // The range stages need a known device. Clearing deviceKnown
                                    // therefore also holds them back until the identity has been
                                    // read again.
                                    if (IDTab.deviceKnown)
                                    {
                                        if (!LiveDataTab.cellViewMinMaxKnown)
                                        {
                                            CommonFunctions.DebugPrint("getting livedata minmaxes");
                                            canFillBuffer = false;
                                            // Reads the 100-register block at 300, the settings
                                            // block, only to get the fully discharged and fully
                                            // charged voltage limits for the cell chart.
                                            canFillBuffer = modbusDriver.SendFc3(CommonConstants.MODBUS_SLAVE_ADDR, 300, 100, ref RxBuffer, tBoxTx, tBoxRx);  //cell voltages livedata read
                                            if (canFillBuffer)
                                            {
                                                settingsWindow.FillData(RxBuffer);
                                                if (settingsWindow.fullyDischVolt != 0 && settingsWindow.fullyChVolt != 0)
                                                {
                                                    // The limits are divided by 1000 and widened by 0.2
                                                    // on each side. Example: 2500 and 3650 give a chart
                                                    // range from 2.3 to 3.85.
                                                    double tempMin = (double)settingsWindow.fullyDischVolt / 1000.0 - 0.2;
                                                    double tempMax = (double)settingsWindow.fullyChVolt / 1000.0 + 0.2;
                                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        SetCellChartRanges(tempMin, tempMax);
                                                        //found errors that charts do not update, need invoke so the main thread is updated, not the communication thread
                                                    }));

                                                    // The flag is set only after both limits turned out
                                                    // nonzero. A read that returns zeros is tried again
                                                    // on the next cycle.
                                                    System.Threading.Thread.Sleep(10);
                                                    LiveDataTab.cellViewMinMaxKnown = true;
                                                }
                                            }
                                        }
                                        if (!settingsWindow.MinMaxKnown)
                                        {
                                            CommonFunctions.DebugPrint("getting settings minmaxes");

                                            // Asks EnerBus for 50 minimum and 50 maximum settings
                                            // values. If the call returns false, MinMaxKnown stays
                                            // false and the stage runs again on the next cycle.
                                            if (getSettingsMinMaxVals(ener, 50, ref minSettingsValues, ref maxSettingsValues))
                                            {
                                                // A zero maximum at index 17 is taken as an
                                                // incomplete answer and retried while tries are
                                                // left. After that it is accepted anyway so the loop
                                                // does not retry forever.
                                                if (maxSettingsValues[17] == 0 && minMaxTriesLeft > 0)
                                                {
                                                    minMaxTriesLeft--;
                                                }
                                                else
                                                {
                                                    // The tooltips are built on the UI thread.
                                                    // SetMinMaxValid then ends this stage until
                                                    // MarkToUpdateSettingsMinMax makes the values
                                                    // invalid again.
                                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                                    {
                                                        setSettingsToolTips(minSettingsValues, maxSettingsValues);
                                                    }));
                                                    System.Threading.Thread.Sleep(20);
                                                    settingsWindow.SetMinMaxValid();
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception) { if (!lorratoError[3]) { lorratoError[3] = true; } }
                            }


                            if (bmsInterface.IsOpen)
                            {
                                try
                                {
                                    // Restart and clear requests are carried out here on the
                                    // polling thread, between reads, with 50 ms pauses around each
                                    // command.
                                    if (needRestartBMS == true)
                                    {
                                        System.Threading.Thread.Sleep(50);
                                        // The restart flag is cleared once the port is
                                        // open, without checking the result.
                                        if (ener.GetPortOpenStatus) { ener.resetBMSField(170, (byte)ResetType.RESTART_BMS); System.Threading.Thread.Sleep(50); needRestartBMS = false; }
                                    }
                                    // needCleanEvents stays set until resetBMSField returns true,
                                    // so a failed clear is sent again on every cycle.
                                    if (needCleanEvents == true)
                                    {
                                        System.Threading.Thread.Sleep(50);
                                        // Clears the events. On success the last-event label
                                        // is reset and a full event re-read is requested.
                                        if (ener.GetPortOpenStatus && (ener.resetBMSField(170, (byte)ResetType.RESET_EVENTS) == true))
                                        {
                                            System.Threading.Thread.Sleep(100);
                                            this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                UpdateLastEventLabel(0);
                                            }));
                                            needCleanEvents = false;
                                            eventsWindow.MakeNoteToFullReadEvents();
                                        }
                                    }
                                    // As with events, the records flag is cleared only after a
                                    // successful reset.
                                    if (needCleanRecords == true)
                                    {
                                        System.Threading.Thread.Sleep(50);
                                        // Clears the records.
                                        if (ener.GetPortOpenStatus && (ener.resetBMSField(170, (byte)ResetType.RESET_RECORDS) == true)) { System.Threading.Thread.Sleep(50); needCleanRecords = false; }
                                    }
                                }
                                catch (Exception) { if (!lorratoError[5]) { lorratoError[5] = true; } }
                            }

                            if (bmsInterface.IsOpen)
                            {
                                try
                                {
                                    // When status and error logging are both on, every Modbus
                                    // status other than the exact text "Read successful" adds one
                                    // line to the status log, so a lasting fault writes a line on
                                    // every cycle.
                                    if (StatusLog.enableLogging == true && DataLog.isErrorLogOn == true)
                                    {
                                        string x = modbusDriver.getModbusStatus();
                                        if (x != "Read successful")
                                            StatusLog.writeLine(StatusLog.GetStatusLogFileName(), x);
                                    }
                                }
                                catch (Exception) { if (!lorratoError[6]) { lorratoError[6] = true; } }

                            }

                            if (bmsInterface.IsOpen)
                            {
                                try
                                {
                                    // The events tab does not read one block. getAndShowEvents
                                    // returns the latest event code and a restart flag by ref. A
                                    // code of 0xFF leaves the label unchanged and sets
                                    // canFillBuffer, which lets the later stages run. Any other
                                    // code updates the label.
                                    if (index == 1)  //get events
                                    {
                                        byte lastEvent = 0;
                                        bool bmsHasRestarted = false;
                                        getAndShowEvents(ref lastEvent, bmsStartedEvent, ref bmsHasRestarted);
                                        if (lastEvent != 0xFF)
                                        {
                                            this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                UpdateLastEventLabel(lastEvent);
                                            }));
                                            System.Threading.Thread.Sleep(20);
                                        }
                                        else
                                            canFillBuffer = true;
                                        // A restart seen in the events makes the window run its
                                        // connection setup again.
                                        if (bmsHasRestarted)
                                            InitAfterBmsConnected();
                                    }
                                    else  //get other than events
                                    {
                                        canFillBuffer = false;
                                        // Every other tab reads 100 registers from its start
                                        // address into RxBuffer. A failed read leaves
                                        // canFillBuffer false, so the fill, rotation and logging
                                        // stages are skipped for this cycle.
                                        canFillBuffer = modbusDriver.SendFc3(CommonConstants.MODBUS_SLAVE_ADDR, startAddr, 100, ref RxBuffer, tBoxTx, tBoxRx);
                                    }
                                }
                                catch (Exception) { if (!lorratoError[4]) { lorratoError[4] = true; } }
                            }


                            if (canFillBuffer)
                            {
                                ushort stAddr;
                                #region Fill GUI window
                                if (bmsInterface.IsOpen)
                                {
                                    try
                                    {
                                        // After every successful read, tick is set to zero and the
                                        // interface is marked as operating.
                                        tick = 0;
                                        bmsInterface.SetStateOperating();

                                        //update GUI
                                        switch (index)
                                        {
                                            // Index 1 has no case, because the events were already
                                            // handled by getAndShowEvents above.
                                            case 0: //livedata
                                                {
                                                    liveDataWindow.FillData(RxBuffer);
                                                    break;
                                                }

                                            case 2: //records
                                                {
                                                    recordsWindow.FillData(RxBuffer);
                                                    break;
                                                }

                                            case 3: //settings
                                                {
                                                    // The settings model is filled only when fetching is
                                                    // not stopped and the min/max values are known. The
                                                    // buffer must be empty, or the view must have taken
                                                    // the previous values. The state is inBuffer during
                                                    // FillData and filledIn after it.
                                                    if ((!settingsFetchFromBmsStoped) && settingsWindow.MinMaxKnown)
                                                    {
                                                        if ((settingsState == settingsState_e.settingsViewUpdated) || (settingsState == settingsState_e.settingsBufferEmpty))
                                                        {
                                                            settingsState = settingsState_e.settingsInBuffer;
                                                            settingsWindow.FillData(RxBuffer);
                                                            settingsState = settingsState_e.settingsFilledIn;
                                                        }
                                                    }
                                                    break;
                                                }
                                        }
                                    }
                                    catch (Exception) { if (!lorratoError[7]) { lorratoError[7] = true; } }
                                }
                                #endregion

                                #region Fill other inactive tab buffers

                                if (bmsInterface.IsOpen)
                                {
                                    try
                                    {
                                        // The counter is reset to 3, so one hidden tab is read on
                                        // every fourth cycle that passes this point. tabToRead
                                        // then moves on through 1, 2, 3, 0 and starts again.
                                        if (tickToRefreshInactiveTabs > 0) { tickToRefreshInactiveTabs--; }
                                        else
                                        {
                                            tickToRefreshInactiveTabs = 3;
                                            tabToRead++;  //tuscius tabus perzengia
                                            if (tabToRead > 3)
                                                tabToRead = 0;
                                            // if number is 2 then do not go forward, it means command register - do not make syncrhonization timeout
                                            switch (tabToRead)
                                            {
                                                // Tab 2 reads from 100 instead of 200, so the
                                                // command register at 201 is never touched by these
                                                // routine reads.
                                                case 2: stAddr = 100; break;
                                                default: stAddr = (ushort)(tabToRead * 100); break;  //addressId 0  - livedata, addressId 1(100) - events, 2(200) - records, 3(300) - settings. Command register is 201
                                            }
                                            // read values from BMS
                                            if (modbusDriver.SendFc3(CommonConstants.MODBUS_SLAVE_ADDR, stAddr, 100, ref RxBuffer_local, tBoxTx, tBoxRx))
                                            {
                                                switch (tabToRead)
                                                {
                                                    case 0: //livedata
                                                        {
                                                            liveDataWindow.FillData(RxBuffer_local);
                                                            liveDataWindow_Buf = liveDataWindow;
                                                            // With the interface in the operating state the
                                                            // live-data fields from Temp1 onward are drawn with
                                                            // values; otherwise the same field range is cleared
                                                            // to empty placeholders.
                                                            if (bmsInterface.IsOperating)
                                                                this.Dispatcher.BeginInvoke(new Action(() =>
                                                                {
                                                                    fillLiveDataWindow(liveDataWindow, (int)LiveDataField.Temp1, (int)(LiveDataField.Debug_rst + 1));
                                                                }), null);
                                                            else
                                                                this.Dispatcher.BeginInvoke(new Action(() =>
                                                                {
                                                                    fillEmptyLiveDataWindow(liveDataControls, (int)LiveDataField.Temp1, (int)(LiveDataField.Debug_rst + 1));
                                                                }), null);
                                                            System.Threading.Thread.Sleep(20);
                                                            break;
                                                        }

                                                    case 2: //records
                                                        {
                                                            // The records model is filled from the rotation
                                                            // buffer, and the window is redrawn on the UI
                                                            // thread, followed by a 20 ms pause.
                                                            recordsWindow.FillData(RxBuffer_local);
                                                            this.Dispatcher.BeginInvoke(new Action(() =>
                                                                {
                                                                    fillRecordsWindow(recordsWindow);
                                                                }), null);
                                                            System.Threading.Thread.Sleep(20);
                                                            break;
                                                        }
                                                    // The events case runs only when the read of the
                                                    // block at 100 succeeded. It then does the same
                                                    // event handling as the events tab, but without
                                                    // setting canFillBuffer.
                                                    case 1: //get events runtime
                                                        {
                                                            byte lastEvent = 0;
                                                            bool bmsHasRestarted = false;
                                                            getAndShowEvents(ref lastEvent, bmsStartedEvent, ref bmsHasRestarted);
                                                            if (lastEvent != 0xFF)
                                                            {
                                                                this.Dispatcher.BeginInvoke(new Action(() =>
                                                                    {
                                                                        UpdateLastEventLabel(lastEvent);
                                                                    }));
                                                            }
                                                            if (bmsHasRestarted)
                                                                InitAfterBmsConnected();
                                                            break;
                                                        }
                                                    case 3: //settings
                                                        {
                                                            if ((!settingsFetchFromBmsStoped) && settingsWindow.MinMaxKnown)
                                                            {
                                                                // Unlike the shown-tab path, which needs
                                                                // settingsViewUpdated, this path accepts
                                                                // settingsChecked or an empty buffer before it
                                                                // refills the settings model.
                                                                if ((settingsState == settingsState_e.settingsChecked) || (settingsState == settingsState_e.settingsBufferEmpty))
                                                                {
                                                                    settingsState = settingsState_e.settingsInBuffer;
                                                                    settingsWindow.FillData(RxBuffer_local);
                                                                    settingsState = settingsState_e.settingsFilledIn;
                                                                }
                                                            }
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception) { if (!lorratoError[8]) { lorratoError[8] = true; } } 
                                }
                                #endregion

                                #region Data and Status logging
                                try     //for status log on/off switch
                                {
                                    // A new status log only needs its isNewLog flag cleared. No
                                    // header is written for it here.
                                    if (StatusLog.enableLogging == true && StatusLog.isNewLog == true)
                                    {
                                        StatusLog.isNewLog = false;
                                    }
                                    #region logging data
                                    if (DataLog.enableLogging == true)
                                    {   //check if timeout passed
                                        // The time since startTime is taken once, before the
                                        // header is written, and that value is used for the timer
                                        // check below.
                                        TimeSpan sp = System.DateTime.Now - startTime;
                                        // The header is written once for each new data log. The
                                        // settings block at 300 is read into LogRxBuffer, the
                                        // settings and version header is written, and then the
                                        // live-data column header. isNewLog is cleared only after
                                        // a successful read, so a failed read is tried again on
                                        // the next cycle.
                                        if (DataLog.isNewLog == true)
                                        {
                                            //get all settings first time only
                                            canFillBuffer = false;
                                            canFillBuffer = modbusDriver.SendFc3(CommonConstants.MODBUS_SLAVE_ADDR, 300, 100, ref LogRxBuffer, tBoxTx, tBoxRx);//settings column
                                            if (canFillBuffer == true)
                                            {
                                                DataLog.isNewLog = false;
                                                // make status green                                            
                                                txtLogStatus.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    // The status box turns LimeGreen while a write is in
                                                    // progress and DarkGreen when it is done.
                                                    txtLogStatus.Background = System.Windows.Media.Brushes.LimeGreen;
                                                }));

                                                settingsWindow.FillData(LogRxBuffer);           //fills settings class
                                                DataLog.formSettingsString(settingsWindow, DataLog.firmwareVersion, DataLog.scadaVersion, ref dataStringToFile);     //all settings + software versions
                                                DataLog.writeCsv(DataLog.GetDataLogFileName(), dataStringToFile);   //write header
                                                // The header text in dataStringToFile is replaced
                                                // with a single space once it has been written.
                                                dataStringToFile = " ";
                                                DataLog.writeCsv(DataLog.GetDataLogFileName(), DataLog.liveHeader); //write header + line between header and 
                                                txtLogStatus.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    txtLogStatus.Background = System.Windows.Media.Brushes.DarkGreen;
                                                }));
                                            }
                                        }
                                        //do this other-way than with Data filter condition
                                        if (sp.TotalSeconds >= DataLog.getDataLogTimeout())
                                        {
                                            startTime = DateTime.Now;
                                            canFillBuffer = false;
                                            canFillBuffer = modbusDriver.SendFc3(CommonConstants.MODBUS_SLAVE_ADDR, 0, 100, ref LogRxBuffer, tBoxTx, tBoxRx);//livedata column
                                            if (canFillBuffer)
                                            {
                                                // The row written below is whatever dataStringToFile
                                                // holds at that moment. This method itself only sets
                                                // isNewStringNeeded and fills liveDataWindow.
                                                isNewStringNeeded = true;
                                                // make status green                                            
                                                txtLogStatus.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    txtLogStatus.Background = System.Windows.Media.Brushes.LimeGreen;
                                                }));
                                                System.Threading.Thread.Sleep(30);  //slight delay, looks like file writes data before variable is updated, confused
                                                //writes data string on full second corresponding to UTC
                                                liveDataWindow.FillData(LogRxBuffer);   //this part writes graphics, only GUI reikia tik, is logo rasau bina viska
                                                liveDataWindow_Buf = liveDataWindow;
                                                DataLog.writeCsv(DataLog.GetDataLogFileName(), dataStringToFile);
                                                // make status green                                            
                                                txtLogStatus.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    txtLogStatus.Background = System.Windows.Media.Brushes.DarkGreen;
                                                }));
                                                System.Threading.Thread.Sleep(10);
                                            }
                                            else
                                            {
                                                //this just to make table looks right. if no data - no information for that second
                                                DataLog.writeCsv(DataLog.GetDataLogFileName(), " ");
                                            }

                                        }
                                    }
                                    #endregion
                                }
                                catch (Exception)
                                {
                                    // Any logging error turns data logging off so the loop does
                                    // not fail on every cycle.
                                    DataLog.enableLogging = false;
                                    if (!lorratoError[10]) { lorratoError[10] = true; } 
                                }
                                #endregion  
                            }


                            //Check if interface got disconnected
                            if (!bmsInterface.IsOpen && bmsInterface.portTimeouted == true) InitAfterBmsConnected();
                            else if (bmsInterface.linkStatus == CommunicationInterface.e_linkStatus.lost) { InitAfterBmsConnected(); }

                            // if task is completed - close the port
                            if (!isTaskRunning)
                            {
                                // On shutdown the port is closed before the loop is left. The
                                // inner loop then stops because the port is closed, and the outer
                                // loop stops because isTaskRunning is false.
                                bmsInterface.Close();
                                break;
                            }
                        }

                        // This is the opened state, in which the port is up but the mode of the
                        // device is not yet known. The normal probe is tried first, then the
                        // bootloader probe. If neither answers, the state stays opened and the
                        // inner loop probes again at once, with no added pause.
                        if (isTaskRunning && bmsInterface.interfaceState == CommunicationInterface.e_intefaceStates.opened)
                        {
                            // probe if previously discovered device is still operating properly
                            if (bmsInterface.ModbusProbe())
                            {
                                bmsInterface.interfaceState = CommunicationInterface.e_intefaceStates.operating;
                            }
                            else
                            {// if unsuccessfull - try deep probe
                                if (bmsInterface.ZalvatiaProbe(CommonConstants.BOOT_SLAVE_ADDR, ref disp))
                                {
                                    // Entering the bootloader clears the identity labels, as at
                                    // connect. Invoke blocks until the UI thread has done this.
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        lblHardwareVersion.Text = "-- --";
                                        lblFirmwareVersion.Text = "-- --";
                                        lblProductNumber.Text = "-- -- -- --";
                                    });
                                    bmsInterface.interfaceState = CommunicationInterface.e_intefaceStates.inBootloader;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a WPF label, so it must be called on the UI thread, because WPF throws on access
        /// from another thread. A null Content would throw here.
        /// </summary>
        public string getStatusString()
        {
            return lblComStatus.Content.ToString();
        }


        #endregion

        #endregion

        #region Public functions
        /// <summary>
        /// Both reads use one temporary array of regQuantity values. minValues.Length and
        /// maxValues.Length values are copied, so each array must be no longer than regQuantity or
        /// Array.Copy throws. If the minimum read fails, false is returned at once. If the maximum
        /// read fails, minValues has already been overwritten.
        /// </summary>
        private bool getSettingsMinMaxVals(EnerBus EN, byte regQuantity, ref short[] minValues, ref short[] maxValues)
        {
            short[] SettingsBufferFromBms = new short[regQuantity];
            if (EN.getSettingsValues(170, regQuantity, (byte)SettingsType.MIN_VALUES, ref SettingsBufferFromBms))
            {
                Array.Copy(SettingsBufferFromBms, minValues, minValues.Length);
            }
            else return false;

            if (EN.getSettingsValues(170, regQuantity, (byte)SettingsType.MAX_VALUES, ref SettingsBufferFromBms))
            {
                Array.Copy(SettingsBufferFromBms, maxValues, maxValues.Length);
            }
            else return false;
            return true;
        }

        //call from settings tab
        public void MarkToUpdateSettingsMinMax()
        {
            // Gives the settings range read five more retries when index 17 comes back as zero.
            // Clearing deviceKnown makes the loop read the identity again before it fetches the
            // ranges. cellViewMinMaxKnown is not reset here.
            minMaxTriesLeft = 5;
            settingsWindow.SetMinMaxInvalid();
            IDTab.deviceKnown = false;
        }

        #endregion

        #region Private functions

        #region Common functions

        /// <summary>
        /// Moves the minimum down to the nearest half and the maximum up to the next half.
        /// Examples: min 3.7 → 3.5, min 3.2 → 3.0, max 4.2 → 4.5, max 4.7 → 5.0, max 4.5 stays 4.5,
        /// and a whole max such as 4.0 becomes 4.5. Math.Truncate rounds toward zero, so a negative
        /// input has a negative remainder and takes the else branches, for example min -1.3 → -1.0.
        /// </summary>
        private void roundToMiddle(double minValue, double maxValue, ref double roundedMinValue, ref double roundedMaxValue)
        {
            double minRounded = Math.Truncate(minValue);
            double minRest = minValue - minRounded;
            double maxRounded = Math.Truncate(maxValue);
            double maxRest = maxValue - maxRounded;

            if (minRest >= 0.5) { roundedMinValue = minValue - (minRest - 0.5); }
            else { roundedMinValue = minValue - minRest; }

            if (maxRest > 0.5) { roundedMaxValue = maxValue + (1 - maxRest); }
            else { roundedMaxValue = maxValue + (0.5 - maxRest); }
        }


        /// <summary>
        /// Half-up rounding to one decimal, done through truncation. Example: 2.36 → 23.6 → 24 →
        /// 2.4, and 2.34 → 2.3. With negative input the remainder is negative and never reaches
        /// 0.5, so -2.36 gives -2.3.
        /// </summary>
        private double roundToTenth(double value)
        {
            double valueRounded = Math.Truncate(value * 10);
            if ((value * 10) - valueRounded >= 0.5) valueRounded += 1;
            return valueRounded / 10;
        }

        /// <summary>
        /// The same method as roundToTenth, scaled by 100. Example: 1.236 → 1.24, and 1.234 → 1.23.
        /// </summary>
        private double roundToHundredth(double value)
        {
            double valueRounded = Math.Truncate(value * 100);
            if ((value * 100) - valueRounded >= 0.5) valueRounded += 1;
            return valueRounded / 100;
        }

        /// <summary>
        /// First rounds half-up to tenths, then moves the result to an even tenth. With "MIN", an
        /// odd value drops by one tenth and an even value drops by two. With "MAX", an odd value
        /// rises by one tenth. Examples: 3.26 MIN → 3.2, 3.24 MIN → 3.0, 3.26 MAX → 3.4, 3.24 MAX →
        /// 3.2. Any other minMax text leaves the tenth-rounded value as it is.
        /// </summary>
        private double roundToTwoTenths(double value, string minMax)
        {
            double valueRounded = Math.Truncate(value * 10);
            if ((value * 10) - valueRounded >= 0.5)
                valueRounded += 1;
            if (valueRounded % 2 != 0)
            {
                if (minMax == "MIN") valueRounded -= 1;
                else if (minMax == "MAX") valueRounded += 1;
            }
            else if (valueRounded % 2 == 0 && minMax == "MIN")
            {
                valueRounded -= 2;
            }
            return valueRounded / 10;
        }

        /// <summary>
        /// Math.Round without a MidpointRounding argument rounds a midpoint to the even digit,
        /// unlike the half-up helpers above.
        /// </summary>
        private double roundToThousadth(double value)
        {
            return (Math.Round(value, 3));
        }
        #endregion


        #region Various tab functions

        /// <summary>
        /// Appends to list each direct child of gridLiveData whose exact runtime type is TextBox.
        /// The GetType comparison leaves out subclasses of TextBox. The control argument is not
        /// read.
        /// </summary>
        private void GetAllTextboxes(Control control, List<TextBox> list) //Get all textboxed in the given form
        {
            gridLiveData.Children.OfType<Control>();
            foreach (Control c in gridLiveData.Children.OfType<TextBox>())
            {
                if (c.GetType() == typeof(TextBox))
                    list.Add((TextBox)c);
                if (c.GetType() == typeof(System.Windows.Controls.Panel) | c.GetType() == typeof(System.Windows.Controls.TabItem) | c.GetType() == typeof(System.Windows.Controls.GroupBox))
                    GetAllTextboxes(c, list);
            }
        }

        /// <summary>
        /// Matches properties by exact, case-sensitive name over the public properties. The first
        /// destination property with that name and an assignable type receives the source value. A
        /// destination property without a setter makes SetValue throw. Source properties with no
        /// match are ignored.
        /// </summary>
        public static void CopyPropertyValues(object source, object destination)
        {
            var destProperties = destination.GetType().GetProperties();

            foreach (var sourceProperty in source.GetType().GetProperties())
            {
                foreach (var destProperty in destProperties)
                {
                    if (destProperty.Name == sourceProperty.Name &&
                        destProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    {
                        destProperty.SetValue(destination, sourceProperty.GetValue(source, null), null);
                        break;
                    }
                }
            }
        }
        #endregion

        private void MarkSingleShotValuesUpdateFlags()
        {
        }


        #endregion

        #region Micro-functions
        /// <summary>
        /// Turns a combo box item name into a BMS_IO value. The "Active Low" and "Active High"
        /// variants map to the same AIHO output. Any other text, including null, returns unknown.
        /// </summary>
        public MainWindow.BMS_IO Get_IO_ByName(string ioName)
        {
            switch (ioName)
            {
                default:
                    return MainWindow.BMS_IO.unknown;
                case "AIDO1":
                    return MainWindow.BMS_IO.AIDO1;
                case "AIDO2":
                    return MainWindow.BMS_IO.AIDO2;
                case "DIDO1":
                    return MainWindow.BMS_IO.DIDO1;
                case "DIDO2":
                    return MainWindow.BMS_IO.DIDO2;
                case "AIHO1":
                case "AIHO1 Active Low":
                case "AIHO1 Active High":
                    return MainWindow.BMS_IO.AIHO1;
                case "AIHO2":
                case "AIHO2 Active Low":
                case "AIHO2 Active High":
                    return MainWindow.BMS_IO.AIHO2;
            }
        }

        /// <summary>
        /// Selected items must be KeyValuePair&lt;string, ZALVATIAComboBoxItem&gt;, or the cast
        /// throws. With no selection a placeholder pair keyed "-" is returned.
        /// </summary>
        private KeyValuePair<string, ZALVATIAComboBoxItem> GetComboBoxSelectedItemKeyValuePair(ref ComboBox box)
        {
            if (box.SelectedItem != null)
            {
                return (KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem;
            }
            else
                return new KeyValuePair<string, ZALVATIAComboBoxItem>("-", new ZALVATIAComboBoxItem(1, true));

        }
        /// <summary>
        /// Returns the key of the selected pair, or "-" when nothing is selected, the same
        /// placeholder key that GetComboBoxSelectedItemKeyValuePair uses.
        /// </summary>
        private string GetComboBoxSelectedItemName(ref ComboBox box)
        {
            if (box.SelectedItem != null)
                return ((KeyValuePair<string, ZALVATIAComboBoxItem>)box.SelectedItem).Key;
            return "-";
        }


        /// <summary>
        /// This is the reverse of Get_IO_ByName, but it depends on the box. Boxes that choose a
        /// switch or precharge polarity list both polarity items for AIHO1/AIHO2. Other boxes list
        /// the plain name. A BMS_IO without a case, including unknown, gives "AIDO1".
        /// </summary>
        private string[] Get_IO_Name(MainWindow.BMS_IO io, string boxName)
        {
            switch (io)
            {
                default:
                    return new string[] { "AIDO1" };
                case MainWindow.BMS_IO.AIDO1:
                    return new string[] { "AIDO1" };
                case MainWindow.BMS_IO.AIDO2:
                    return new string[] { "AIDO2" };
                case MainWindow.BMS_IO.DIDO1:
                    return new string[] { "DIDO1" };
                case MainWindow.BMS_IO.DIDO2:
                    return new string[] { "DIDO2" };
                case MainWindow.BMS_IO.AIHO1:
                    switch (boxName)
                    {
                        default:
                            return new string[] { "AIHO1" };
                        case "cbSinglePortST":
                        case "cbLoadSwitchType":
                        case "cbLoadPrecharge":
                        case "cbChargerSwitchType":
                            return new string[] { "AIHO1 Active Low", "AIHO1 Active High" };
                        case "cbLoadWakeup":
                        case "cbChargerDetection":
                            return new string[] { "AIHO1" };
                    }
                case MainWindow.BMS_IO.AIHO2:
                    switch (boxName)
                    {
                        default:
                            return new string[] { "AIHO2" };
                        case "cbSinglePortST":
                        case "cbLoadSwitchType":
                        case "cbLoadPrecharge":
                        case "cbChargerSwitchType":
                            return new string[] { "AIHO2 Active Low", "AIHO2 Active High" };
                        case "cbLoadWakeup":
                        case "cbChargerDetection":
                            return new string[] { "AIHO2" };
                    }
            }
        }

        /// <summary>
        /// Enables in SettingsFields[box.Name] every item that Get_IO_Name lists for this box. The
        /// analog outputs are skipped for cbDisplaySpeedSensorInput, while DIDO items are enabled
        /// for it as well. A missing box or item key throws. The result is always true.
        /// </summary>
        private bool CbEnableIO(ComboBox box, MainWindow.BMS_IO io)
        {
            switch (io)
            {
                case MainWindow.BMS_IO.AIDO1:
                case MainWindow.BMS_IO.AIDO2:
                case MainWindow.BMS_IO.AIHO1:
                case MainWindow.BMS_IO.AIHO2:
                    if(!box.Name.Equals("cbDisplaySpeedSensorInput"))
                    {      
                        foreach (string item in Get_IO_Name(io, box.Name))
                        {
                            SettingsFields[box.Name].comboBoxItems[item].IsEnabled = true;
                        }
                    }
                    break;
                case MainWindow.BMS_IO.DIDO1:
                case MainWindow.BMS_IO.DIDO2:
                    foreach (string item in Get_IO_Name(io, box.Name))
                    {
                        SettingsFields[box.Name].comboBoxItems[item].IsEnabled = true;
                    }
                    break;
                case MainWindow.BMS_IO.unknown:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Mirrors CbEnableIO but disables the items. Unlike the enable method it returns false for
        /// unknown and true otherwise.
        /// </summary>
        private bool CbDisableIO(ComboBox box, MainWindow.BMS_IO io)
        {
            switch (io)
            {
                case MainWindow.BMS_IO.AIDO1:
                case MainWindow.BMS_IO.AIDO2:
                case MainWindow.BMS_IO.AIHO1:
                case MainWindow.BMS_IO.AIHO2:
                    if (!box.Name.Equals("cbDisplaySpeedSensorInput"))
                    {

                        foreach (string item in Get_IO_Name(io, box.Name))
                        {
                            SettingsFields[box.Name].comboBoxItems[item].IsEnabled = false;
                        }

                    }
                    break;
                case MainWindow.BMS_IO.DIDO1:
                case MainWindow.BMS_IO.DIDO2:
                    foreach (string item in Get_IO_Name(io, box.Name))
                    {
                        SettingsFields[box.Name].comboBoxItems[item].IsEnabled = false;
                    }
                    break;
                case MainWindow.BMS_IO.unknown:
                    return false;
            }
            return true;
        }
        #endregion
    }
}
