/*
 * A modal dialog that shows a message with either Yes/No/Cancel buttons or a single Ok button. It
 * records the button pressed in Result, which the caller reads after ShowDialog returns. Each
 * click handler maps its button to a result for the mode chosen at construction and then closes
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VisualizerConfigurator.View
{
    public partial class CustomMessageBox : Window
    {
        private MessageBoxButton _messageBoxButton;
        /// <summary>
        /// This stays at the default MessageBoxResult.None if the window is closed without a button
        /// click.
        /// </summary>
        private MessageBoxResult _result;
        private const string YES = "Yes";
        private const string NO = "No";
        private const string CANCEL = "Cancel";
        private const string OK = "Ok";

        public MessageBoxResult Result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// The constructor is private, so every box is built with a message and a button mode.
        /// </summary>
        private CustomMessageBox()
        {
            InitializeComponent();
        }

        public CustomMessageBox(string message, MessageBoxButton button) : this()
        {
            _messageBoxButton = button;
            MessageLable.Text = message;

            // Any mode other than YesNoCancel, such as OKCancel or YesNo, is shown as the single
            // Ok button.
            switch (_messageBoxButton)
            {
                case MessageBoxButton.YesNoCancel:
                    InitYesNoCancel();
                    break;
                default:
                    InitOk();
                    break;
            }
        }

        private void InitYesNoCancel()
        {
            Button1.Visibility = Button2.Visibility = Button3.Visibility = Visibility.Visible;
            Button1.Content = YES;
            Button2.Content = NO;
            Button3.Content = CANCEL;
        }

        private void InitOk()
        {
            // Hidden, unlike Collapsed, still reserves the space of Button1 and Button3 in the
            // layout.
            Button1.Visibility = Button3.Visibility = Visibility.Hidden;
            Button2.Visibility = Visibility.Visible;
            Button2.Content = OK;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // OK is the result outside YesNoCancel mode, where this button is hidden, so in
            // practice it yields Yes.
            Result = MessageBoxResult.OK;
            if (_messageBoxButton == MessageBoxButton.YesNoCancel) Result = MessageBoxResult.Yes;
         
            Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            // In single-button mode this is the only visible button, so OK comes from here.
            Result = MessageBoxResult.OK;
            if (_messageBoxButton == MessageBoxButton.YesNoCancel) Result = MessageBoxResult.No;

            Close();
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            if (_messageBoxButton == MessageBoxButton.YesNoCancel) Result = MessageBoxResult.Cancel;
          
            Close();
        }
    }
}
