/*
 * Each call opens the file afresh with the system default code page. A read scans line by line and
 * returns on the first match. A write loads every line, changes or inserts one line, and rewrites
 * the whole file. Section and key names are trimmed and matched case-insensitively, and no state
 * but the path is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Drabenex.Course.WPF.CourseLibrary.tools
{
    /// <summary>
    /// 读写 ini 文件中某节的键值，读时文件或键不存在返回空串
    /// </summary>
    public class IniReader
    {
        private readonly string path;

        public IniReader(string iniPath)
        {
            path = iniPath;
        }

        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            // Stays null until the first header, so lines above any header match only when section
            // is null.
            string current = null;
            foreach (var raw in File.ReadAllLines(path, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Example: the header "[ Server ]" sets current to "Server".
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    // Splits at the first '=', so "url=a=b" gives key "url" and value "a=b".
                    int index = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // A key repeated in the section yields its first occurrence.
                        return line.Substring(index + 1).Trim();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 写入键值：键已在该节中则改写，否则加在节末，节不存在则加在文件末
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.Default)) : new List<string>();
            // -1 means no header for the section has been seen yet.
            int insertAt = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        insertAt = i + 1;
                    }
                    continue;
                }
                // Blank lines are skipped so that insertAt stays just after the last non-blank
                // line of the section, keeping new keys ahead of blank separator lines.
                if (!inSection || line.Length == 0)
                {
                    continue;
                }
                insertAt = i + 1;
                if (line.Contains("=") && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    // The line is rebuilt from the given key, so its old spacing and the key's
                    // original case are replaced.
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(path, lines, Encoding.Default);
                    return;
                }
            }
            if (insertAt < 0)
            {
                lines.Add("[" + section + "]");
                insertAt = lines.Count;
            }
            lines.Insert(insertAt, key + "=" + value);
            // Only the insert path can run with no file yet, so the folder is created here before
            // the first write.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines, Encoding.Default);
        }
    }
}
