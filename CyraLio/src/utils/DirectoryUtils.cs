using System;
using System.IO;

namespace CyraLio.utils
{
    public class DirectoryUtils
    {
        /// <summary>
        /// The executable's folder without a trailing separator, e.g. C:\App.
        /// </summary>
        public static string GetCurrentExePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// A null or empty path is skipped.
        /// </summary>
        public static void CreateFolder(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public static void DeleteFolder(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
