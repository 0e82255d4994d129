/*
 * Reads and writes key=value lines of an ini file. It loads all lines, locates the key with Find,
 * and on a write saves the whole file back. Find scans once while tracking whether it is inside
 * the wanted section. It reports the key's line and the line just after the section's last
 * non-blank line, so a new key joins the end of its section rather than following blank lines. A
 * missing file reads as empty and is created on the first write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace AltaVo
{
    /// <summary>
    /// ini 配置文件读写（托管实现，不依赖 Windows 的 Profile API）
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = ReadLines();
            int end;
            int k = Find(lines, Section, Key, out end);
            if (k >= 0)
                lines[k] = Key + "=" + Value;
            else
            {
                // No such section: the header and key are appended at the end of the file, e.g.
                // writing new/key=v adds "[new]" then "key=v".
                if (end < 0)
                {
                    lines.Add("[" + Section + "]");
                    end = lines.Count;
                }
                lines.Insert(end, Key + "=" + Value);
            }
            File.WriteAllLines(path, lines);
        }

        /// <summary>
        /// 读取键值，文件、节或键不存在时返回空字符串
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            List<string> lines = ReadLines();
            int end;
            int k = Find(lines, Section, Key, out end);
            // The value is the text after the first '=', trimmed, so "index = 3" reads "3".
            return k < 0 ? "" : lines[k].Substring(lines[k].IndexOf('=') + 1).Trim();
        }

        private List<string> ReadLines()
        {
            return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        /// <summary>
        /// 返回键所在行（没有时为 -1），end 为节末尾的行号（没有该节时为 -1）
        /// </summary>
        private static int Find(List<string> lines, string Section, string Key, out int end)
        {
            end = -1;
            int k = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("["))
                {
                    if (inSection)
                        break;
                    // Headers match exactly after trimming and are case-sensitive; once inside the
                    // section, the next header ends the scan (the break above).
                    inSection = t == "[" + Section + "]";
                }
                else if (inSection && t.Contains("=") && t.Substring(0, t.IndexOf('=')).Trim() == Key)
                    k = i;
                // end only moves over non-blank lines: for "[other]","index=7","","[select]" and
                // section other, end is 2, so a new key goes before the blank line.
                if (inSection && t != "")
                    end = i + 1;
            }
            return k;
        }
    }
}
