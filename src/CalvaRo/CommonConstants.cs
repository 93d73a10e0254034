namespace CalvaRo
{
    public static class CommonConstants
    {
        /// <summary>
        /// Const byte and ushort make the compiler reject any value above 255 or 65535.
        /// </summary>
        public const byte MODBUS_SLAVE_ADDR = 0x01;           //byte is 8 bits on ARM so MUST be max 255 (0xFF)
        public const ushort DEFAULT_START_ADDR = 0x0000;        //ushort is 16 bits on ARM so MUST be max 65535 (0xFFFF)
        public const byte PORT_REQUEST_NUM = 4;
        public const byte BT_PORT_REQUEST_NUM = 10;

        public const int MAX_FIRMWARE_PACKET = 1024;
        public const byte ACK_LENGTH = 6;
        public const int PC_ADDRESS = 0x00;
        public const byte ACK_LSB_NIBBLE = 0x04;

        // Watchdog  Command Field Lengths
        public const byte STATUS_LENGTH = +8 + 2 + 6 + 6;

        public const byte BOOT_SLAVE_ADDR = 0x01;           //byte is 8 bits on ARM so MUST be max 255 (0xFF)

        /// <summary>
        /// Both timeouts are ushort, so at most 65535.
        /// </summary>
        public const ushort MAX_ALLOWED_SUBSEQUENT_TIMEOUT = 60;

        public const ushort LINK_LOST_SUBSEQUENT_TIMEOUT = 20; 

    }
}
