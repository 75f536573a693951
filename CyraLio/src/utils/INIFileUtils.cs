using System;
using System.Collections.Generic;
using System.IO;

namespace CyraLio.utils
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers. Section and key names match
    /// ignoring case.
    /// </summary>
    public class INIFileUtils
    {
        public string path;

        public INIFileUtils(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Replaces the key's value, or adds the key at the end of its section, adding the section
        /// at the end of the file when missing. Every other line is kept.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = ReadLines();
            int sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = IsSection(line, Section);
                    if (inSection) sectionEnd = i + 1;
                }
                else if (inSection)
                {
                    if (IsKey(line, Key))
                    {
                        lines[i] = Key + "=" + Value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    if (line.Length > 0) sectionEnd = i + 1;
                }
            }

            if (sectionEnd < 0)
            {
                lines.Add("[" + Section + "]");
                sectionEnd = lines.Count;
            }
            lines.Insert(sectionEnd, Key + "=" + Value);
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// A missing file, section or key gives an empty string.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            bool inSection = false;
            foreach (string raw in ReadLines())
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    inSection = IsSection(line, Section);
                else if (inSection && IsKey(line, Key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// A missing file or folder gives no lines.
        /// </summary>
        private List<string> ReadLines()
        {
            try
            {
                return new List<string>(File.ReadAllLines(path));
            }
            catch (FileNotFoundException)
            {
                return new List<string>();
            }
            catch (DirectoryNotFoundException)
            {
                return new List<string>();
            }
        }

        private static bool IsSection(string line, string section)
        {
            return line.Substring(1, line.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string line, string key)
        {
            int equals = line.IndexOf('=');
            return equals > 0 && line.Substring(0, equals).Trim().Equals(key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
