using System.Drawing;
using System.IO;

namespace ConvertingTools
{
    public class BytesToImage
    {
        /// <summary>
        /// Bytes that hold no picture throw ArgumentException.
        /// </summary>
        public static Image ConvertBytesToImage(byte[] bytes)
        {
            return Image.FromStream(new MemoryStream(bytes));
        }
    }
}
