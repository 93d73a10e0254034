/*
 * Shared declarations: a parameterless delegate type, enums whose explicit values fix their
 * numeric codes, and small structs grouping event ranges and a register bit-field location.
 */
using System.Linq;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows;

namespace Battery_Insider
{
    public delegate void SettingsCheckerDelegate();
    /// <summary>
    /// enumerator of ADBMS output command type
    /// </summary>
    public enum PacketParams : byte
    {
        /// <summary>
        /// The codes 20 to 26 are consecutive, one per parameter.
        /// </summary>
        PACKET_VOLTAGE = 20, 
        PACKET_CURRENT = 21, 
        MAX_CELL_VOLT = 22, 
        MIN_CELL_VOLT = 23,  
        ONLINE_STATUS = 24, 
        BMS_UPTIME = 25,    
        SOC = 26, 
    }

    /// <summary>
    /// The members take the values 0, 1 and 2 in the order listed.
    /// </summary>
    enum chargerTypes
    {
        Variable,
        Generic_CC_CV,
        CAN
    }
    /// <summary>
    /// ADBMS online packet status retrieve value from ADBMS has 12 values that need to check
    /// </summary>
    enum BMSOnline
    {
        Permanent_Fault = 144,
        /// <summary>
        /// Each following member is one more than the previous one, so Charging is 145 and Fault,
        /// the twelfth member, is 155.
        /// </summary>
        Charging,
        Fully_Charged,
        Discharging,
        Fully_DIscharged,
        Sleep,
        Regeneration,
        Idle,
        Overvoltage,
        Over_Temperature,
        Over_Current,
        Fault,
    }
    public enum ComboBoxState_e
    {
        ValueNotSet,
        ValueSetByBMS,
        ValueIsBeingEdited,
        ValueSetByUser,
        ValueSetByFileLoad
    }
    public struct EventsRangesStruct
    {
        public eventRangeMinMax Fault;
        public eventRangeMinMax Warning;
        public eventRangeMinMax Information;
        public eventRangeMinMax OnlineStatus;
    }
    public enum ResetType : byte
    {
        RESET_EVENTS = 0x01,
        RESET_RECORDS = 0x02,
        RESET_SETTINGS = 0x03,
        RESERVED = 0x04,
        RESTART_BMS = 0x05
    }
    /// <summary>
    /// Locates a bit field: the register it starts in, its first bit and its width in bits.
    /// </summary>
    public struct RegisterTriple
    {
        public int startRegister;
        public int bitStartPosition;
        public int numberOfBits;
    }
    public enum Versions : byte
    {
        SHORT_VERSION = 0x1e,
        FULL_VERSION = 0x1f
    }
    public enum EventsType :byte
    {
        NEW_EVENTS = 0x11,
        ALL_EVENTS = 0x12
    }
    /// <summary>
    /// A ushort underlying type, unlike the byte-based request enums above.
    /// </summary>
    public enum SettingsType : ushort
    {
        MIN_VALUES = 0x1,
        MAX_VALUES = 0x2,
        DEFAULT_VALUES = 0x3,
        CURRENT_VALUES = 0x4,
    }
}
