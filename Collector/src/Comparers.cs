/*
 * Two comparers over file-system names: one orders a listing with directories ahead of files, the
 * other treats extensions as equal whatever their case or leading dot, so it suits a set or
 * dictionary keyed by extension.
 */
namespace Collector
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Listing order: directories first, then by name, case-insensitive.
    /// </summary>
    public class FileInfoComparer : IComparer<FileSystemInfo>
    {
        public int Compare(FileSystemInfo x, FileSystemInfo y)
        {
            // When exactly one side is a directory, that side sorts first, so a folder "z" comes
            // before a file "a.txt"; otherwise the names decide.
            bool xDir = x is DirectoryInfo, yDir = y is DirectoryInfo;
            if (xDir != yDir)
                return xDir ? -1 : 1;
            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Compares extensions case-insensitively, with or without the leading dot.
    /// </summary>
    public class ExtensionComparer : IEqualityComparer<String>
    {
        public bool Equals(String x, String y)
        {
            return String.Equals(Trim(x), Trim(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(String obj)
        {
            // Hashes the same trimmed text that Equals compares, ignoring case, so ".JPG" and
            // "jpg" hash alike; a null extension hashes like an empty one.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Trim(obj) ?? String.Empty);
        }

        private static String Trim(String extension)
        {
            return extension == null ? null : extension.TrimStart('.');
        }
    }
}
