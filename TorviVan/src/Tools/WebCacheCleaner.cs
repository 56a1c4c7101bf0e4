/*
 * Deletes the contents of the cef/cache folder beside the executing assembly on a background task.
 * It also reports whether cleaning is allowed, which is only while no process named "Web" or
 * "Text" is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace TorviVan.Tools
{
    /// <summary>
    /// Очиститель кеша movie-player'a
    /// </summary>
    public class WebCacheCleaner
    {

        /// <summary>
        /// Проверяет, возможна ли очистка кеша
        /// </summary>
        public static bool CanCleanCache()
        {
            if (Process.GetProcessesByName("Web").Length > 0)
                return false;
            if (Process.GetProcessesByName("Text").Length > 0)
                return false;
            return true;
        }
        /// <summary>
        /// Очистка кеша movie-player'a
        /// </summary>
        public static void CleanCache()
        {
            Action asyncCacheCleaner = ()=>{
                try
                {
                    // CodeBase is a file URI, so it is turned into a local path before taking its
                    // directory.
                    var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    var path = Path.GetDirectoryName(new Uri(codeBase).LocalPath);
                    var cachePath = Path.Combine(path, "cef", "cache");
                    var cacheFolder = new DirectoryInfo(cachePath);
                    var files = cacheFolder.GetFiles();
                    foreach (var file in files)
                        file.Delete();
                    var dirs = cacheFolder.GetDirectories();
                    foreach (var dir in dirs)
                        dir.Delete(true);
                }
                catch
                {
                    
                }
            };
            // The task starts and CleanCache returns without waiting. CleanCache does not call
            // CanCleanCache itself, and the empty catch swallows any failure, such as a locked or
            // missing folder.
            new Task(asyncCacheCleaner ).Start();
        }
    }
}
