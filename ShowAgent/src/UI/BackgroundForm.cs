/*
 * Shows a borderless black window covering every monitor, with one image stretched to fill it,
 * kept off the taskbar and out of the task switcher.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ShowAgent.UI
{
    public partial class BackgroundForm : Form
    {
        public bool IsClosed = false;

        public BackgroundForm()
        {
            // Needed to show background image
            InitializeComponent();
            
            ShowInTaskbar = false;

            // The virtual screen spans all monitors, so its origin is negative when a display sits
            // left of or above the primary one.
            var screenSize = SystemInformation.VirtualScreen.Size;
            Left = SystemInformation.VirtualScreen.Location.X;
            Top = SystemInformation.VirtualScreen.Location.Y;
            Width = screenSize.Width;
            Height = screenSize.Height;
        }

        protected override CreateParams CreateParams
        {
            get 
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= (int)Win32Helper.ExtendedWindowStyles.WS_EX_TOOLWINDOW;  // turn on WS_EX_TOOLWINDOW
                return cp;
            }
        }

        public void SetBackground(Image image)
        {
            backgroundPictureBox.Image = image;
        }
    }
}
