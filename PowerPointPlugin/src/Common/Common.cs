/*
 * Finds the installed PowerPoint executable through its App Paths registry entry and reads that
 * file's major version once, when the class is first used. The per-user hive is tried first, and
 * the machine hive only when that gives no path. Every registry or file failure is swallowed, so
 * GetPowerPointVersion returns 0 when the executable cannot be found or its version cannot be
 * read.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace PowerPointPlugin.Common
{
    public static class Common
    {
        #region POWER POINT VERSION
        /// <summary>
        /// A static initializer, so the registry lookup and file read run once, at type
        /// initialization, and later installs or upgrades are not seen by the running process.
        /// </summary>
        private static int _powerPointVersion = GetMajorVersion(GetPowerPointPath());

        private static string GetPowerPointPath()
        {
            string path = string.Empty;
            var fileName = "powerpnt.exe";
            RegistryKey baseRegKey = Registry.CurrentUser;
            try
            {
                // The key's default value, named by the empty string, holds the executable's full
                // path. A missing key gives null, and a missing value makes ToString throw, which
                // the catch absorbs, so path stays empty in both cases.
                baseRegKey = baseRegKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths" + "\\" + fileName, false);
                if (baseRegKey != null)
                {
                    path = baseRegKey.GetValue("").ToString();
                }
            } catch
            {
            }

            baseRegKey = Registry.LocalMachine;

            if (string.IsNullOrEmpty(path))
            {
                try
                {
                baseRegKey = baseRegKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths" + "\\" + fileName, false);
                if (baseRegKey != null) 
                {
                    path = baseRegKey.GetValue("").ToString();
                }
                } catch {
                }
            }
            if (baseRegKey != null) baseRegKey.Close();
            return path;
        }

        public static int GetPowerPointVersion()
        {
            return _powerPointVersion;
        }

        /// <summary>
        /// An empty or nonexistent path fails File.Exists and yields 0 without touching
        /// FileVersionInfo.
        /// </summary>
        private static int GetMajorVersion(string _path)
        {
            int MajorVersion = 0;

            if (File.Exists(_path))
            {
                try
                {
                    var fileinfo = FileVersionInfo.GetVersionInfo(_path);
                    MajorVersion = fileinfo.FileMajorPart;
                }
                catch { }
            }
            return MajorVersion;
        }
        #endregion
    }
}
