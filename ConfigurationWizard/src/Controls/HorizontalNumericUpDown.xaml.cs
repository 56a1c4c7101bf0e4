/*
 * Integer spinner whose button handlers move the Num dependency property one step at a time, up
 * while it is below MaxNum and down while it is above 1. Both values are dependency properties, so
 * XAML can bind them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConfigurationWizard.Controls
{
    public partial class HorizontalNumericUpDown : UserControl
    {
        /// <summary>
        /// Defaults to 0, which is below the floor of 1 that the down button keeps. SetValue does
        /// no clamping, so a binding can supply any int.
        /// </summary>
        public static readonly DependencyProperty NumProperty = DependencyProperty.Register("Num", typeof(int), typeof(HorizontalNumericUpDown), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxNumProperty = DependencyProperty.Register("MaxNum", typeof(int), typeof(HorizontalNumericUpDown), new PropertyMetadata(16));

        public HorizontalNumericUpDown()
        {
            InitializeComponent();
        }

        public int Num
        {
            get
            {
                return (int)GetValue(NumProperty);
            }

            set
            {
                SetValue(NumProperty, value);
            }
        }

        public int MaxNum
        {
            get
            {
                return (int)GetValue(MaxNumProperty);
            }

            set
            {
                SetValue(MaxNumProperty, value);
            }
        }

        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            // With MaxNum at its default of 16, clicks raise Num to 16 and then stop. A Num
            // already above MaxNum is left unchanged.
            if (Num < MaxNum)
            {
                Num += 1;
            }
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // Num never goes under 1 here: a Num of 2 becomes 1, and a Num of 1 or less stays as
            // it is.
            if (Num > 1)
            {
                Num -= 1;
            }
        }
    }
}
