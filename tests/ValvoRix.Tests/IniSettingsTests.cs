/*
 * Exercises the two INI readers against files in the test's temp folder. IniLoader reads and
 * writes keys one call at a time, and its writes are visible to a new IniLoader and to a new
 * IniWorker. IniWorker parses the whole file at construction into ordered sections and keys, and
 * throws if the file is missing. Non-numeric integers fall back to the caller's default in both.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    public class IniSettingsTests : TempFolderTest
    {
        /// <summary>
        /// As MainDialogViewModel does: write LangSW without UpdateFile, read it back with a new
        /// loader; the other keys and sections stay, in their order, for IniWorker.
        /// </summary>
        [Fact]
        public void LanguageSettingIsWrittenAndReadBack()
        {
            string path = TempFile("Setting.ini");
            // The file includes a comment line and spaces around "Theme = dark " so parsing and
            // trimming are checked; Theme reads back as "dark".
            File.WriteAllText(path, "; settings\n[Global]\nLangSW=0\nTheme = dark \n[Other]\nA=1\n");

            new IniLoader(path).WriteInteger("Global", "LangSW", 3);
            Assert.Equal(3, new IniLoader(path).ReadInteger("Global", "LangSW", 0));

            IniWorker worker = new IniWorker(path);
            // Sections come back in file order, and the comment line is not a section.
            Assert.Equal(new[] { "Global", "Other" }, worker.ContentList.ConvertAll(s => s.SectionName).ToArray());
            StringCollection keys = new StringCollection();
            worker.ReadSection("Global", keys);
            Assert.Equal(new[] { "LangSW", "Theme" }, new[] { keys[0], keys[1] });
            Assert.Equal("dark", worker.ReadString("Global", "Theme", ""));
            Assert.Equal(1, worker.ReadInteger("Other", "A", 0));
        }

        [Fact]
        public void EraseSectionRemovesOnlyThatSection()
        {
            // The file does not exist yet; the writes create it with two sections.
            string path = TempFile("SysMessage.ini");
            IniLoader ini = new IniLoader(path);
            ini.WriteString("SM_PARA", "P0 - 00.0", "x");
            ini.WriteString("ASD_EXCPTION", "9.0", "y");
            ini.EraseSection("SM_PARA");

            IniWorker worker = new IniWorker(path);
            Assert.False(worker.SectionExist("SM_PARA"));
            Assert.Equal("y", worker.ReadString("ASD_EXCPTION", "9.0", ""));
        }

        [Fact]
        public void MissingFileAndNonNumericValueTakeTheirPaths()
        {
            string missing = TempFile("none.ini");
            // A missing file throws in IniWorker's constructor, while IniLoader just returns the
            // default 5.
            Assert.Throws<ApplicationException>(() => new IniWorker(missing));
            Assert.Equal(5, new IniLoader(missing).ReadInteger("Global", "LangSW", 5));

            string path = TempFile("bad.ini");
            File.WriteAllText(path, "[Global]\nLangSW=12a\n");
            // "12a" is not a whole number, so both readers return the default.
            Assert.Equal(7, new IniWorker(path).ReadInteger("Global", "LangSW", 7));
            Assert.Equal(7, new IniLoader(path).ReadInteger("Global", "LangSW", 7));
        }
    }
}
