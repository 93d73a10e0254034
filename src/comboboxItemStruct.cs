/*
 * Defines a combo box entry that pairs an item code with an enabled flag, plus enums for message
 * kinds, connection type, distance units, firmware payload kinds and main tabs.
 */
namespace Battery_Insider
{
    public struct comboboxItemStruct
     {
         public int itemCode;
         public bool itemEnabled;
     }

     public enum commandID : byte
     {
         ModbusCom = 0,
         VirtualAddrCom = 1,
         ExceptionPacket = 2,
         FirmwareUpdate = 5,
         /// <summary>
         /// Values are listed out of numeric order, and 4, 6 and 7 are unassigned.
         /// </summary>
         BACNetCom = 3,
         SystemStarted = 8
     }

     enum connectionType : byte
     {
         comPort = 0,
         bluetooth = 1
     }

     enum distanceUnit
     {
         NONE = 0,
         METERS,
         KILOMETERS,
         FEET,
         MILES,
         YARDS
     }
     
     public enum payloadFirmType : byte
     {
         FirmUpdateReq = 0,
         FirmBMSReady = 1,
         FirmDone = 2,
         FirmCPUStatus = 5,
         FirmCPUReset = 6,
         FirmData = 7,
     }

     enum tabMainTabName
     {
         LIVEDATA = 0,
         EVENTS,
         RECORDS,
         SETTINGS,
         HELP
     }
}
