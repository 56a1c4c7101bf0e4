using System.IO;

namespace ServerGUI.Tools
{
    public static class FileManagement
    {
        /// <summary>
        /// Deletes the folder with everything in it; a missing folder is left alone.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
