/*
 * Returns the pixel size of the primary monitor's full bounds, taskbar area included.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UITools
{
    public static class ScreenResolution
    {
        public static Size GetScreenSize()
        {
            return Screen.PrimaryScreen.Bounds.Size;
        }
    }
}
