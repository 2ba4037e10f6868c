/*
 * Every Read and Write reloads the whole file, and Write rewrites it whole. One static lock is
 * shared by all instances, so calls within one process do not interleave, but other processes are
 * not covered. Section and key names match after trimming and ignoring case, and the first
 * matching key in the section wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ZenmeTec
{
    /// <summary>
    /// Reads and writes key=value pairs in an INI file, in a section named after the running
    /// assembly ("[MiriRen]"). Plain managed file access, so it runs on Mono as well. A missing
    /// file, section or key reads as "".
    /// </summary>
    public class IniFile
    {
        private static readonly object fileLock = new object();
        private readonly string path;
        /// <summary>
        /// The simple name of the assembly holding this class, fixed per instance; no other section
        /// can be targeted.
        /// </summary>
        private readonly string section = Assembly.GetExecutingAssembly().GetName().Name;

        public IniFile(string iniPath)
        {
            // A relative path is resolved against the working directory once, so later directory
            // changes do not move the file.
            path = new FileInfo(iniPath).FullName;
        }

        public string Read(string key)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int start = FindSection(lines);
                if (start < 0) return "";
                // The loop stops at the next header, so keys of later sections are never read.
                for (int i = start + 1; i < lines.Count && !IsSection(lines[i]); i++)
                {
                    int eq = lines[i].IndexOf('=');
                    // eq > 0 skips lines with no '=' or an empty key. For example, " Port = 3 "
                    // read with "port" returns "3".
                    if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return lines[i].Substring(eq + 1).Trim();
                    }
                }
                return "";
            }
        }

        public void Write(string key, string value)
        {
            lock (fileLock)
            {
                List<string> lines = Load();
                int start = FindSection(lines);
                if (start < 0)
                {
                    // A missing section is appended at the end of the file.
                    lines.Add("[" + section + "]");
                    start = lines.Count - 1;
                }
                int insertAt = start + 1;
                for (int i = start + 1; i < lines.Count && !IsSection(lines[i]); i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // Rewritten with the caller's casing of the key, dropping any original
                        // spacing.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                    // Tracks the line after the last non-blank one. With "[MiriRen]", "A=1", "",
                    // "[X]", a new key lands at index 2, before the blank line.
                    if (lines[i].Trim() != "") insertAt = i + 1;
                }
                lines.Insert(insertAt, key + "=" + value);
                File.WriteAllLines(path, lines);
            }
        }

        private List<string> Load()
        {
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        private int FindSection(List<string> lines)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                // Trim('[', ']') strips every leading and trailing bracket before the name is
                // compared.
                if (IsSection(lines[i]) && string.Equals(lines[i].Trim().Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsSection(string line)
        {
            string t = line.Trim();
            // Any trimmed line that begins with '[' and ends with ']' counts as a header.
            return t.StartsWith("[") && t.EndsWith("]");
        }
    }
}
