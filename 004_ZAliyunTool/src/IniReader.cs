using System;
using System.IO;
using System.Text;

namespace ZAliyunTool
{
    /// <summary>
    /// 读取 ini 文件中某节的键值，文件或键不存在时返回空串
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
            string current = null;
            foreach (var raw in File.ReadAllLines(path, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    int index = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(index + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
