using System.Security.Cryptography;
using System.Text;

namespace ConvertingTools
{
    public class StringToMd5Hash
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text, usable as a file or mutex name.
        /// </summary>
        public static string Generate(string value)
        {
            using (var md5 = MD5.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(value)))
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
