/*
 * Finds the installed Excel executable through its App Paths registry entry and reads the major
 * part of that file's version. It tries the current user first and the local machine second, then
 * caches the number in a static field the first time the class is used. A missing key, missing
 * value or unreadable file ends in an empty path or a version of 0 rather than an exception.
 */
namespace ExcelPlugin.Common
{
    using System.IO;

    using Microsoft.Win32;
    using System.Diagnostics;

    /// <summary>
    /// Interface to access Windows 
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Computed once by the static initializer, so every later GetExcelVersion call returns
        /// this cached value and Main and the form see the same number.
        /// </summary>
        private static int _excelVersion = GetMajorVersion(GetExcelPath());


        /// <summary>
        /// Gets the excel path.
        /// </summary>
        /// <returns>Path to MS Excel application</returns>
        private static string GetExcelPath()
        {
            var sPath = string.Empty;
            var sExcelRegistryExecutable = "excel.exe";
            
            RegistryKey regCurrentUser = Registry.CurrentUser;
            try
            {
                // The key's default value, read with an empty name, holds the full path to
                // excel.exe.
                regCurrentUser = regCurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + sExcelRegistryExecutable, false);

                if (regCurrentUser != null)
                {
                    sPath = regCurrentUser.GetValue(string.Empty).ToString();
                }
            }
            catch
            {
            }

            RegistryKey regLocalMachine = Registry.LocalMachine;
            // The machine-wide entry is consulted only when the per-user one gave no path.
            if (string.IsNullOrEmpty(sPath))
            {
                    
                try
                {
                    regLocalMachine = regLocalMachine.OpenSubKey(
                            "Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\" + sExcelRegistryExecutable,
                            false);

                    if (regLocalMachine != null)
                    {
                        sPath = regLocalMachine.GetValue(string.Empty).ToString();
                    }
                }
                catch
                {
                }
            }

            if (regLocalMachine != null) regLocalMachine.Close();

            return sPath;            
        }

        /// <summary>
        /// Gets the excel version.
        /// </summary>
        /// <returns>Major version of Excel application. 0 - if version not detected.</returns>
        public static int GetExcelVersion()
        {
            return _excelVersion;
        }

        /// <summary>
        /// Gets the major version of application.
        /// </summary>
        /// <param name="_path">Path to application .exe.</param>
        /// <returns>Major version of application.</returns>
        private static int GetMajorVersion(string _path)
        {
            var iVersion = 0;            
            // File.Exists is false for a null or empty path, so a missing registry entry yields 0
            // here. A file version such as 14.0.7015.1000 gives 14.
            if (System.IO.File.Exists(_path))
            {
                try
                {
                    var ver = FileVersionInfo.GetVersionInfo(_path);
                    iVersion = ver.FileMajorPart;
                }
                catch
                {
                }
            }

            return iVersion;
        }

        
    }
}
