/*
 * Reads trial and license data that are stored as encoded strings. The trial string comes from a
 * registry value under HKEY_LOCAL_MACHINE, and a license string is passed in by the caller;
 * DecodeStringArray turns either one into an array of fields. GetTrialDaysLeft uses field 0,
 * GetLicenseDays field 1 and IsPro field 3, and each turns any failure into a fixed result: -2, -1
 * or false. Decoding runs Base64, then a repeating-key XOR, then Base64 again, using the system
 * default text encoding throughout.
 */
using Microsoft.Win32;
using System;
using System.Security.Cryptography;
using System.Text;

namespace TorviVan.Tools
{
    public class TrialInfoReader
    {
        private static readonly string CodeKey = "<CODE_KEY>";

        /// <summary>
        /// Field separators; every marker is treated like the first one when splitting.
        /// </summary>
        private static readonly string[] Delimiters = new[] { "=a=b=", "-c-d-", "<e<f<", ">g>h>", "/i/j/" };

        public static void Main(string[] args)
        {
            Console.WriteLine("Start");

            // Applies the same character unescaping as ReadTrialInfo before decoding the embedded
            // string, then reads trial and license days; nothing but "Start" is printed, and it
            // waits for Enter.
            test = test.Replace("/", "");
            test = test.Replace("\\", "/");

            string[] i = DecodeStringArray(test);


            int days = GetTrialDaysLeft();
            int t = GetLicenseDays(@"aFheSl5UUlxQD1duB2J+UK00VR6sUclzHOnIBSCxYr3xTWzjSQ7AIOviI3dbULfBAlCxKs8bPXxYEqyCHJycGACHITgZEmWVAWSMVAT5EQzsRxTSYC4vANGKTO2BI8AoRHvZJwM0LHgIHxTGZZDnMphVRmhpKq8EgojsNZdQU8DPGtGAXsTTWouVIy5njUfbKCuVEe62WMfRJp2JKtCGNugqI01KYXb0NHEXUUVOzRSaAfOqQ8YiHrJYYXJDTeERGBJjBzBRNV8bAIgQFmXURK0tGyeGKSVOVEVDWIEYLZPSWEeOFdPHSZkXXR5ZXUpTFG90PNHXMcZOHMTUPVY=");

            Console.ReadLine();
        }

        private static string test = @"f/V5a/S/Vp/X/Vl/B/U/A/Q/Ju/C/F/I/R/U1/Za/Dl9/Z/Dn1e/X09/Z/U/V/Ra/V/Ak/Cb/Ap/Q/H1/F/X/V/Fh/S/H/A/Fi/Ql1/J/Q/A/Z/J/D/Uwc/B/G/Ff/Wk/Ba/V/Vd/R/X/V/Q/M/Nl/Ne/S/Vx/W/S/Vh/T/H/A/Fg/Ug1/E/D1h/V/U/Vk/A/B/Wd/X/X/Epf";

        public static int GetTrialDaysLeft()
        {
            try
            {
                string info = ReadTrialInfo();
                string[] data = DecodeStringArray(info);
                // A missing registry key or value, bad encoding or a non-numeric field all
                // collapse to -2, which stays distinct from GetLicenseDays' -1.
                return int.Parse(data[0]);
            }
            catch
            {
                return -2;
            }
        }

        public static int GetLicenseDays(string license)
        {
            try
            {
                string[] data = DecodeStringArray(license);
                // Takes field 1 of the decoded license; any failure gives -1.
                return int.Parse(data[1]);
            }
            catch
            {
                return -1;
            }
        }

        public static bool IsPro(string license)
        {
            try
            {
                string[] data = DecodeStringArray(license);
                // Ordinal, case-sensitive compare with field 3; fewer than four fields throws and
                // yields false.
                return "PRO".Equals(data[3]);
            }
            catch
            {
                return false;
            }
        }

        private static string ReadTrialInfo()
        {
            // OpenSubKey returns null when the key is absent, and the cast gives null for a
            // missing value; either makes the next lines throw, and the callers catch that.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\JavaSoft\\Prefs");
            string str = (string)registryKey.GetValue("/Java/Virtual/Machine/Launch/Info");
            // Every "/" is removed before "\" is turned into "/"; in the reverse order the slashes
            // just produced would be deleted too.
            str = str.Replace("/", "");
            str = str.Replace("\\", "/");
            return str;
        }

        private static string[] DecodeStringArray(string str)
        {
            var s = DecodeString(str);
            for (var i = 1; i < Delimiters.Length; i++)
            {
                // Normalising every marker to Delimiters[0] lets a single Split handle them all.
                s = s.Replace(Delimiters[i], Delimiters[0]);
            }

            // RemoveEmptyEntries drops empty parts between adjacent markers, and only odd
            // positions are kept: parts ["a","1","b","2","c"] give an output of length 5/2 = 2
            // holding ["1","2"].
            var parts = s.Split(new[] { Delimiters[0] }, StringSplitOptions.RemoveEmptyEntries);
            var output = new string[parts.Length / 2];
            for (int i = 1, j = 0; j < output.Length; i += 2, j++)
            {
                output[j] = parts[i];
            }

            return output;
        }

        internal static string DecodeString(string str)
        {
            // Base64 to text, XOR with the key through EncodeString (which returns Base64 again),
            // then Base64 to text; XOR is its own inverse, so one function serves both directions.
            // Invalid Base64 throws FormatException.
            string str2 = EncodeString(GetString(Convert.FromBase64String(str)));
            return GetString(Convert.FromBase64String(str2));
        }

        internal static string EncodeString(string str)
        {
            byte[] bytes = GetBytes(str);

            byte[] key = GetBytes(CodeKey);
            byte[] buffer = new byte[bytes.Length];

            for (int i = 0; i < bytes.Length; i++)
            {
                // Key bytes repeat: byte i uses key[i % key.Length], so with a 3-byte key, byte 4
                // uses key[1].
                buffer[i] = (byte)(bytes[i] ^ key[i % key.Length]);
            }

            return Convert.ToBase64String(buffer);
        }

        private static byte[] GetBytes(string str)
        {
            // Encoding.Default depends on the platform and system settings, so data encoded under
            // one default can decode differently under another.
            return Encoding.Default.GetBytes(str);
        }

        private static string GetString(byte[] bytes)
        {
            return Encoding.Default.GetString(bytes);
        }

        internal static string GetMd5Hash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // Hashes the UTF-8 bytes, unlike the rest of the class, which uses
                // Encoding.Default; each of the 16 hash bytes becomes two lowercase hex digits,
                // giving 32 characters, so byte 10 gives "0a".
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }

                return sBuilder.ToString();
            }
        }
    }
}
