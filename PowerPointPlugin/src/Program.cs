/*
 * Starts the PowerPoint plugin process when given at least one argument: it rewrites registry
 * settings used by PowerPoint, then passes a new PowerPointForm, the first argument and a new
 * process-communication controller to the inherited FormInitAndShow. The registry work runs in a
 * fixed order: flags on file-class keys under HKLM Software\Classes, then per-user VBAWarnings,
 * AllowNetworkLocations and Trusted Locations values under the Office 12.0, 14.0 and 15.0 keys.
 * Exceptions from these steps are caught and ignored, so they never prevent the form from being
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Configuration;
using Microsoft.Win32;
using Plugins.ProcessCommunication;
using PowerPointPlugin.ProcessCommunication;
using PowerPointPlugin.UI;

namespace PowerPointPlugin
{
    /// <summary>
    /// Класс приложения
    /// </summary>
    public class PowerPointProgram : Program
    {
        #region Фиксы

        /// <summary>
        /// Фикс для того чтобы в powerpoint была возможность слайдшоуимпорта с файлов 
        /// расположенных как в дебаге, а так и не в директории с программой
        /// </summary>
        private static void FixPowerPoint()
        {
            var wb = new WebBrowser();
            int min;

            int majorVersion = wb.Version.Major;
            RegistryKey RootReg = Registry.LocalMachine.OpenSubKey("Software", true).OpenSubKey("Classes", true);
            IEnumerable<string> paths;
            RegistryKey rk;
            int version;

            {
                #region NEW_WAY

                min = 8;
                var subKeyBeginnings = new string[4] { "PowerPoint.Show.", "PowerPoint.SlideShow.", "PowerPoint.SlideShowMacroEnabled.", "PowerPoint.ShowMacroEnabled." };
                // Keeps the class keys whose names start with one of the four prefixes; the part
                // after the last dot is read as the version number.
                paths = RootReg.GetSubKeyNames().Where(subKeyName => subKeyBeginnings.Any(beginning => subKeyName.StartsWith(beginning)));
                foreach (var path in paths)
                {
                    rk = RootReg.OpenSubKey(path, true);
                    // For "PowerPoint.Show.12" the last part is "12", so version is 12. A matching
                    // name whose last part is not a number makes int.Parse throw, which ends
                    // FixPowerPoint at that key.
                    version = int.Parse(path.Split('.').Last());
                    // Equivalent to version >= 8: "PowerPoint.Show.12" is written, while
                    // "PowerPoint.Show.7" is skipped.
                    if (!(version < min))
                    {
                        rk.SetValue("BrowserFlags", -2147483488, RegistryValueKind.DWord);
                    }
                }

                #endregion

                #region OLD_WAY

                min = 8;
                subKeyBeginnings = new string[1] { "PowerPoint.Show." };

                // The second pass matches only the Show prefix and writes EditFlags as four raw
                // bytes, with only byte 2 set.
                paths = RootReg.GetSubKeyNames().Where(subKeyName => subKeyBeginnings.Any(beginning => subKeyName.StartsWith(beginning)));

                var buffer = new byte[4];

                buffer[2] = 0x01;

                foreach (var path in paths)
                {
                    rk = RootReg.OpenSubKey(path, true);
                    version = int.Parse(path.Split('.').Last());
                    if (!(version < min))
                    {
                        rk.SetValue("EditFlags", buffer, RegistryValueKind.Binary);
                    }
                }

                #endregion
            }
        }

        private static void DisableMacros()
        {
            try
            {
	            string key = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\12.0\\PowerPoint\\Security";
                string valueName = "VBAWarnings";
                // Registry.SetValue with a full key name creates the key if it does not exist.
                // Each version has its own try, so a failure on one key does not skip the next.
                Registry.SetValue(key, valueName, 4, RegistryValueKind.DWord);
			}
			catch (Exception ex)
            {
            }

	        try
	        {
		        string key = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\14.0\\PowerPoint\\Security";
		        string valueName = "VBAWarnings";
		        Registry.SetValue(key, valueName, 4, RegistryValueKind.DWord);
	        }
	        catch (Exception ex)
	        {
	        }

	        try
	        {
		        string key = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\15.0\\PowerPoint\\Security";
		        string valueName = "VBAWarnings";
		        Registry.SetValue(key, valueName, 4, RegistryValueKind.DWord);
	        }
	        catch (Exception ex)
	        {
	        }
        }

        private static void AllowNetworkLocations(int powerPointVersion)
        {
            // CreateSubKey opens the key, or creates it when it is missing.
            RegistryKey securityKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + powerPointVersion + ".0" + @"\PowerPoint\Security");
            if (securityKey == null) return;
            securityKey.SetValue("AllowNetworkLocations", 1, RegistryValueKind.DWord);
        }

        private static void AddTempFolderToTrustedLocations(int powerPointVersion)
        {
            RegistryKey trustedLocationsKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + powerPointVersion + ".0" + @"\PowerPoint\Security\Trusted Locations");
            if (trustedLocationsKey == null) return;
            // Normalizing to backslashes with a trailing backslash makes the path match Path
            // values this method stored earlier; for example, "C:/tmp" becomes "C:\tmp\".
            string pathToTempFolder = ConfigurationManager.Instance.GetPathToTempFolder().Replace('/', '\\');
            if (!pathToTempFolder.EndsWith("\\"))
                pathToTempFolder += "\\";
            // If any Location subkey already holds this Path, nothing is added, so repeated runs
            // leave a single entry.
            bool pathIsAlreadyTrusted =
                trustedLocationsKey.GetSubKeyNames().
                    Any(n =>
                            {
                                RegistryKey subKey = trustedLocationsKey.OpenSubKey(n);
                                return subKey != null && subKey.GetValue("Path", String.Empty).Equals(pathToTempFolder);
                            });
            if (pathIsAlreadyTrusted)
                return;
            int max = 0;
            try
            {
                // The new name is one past the highest numeric suffix: Location0 and Location3
                // give Location4. With no subkeys, or a name that does not parse after "Location"
                // is removed, Max or int.Parse throws, and max stays 0.
                max = trustedLocationsKey.GetSubKeyNames().Select(k => k.Replace("Location", "")).Select(int.Parse).Max() + 1;
            }
            catch (Exception ex)
            {
            }

            RegistryKey locationKey = trustedLocationsKey.CreateSubKey(@"Location" + max);
            if (locationKey == null) return;
            locationKey.SetValue("Path", pathToTempFolder);
        }

        private static void DisableSecurity()
        {
            // One try covers all six calls, so an exception in an earlier call skips every call
            // after it.
            try
            {
                AllowNetworkLocations(12);
                AllowNetworkLocations(14);
                AllowNetworkLocations(15);
                AddTempFolderToTrustedLocations(12);
                AddTempFolderToTrustedLocations(14);
                AddTempFolderToTrustedLocations(15);
            }
            catch (Exception e)
            {
                
            }
        }

        #endregion

        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments, Main makes no registry change and shows no form.
            if (args.Length > 0)
            {
                // Без прав администратора ключи машины на запись не открываются; показ работает
                // и без этих правок.
                try
                {
                    FixPowerPoint();
                }
                catch (Exception ex)
                {
                }
                DisableMacros();
                DisableSecurity();
                Form form = new PowerPointForm();

                // init form bounds and host
                FormInitAndShow(form, args[0],
                            new PowerPointProcessCommunicationController());
            }
        }
    }

}
