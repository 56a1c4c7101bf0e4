/*
 * Vertically laid-out spinner that steps the bindable Num dependency property by one, going up
 * only while Num is below MaxNum and down only while it is above 1.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConfigurationWizard.Controls
{
    public partial class VerticalNumericUpDown : UserControl
    {
        /// <summary>
        /// Starts at 0, below the down button's floor of 1. The property accepts any int from code
        /// or binding, because only the click handlers check bounds.
        /// </summary>
        public static readonly DependencyProperty NumProperty = DependencyProperty.Register("Num", typeof(int), typeof(VerticalNumericUpDown), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxNumProperty = DependencyProperty.Register("MaxNum", typeof(int), typeof(VerticalNumericUpDown), new PropertyMetadata(16));

        public VerticalNumericUpDown()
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
            // Example: with Num 15 and MaxNum 16, one click gives 16 and further clicks do
            // nothing.
            if (Num < MaxNum)
            {
                Num += 1;
            }
        }

        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            // Stops at 1: a Num of 3 takes two clicks to reach 1, and a Num of 0 or less is not
            // changed.
            if(Num > 1)
            {
                Num -= 1;
            }
        }
    }
}
