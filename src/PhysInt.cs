/*
 * Holds a serial port and a Bluetooth driver and routes outgoing bytes by physicalInterfaceType.
 * Only type 0 writes, to the serial port; any other value sends nothing.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Management;

namespace Battery_Insider
{
    class PhysInt
    {
            private byte physicalInterfaceType;

            SerialPort sp = new SerialPort();
            BluetoothDriver btDriver = new BluetoothDriver();
            private void Write(byte[] buffer, int offset, int count)
            {
                switch (physicalInterfaceType)
                {
                    case 0:
                        sp.Write(buffer, offset, count);
                        break;
                }
            }
    }
}
