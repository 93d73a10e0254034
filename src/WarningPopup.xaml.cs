/*
 * A user control that shows a text value and a Control string, both held in dependency properties
 * it binds to itself, and closes the Popup that hosts it when its button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Battery_Insider
{
    /// <summary>
    /// Interaction logic for WarningPopup.xaml
    /// </summary>
    public partial class WarningPopup : UserControl
    {
        /// <summary>
        /// Registered under the name "text" with an empty string as the default; the text wrapper
        /// below must read and write this same property.
        /// </summary>
        public static readonly DependencyProperty textProperty =
            DependencyProperty.Register
            ("text", typeof(string), typeof(WarningPopup),
            new FrameworkPropertyMetadata(""));

        public string text
        {
            get { return (string)GetValue(textProperty); }
            set { SetValue(textProperty, value); }
        }

        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register
            ("Control", typeof(string), typeof(WarningPopup),
            new FrameworkPropertyMetadata(""));

        public string Control
        {
            get { return (string)GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        public WarningPopup()
        {
            // Setting DataContext to the control before InitializeComponent lets the markup bind
            // directly to text and Control.
            this.DataContext = this;
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(AnimatingControl_Loaded);
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            (this.Parent as Popup).IsOpen = false;
        }

        private void AnimatingControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
