/*
 * Builds and checks the framed packets of a firmware-update exchange carried over bmsInterface. A
 * frame is an 8-byte link header, an 8-byte transport header, optional data and a 2-byte CRC; each
 * header field is a byte pair with fixed tag bits or a complement, so the getters can reject
 * malformed bytes. Send methods fill a buffer with AddDataLinkHeader, AddTransportHeader, AddData
 * and AddCRC in that order, sharing one running index, then clear the port buffers, write, and
 * check the reply's CRC, prefix nibble and source ID. Get methods wait under a given read timeout
 * for frames the device sends.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Windows.Controls;
using CalvaRo;

namespace Battery_Insider
{
    /// <summary>
    /// Keeps no frame state between calls; each Send or Get method makes its own buffers, and only
    /// ZalvatiaStatus and portStatus live on the instance.
    /// </summary>
    class zalvatiaProtocol
    {
        /// <summary>
        /// A bodyless frame is 8 link + 8 transport + 2 CRC = 18 bytes, the size read for ready and
        /// done frames; the firmware-started reply is read as 8 bytes, and its last two are the
        /// ones CheckResponseCRC compares.
        /// </summary>
        const byte READY_RESPONSE_LENGTH = 18;
        const byte DONE_RESPONSE_LENGTH = 18;
        const byte FW_STARTED_RESPONSE_LENGTH = 8;

        /// <summary>
        /// A 5-bit link field's first byte carries 0xA0 (101) in its top three bits and its second
        /// byte 0x40 (010), which is ~0xA0 masked to those bits; 0x60 is the upper nibble of the
        /// info prefix byte.
        /// </summary>
        const byte PREFIX_LINK0 = 0x60;
        const byte PREFIX_LINK1 = 0xA0;
        const byte PREFIX_LINK2 = 0x40;

        /// <summary>
        /// Transport pack fields carry 6 bits per byte, tagged 10 on the low byte and 01, the
        /// complement of 10, on the high byte.
        /// </summary>
        const byte PREFIX_TRANS0 = 0x80;
        const byte PREFIX_TRANS1 = 0x40;

        const byte NACK_LSB_NIBBLE = 0x00;

        /// <summary>
        /// Reads, buffer discards, timeouts and most writes go through this interface; SendFirmReq
        /// alone writes through a SerialPort it is given.
        /// </summary>
        private CommunicationInterface bmsInterface;
        private Boolean portStatus;
        /// <summary>
        /// Text of the last outcome; paths that return false on an interface error leave it
        /// unchanged, so it can still describe an earlier call.
        /// </summary>
        public String ZalvatiaStatus;

        /// <summary>
        /// Keeps the object the caller's variable refers to now; the ref gives no link to later
        /// changes of that variable.
        /// </summary>
        public zalvatiaProtocol(ref CommunicationInterface intfc)
        {
            bmsInterface = intfc;
        }

        ~zalvatiaProtocol()
        {
        }

        public void AssignSerialPort(SerialPort sPort)
        {
            return;
        }

        public Boolean Open(string portName, int baudRate, int databits, Parity parity, StopBits stopBits)
        {
            return true;
        }

        public Boolean IsPortOpen
        {
            get {
                // Each read copies bmsInterface.IsOpen into portStatus and returns it.
                return portStatus = bmsInterface.IsOpen;
            }
        }

        public Boolean Close()
        {
            return true;
        }

        /// <summary>
        /// CRC-16 in the Modbus form (start 0xFFFF, reflected polynomial 0xA001) over every byte
        /// except the last two, which are the CRC slots; the low byte goes to CRC[0], the high to
        /// CRC[1]. The message must already include those two slots, and with fewer than three
        /// bytes the result stays 0xFFFF.
        /// </summary>
        static void GetCRC(byte[] message, ref byte[] CRC)
        {
            UInt16 CRCFull = 0xFFFF;
            UInt16 lsb = 0;
            byte CRCHigh = 0xFF, CRCLow = 0xFF;

            for( int j = 0; j < (message.Length - 2); j++){
                CRCFull = (UInt16)((CRCFull) ^ (message[j]));
                for (int i = 0; i < 8; i++)
                {
                    lsb = (UInt16)(CRCFull & 0x0001);
                    CRCFull = (UInt16)((CRCFull >> 1) & 0x7FFF);
                    if (lsb == 1)
                    {
                        CRCFull = (UInt16)(CRCFull ^ 0xA001);
                    }
                }
            }

            CRC[1] = CRCHigh = (byte)((CRCFull >> 8) & 0x00FF);
            CRC[0] = CRCLow = (byte)((CRCFull) & 0x00FF);
        }

        /// <summary>
        /// Accepts byte 0 only if its upper nibble is 0x6 and byte 1 is its exact complement, then
        /// returns the lower nibble, the control bits; a frame from AddDataLinkHeader starts 0x6C,
        /// 0x93 and yields 0xC, and any mismatch returns 0.
        /// </summary>
        public static byte getLinkInfoPrefix(byte[] response)
        {
            if (((response[0] & 0xF0) == PREFIX_LINK0) && (response[0] == (byte)(~response[1])))
            {
                return (byte)(response[0] & 0x0F);
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the 10-bit ID from the low 5 bits of bytes 2 and 3 after checking their 101/010
        /// tags, then casts to byte, so only the low 8 bits come back; e.g. 0xA5, 0x41 gives 5 |
        /// 1&lt;&lt;5 = 37.
        /// </summary>
        public static byte getLinkSourceID(byte[] response)
        {
            if (((response[2] & 0xE0) == PREFIX_LINK1) && ((response[3] & 0xE0) == PREFIX_LINK2))
            {
                return (byte)((response[2] & 0x1F) | ((response[3] & 0x1F) << 5));
            }
            return 0;
        }

        /// <summary>
        /// Maps the low 6 bits of byte 16, the first byte after both headers, to a message; the top
        /// two bits are ignored, so 0x47 reads as 7, the firmware CRC complement error, and codes
        /// above 8 give "Unknown status". The response needs at least 17 bytes.
        /// </summary>
        public static string getStatusString(byte[] response)
        {
            string status = null;

            switch (response[16] & 0x3F)
            {
                case 0: status = "Status : OK";
                    break;
                case 1: status = "Header Size Error";
                    break;
                case 2: status = "Other packet size error";
                    break;
                case 3: status = "Header CRC does not matches ~CRC";
                    break;
                case 4: status = "Header CRC calculated mismatch";
                    break;
                case 5: status = "Error Flash Size";
                    break;
                case 6: status = "Invalid firmware size";
                    break;
                case 7: status = "Firmware CRC does not matches ~CRC";
                    break;
                case 8: status = "Firmware CRC calculated mismatch";
                    break;
                default: status = "Unknown status";
                    break;
            }
            return status;
        }

        /// <summary>
        /// Same decoding as getLinkSourceID, on bytes 6 and 7.
        /// </summary>
        public byte getLinkTargetID(byte[] response)
        {
            if (((response[6] & 0xE0) == PREFIX_LINK1) && ((response[7] & 0xE0) == PREFIX_LINK2))
            {
                return (byte)((response[6] & 0x1F) | ((response[7] & 0x1F) << 5));
            }
            return 0;
        }

        /// <summary>
        /// Checks the 101/010 tags on bytes 4 and 5 and that byte 4 is the complement of byte 5,
        /// then returns the 5-bit command; command 5 travels as 0xA5, 0x5A. A failed check returns
        /// 0.
        /// </summary>
        private byte getCommandID(byte[] response)
        {
            if (((response[4] & 0xE0) == PREFIX_LINK1) && ((response[5] & 0xE0) == PREFIX_LINK2) && (response[4] == (byte)~response[5]))
            {
                return (byte)(response[4] & 0x1F);
            }
            return 0;
        }

        /// <summary>
        /// Returns the low 5 bits of byte 8 when bytes 8 and 9 carry the 101/010 tags; unlike
        /// getCommandID it does not compare the pair as complements. The response needs at least 10
        /// bytes.
        /// </summary>
        private byte getPayloadType(byte[] response)
        {
            if (((response[8] & 0xE0) == PREFIX_LINK1) && ((response[9] & 0xE0) == PREFIX_LINK2) && response.Length > 6)
            {
                return (byte)(response[8] & 0x1F);
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the 10-bit length from bytes 10 and 11 like the IDs and returns its low 8 bits.
        /// </summary>
        public byte getPayloadLen(byte[] response)
        {
            if (((response[10] & 0xE0) == PREFIX_LINK1) && ((response[11] & 0xE0) == PREFIX_LINK2))
            {
                return (byte)((response[10] & 0x1F) | ((response[11] & 0x1F) << 5));
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds a 12-bit count from the low 6 bits of bytes 12 and 13 after checking their
        /// 10/01 tags and returns its low 8 bits; e.g. 0xA4, 0x41 gives 36 | 1&lt;&lt;6 = 100.
        /// </summary>
        public byte getTotalPacks(byte[] response)
        {
            if (((response[12] & 0xC0) == PREFIX_TRANS0) && ((response[13] & 0xC0) == PREFIX_TRANS1))
            {
                return (byte)((response[12] & 0x3F) | ((response[13] & 0x3F) << 6));
            }
            return 0;
        }

        /// <summary>
        /// Same decoding as getTotalPacks, on bytes 14 and 15.
        /// </summary>
        public byte getCurrentPack(byte[] response)
        {
            if (((response[14] & 0xC0) == PREFIX_TRANS0) && ((response[15] & 0xC0) == PREFIX_TRANS1))
            {
                return (byte)((response[14] & 0x3F) | ((response[15] & 0x3F) << 6));
            }
            return 0;
        }

        public string getZalvatiaStatus()
        {
            return ZalvatiaStatus;
        }

        /// <summary>
        /// Writes 8 link bytes at message[bytesAdded] and advances bytesAdded by 8; the buffer must
        /// have room. The flags below are fixed locals, so the control nibble is always 0b1100 (ack
        /// requested, end of source, single target, not end of target) and the first pair always
        /// 0x6C, 0x93. IDs keep 10 bits split 5/5; e.g. source 37 becomes 0xA5, 0x41, where ~0xA0
        /// &amp; 0xE0 = 0x40 supplies the second byte's tag.
        /// </summary>
        public static void AddDataLinkHeader(byte commandID, int sourceID, int targetID, ref byte[] message, ref int bytesAdded)
        {
            byte prefixCrc = 0, controlBits = 0;
            int prefix = 0b0110; // link info prefix, placed in the upper nibble
            byte sourceConfig = PREFIX_LINK1;
            byte targetConfig = sourceConfig;
            int ackServiced = 0b1;
            bool endOfSRC = true, endOfTarget = false, multicastDest = false;

            if (ackServiced != 0) // device asks to send ack
                controlBits |= 0b1000;
            else
                controlBits &= 0b0111;

            if (endOfSRC)
                controlBits |= 0b0100;
            else
                controlBits &= 0b1011;

            if (multicastDest)
                controlBits |= 0b0010;
            else
                controlBits &= 0b1101;  // only 1 address, it is not multicast msg to more than 1 device

            if (endOfTarget)
                controlBits |= 0b0001;
            else
                controlBits &= 0b1110;
            
            prefixCrc = (byte)((prefix << 4) | (controlBits & 0xF));

            message[bytesAdded++] = prefixCrc;                  // 1st byte
            message[bytesAdded++] = (byte)(~prefixCrc);         // 2nd byte

            message[bytesAdded++] = (byte)(((sourceID & 0x1F)) | sourceConfig);
            message[bytesAdded++] = (byte)((((sourceID & 0x3E0) >> 5)) | (byte)((~sourceConfig) & 0xE0));

            // The command byte shares the 101 tag and is followed by its full complement, which
            // getCommandID compares.
            byte commandCrc = (byte)(((commandID & 0x1F)) | targetConfig);
            message[bytesAdded++] = commandCrc;
            message[bytesAdded++] = (byte)~commandCrc;

            message[bytesAdded++] = (byte)(((targetID & 0x1F)) | targetConfig);
            message[bytesAdded++] = (byte)((((targetID & 0x3E0) >> 5)) | (byte)((~targetConfig) & 0xE0));
        }

        /// <summary>
        /// Writes the 8 transport bytes and advances bytesAdded by 8. Payload type is 5 bits
        /// followed by its complement; payload length splits 5/5 like the IDs, so up to 1023
        /// round-trips; total and current pack split 6/6 with 10/01 tags, so up to 4095 fits, e.g.
        /// 100 becomes 0xA4, 0x41.
        /// </summary>
        public static void AddTransportHeader(byte payloadType, int payloadLength, int totalPacks, int currentPack, ref byte[] message, ref int bytesAdded)
        {
            byte lengthConfig = PREFIX_LINK1;
            byte packConfig = PREFIX_TRANS0;
            byte payloadTypeCrc = (byte)((payloadType & 0x1F) | lengthConfig);
            message[bytesAdded++] = payloadTypeCrc;
            message[bytesAdded++] = (byte)~payloadTypeCrc;

            message[bytesAdded++] = (byte)((payloadLength & 0x1F) | lengthConfig);
            message[bytesAdded++] = (byte)(((((payloadLength & 0x3E0) >> 5)) | ((~lengthConfig) & 0xE0)));

            message[bytesAdded++] = (byte)(((totalPacks & 0x3F)) | packConfig);
            message[bytesAdded++] = (byte)(((((totalPacks & 0x0FC0) >> 6)) | ((~packConfig) & 0xC0)));

            message[bytesAdded++] = (byte)(((currentPack & 0x3F)) | packConfig);
            message[bytesAdded++] = (byte)(((((currentPack & 0x0FC0) >> 6)) | ((~packConfig) & 0xC0)));
        }

        /* Data is supposed to be added to frame after headers are added */ 
        public void AddData(byte[] data, ref byte[] message, ref int bytesAdded)
        {
            // A null array adds nothing; otherwise each byte follows the headers, and a buffer
            // without room throws IndexOutOfRangeException.
            if (data != null)
            {
                foreach(byte d in data)
                {
                    message[bytesAdded++] = d;
                }
            }
        }

        /// <summary>
        /// Resizing to exactly bytesAdded + 2 trims the unused tail of the MAX_FIRMWARE_PACKET
        /// buffer, so GetCRC, which skips the last two bytes, covers just the frame, and later
        /// writes of packet.Length send only the frame and its CRC. bytesAdded ends equal to the
        /// new length.
        /// </summary>
        public static void AddCRC(ref byte[] message, ref int bytesAdded)
        {
            byte[] crc = new byte[2];
            Array.Resize<byte>(ref message, (bytesAdded + 2));

            GetCRC(message, ref crc);
            message[bytesAdded++] = crc[0];
            message[bytesAdded++] = crc[1];
        }

        /// <summary>
        /// Sends a bodyless request (command 5, payload type 0) through the given SerialPort but
        /// reads the reply with GetResponse through bmsInterface, taking exactly ACK_LENGTH bytes
        /// with no leading-zero skip. True only when the CRC matches, the prefix nibble equals
        /// ACK_LSB_NIBBLE and the source ID equals the low 8 bits of slaveAddr; any failing check
        /// is reported as "CRC error".
        /// </summary>
        public Boolean SendFirmReq(SerialPort sp, int slaveAddr, TextBox txt)
        {
            byte[] packet = new byte[CommonConstants.MAX_FIRMWARE_PACKET];
            byte[] serviceResponse = new byte[CommonConstants.ACK_LENGTH];

            /*  For FW request, no payload, just link headers and transport headers, + 2 bytes of CRC */
            int dataLength = 0;
            int index = 0;
            int totalPacks = 1;
            int currentPack = 1;

            if (sp.IsOpen)
            {
                // Stale bytes are discarded first so an older reply is not taken as this request's
                // ACK.
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();
                AddDataLinkHeader(0x5 /* FW Request */, CommonConstants.PC_ADDRESS, slaveAddr, ref packet, ref index);
                AddTransportHeader(0, dataLength, totalPacks, currentPack, ref packet, ref index);
                AddCRC(ref packet, ref index);

                try
                {
                    sp.Write(packet, 0, packet.Length);
                    if (GetResponse(ref serviceResponse) == false)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ZalvatiaStatus = "Error in write event: " + ex.Message;
                    return false;
                }

                if (CheckResponseCRC(serviceResponse) == true && (getLinkInfoPrefix(serviceResponse) == CommonConstants.ACK_LSB_NIBBLE) && getLinkSourceID(serviceResponse) == (byte)slaveAddr)
                {
                    ZalvatiaStatus = "Write successful";
                    return true;
                }
                else
                {
                    ZalvatiaStatus = "CRC error";
                    return false;
                }
            }
            else
            {
                ZalvatiaStatus = "Serial port not open";
                return false;
            }  
        }

        /// <summary>
        /// Two reads: first the ACK_LENGTH-byte ACK to a request with payload type 5, then, after
        /// setting the read timeout to 2000, a STATUS_LENGTH-byte frame whose byte 16
        /// getStatusString decodes. status is written only when both frames pass their CRC checks;
        /// the second frame's prefix and source are not checked.
        /// </summary>
        public Boolean SendStatusReq(int slaveAddr, ref String status)
        {
            byte[] packet = new byte[CommonConstants.MAX_FIRMWARE_PACKET];
            byte[] serviceResponse = new byte[CommonConstants.ACK_LENGTH];

            /*  For status request, no payload, just link headers and transport headers, + 2 bytes of CRC */
            int dataLength = 0;
            int index = 0;
            int totalPacks = 1;
            int currentPack = 1;

            if (bmsInterface.IsOpen)
            {
                AddDataLinkHeader(0x5 /* FW Request */, CommonConstants.PC_ADDRESS, slaveAddr, ref packet, ref index);
                AddTransportHeader(0x5, dataLength, totalPacks, currentPack, ref packet, ref index);
                AddCRC(ref packet, ref index);

                // The || skips the input discard when the output discard already failed; either
                // failure returns false without status text.
                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                {
                    return false;
                }

                try
                {
                    if (bmsInterface.SendData(packet, packet.Length) == CommunicationInterface.e_operationStatus.ioException)
                    {
                        return false;
                    }
                    if(GetResponseSkippingZero(ref serviceResponse)==false)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ZalvatiaStatus = "Error in write event: " + ex.Message;
                    return false;
                }

                if (CheckResponseCRC(serviceResponse) == true && (getLinkInfoPrefix(serviceResponse) == CommonConstants.ACK_LSB_NIBBLE) && (getLinkSourceID(serviceResponse) == (byte)slaveAddr))
                {
                    ZalvatiaStatus = "Write successful";
                    if (bmsInterface.SetReadTimeout(2000) == CommunicationInterface.e_operationStatus.ioException)
                    {
                        return false;
                    }
                    // Resize keeps the ACK bytes at the front, but the next read overwrites every
                    // slot from index 0.
                    Array.Resize<byte>(ref serviceResponse, CommonConstants.STATUS_LENGTH);
                    if (GetResponseSkippingZero(ref serviceResponse) == false)
                    {
                        return false;
                    }
                    if (CheckResponseCRC(serviceResponse) == true)
                    {
                        status = getStatusString(serviceResponse);
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    ZalvatiaStatus = "CRC error or got NACK";
                    return false;
                }
            }
            else
            {
                ZalvatiaStatus = "Serial port not open";
                return false;
            }
        }

        /// <summary>
        /// Waits under the given timeout for an 18-byte frame and accepts it when its CRC matches,
        /// its payload type is 1 and its command ID is 5. Exceptions are shown in a message box
        /// rather than stored in ZalvatiaStatus.
        /// </summary>
        public Boolean GetReadyResponse(int timeout)
        {
            byte[] response = new byte[READY_RESPONSE_LENGTH];
            
            if (bmsInterface.SetReadTimeout(timeout) == CommunicationInterface.e_operationStatus.ioException)
            {
                return false;
            }
           
            try
            {
                if (GetResponseSkippingZero(ref response) == false)
                {
                    return false;
                }

                if (CheckResponseCRC(response) == true)
                {
                    if (getPayloadType(response) == 0x01 && getCommandID(response) == 0x05)
                    {
                        ZalvatiaStatus = "Ready Packet Received";
                        return true;
                    }
                    else
                    {
                        ZalvatiaStatus = "Bad Packet Format";
                        return false;
                    }
                }
                else
                {
                    ZalvatiaStatus = "CRC error";
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Warning");
                return false;
            }
        }

        /// <summary>
        /// Sends one firmware pack: payload type 7, length from dataToSend.Length, the caller's
        /// pack numbers, then the data. dataToSend must be non-null, since its Length is read
        /// before AddData, and 16 header bytes plus the data must fit MAX_FIRMWARE_PACKET. The ACK
        /// is read with GetResponse, so a leading zero is not dropped here.
        /// </summary>
        public Boolean SendFirmData(int slaveAddr, byte[] dataToSend, int totalPacks, int currentPack,
                                        System.Windows.Controls.TextBox tBoxT, System.Windows.Controls.TextBox tBoxR)
        {
            byte[] packet = new byte[CommonConstants.MAX_FIRMWARE_PACKET];
            byte[] serviceResponse = new byte[CommonConstants.ACK_LENGTH];
            int index = 0;

            if (bmsInterface.IsOpen)
            {
                AddDataLinkHeader(0x5 /* FW Request */, CommonConstants.PC_ADDRESS, slaveAddr, ref packet, ref index);
                AddTransportHeader(7, dataToSend.Length, totalPacks, currentPack, ref packet, ref index);
                AddData(dataToSend, ref packet, ref index);
                AddCRC(ref packet, ref index);

                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                {
                    return false;
                }

                try
                {
                    if (bmsInterface.SendData(packet, packet.Length) == CommunicationInterface.e_operationStatus.ioException)
                    {
                        return false;
                    }

                    if (GetResponse(ref serviceResponse) == false)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ZalvatiaStatus = "Error in write event: " + ex.Message;
                    return false;
                }

                if (CheckResponseCRC(serviceResponse) == true && (getLinkInfoPrefix(serviceResponse) == CommonConstants.ACK_LSB_NIBBLE) && getLinkSourceID(serviceResponse) == (byte)slaveAddr)
                {
                    ZalvatiaStatus = "Write successful";
                    return true;
                }
                else
                {
                    ZalvatiaStatus = "CRC error";
                    return false;
                }
            }
            else
            {
                ZalvatiaStatus = "Serial port not open";
                return false;
            }
        }
        
        /// <summary>
        /// Accepts an 8-byte frame on a matching CRC and command ID 8; only link-header bytes fit
        /// in 8, so no transport field is checked.
        /// </summary>
        public Boolean getFWStartedResponse(int timeout)
        {
            byte[] response = new byte[FW_STARTED_RESPONSE_LENGTH];

            if (bmsInterface.SetReadTimeout(timeout) == CommunicationInterface.e_operationStatus.ioException)
            {
                return false;
            }

            try
            {
                if (GetResponseSkippingZero(ref response) == false)
                {
                    return false;
                }

                if (CheckResponseCRC(response) == true)
                {
                    if (getCommandID(response) == 0x08)
                    {
                        ZalvatiaStatus = "FW Started Packet Received";
                        return true;
                    }
                    else
                    {
                        ZalvatiaStatus = "Bad Packet Format";
                        return false;
                    }
                }
                else
                {
                    ZalvatiaStatus = "CRC error";
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Warning");
                return false;
            }
        }

        /// <summary>
        /// Accepts an 18-byte frame whose CRC matches and whose payload type is 2; the command ID
        /// is not checked.
        /// </summary>
        public Boolean GetDoneResponse(int timeout)
        {
            byte[] response = new byte[DONE_RESPONSE_LENGTH];

            if (bmsInterface.SetReadTimeout(timeout) == CommunicationInterface.e_operationStatus.ioException)
            {
                return false;
            }

            try
            {
                if (GetResponseSkippingZero(ref response) == false)
                {
                    return false;
                }

                if (CheckResponseCRC(response) == true)
                {
                
                    if (getPayloadType(response) == 0x02)
                    {
                        
                        ZalvatiaStatus = "Done Packet Received";
                        return true;
                    }
                    else
                    {
                        ZalvatiaStatus = "Bad Packet Format";
                        return false;
                    }
                }
                else
                {
                    ZalvatiaStatus = "CRC error";
                    return false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Warning");
                return false;
            }
        }

        /// <summary>
        /// Sends a bodyless request with payload type 6, discarding the buffers before the frame is
        /// built, and accepts the ACK under the same three checks as the other requests.
        /// </summary>
        public Boolean SendTargetReset(int slaveAddr)
        {
            byte[] packet = new byte[CommonConstants.MAX_FIRMWARE_PACKET];
            byte[] serviceResponse = new byte[CommonConstants.ACK_LENGTH];

            //   For target reset, no payload, just link headers and transport headers, + 2 bytes of CRC
            int dataLength = 0;
            int index = 0;
            int totalPacks = 1;
            int currentPack = 1;

            if (bmsInterface.IsOpen)
            {
                if ((bmsInterface.DiscardOutBuffer() == CommunicationInterface.e_operationStatus.ioException) ||
                    (bmsInterface.DiscardInBuffer() == CommunicationInterface.e_operationStatus.ioException))
                {
                    return false;
                }
                AddDataLinkHeader(0x5 /* FW Request */, CommonConstants.PC_ADDRESS, slaveAddr, ref packet, ref index);
                AddTransportHeader(6/* Target Reset*/, dataLength, totalPacks, currentPack, ref packet, ref index);
                AddCRC(ref packet, ref index);
                try
                {
                    if(bmsInterface.SendData(packet, packet.Length) == CommunicationInterface.e_operationStatus.ioException)
                    {
                        return false;
                    }
                     if (GetResponseSkippingZero(ref serviceResponse) == false)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ZalvatiaStatus = "Error in write event: " + ex.Message;
                    return false;
                }

                if (CheckResponseCRC(serviceResponse) == true && (getLinkInfoPrefix(serviceResponse) == CommonConstants.ACK_LSB_NIBBLE) && getLinkSourceID(serviceResponse) == (byte)slaveAddr)
                {
                    
                    ZalvatiaStatus = "Write successful";
                    return true;
                }
                else
                {
                    ZalvatiaStatus = "CRC error or got NACK";
                    return false;
                }
            }
            else
            {
                ZalvatiaStatus = "Serial port not open";
                return false;
            }
        }

        /// <summary>
        /// Recomputes the CRC over all bytes but the last two and compares it with them, low byte
        /// first as AddCRC writes it; the whole array is used, so response must be exactly the
        /// frame's length.
        /// </summary>
        public static Boolean CheckResponseCRC(byte[] response)
        {
            byte[] crc = new byte[2];

            GetCRC(response, ref crc);
            if ((crc[0] == response[response.Length - 2]) && (crc[1] == response[response.Length - 1]))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads one byte per slot until response is full; portClosed, timeout, ioException or
        /// timeoutsCountReached returns false with the buffer partly filled, while success and any
        /// other status move to the next slot.
        /// </summary>
        private Boolean GetResponse(ref byte[] response)
        {
            CommunicationInterface.e_operationStatus status = CommunicationInterface.e_operationStatus.notSet;

            for (int i = 0; i < response.Length; i++)
            {
                status = bmsInterface.ReadByte(ref response[i]);
                switch (status)
                {
                    case CommunicationInterface.e_operationStatus.success: continue;
                    case CommunicationInterface.e_operationStatus.portClosed:
                    case CommunicationInterface.e_operationStatus.timeout:
                    case CommunicationInterface.e_operationStatus.ioException:
                    case CommunicationInterface.e_operationStatus.timeoutsCountReached: return false;
                    default: continue;
                }
            }
            return true;
        }

        /* The response is assumed to start at byte 0 of a packet; a leading
         * zero byte is dropped by reading the next byte over it.
         */ 
        private Boolean GetResponseSkippingZero(ref byte[] response)
        {
            int index = 0;

            CommunicationInterface.e_operationStatus status = CommunicationInterface.e_operationStatus.notSet;
           
            // The first byte is read alone so it can be tested for zero.
            status = bmsInterface.ReadByte(ref response[0]);
            switch (status)
            {
                case CommunicationInterface.e_operationStatus.success:
                    break;
                case CommunicationInterface.e_operationStatus.portClosed:
                case CommunicationInterface.e_operationStatus.timeout:
                case CommunicationInterface.e_operationStatus.ioException:
                case CommunicationInterface.e_operationStatus.timeoutsCountReached: return false;
                default: break;
            }

            /* If it starts with 0, read the whole packet again from byte 0 */
            if (response[0] == 0x00)
            {
                // Only one zero is dropped: the loop restarts at index 0 and reads response.Length
                // more bytes, so Length + 1 bytes are taken in all and a second zero stays as byte
                // 0.
                index = 0;
                for (; index < response.Length; index++)
                {
                    status = bmsInterface.ReadByte(ref response[index]);
                    switch (status)
                    {
                        case CommunicationInterface.e_operationStatus.success: continue;
                        case CommunicationInterface.e_operationStatus.portClosed:
                        case CommunicationInterface.e_operationStatus.timeout:
                        case CommunicationInterface.e_operationStatus.ioException:
                        case CommunicationInterface.e_operationStatus.timeoutsCountReached: return false;
                        default: continue;
                    }
                }
                return true;
            }

            else
            {
                // A non-zero first byte stays as byte 0 and the rest fill indexes 1 onward, for
                // exactly response.Length bytes.
                for (index = 1; index < response.Length; index++)
                {
                    status = bmsInterface.ReadByte(ref response[index]);
                    switch (status)
                    {
                        case CommunicationInterface.e_operationStatus.success: continue;
                        case CommunicationInterface.e_operationStatus.portClosed:
                        case CommunicationInterface.e_operationStatus.timeout:
                        case CommunicationInterface.e_operationStatus.ioException:
                        case CommunicationInterface.e_operationStatus.timeoutsCountReached: return false;
                        default: continue;
                    }
                }
                return true;
            }
        }
    }
}
