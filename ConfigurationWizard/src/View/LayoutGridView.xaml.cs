using System.Windows.Controls;

namespace ConfigurationWizard.View
{
    /// <summary>
    /// Interaction logic for LayoutGridView.xaml
    /// </summary>
    public partial class LayoutGridView : UserControl
    {
        /// <summary>
        /// The grid view itself has no code-behind logic.
        /// </summary>
        public LayoutGridView()
        {
            InitializeComponent();
        }
    }
}
