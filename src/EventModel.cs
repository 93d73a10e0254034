/*
 * Holds a title and a date that raise PropertyChanged only when their value actually changes, so
 * bound views can refresh, plus a pair of byte bounds set through a constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Battery_Insider
{
    public class EventModel : INotifyPropertyChanged
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                // Returning early on an equal value keeps PropertyChanged from firing on no-op
                // assignments; Date compares with DateTime equality, down to the tick.
                if (value == _title)
                    return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        private DateTime _date;

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (value == _date)
                    return;
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class eventRangeMinMax
    {
        public byte min= 0;
        public byte max = 0;
        public eventRangeMinMax(byte min, byte max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
