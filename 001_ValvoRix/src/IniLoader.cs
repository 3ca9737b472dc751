/*
 * Loads an INI file into a list of sections, each with parallel key and value lists, and serves
 * every read and write from that list. The constructor parses the file once. Reads find entries
 * through GetSection and IndexOfIdent. Every write changes the list and then rewrites the whole
 * file through UpdateFile, so the file matches memory after each call. Comment and blank lines are
 * never stored, so the first write leaves them out of the file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ValvoRix
{
    /// <summary>
    /// An INI file held in memory, in managed code. Sections and keys keep the order of the file
    /// and are matched without regard to case. Every Write and EraseSection reaches the file at
    /// once (UTF-8), so callers need not call UpdateFile; a missing file reads as empty and is
    /// created by the first write.
    /// </summary>
    public class IniLoader
    {
        private string fileName;
        private List<IniSection> sections = new List<IniSection>();

        public IniLoader(string fileName)
        {
            this.fileName = fileName;
            // The path is kept even when the file is missing, so UpdateFile can create the file
            // later.
            if (!File.Exists(fileName))
            {
                return;
            }
            IniSection current = null;
            foreach (string rawLine in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                // Lines are trimmed first, so indented headers and keys still match. Key lines
                // that come before the first header have no section and are dropped.
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // With create set to true, a repeated header in any case adds to the earlier
                    // section instead of starting a second one.
                    current = GetSection(line.Substring(1, line.Length - 2).Trim(), true);
                }
                else if (current != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
                {
                    // The key is split at the first '=', so "a=b=c" gives key "a" and value "b=c".
                    // A line that starts with '=' has no key and is skipped. A key that appears
                    // twice is stored twice.
                    current.SectionIdent.Add(line.Substring(0, line.IndexOf('=')).Trim());
                    current.SectionValues.Add(line.Substring(line.IndexOf('=') + 1).Trim());
                }
            }
        }

        private IniSection GetSection(string section, bool create)
        {
            IniSection found = sections.Find(x => string.Equals(x.SectionName, section, StringComparison.OrdinalIgnoreCase));
            if (found == null && create)
            {
                found = new IniSection() { SectionName = section };
                sections.Add(found);
            }
            return found;
        }

        private int IndexOfIdent(IniSection section, string ident)
        {
            for (int i = 0; i < section.SectionIdent.Count; i++)
            {
                if (string.Equals(section.SectionIdent[i], ident, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the first match is returned, so reads and writes of a repeated key only
                    // ever see its first value.
                    return i;
                }
            }
            return -1;
        }

        public void ReadSections(StringCollection strings)
        {
            foreach (IniSection section in sections)
            {
                strings.Add(section.SectionName);
            }
        }

        public void ReadSection(string section, StringCollection idents)
        {
            IniSection found = GetSection(section, false);
            if (found != null)
            {
                foreach (string ident in found.SectionIdent)
                {
                    idents.Add(ident);
                }
            }
        }

        public string ReadString(string section, string ident, string defaultValue)
        {
            IniSection found = GetSection(section, false);
            int index = (found != null) ? IndexOfIdent(found, ident) : -1;
            // The index from IndexOfIdent also works for SectionValues, because the constructor
            // and WriteString fill the two lists in step.
            return (index >= 0) ? found.SectionValues[index] : defaultValue;
        }

        /// <summary>
        /// A missing key or a value that is not a whole number gives the default.
        /// </summary>
        public int ReadInteger(string section, string ident, int defaultValue)
        {
            int value;
            // An empty or missing value fails TryParse and gives the default. Hex text such as
            // "0x10" also gives the default.
            return int.TryParse(ReadString(section, ident, ""), out value) ? value : defaultValue;
        }

        public void WriteString(string section, string ident, string value)
        {
            // A missing section is created and a new key is added at its end. An existing key
            // keeps its place and only its value changes.
            IniSection found = GetSection(section, true);
            int index = IndexOfIdent(found, ident);
            if (index >= 0)
            {
                found.SectionValues[index] = value;
            }
            else
            {
                found.SectionIdent.Add(ident);
                found.SectionValues.Add(value);
            }
            UpdateFile();
        }

        public void WriteInteger(string section, string ident, int value)
        {
            WriteString(section, ident, value.ToString());
        }

        public void EraseSection(string section)
        {
            // Every section with that name is removed. After loading there is at most one, because
            // the constructor merges repeated headers.
            sections.RemoveAll(x => string.Equals(x.SectionName, section, StringComparison.OrdinalIgnoreCase));
            UpdateFile();
        }

        /// <summary>
        /// Writes the whole content to the file, one blank line between sections.
        /// </summary>
        public void UpdateFile()
        {
            // UTF8Encoding(false) writes no byte order mark, and false as the second argument
            // replaces the file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            {
                foreach (IniSection section in sections)
                {
                    writer.WriteLine("[" + section.SectionName + "]");
                    for (int i = 0; i < section.SectionIdent.Count; i++)
                    {
                        writer.WriteLine(section.SectionIdent[i] + "=" + section.SectionValues[i]);
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
