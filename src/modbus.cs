/*
 * Talks to a battery management device over a CommunicationInterface using Modbus RTU style
 * frames. Each frame ends with a CRC-16 over all preceding bytes, low byte first, computed by
 * GetCRC. The send methods check that the interface is open, build the request, discard both
 * buffers and send. All but SendFcRestart then read the reply byte by byte, through GetResponse
 * or, for function 7, GetResponseUnknownLength, check its CRC and decode it. Each outcome text is
 * kept in modbusStatus for getModbusStatus. Function codes 7, 9 and 11/13 put values low byte
 * first; 3, 16 and 0xFF put them high byte first.
 */
using System.Windows.Controls;

namespace Battery_Insider
{
    class modbus
    {
        private CommunicationInterface.e_tasksUsingInterface modbusTask;
        public CommunicationInterface bmsInterface;                
               
        /// <summary>
        /// Text describing the last send outcome. It starts null and is left unchanged when a
        /// buffer discard or SendData reports ioException, because those paths return false without
        /// setting it.
        /// </summary>
        private string modbusStatus;
               
        private bool portStatus;

        public modbus(ref CommunicationInterface intfc)
        {
            bmsInterface = intfc;
        }

        ~modbus() { }

        /// <summary>
        /// Reads bmsInterface.IsOpen on every access and stores the result in portStatus before
        /// returning it.
        /// </summary>
        public bool GetPortStatus
        {
            get
            {
                return portStatus = bmsInterface.IsOpen;
            }
        }

        public string GetPort()
        {
            return bmsInterface.goodPort;
        }

        public bool Open(string name)
        {
            if (bmsInterface.interfaceState == CommunicationInterface.e_intefaceStates.opened)
            {
                switch (bmsInterface.interfaceState)
                {
                    case CommunicationInterface.e_intefaceStates.opened:
                        {
                            
                        }
                        break;
                    case CommunicationInterface.e_intefaceStates.operating:
                    case CommunicationInterface.e_intefaceStates.closed:
                    default:
                        break;
                }
            }

            return true;
        }

        public bool Close()
        {
            return true;
        }

        /// <summary>
        /// Computes the Modbus CRC-16 (initial value 0xFFFF, reflected polynomial 0xA001) over
        /// every byte of message except the last two, which form the CRC slot. Callers therefore
        /// pass the whole frame, CRC slot included. The low byte goes to CRC[0] and the high byte
        /// to CRC[1], the order frames carry on the wire. A message shorter than three bytes leaves
        /// the CRC at 0xFFFF.
        /// </summary>
        public static void GetCRC(byte[] message, ref byte[] CRC)
        {
            //function returns the CRC as a byte array
            //Function expects that CRC is sent in array in which first byte is CRC LSB
            //ushort order: [CRC MSB][CRC LSB]

            ushort CRCFull = 0xFFFF;
            byte CRCHigh = 0xFF, CRCLow = 0xFF;
            char CRCLSB;

            for (int i = 0; i < (message.Length) - 2; i++)
            {

                // Each byte is XORed into the low bits, then eight shift steps XOR in 0xA001
                // whenever the bit shifted out was 1.
                CRCFull = (ushort)(CRCFull ^ message[i]);

                for (int j = 0; j < 8; j++)
                {
                    CRCLSB = (char)(CRCFull & 0x0001);
                    CRCFull = (ushort)((CRCFull >> 1) & 0x7FFF);

                    if (CRCLSB == 1)
                        CRCFull = (ushort)(CRCFull ^ 0xA001);
                }
            }
            CRC[1] = CRCHigh = (byte)((CRCFull >> 8) & 0xFF);
            CRC[0] = CRCLow = (byte)(CRCFull & 0xFF);
        }

