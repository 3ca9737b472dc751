using System.Collections.Generic;

namespace ValvoRix
{
    /// <summary>
    /// The XAML dictionary lines of one language.
    /// </summary>
    public class LangStringList
    {
        public string LangTypeStr;
        public List<string> stringList = new List<string>();
    }

    /// <summary>
    /// The ini lines of one section (one sheet of the translation workbook).
    /// </summary>
    public class LangSectionList
    {
        public string SectionName;
        public List<string> stringList = new List<string>();
    }
}
