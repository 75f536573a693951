using System;
using System.IO;

namespace CyraLio.utils
{
    public class LogUtils
    {
        /// <summary>
        /// Appends one line per call to the day's file in the directory, which is created when
        /// missing.
        /// </summary>
        public static void AppendLog(string directory, string file, string third, string description, string action)
        {
            Directory.CreateDirectory(directory);
            string logFile = Path.Combine(directory, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            string line = string.Join("\t", DateTime.Now.ToString("HH:mm:ss"), file, third, description, action);
            File.AppendAllText(logFile, line + Environment.NewLine);
        }
    }
}
