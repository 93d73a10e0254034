/*
 * Runs a request and reply protocol with a battery management system through the
 * CommunicationInterface given to the constructor; every frame ends in a CRC-16 (start value
 * 0xFFFF, reflected polynomial 0xA001) sent low byte first. Each exchange method clears the
 * interface buffers, builds a frame of address, command byte and optional arguments, and sends it.
 * It then reads the reply byte by byte with GetResponse, for fixed-size replies, or
 * GetResponseUnknownLength, for replies whose third byte gives the length and packet count, and
 * checks it with CheckResponse. Split replies are read in a loop until the packet count from the
 * latest header reaches zero, then joined as bare data or as whole frames. Results come back
 * through ref parameters plus a bool, while enerbusStatus carries a text message about the
 * outcome.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Timers;
using System.Threading;

namespace Battery_Insider {
    class EnerBus {
        /// <summary>
        /// Written only by GetPortOpenStatus, which refreshes it from the interface each time the
        /// property is read.
        /// </summary>
        bool isportOpen;
        /// <summary>
        /// Text about the last exchange, set by the public methods; returns caused by a failed
        /// buffer discard or send leave the previous text in place, so read it only together with
        /// the bool result.
        /// </summary>
        public string enerbusStatus;
        /// <summary>
        /// Every send and read goes through this interface, and this class never opens or closes
        /// it.
        /// </summary>
        CommunicationInterface bmsInterface;

        /// <summary>
        /// Keeps the given interface and sends nothing; the interface must already be open,
        /// otherwise each exchange method returns false with "Serial port not open".
        /// </summary>
        public EnerBus(ref CommunicationInterface intfc) {
            bmsInterface = intfc;
        }
        ~EnerBus() {
        }
        /// 
        /// Calculation CRC
        ///
        /// Message. CRC: output CRC bytes (CRC[0]: low byte, CRC[1]: high byte).
        private void GetCRC(byte[] message, ref byte[] CRC) {
            // CRC-16 with start value 0xFFFF, the checksum that every frame built or checked in
            // this class carries in its last two bytes.
            ushort CRCFull = 0xFFFF;
            byte CRCHigh = 0xFF, CRCLow = 0xFF;
            // Stops two bytes short of the end because callers pass the whole frame with its CRC
            // slots included; for a 4-byte request only bytes 0 and 1 are hashed, and a message
            // shorter than 3 bytes hashes nothing and yields 0xFFFF.
            for (int j = 0; j < message.Length - 2; j++) {
                // Each byte is folded into the low 8 bits, then its bits are shifted out one at a
                // time by the inner loop.
                CRCFull = (ushort)(CRCFull ^ (message[j]));
                for (int i = 0; i < 8; i++) {
                    ushort LSB = (ushort)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);
                    // When the bit shifted out was 1 the reflected polynomial 0xA001 is XORed in,
                    // the LSB-first form of this CRC.
                    if (LSB == 1) {
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                    }
                }
            }
            // CRC must have room for two entries; the high byte goes to index 1 and the low byte
            // to index 0, the order in which callers write it and CheckResponse compares it.
            CRC[1] = CRCHigh = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = CRCLow = (byte)(CRCFull & 0xFF);
        }
        /// 
        /// Receiving answer from BMS.
        ///
        /// Received message; if the function returns FALSE then its value is unknown.
        /// TRUE: Success; FALSE: Receiving error.
        private bool GetResponse(ref byte[] response) {
            // Holds the status of the latest ReadByte; only the failure values listed below end
            // the read.
            CommunicationInterface.e_operationStatus retVal = CommunicationInterface.e_operationStatus.notSet;
            // response.Length is evaluated again on every pass, so the resizes below change how
            // many bytes this loop goes on to read.
            for (int i = 0; i < response.Length; i++) { // For each byte in answer

                // Each byte lands directly in the caller's array slot, so after a false return the
                // array holds a partly filled reply.
                retVal = bmsInterface.ReadByte(ref response[i]);
                switch (retVal)
                {
                    case CommunicationInterface.e_operationStatus.success:
                        {
                            break;
                        }
                    // Any of these four statuses aborts with false; a status not named in the
                    // switch falls through and the byte is kept as if it had been read.
                    case CommunicationInterface.e_operationStatus.ioException:
                    case CommunicationInterface.e_operationStatus.portClosed:
                    case CommunicationInterface.e_operationStatus.timeout:
                    case CommunicationInterface.e_operationStatus.timeoutsCountReached:
                        {
                            return false;
                        }
                }

                // If the received packet is less then 7 bytes (5 bytes + 2 CRC)
                // then truncate array
                if (i == 1 && response[1] == 0) { // Error packet
                    // A zero function byte marks an error reply, handled as a 6-byte frame: the
                    // buffer is grown or cut to 6 and the remaining four bytes are read.
                    Array.Resize(ref response, 6);
                }
                else if (i == 1 && response[1] != 0) { // Correct packet
                    // Starts from the current length, so a function code missing from the table
                    // keeps the size the caller allocated.
                    byte frameLength = (byte)response.Length;
                    // Function codes with a fixed reply size: 0x14, 0x15, 0x18, 0x19 and 0x1A give
                    // 8 bytes, 0x16 and 0x17 give 6; for example a 5-byte buffer whose reply
                    // carries 0x14 grows to 8 and bytes 2 to 7 are then read, while a reply
                    // carrying 0x02 stays at 5.
                    switch (response[1]) {
                        case 0x14:
                            frameLength = 8;
                            break;
                        case 0x15:
                            frameLength = 8;
                            break;
                        case 0x16:
                            frameLength = 6;
                            break;
                        case 0x17:
                            frameLength = 6;
                            break;
                        case 0x18:
                            frameLength = 8;
                            break;
                        case 0x19:
                            frameLength = 8;
                            break;
                        case 0x1A:
                            frameLength = 8;
                            break;
                    }
                    // Array.Resize keeps bytes 0 and 1 already read and hands a new array back
                    // through the ref parameter.
                    Array.Resize(ref response, frameLength);
                }
            }
            // Reached only after every byte up to the final length has been read; the CRC is left
            // for the caller to check.
            return true;
        }//end_GetResponse
        /// 
        /// Receiving answer from BMS with unknown length.
        ///
        /// Received message; if the function returns FALSE then its value is unknown.
        /// TRUE: Success; FALSE: Receiving error.
        private bool GetResponseUnknownLength(ref byte[] response, ref byte packetsToGet)
        {
            CommunicationInterface.e_operationStatus retVal = CommunicationInterface.e_operationStatus.notSet;
            // Same byte-by-byte reading as GetResponse, but the size comes from the length byte at
            // index 2, so the caller's buffer must hold at least 3 bytes for that byte to be
            // reached.
            for (int i = 0; i < response.Length; i++)
            { // For each byte in answer
                retVal = bmsInterface.ReadByte(ref response[i]);
                switch (retVal)
                {
                    case CommunicationInterface.e_operationStatus.success:
                        {
                            break;
                        }
                    case CommunicationInterface.e_operationStatus.ioException:
                    case CommunicationInterface.e_operationStatus.portClosed:
                    case CommunicationInterface.e_operationStatus.timeout:
                    case CommunicationInterface.e_operationStatus.timeoutsCountReached:
                        {
                            return false;
                        }
                }
                // If the received packet is less then 7 bytes (5 bytes + 2 CRC)
                // then truncate array
                if (i == 1 && response[1] == 0)
                { // Error packet
                    // Error replies are sized at index 1, before any length byte exists, and they
                    // leave packetsToGet as it was.
                    Array.Resize(ref response, 6);
                }
                else if (i==2 && response[1] != 0) { // Correct packet
                    // Length byte: bit 7 set means the reply is split over several packets; only
                    // the low six bits are used, as a packet count or as a data length, and bit 6
                    // is ignored.
                    Int32 length = response[2];
                    if ((length & 128) == 128) // More than one packet
                    {
                        // In this branch a packet is read as 68 bytes: 3 header bytes, 63 data
                        // bytes and 2 CRC bytes.
                        Array.Resize(ref response, 68);
                        // The low six bits count the packets including this one, so one is taken
                        // off for those still to come; for example 0x83 gives a count of 3 and
                        // leaves 2 packets to read.
                        packetsToGet = (byte)(length & 63);
                        packetsToGet -= 1;
                    }
                    else
                    {
                        // A single packet's size is its data length from the low six bits plus 5
                        // bytes of header and CRC; for example 0x0A gives a 15-byte frame.
                        Array.Resize(ref response, (length & 63) + 5);
                        // Zero ends the caller's read loop after this packet.
                        packetsToGet = 0; 
                    }

                }
            }
            // As in GetResponse, the CRC is not checked here.
            return true;
        }//end_GetResponseUnknownLength
        /// 
        /// CRC check.
        ///
        /// data. Packet to check.
        /// TRUE: CRC is good; FALSE: wrong CRC.
        private bool CheckResponse(byte[] response) {
            // Needs a frame of at least 2 bytes; the CRC is recomputed over all bytes except the
            // last two.
            byte[] CRC = { 0, 0 };
            GetCRC(response, ref CRC);
            // The stored CRC is expected low byte first, the same order the request builders write
            // it in.
            if ((CRC[0] == response[response.Length - 2]) &&
                (CRC[1] == response[response.Length - 1]))
                return true;
            else return false;
        }//end_CheckResponse
        /// 
        /// Set local port.
        ///
        /// Always returns "OK".
        public string setLocalPort(SerialPort sp) {
            // The port argument is ignored and nothing is configured.
            return "OK";
        }//end_setLocalPort
        public bool GetPortOpenStatus {
            // Asks the interface on every read and caches the answer in isportOpen.
            get { return isportOpen = bmsInterface.IsOpen; }
        }
        /// 
        /// Open port.
        ///
        /// Always returns TRUE.
        public bool Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits) {
            // None of the arguments are used and the interface is not touched.
            return true;
        }//end_Open
        /// 
        /// Close port.
        ///
        /// Always returns TRUE.
        public bool Close() {
            // Leaves the interface open; nothing is closed here.
            return true;
        }
        /// 
        /// Reset field value.
        ///
        /// address. Address to write. setType. Settigns type (setting1 or 2).
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool resetBMSField(byte address, byte setType) {
            // Function code 0x02 sends setType to the given address and expects a 5-byte reply.
            byte functionCode = 0x02;
            byte[] crc = { 0, 0 };
            //////Проверка открыт ли порт
            if (bmsInterface.IsOpen) {
                // Both buffers are cleared so bytes left from an earlier exchange are not read as
                // this reply; because || short-circuits, a failure clearing the output buffer
                // skips clearing the input buffer.
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                // Request layout: address, function code, setType, CRC low byte, CRC high byte.
                byte[] wrBuffer = new byte[5];
                // 0x02 is not in GetResponse's size table, so a normal reply stays at 5 bytes,
                // while an error reply grows it to 6.
                byte[] reBuffer = new byte[5];
                wrBuffer[0] = address;
                wrBuffer[1] = functionCode;
                wrBuffer[2] = setType;
                // GetCRC covers bytes 0 to 2 and the result fills the last two slots.
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                try {
                    // Only an ioException status stops here; any other send status goes on to the
                    // read.
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    // A failed or timed-out read returns false before any CRC check.
                    if (!GetResponse(ref reBuffer)) {
                        enerbusStatus = "No response from BMS: ";
                        return false;
                    }
                }
                catch (Exception e) {
                    enerbusStatus = "Error in read event: " + e.Message;
                    return false;
                }
                // The CRC is checked outside the try, on the fully read frame, before its function
                // byte is looked at.
                if (CheckResponse(reBuffer)) {
                    // A zero function byte is the BMS's error packet: the reset was refused.
                    if (reBuffer[1] == 0) {
                        enerbusStatus = "Error packet from BMS";
                        return false;
                    }
                    enerbusStatus = "Write successful";
                    return true;
                }
                else {
                    enerbusStatus = "CRC error";
                    return false;
                }
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_resetBMSField
        /// 
        /// Get events buffer.
        ///
        /// address. Address to write. eventsType. Buffer type (0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A). eventsList. Output events buffer.
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool readEvents(byte address, byte eventsType, ref byte[] eventsList, TextBox tBoxT, TextBox tBoxR) {
            // Start buffer; it is replaced by a resize to the first packet's data length.
            byte[] eventsBuf = new byte[64];
            int fullDataLength = 0;
            int length = 0;
            byte[] crc = { 0, 0 };
            //////Проверка открыт ли порт
            if (bmsInterface.IsOpen) {
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                // Request layout: address, eventsType, CRC low byte, CRC high byte.
                byte[] wrBuffer = new byte[4];
                // Five bytes are enough to reach the length byte at index 2, and
                // GetResponseUnknownLength resizes the buffer from there.
                byte[] reBuffer = new byte[5];
                byte[] reBuffer2 = new byte[64];
                wrBuffer[0] = address;
                wrBuffer[1] = eventsType;
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                byte packetsToGet = 0;
                try {
                    // BeginInvoke queues each colour change on the text box's dispatcher; the 30
                    // ms sleep between the two changes makes the transmit box blink once per
                    // request.
                    tBoxT.Dispatcher.BeginInvoke(new Action(() => { tBoxT.Background = Brushes.LimeGreen; }));
                    System.Threading.Thread.Sleep(30);
                    tBoxT.Dispatcher.BeginInvoke(new Action(() => { tBoxT.Background = Brushes.DarkGreen; }));
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                    {
                        return false;
                    }
                    // The first packet's data bytes, from index 3 and without the CRC, are copied
                    // before its CRC is checked; on a bad CRC the method returns false with
                    // eventsList untouched and enerbusStatus unchanged.
                    Array.Resize(ref eventsBuf, reBuffer.Length - 5);
                    Buffer.BlockCopy(reBuffer, 3, eventsBuf, 0, reBuffer.Length - 5);
                    // Running total of data bytes collected, used as the append offset for later
                    // packets.
                    fullDataLength = reBuffer.Length - 5; // received whole packet -  5
                    if (!CheckResponse(reBuffer)) //если пришло не сохранять
                    {
                        return false;
                    }
                    // The receive box blinks once for each packet that passes its CRC check.
                    tBoxR.Dispatcher.BeginInvoke(new Action(() => { tBoxR.Background = Brushes.LimeGreen; }));
                    System.Threading.Thread.Sleep(30);
                    tBoxR.Dispatcher.BeginInvoke(new Action(() => { tBoxR.Background = Brushes.DarkGreen; }));
                    // packetsToGet is updated by every read, so a later packet with a bad CRC
                    // ends the read with false instead of counting on from its corrupt header.
                    while (packetsToGet != 0)
                    {
                        // reBuffer still has the previous packet's size and is resized again by
                        // the new header.
                        if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                        {
                            return false;
                        }
                        if (CheckResponse(reBuffer))
                        {
                            tBoxR.Dispatcher.BeginInvoke(new Action(() => { tBoxR.Background = Brushes.LimeGreen; }));
                            System.Threading.Thread.Sleep(30);
                            tBoxR.Dispatcher.BeginInvoke(new Action(() => { tBoxR.Background = Brushes.DarkGreen; }));
                            // For example, after a first packet with header 0x82 (63 data bytes,
                            // one more packet to come) and a second with 0x0A, the total becomes
                            // 73 and the 10 new bytes are copied to offset 63.
                            length = reBuffer.Length - 5; // received whole packet -  5
                            fullDataLength += length;
                            Array.Resize(ref eventsBuf, fullDataLength);
                            Buffer.BlockCopy(reBuffer, 3, eventsBuf, fullDataLength - length, reBuffer.Length - 5);
                            // Set only inside this loop, so a reply that fits in one packet leaves
                            // enerbusStatus as it was.
                            enerbusStatus = "Read successful";
                        }
                        else
                        {
                            enerbusStatus = "CRC error";
                            return false;
                        }
                    }
                    // eventsList receives data bytes only, with every packet's header and CRC
                    // removed.
                    eventsList = eventsBuf;
                    Array.Resize(ref eventsList, fullDataLength);
                }
                catch (Exception e) {
                    enerbusStatus = "Error in read event: " + e.Message;
                    return false;
                }
                return true;
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }

        }//end_readEvents
        /// 
        /// Read packet params.
        ///
        /// address. Address to write. functionCode. Command
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool readPacketParams(byte address, byte functionCode, ref byte[] outParams) {
            // The reply size is chosen by GetResponse from the function byte of the answer.
            byte[] crc = { 0, 0 };
            if (bmsInterface.IsOpen) {
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                // Request layout: address, functionCode, CRC low byte, CRC high byte.
                byte[] wrBuffer = new byte[4];
                // Default of 6 bytes; replies carrying 0x14, 0x15, 0x18, 0x19 or 0x1A grow to 8,
                // and 0x16, 0x17 and all other codes keep 6.
                byte[] reBuffer = new byte[6];
                wrBuffer[0] = address;
                wrBuffer[1] = functionCode;
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];

                try {
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponse(ref reBuffer)) {
                        enerbusStatus = "No response from BMS: ";
                        return false;
                    }
                }
                catch (Exception e) {
                    enerbusStatus = "Error in write event: " + e.Message;
                    return false;
                }
                if (CheckResponse(reBuffer)) {
                    enerbusStatus = "Read successful";
                    // outParams receives the whole frame, address, function byte and CRC included;
                    // unlike resetBMSField there is no test for the zero error byte, so an error
                    // reply with a good CRC also returns true with byte 1 of outParams set to
                    // zero.
                    outParams = reBuffer;
                    return true;
                }
                else {
                    enerbusStatus = "CRC error";
                    return false;
                }
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_ReadPacketParams

        /// 
        /// Get temperatures.
        ///
        /// address. Address to write. temperatures. Output buffer with all received packets.
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool readTemperatures(byte address, ref byte[] temperatures) {
            // Function code 0x1B; the reply may span several packets and is read the same way as
            // in readEvents.
            byte functionCode = 0x1B;
            byte[] tempTemperatures = new byte[64];
            byte[] crc = { 0, 0 };
            //////Проверка открыт ли порт
            if (bmsInterface.IsOpen) {
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                byte[] wrBuffer = new byte[4];
                byte[] reBuffer = new byte[5];
                wrBuffer[0] = address;
                wrBuffer[1] = functionCode;
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                byte packetsToGet = 0;
                try {
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                    {
                        enerbusStatus = "No response from BMS";
                        return false;
                    }
                    if (!CheckResponse(reBuffer))
                    {
                        enerbusStatus = "CRC error";
                        return false;
                    }
                    // ToArray copies the first frame, so later reads into reBuffer do not change
                    // it.
                    tempTemperatures = reBuffer.ToArray();
                    while(packetsToGet != 0)
                    {
                        if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                        {
                            enerbusStatus = "No response from BMS";
                            return false;
                        }
                        // A later packet with a bad CRC fails the whole read.
                        if (CheckResponse(reBuffer))
                        {
                            // Whole frames are joined, header and CRC included, so callers must
                            // step over 3 header bytes and 2 CRC bytes per frame; a 68-byte packet
                            // followed by a 15-byte one gives 83 bytes.
                            tempTemperatures = tempTemperatures.Concat(reBuffer).ToArray();
                            enerbusStatus = "Read successful";
                        }
                        else
                        {
                            enerbusStatus = "CRC error";
                            return false;
                        }
                    }
                    // temperatures is set only when every packet was read and passed its CRC
                    // check.
                    temperatures = tempTemperatures;
                }
                catch (Exception e) {
                    enerbusStatus = "Error in read event: " + e.Message;
                    return false;
                }
                return true;
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_readTemperatures

        /// 
        /// Get cells voltages.
        ///
        /// address. Address to write. cellsVoltages. Output buffer with all received packets.
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool readCellsVoltages(byte address, ref byte[] cellsVoltages) {
            // Same exchange as readTemperatures with function code 0x1C, and the output is
            // likewise the joined raw frames, headers and CRCs included.
            byte functionCode = 0x1C;        
            byte[] tempCellsVoltages = new byte[64];
            byte[] crc = { 0, 0 };
            //////Проверка открыт ли порт
            if (bmsInterface.IsOpen) {
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                byte[] wrBuffer = new byte[4];
                byte[] reBuffer = new byte[5];
                wrBuffer[0] = address;
                wrBuffer[1] = functionCode;
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                byte packetsToGet = 0;
                try {
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                    {
                        enerbusStatus = "No response from BMS";
                        return false;
                    }
                    if (!CheckResponse(reBuffer))
                    {
                        enerbusStatus = "CRC error";
                        return false;
                    }
                    tempCellsVoltages = reBuffer.ToArray();
                    while (packetsToGet != 0)
                    {
                        if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                        {
                            enerbusStatus = "No response from BMS";
                            return false;
                        }
                        if (CheckResponse(reBuffer))
                        {
                            tempCellsVoltages = tempCellsVoltages.Concat(reBuffer).ToArray();
                            enerbusStatus = "Read successful";
                        }
                        else
                        {
                            enerbusStatus = "CRC error";
                            return false;
                        }
                    }
                    cellsVoltages = tempCellsVoltages;

                }
                catch (Exception e) {
                    enerbusStatus = "Error in read event: " + e.Message;
                    return false;
                }
                return true;
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_readCellsVoltages

        /// 
        /// Get all values from setting list.
        ///
        /// address. Address to write. vals. Output values buffer.
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool getSettingsValues(byte address, UInt16 regQuantity, byte setType, ref Int16[] vals) {
            // Function code 0x1D reads regQuantity 16-bit values from the settings list chosen by
            // setType.
            byte functionCode = 0x1D;
            byte[] crc = { 0, 0 };
            //////Проверка открыт ли порт
            if (bmsInterface.IsOpen) {
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                // Request layout: address, 0x1D, setType, regQuantity high byte, regQuantity low
                // byte, CRC low byte, CRC high byte; the count is sent high byte first while the
                // CRC is sent low byte first.
                byte[] wrBuffer = new byte[7];
                // Two bytes per value plus 5 bytes of header and CRC; for example regQuantity 3
                // gives an 11-byte reply, and because 0x1D is not in GetResponse's size table this
                // size is kept.
                byte[] reBuffer = new byte[regQuantity*2 + 5];
                wrBuffer[0] = address;
                wrBuffer[1] = functionCode;
                wrBuffer[2] = setType;
                wrBuffer[3] = (byte)((regQuantity >> 8) & 0xFF);
                wrBuffer[4] = (byte)((regQuantity >> 0) & 0xFF);
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                try {
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponse(ref reBuffer)) {
                        enerbusStatus = "No response from BMS: ";
                        return false;
                    }
                }
                catch (Exception e) {
                    enerbusStatus = "Error in write event: " + e.Message;
                    return false;
                }
                if (CheckResponse(reBuffer)) {
                    enerbusStatus = "Read successful";
                    // Buffer.BlockCopy copies raw bytes from index 3, so each Int16 is built from
                    // two reply bytes in the machine's byte order; vals must already hold at least
                    // regQuantity elements, and since this copy lies outside the try, an exception
                    // from it reaches the caller.
                    Buffer.BlockCopy(reBuffer, 3, vals, 0, reBuffer.Length - 5);
                    return true;
                }
                else {
                    enerbusStatus = "CRC error";
                    return false;
                }
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_getSettingsValues

        /// 
        /// Get product version string.
        ///
        /// address. Address to write. version. Output version buffer.
        /// TRUE: Successful;FALSE: Error in interchange.
        public bool readProductVersion(byte address, byte versionType, ref byte[] version) {
            // Start buffer, replaced by a copy of the first frame.
            byte[] tempVer = new byte[64];
            byte[] crc = { 0, 0 };
            if (bmsInterface.IsOpen) {
                // Request layout: address, versionType, CRC low byte, CRC high byte; here the
                // buffers are cleared after the frame is built, which does not change what is
                // sent.
                byte[] wrBuffer = new byte[4];
                byte[] reBuffer = new byte[5];
                wrBuffer[0] = address;
                wrBuffer[1] = versionType;
                GetCRC(wrBuffer, ref crc);
                wrBuffer[wrBuffer.Length - 2] = crc[0];
                wrBuffer[wrBuffer.Length - 1] = crc[1];
                if (bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException ||
                    bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException) {
                    return false;
                }
                byte packetsToGet = 0;
                try {
                    if (bmsInterface.SendData(wrBuffer, wrBuffer.Length) == CommunicationInterface.e_operationStatus.ioException) {
                        return false;
                    }
                    if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                    {
                        enerbusStatus = "No response from BMS";
                        return false;
                    }
                    // As in the temperature and voltage reads, a bad CRC on the first packet
                    // aborts the read here.
                    if (CheckResponse(reBuffer))
                    {
                        tempVer = reBuffer.ToArray();
                    }
                    else
                    {
                        enerbusStatus = "CRC error";
                        return false;
                    }
                    while (packetsToGet != 0)
                    {
                        if (!GetResponseUnknownLength(ref reBuffer, ref packetsToGet))
                        {
                            enerbusStatus = "No response from BMS";
                            return false;
                        }
                        if (CheckResponse(reBuffer))
                        {
                            tempVer = tempVer.Concat(reBuffer).ToArray();
                            enerbusStatus = "Read successful";
                        }
                        else
                        {
                            // Unlike the other multi-packet reads, a bad CRC here does not end the
                            // read: the frame is left out and the loop goes on with the count
                            // taken from that frame's header.
                            enerbusStatus = "CRC error";
                        }
                    }

                    // Number of version bytes to return: 7 for versionType 0x1F, 5 for any other
                    // type.
                    byte prodVerSize = 5;
                    if (versionType == 0x1E) prodVerSize = 5;
                    if (versionType == 0x1F) prodVerSize = 7;

                    // Array.Resize gives version exactly that length, creating the array if it is
                    // null.
                    Array.Resize(ref version, prodVerSize);
                    // Copied from index 3 of the collected frames, which is the first frame's
                    // data; for 0x1F, a first frame with length byte 0x07 is 12 bytes long and its
                    // 7 data bytes are returned. If fewer than 3 plus that many bytes were
                    // collected, BlockCopy throws and the catch reports it.
                    Buffer.BlockCopy(tempVer, 3, version, 0, prodVerSize);
                }
                catch (Exception e) {
                    enerbusStatus = "Error in read event: " + e.Message;
                    return false;
                }
                return true;
            }
            else {
                enerbusStatus = "Serial port not open";
                return false;
            }
        }//end_ReadProductVersion
    }//end_class
}//end_namespace
