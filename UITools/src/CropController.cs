using System.Drawing;
using System.Windows.Forms;

namespace UITools
{
    /// <summary>
    /// The static form the plugins call; the geometry is Plugins.UI.Crop.CropController's.
    /// </summary>
    public static class CropController
    {
        public static void Crop(Size mediaSize, Size windowSize, Point rgbPosition, Point rgbSize, Control frame, Control content, bool keepAspect)
        {
            new Plugins.UI.Crop.CropController().Crop(frame, content, windowSize, mediaSize, rgbSize, rgbPosition, keepAspect);
        }
    }
}
