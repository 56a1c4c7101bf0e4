using System;

namespace ConvertingTools
{
    public class StringToBytes
    {
        /// <summary>
        /// Decodes Base64; text that is not Base64 (such as "empty") throws FormatException.
        /// </summary>
        public static byte[] ConvertStringToBytes(string value)
        {
            return Convert.FromBase64String(value);
        }
    }
}
