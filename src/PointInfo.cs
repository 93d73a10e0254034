/*
 * Holds two doubles: an actual value and the value used for display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Battery_Insider
{
    public class PointInfo
    {
        public double ActualValue { get; set; }
        public double DisplayValue { get; set; }
    }
}
