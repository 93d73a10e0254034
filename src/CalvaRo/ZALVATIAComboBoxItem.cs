/*
 * Combo box item that carries an integer register code and an enabled flag, and raises
 * PropertyChanged for IsEnabled only when the flag really changes, so bound views refresh.
 */
using System.ComponentModel;

namespace CalvaRo
{
    /// <summary>
    /// One settings combo box item: the register value it stands for and whether it may be picked.
    /// </summary>
    public class ZALVATIAComboBoxItem : INotifyPropertyChanged
    {
        public int ItemCode { get; private set; }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // Assigning the current value returns here, so no event fires.
                if (value == _isEnabled)
                    return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public ZALVATIAComboBoxItem(int itemCode, bool isEnabled)
        {
            ItemCode = itemCode;
            // The field is set directly, so building an item raises no event.
            _isEnabled = isEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
