/*
 * Loads an INI file into memory once and answers later lookups from that copy. The constructor
 * asks IniLoader for the section names, then each section's identifiers, then each identifier's
 * string value, and stores them in IniSection objects. In each IniSection, SectionIdent and
 * SectionValues line up by index. ReadString, ReadInteger and ReadSection search ContentList in a
 * linear scan, and SectionExist checks the names gathered at load, so later edits to the file are
 * not seen.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace ValvoRix
{
    public class IniWorker
    {
        /// <summary>
        /// Entry i holds the section named SectionList[i], which the constructor relies on when it
        /// indexes both.
        /// </summary>
        public List<IniSection> ContentList = new List<IniSection>();
        private IniLoader loadFile = null;
        private System.Collections.Specialized.StringCollection SectionList = new System.Collections.Specialized.StringCollection();
        public IniWorker(string iniPath)
        {
            if (!(new FileInfo(iniPath).Exists))
            {
                throw new ApplicationException("File not exist.");
            }
            else
            {
                loadFile = new IniLoader(iniPath);
                loadFile.ReadSections(SectionList);
                for (int i = 0; i < SectionList.Count; i++)
                {
                    ContentList.Add(new IniSection() { SectionName = SectionList[i] });
                    // ContentList[i] is valid here because exactly one entry is added per loop
                    // pass.
                    loadFile.ReadSection(ContentList[i].SectionName, ContentList[i].SectionIdent);
                    for (int j = 0; j < ContentList[i].SectionIdent.Count; j++)
                    {
                        // Values are added in identifier order, keeping SectionValues[j] paired
                        // with SectionIdent[j].
                        ContentList[i].SectionValues.Add(loadFile.ReadString(ContentList[i].SectionName, ContentList[i].SectionIdent[j], ""));
                    }
                }
            }
        }

        /// <summary>
        /// 读取字符串
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Ident"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public string ReadString(string Section, string Ident, string Default)
        {
            string rVal = Default;
            // The loops never break, so with duplicate section or identifier names the last match
            // wins; comparison is case-sensitive.
            for (int i = 0; i < ContentList.Count; i++)
            {
                if (ContentList[i].SectionName == Section)
                {
                    // Counts over SectionValues but indexes SectionIdent, relying on both lists
                    // having equal length.
                    for (int j = 0; j < ContentList[i].SectionValues.Count; j++)
                    {
                        if (ContentList[i].SectionIdent[j] == Ident)
                        {
                            rVal = ContentList[i].SectionValues[j];
                        }
                    }
                }
            }
            return rVal;
        }

        /// <summary>
        /// 读取整数
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Ident"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public int ReadInteger(string Section, string Ident, int Default)
        {
            // Default goes in as text, so a missing key parses back to it: Default 5 gives "5",
            // then 5. A value like "abc" throws, its message is printed, and Default is returned.
            string intStr = ReadString(Section, Ident, Convert.ToString(Default));
            try
            {
                return Convert.ToInt32(intStr);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return Default;
            }
        }

        /// <summary>
        /// 读取段落内标识
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Idents"></param>
        public void ReadSection(string Section, StringCollection Idents)
        {
            for (int i = 0; i < ContentList.Count; i++)
            {
                if (ContentList[i].SectionName == Section)
                {
                    for (int j = 0; j < ContentList[i].SectionIdent.Count; j++)
                    {
                        Idents.Add(ContentList[i].SectionIdent[j]);
                    }
                    // Only the first matching section is copied. Idents keeps its earlier entries,
                    // and it is left unchanged when no section matches.
                    return;
                }
            }
        }

        /// <summary>
        /// 检查指定段落是否存在
        /// </summary>
        /// <param name="Section"></param>
        /// <returns>返回指定段落是否存在</returns>
        public bool SectionExist(string Section)
        {
            // Checks the loader's section names, not ContentList.
            return this.SectionList.Contains(Section);
        }
    }
    public class IniSection
    {
        public string SectionName;
        public StringCollection SectionIdent = new StringCollection();
        public List<string> SectionValues = new List<string>();
    }
    //ini报警对象
    public class AlarmItem
    {
        public string alarmCode;
        public string alarmInfo_EN;
        public bool errorRelease;
        public List<AlarmCultureInfo> alarmCultureInfo;
    }
}
