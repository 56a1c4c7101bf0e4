/*
 * Fits a rectangular selection of a media frame into a window by resizing and offsetting two
 * controls. Crop stores the window size, media size and selection corners in fields, then calls
 * the private crop. That method picks the axis that limits the fit and scales the whole frame onto
 * cropControl. It shifts cropControl by a negative offset so the selection's corner lands at its
 * origin, then sizes and centres control on the other axis.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Plugins.UI.Crop
{
    public class CropController
    {
        #region Функции позиционирования
        private Size windowSize;
        private Size mediaSize;
        private Point rgbPosition;
        /// <summary>
        /// Despite its name, this holds the selection's bottom-right corner: the selection width is
        /// rgbSize.X minus rgbPosition.X.
        /// </summary>
        private Point rgbSize;

       
        public void Crop(Control control, Control cropControl, Size windowSize, Size mediaSize, Point rgbSize, Point rgbPosition, bool aspect)
        {
            // Zeroing first matters because each branch of crop sets only one of control's Left or
            // Top, so the other one stays at 0.
            control.Left = 0;
            control.Top = 0;
            cropControl.Left = 0;
            cropControl.Top = 0;

            this.windowSize = windowSize;
            this.mediaSize = mediaSize;
            this.rgbSize = rgbSize;
            this.rgbPosition = rgbPosition;

            //Устанавливаем позицию задающую правильные пропорции
            crop(control, cropControl, rgbPosition.X, rgbPosition.Y, rgbSize.X, rgbSize.Y, aspect, windowSize);
        }

        private void crop(Control control, Control cropControl, int x1, int y1, int x2, int y2, bool aspect, Size windowSize)
        {
            // An empty or inverted selection changes nothing further, leaving the controls zeroed
            // with their old sizes.
            if (x1 < x2 && y1 < y2)
            {
                double controlWidth = windowSize.Width;
                double controlHeight = windowSize.Height;
                double videoWidth = mediaSize.Width;
                double videoHeight = mediaSize.Height;
                double cropWidth = rgbSize.X - rgbPosition.X;
                double cropHeight = rgbSize.Y - rgbPosition.Y;
                double controlAspectRatio = controlWidth / controlHeight;
                double cropAspectRatio = cropWidth / cropHeight;
                double percentageWidth;
                double percentageHeight;
                // Example: an 800x600 window and a selection from (100,50) to (500,250) give
                // ratios 1.33 and 2, so the width limits the fit with a scale of 2.
                if (controlAspectRatio < cropAspectRatio)
                {
                    percentageWidth = controlWidth / cropWidth;
                    // Letterboxed, both axes scale alike; without aspect the selection fills the
                    // window.
                    percentageHeight = aspect ? percentageWidth : controlHeight / cropHeight;
                    double displayWidth = percentageWidth * videoWidth;
                    double displayHeight = percentageHeight * videoHeight;

                    // Continuing the example with aspect on, a 1920x1080 frame becomes 3840x2160
                    // and is offset to (-200,-100); the int casts drop any fractions.
                    double displayX = x1 * percentageWidth;
                    double displayY = y1 * percentageHeight;

                    //Новая позиция пользовательского плагина
                    cropControl.Width = (int)displayWidth;
                    cropControl.Height = (int)displayHeight;
                    cropControl.Left = -(int)(displayX);
                    cropControl.Top = -(int)(displayY);

                    //Новые параметры отображения видео
                    control.Width = (int)controlWidth;
                    // In the example, control becomes 800x400 and its Top is (600-400)/2 = 100.
                    control.Height = aspect ? (int)(controlWidth * cropHeight / cropWidth) : (int)controlHeight;
                    control.Top = (int)((controlHeight - control.Height) / 2);
                }
                else
                {
                    // Here the selection is relatively taller than the window, so the height sets
                    // the scale and control is centred horizontally instead.
                    percentageHeight = controlHeight / cropHeight;
                    percentageWidth = aspect ? percentageHeight : controlWidth / cropWidth;
                    double displayWidth = percentageWidth * videoWidth;
                    double displayHeight = percentageHeight * videoHeight;

                    double displayX = x1 * percentageWidth;
                    double displayY = y1 * percentageHeight;
                    cropControl.Width = (int)displayWidth;
                    cropControl.Height = (int)displayHeight;
                    cropControl.Left = -(int)(displayX);
                    cropControl.Top = -(int)(displayY);
                    control.Width = aspect ? (int)(controlHeight * cropWidth / cropHeight) : (int)controlWidth;
                    control.Height = (int)controlHeight;
                    control.Left = (int)((controlWidth - control.Width) / 2);
                }
            }
        }

        #endregion
    }
}