        /// <summary>
        /// Fills the six-byte header: address, function code, then start and register count, each
        /// high byte first; for example, start 0x0102 gives bytes 0x01, 0x02. Any bytes between
        /// index 6 and the CRC slot must be written before this call, because the CRC computed here
        /// covers them and this method leaves them untouched.
        /// </summary>
        public void BuildMessage(byte address, byte type, ushort start, ushort registers, ref byte[] message)
        {
            byte[] CRC = new byte[2];

            message[0] = address;
            message[1] = type;
            message[2] = (byte)(start >> 8);
            message[3] = (byte)start;
            message[4] = (byte)(registers >> 8);
            message[5] = (byte)registers;

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// Writes only the address, command and byte count, so bytes from index 3 up to the CRC
        /// slot must already hold the payload when this runs.
        /// </summary>
        public void BuildMessage_extended13 (byte address, byte type, byte registers, ref byte[] message)
        {
            byte[] CRC = new byte[2];

            message[0] = address;
            message[1] = type;
            // The byte count wraps above 127 registers; for example, 130 * 2 = 260 is stored as 4.
            message[2] = (byte)(registers * 2);

            GetCRC(message, ref CRC);
            message[message.Length - 2] = CRC[0];
            message[message.Length - 1] = CRC[1];
        }

        /// <summary>
        /// Returns true when the last two bytes equal the CRC recomputed over the rest; the
        /// response must be at least two bytes long.
        /// </summary>
        public static bool CheckResponse(byte[] response)
        {
            byte[] messageCRC = new byte[2];
            GetCRC(response, ref messageCRC);
            if ((messageCRC[0] == response[response.Length - 2]) && (messageCRC[1] == response[response.Length - 1]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The return value reflects only the CRC. When the CRC matches, status becomes "OK" if
        /// byte 1 is 1; otherwise it gets the text for the error code in byte 3. Codes above 3
        /// leave status as the caller passed it. A device-reported error therefore still returns
        /// true.
        /// </summary>
        private bool CheckResponseExtended11_13(byte[] response, ref string status)
        {
            byte[] messageCRC = new byte[2];
            GetCRC(response, ref messageCRC);
            if ((messageCRC[0] == response[response.Length - 2]) && (messageCRC[1] == response[response.Length - 1]))
            {
                if (response[1] == 1)            
                    status = "OK";                    
                else
                {
                    switch (response[3])
                    {
                        case 0:
                            status = "Unknown error";
                            break;
                        case 1:
                            status = "Bad Address";
                            break;
                        case 2:
                            status = "Bad Values";
                            break;
                        case 3:
                            status = "Bad Incoming CRC";
                            break;
                        default:
                            break;
                    }                        
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Works like CheckResponseExtended11_13, except that success means byte 1 echoes function
        /// code 9.
        /// </summary>
        private bool CheckResponseExtended9(byte[] response, ref string status)
        {
            byte[] messageCRC = new byte[2];
            GetCRC(response, ref messageCRC);
            if ((messageCRC[0] == response[response.Length - 2]) && (messageCRC[1] == response[response.Length - 1]))
            {
                if (response[1] == 9)
                    status = "OK";
                else
                {
                    switch (response[3])
                    {
                        case 0:
                            status = "Unknown error";
                            break;
                        case 1:
                            status = "Bad Address";
                            break;
                        case 2:
                            status = "Bad Values";
                            break;
                        case 3:
                            status = "Bad Incoming CRC";
                            break;
                        default:
                            break;
                    }
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Fills response one byte per ReadByte call and returns false at the first port-closed,
        /// timeout, IO or timeout-count status, leaving the bytes read so far in place. Because
        /// response is passed by ref, any resize replaces the caller's array.
        /// </summary>
        private bool GetResponse(ref byte[] response)
        {
            CommunicationInterface.e_operationStatus status = CommunicationInterface.e_operationStatus.notSet;

            for (int i = 0; i < response.Length; i++)
            {

                status = bmsInterface.ReadByte(ref response[i]);


                switch (status)
                {
                    case CommunicationInterface.e_operationStatus.portClosed:
                    case CommunicationInterface.e_operationStatus.timeout:
                    case CommunicationInterface.e_operationStatus.ioException:
                    case CommunicationInterface.e_operationStatus.timeoutsCountReached:
                        {                            
                            return false;                            
                        }                        

                    case CommunicationInterface.e_operationStatus.success:
                    default:
                        break;
                }



                // A zero in byte 1 marks a short reply. Resizing to 6 changes the loop bound,
                // which is re-read on each pass, so reading stops after six bytes. For example, an
                // 8-byte FC16 buffer reads only 6, and a 5-byte buffer grows to 6.
                if ((i == 1) && (response[1] == 0x00))
                {
                    System.Array.Resize(ref response, 6);                    
                }
            }
            return true;
        }

        /// <summary>
        /// Writes registers with function 16. The request holds the address, 16, start, count, byte
        /// count, the values high byte first and the CRC; for example, 2 registers give a 13-byte
        /// frame with byte count 4. The reply is read as a fixed 8 bytes, and only its CRC is
        /// checked. values needs at least registers entries.
        /// </summary>
        public bool SendFc16(byte address, ushort start, ushort registers, ushort[] values)
        {
            byte[] response = new byte[8];

            if (bmsInterface.IsOpen)
            {
                byte[] message = new byte[9 + 2 * registers];

                message[6] = (byte)(registers * 2);
                for (int i = 0; i < registers; i++)
                {
                    message[7 + 2 * i] = (byte)(values[i] >> 8);
                    message[8 + 2 * i] = (byte)(values[i]);
                }

                // BuildMessage runs after the values are placed, because the CRC it computes
                // covers them.
                BuildMessage(address, 16, start, registers, ref message);

                

                // Clearing both buffers first keeps stale bytes from being read as part of this
                // reply.
                if((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                
                
                try
                {
                    if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                        return false;
                    
                    
                    if (GetResponse(ref response) == false)
                    {
                        modbusStatus = "No response from BMS";                        
                        return false;
                    }
                }
                catch(System.Exception ex)
                {
                    modbusStatus = "Error in write event: " + ex.Message;
                    return false;
                }


                if (CheckResponse(response))
                    modbusStatus = "Write successful";
                else
                {
                    modbusStatus = "CRC error";
                    return false;
                }
                return true;
            }
            else
            {
                modbusStatus = "Serial port not open";
                return false;
            }

        }

        /// <summary>
        /// Sends device command Cmd with registersToSend values, each low byte first, unlike
        /// SendFc16. The frame is 5 + 2n bytes, so 3 values give 11 bytes. The reply is read as 5
        /// bytes. True means only that the reply's CRC matched. The device's verdict is in
        /// writeStatus, which modbusStatus appends with no separator, giving for example "Write
        /// successfulOK".
        /// </summary>
        public bool SendFc11_13(byte address, byte Cmd, byte registersToSend, ushort[] values, ref string writeStatus)
        {
            if (bmsInterface.IsOpen)
            {                
                byte[] message = new byte[5 + 2 * registersToSend];
                byte[] response = new byte[5];
                byte[] newCRC = new byte[2];
                message[0] = address;
                message[1] = Cmd;
                message[2] = (byte)(registersToSend * 2);
                for (int i = 0; i < registersToSend; i++)
                    {
                    message[3 + 2 * i] = (byte)values[i];
                    message[4 + 2 * i] = (byte)(values[i] >> 8);
                }

                GetCRC(message, ref newCRC);
                message[message.Length - 2] = newCRC[0];
                message[message.Length - 1] = newCRC[1];
                

                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                
                try
                {
                    if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                        return false;
                    
                    
                    if (GetResponse(ref response) == false)
                    {
                        modbusStatus = "No response from BMS";
                        return false;
                    }
                }
                catch (System.Exception ex)
                {
                    modbusStatus = "Error in write event: " + ex.Message;
                    return false;
                }


                if (CheckResponseExtended11_13(response, ref writeStatus))
                    modbusStatus = "Write successful" + writeStatus;
                else
                {
                    modbusStatus = "CRC error in received package";
                    return false;
                }
                return true;
            }
            else
            {
                modbusStatus = "Serial port not open";
                return false;
            }
        }

        /// <summary>
        /// Reads a device block with function 7 that may span several reply packets. The request
        /// carries the address, 7, registersCount and start, low byte first. Each packet's payload,
        /// everything between its 3-byte header and its CRC, is appended to Avalues, and Rvalues is
        /// finally replaced by the collected bytes.
        /// </summary>
        public bool SendFc7(byte address, ushort start, byte registersCount, ref byte[] Rvalues)
        {
            byte type = 0x07;
            byte[] Avalues = new byte[64];
            int collectedLength = 0, toResize = 0;

            if (bmsInterface.IsOpen)
            {                
                byte[] message = new byte[7];
                // The initial length only has to reach byte 2, because GetResponseUnknownLength
                // resizes the array from the packet header.
                byte[] response = new byte[5 + 2 * registersCount];
                byte[] CRC = new byte[2];

                message[0] = address;
                message[1] = type;
                message[2] = registersCount;
                message[3] = (byte)start;
                message[4] = (byte)(start >> 8);

                GetCRC(message, ref CRC);
                message[message.Length - 2] = CRC[0];
                message[message.Length - 1] = CRC[1];
                                
                if((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                
                byte packetsToGet = 0x00;
                try
                {
                    if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                        return false;

                    if (GetResponseUnknownLength(ref response, ref packetsToGet) == false)
                    {
                        modbusStatus = "No response from BMS";
                        return false;
                    }
                    



                    // The payload is copied before the CRC check, but a failed check returns
                    // before Rvalues is assigned.
                    System.Array.Resize(ref Avalues, response.Length - 5);
                    System.Buffer.BlockCopy(response, 3, Avalues, 0, response.Length - 5);
                    collectedLength = response.Length - 5;

                    if (!CheckResponse(response))
                    {
                        modbusStatus = "CRC error";
                        return false;
                    }
                    
                    
                    // packetsToGet is recomputed from each packet's header. The loop therefore
                    // ends when a packet without the continuation bit arrives, not after a count
                    // fixed by the first packet.
                    while (packetsToGet != 0x00)
                    {
                        // Each further packet is read after a 30 ms pause that blocks the calling
                        // thread.
                        System.Threading.Thread.Sleep(30);
                        if (GetResponseUnknownLength(ref response, ref packetsToGet) == false)
                        {
                            modbusStatus = "No response from BMS";
                            return false;
                        }
                        
                        // A packet with a bad CRC fails the call, so no shortened data is
                        // returned and no packet count is taken from a corrupt header.
                        if (CheckResponse(response))
                        {
                            toResize = response.Length - 5;
                            collectedLength = collectedLength + toResize;
                            System.Array.Resize(ref Avalues, collectedLength);
                            System.Buffer.BlockCopy(response, 3, Avalues, collectedLength - toResize, response.Length - 5);
                            modbusStatus = "Read successful";
                            
                        }
                        else
                        {
                            modbusStatus = "CRC error";
                            return false;
                        }
                    }
                    // Rvalues becomes Avalues itself, so its length is the collected payload size,
                    // not registersCount * 2. For example, a 68-byte packet followed by a 15-byte
                    // one gives 63 + 10 = 73 bytes.
                    System.Array.Resize(ref Rvalues, registersCount * 2);
                    Rvalues = Avalues;
                        return true;
                }
                catch (System.Exception ex)
                {
                    modbusStatus = "Error in read event: " + ex.Message;
                    return false;
                }
            }
           else
           {
               modbusStatus = "Serial port not open";
               return false;
            }
        }

        /// <summary>
        /// Reads registers with function 3 and decodes them high byte first into values. It flashes
        /// tBoxT before sending and tBoxR after a good CRC. The reply is read as 5 + 2 * registers
        /// bytes, and values needs registers entries. A 6-byte short reply yields no values but
        /// still reports success when its CRC matches.
        /// </summary>
        public bool SendFc3(byte address, ushort start, ushort registers, ref ushort[] values, TextBox tBoxT, TextBox tBoxR)
        {
            if (bmsInterface.IsOpen)
            {
                byte[] message = new byte[8];
                byte[] response = new byte[5 + 2 * registers];


                BuildMessage(address, 3, start, registers, ref message);

                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                
                try
                {
                    
                        // BeginInvoke queues the colour changes on the box's UI thread, so this
                        // works from a background thread. The 30 ms Sleep blocks this thread
                        // between the two queued changes so the bright colour shows, and it delays
                        // the send by that much.
                        tBoxT.Dispatcher.BeginInvoke(new System.Action(() => tBoxT.Background = System.Windows.Media.Brushes.LimeGreen));
                        System.Threading.Thread.Sleep(30);
                        tBoxT.Dispatcher.BeginInvoke(new System.Action(() => tBoxT.Background = System.Windows.Media.Brushes.DarkGreen));
                    
                    if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                        return false;

                    if (GetResponse(ref response) == false)
                    {
                        modbusStatus = "No response from BMS";
                        return false;
                    }
                }
                catch(System.Exception ex)
                {
                    modbusStatus = "Error in read event: " + ex.Message;
                    return false;
                }


                if (CheckResponse(response))
                {
                    tBoxR.Dispatcher.BeginInvoke(new System.Action(() => tBoxR.Background = System.Windows.Media.Brushes.LimeGreen));
                    System.Threading.Thread.Sleep(30);
                    tBoxR.Dispatcher.BeginInvoke(new System.Action(() => tBoxR.Background = System.Windows.Media.Brushes.DarkGreen));

                    for (int i = 0; i < (response.Length - 5) / 2; i++)
                    {
                        // Bytes 3 + 2i and 4 + 2i form value i; for example, 0x01 then 0x2C give
                        // 300.
                        values[i] = response[2 * i + 3];
                        values[i] <<= 8;
                        values[i] += response[2 * i + 4];
                    }

                    modbusStatus = "Read successful";                    
                }
                else
                {
                    modbusStatus = "CRC error";
                    return false;
                }
                return true;
            }
            else
            {
                modbusStatus = "Serial port not open";
                return false;
            }

        }

        /// <summary>
        /// Sends a function 0xFF frame built like a read request and returns once it is written. No
        /// reply is read, so true does not show that the device acted on it. modbusStatus is not
        /// updated on success.
        /// </summary>
        public bool SendFcRestart(byte address, ushort start, ushort registers)
        {
            if (bmsInterface.IsOpen)
            { 
            byte[] message = new byte[8];
            byte[] response = new byte[5 + 2 * registers];

            BuildMessage(address, 0xFF, start, registers, ref message);

                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                

            try
            {
                if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                    return false;

            }
            catch(System.Exception ex)
            {
                modbusStatus = "Error in read event: " + ex.Message;
                return false;
            }

            return true;
            }
            else
            {
                modbusStatus = "Serial port not open";
                return false;
            }
            
        }
               
        /// <summary>
        /// Writes registersToSend values, low byte first, with function 9 and reads registerstoRead
        /// values from the same reply. The reply buffer is 5 + 4 * registerstoRead bytes because
        /// each returned value takes four payload bytes. True means only that the CRC matched; the
        /// device's verdict is appended to modbusStatus.
        /// </summary>
        public bool SendFc9(byte address, ushort start, ushort registerstoRead, ref ushort[] Rvalues, byte registersToSend, ref ushort[] Tvalues, TextBox tBoxT, TextBox tBoxR)
        {
            string response2 = "";
            if (bmsInterface.IsOpen)
            {                              
                byte[] message = new byte[5 + 2 * registersToSend];
                byte[] response = new byte[5 + 2 * registerstoRead * 2];
                byte[] newCRC = new byte[2];
                message[0] = address;
                message[1] = 0x09;
                message[2] = (byte)(registersToSend * 2);
                for (int i = 0; i < registersToSend; i++)
                {
                    message[3 + 2 * i] = (byte)Tvalues[i];
                    message[4 + 2 * i] = (byte)(Tvalues[i] >> 8);
                }

                GetCRC(message, ref newCRC);
                message[message.Length - 2] = newCRC[0];
                message[message.Length - 1] = newCRC[1];

                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                    return false;
                
                try
                {
                    if (bmsInterface.SendData(message, message.Length) == CommunicationInterface.e_operationStatus.ioException)
                        return false;
                    
                    if (GetResponse(ref response) == false)
                    {
                        modbusStatus = "No response from BMS";
                        return false;
                    }
                }
                catch(System.Exception ex)
                {
                    modbusStatus = "Error in write event: " + ex.Message;
                    return false;
                }


                if (CheckResponseExtended9(response, ref response2))
                {
                    // Of each four-byte group starting at index 3, only the group's last two bytes
                    // are used, low byte first. The (i/2)%2 test picks i = 2, 3, 6, 7, and so on;
                    // j odd keeps i = 3, 7, and so on; i + 2 and i + 3 then address the group's
                    // last two bytes. For the first value, response[5] is the low byte and
                    // response[6] the high byte. Rvalues needs registerstoRead entries.
                    int j = 0; int k = 0;
                    for (int i = 0; i < (response.Length - 5); i++)
                    {
                        if((i/2)%2!=0)
                        {
                            if (j % 2 == 1)
                            {
                                Rvalues[k] = response[i + 3];
                                Rvalues[k] <<= 8;
                                Rvalues[k] += response[i + 2];
                                k++;
                            }                            
                            j++;
                        }
                    }
                    modbusStatus = "Read successful " + response2;                    
                }
                else
                {
                    modbusStatus = "CRC error in received package";
                    return false;
                }
                return true;
            }
            else
            {
                modbusStatus = "Serial port not open";
                return false;
            }
        }

        public string getModbusStatus()
        {
           return modbusStatus;
        }

        /// <summary>
        /// Works like GetResponse, but once byte 2 arrives it sets the packet length and the number
        /// of packets remaining. With bit 0x80 set, the packet is 68 bytes (63 of payload) and the
        /// low six bits give the packet count, this packet included. Otherwise the low six bits are
        /// the payload length and this is the last packet. packetsToGet is left untouched for a
        /// short reply, which a zero in byte 1 marks.
        /// </summary>
        private bool GetResponseUnknownLength(ref byte[] response, ref byte packetsToGet)
        {
            CommunicationInterface.e_operationStatus status = CommunicationInterface.e_operationStatus.notSet;
            int packet= 0x00;

            for (int i = 0; i < response.Length; i++)
            {
                
                status = bmsInterface.ReadByte(ref response[i]);                
                
                
                switch (status)
                {
                    case CommunicationInterface.e_operationStatus.portClosed:
                    case CommunicationInterface.e_operationStatus.timeout:
                    case CommunicationInterface.e_operationStatus.ioException:
                    case CommunicationInterface.e_operationStatus.timeoutsCountReached:
                        {
                            return false;
                        }
                        
                    case CommunicationInterface.e_operationStatus.success:
                    default:
                        break;
                }
         
                if ((i == 1) && (response[1] == 0x00))
                {
                    System.Array.Resize(ref response, 6);                    
                }
                else if ((i==2) && (response[1] != 0x00))
                {                    
                    packet = response[2];
                    if ((packet & 0x80) == 0x80)
                    {
                        System.Array.Resize(ref response, 68);
                        // For example, byte 2 = 0x83 gives a 68-byte packet and 3 - 1 = 2 packets
                        // still to read. A count of 0 in the low bits wraps packetsToGet to 255.
                        packetsToGet = (byte)(packet & 0x3F);
                        packetsToGet--;
                    }
                    else
                    {
                        // For example, byte 2 = 0x0A gives 10 payload bytes and a 15-byte packet;
                        // the mask ignores bit 0x40.
                        System.Array.Resize(ref response, (packet & 0x3F) + 5);                        
                        packetsToGet = 0x00;                        
                    }
                }
            }
            return true;
        }
    }
}
