/*
 * A message control that shows messageText; clicking its button closes the parent Popup and
 * removes any highlight from a combo box that the caller names.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for WarningPopupMessage.xaml
    /// </summary>
    public partial class WarningPopupMessage : UserControl
    {
        /// <summary>
        /// Registered as "messageText", which is the name the markup bindings must use; the default
        /// is an empty string.
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty =
            DependencyProperty.Register
            ("messageText", typeof(string), typeof(WarningPopupMessage),
            new FrameworkPropertyMetadata(""));
        /// <summary>
        /// Set by the caller before the popup opens; null means there is no highlight to remove.
        /// </summary>
        public ComboBox componentToDehighlight;

        public string messageText
        {
            get { return (string)GetValue(MessageTextProperty); }
            set { SetValue(MessageTextProperty, value); }
        }

        public WarningPopupMessage()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Popup).IsOpen = false;
            if (componentToDehighlight != null)
            {
                // ClearValue removes the locally set Background, so the combo box returns to its
                // styled or default background.
                componentToDehighlight.ClearValue(BackgroundProperty);
            }
        }
    }
}
