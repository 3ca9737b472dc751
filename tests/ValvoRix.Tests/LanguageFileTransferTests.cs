/*
 * Builds small xlsx workbooks with NPOI and feeds them to SM_LanguageFileTransfer. The tests check
 * the per-language XAML dictionaries, the INI file and the source-to-target copy it writes. Column
 * 0 is the key. The tag after the colon in each header names the XAML file
 * "Stringdictionary.<tag>.xaml", and the column's order gives the INI language index: English 0
 * and Chinese 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    public class LanguageFileTransferTests : TempFolderTest
    {
        /// <summary>
        /// A translation workbook: key column, one column per language ("Name:tag"), one sheet per
        /// group of keys; a null row stays blank.
        /// </summary>
        private string WriteWorkbook(string name, params string[][] rows)
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Main");
            for (int r = 0; r < rows.Length; r++)
            {
                // A null row gets no cells and is never created, so it stays blank on the sheet.
                for (int c = 0; rows[r] != null && c < rows[r].Length; c++)
                {
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            string path = TempFile(name);
            // FileMode.Create overwrites a file of the same name.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                workbook.Write(stream);
            }
            return path;
        }

        [Fact]
        public void WorkbookBecomesXamlDictionariesAndIni()
        {
            // The rows test a blank line between keys, an empty English cell, an ampersand, and
            // XML-special characters.
            string path = WriteWorkbook("Language List.xlsx",
                new[] { "Key", "English:en", "Traditional Chinese:cht" },
                new[] { "btnOK", "OK", "確定" },
                null,
                new[] { "msgSave", "", "A&B" },
                new[] { "msgLess", "1 < 2", "\"x\"" });
            SM_LanguageFileTransfer transfer = new SM_LanguageFileTransfer() { folderPath = TempFolder };
            Assert.True(transfer.LoadLanguageToCollection_XamlFormat(path), transfer.GetDebugMsg());
            Assert.True(transfer.ExportLangCollectionToXamlFiles(), transfer.GetDebugMsg());

            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Loads the dictionary for one language and returns the text of the element whose
            // x:Key matches; First throws if the key is absent.
            Func<string, string, string> lookup = (lang, key) => XDocument.Load(TempFile("Stringdictionary." + lang + ".xaml"))
                .Root.Elements().First(e => (string)e.Attribute(x + "Key") == key).Value;
            Assert.Equal("OK", lookup("en", "btnOK"));
            // An empty cell is written to XAML as "Empty".
            Assert.Equal("Empty", lookup("en", "msgSave"));
            Assert.Equal("確定", lookup("cht", "btnOK"));
            // The ampersand is written as the fullwidth ＆ character.
            Assert.Equal("A＆B", lookup("cht", "msgSave"));
            // The < and quote characters come back unchanged once XDocument unescapes them.
            Assert.Equal("1 < 2", lookup("en", "msgLess"));
            Assert.Equal("\"x\"", lookup("cht", "msgLess"));

            // The INI export needs its own load through LoadLanguageToCollection.
            Assert.True(transfer.LoadLanguageToCollection(path), transfer.GetDebugMsg());
            Assert.True(transfer.ExportLangCollectionToIniFiles(TempFolder, "Lang.ini"), transfer.GetDebugMsg());
            IniWorker ini = new IniWorker(TempFile("Lang.ini"));
            // INI keys are "<key>.<language index>.Cap" in a section named after the sheet; an
            // empty cell stays "" here, unlike the XAML "Empty".
            Assert.Equal("OK", ini.ReadString("Main", "btnOK.0.Cap", null));
            Assert.Equal("確定", ini.ReadString("Main", "btnOK.1.Cap", null));
            Assert.Equal("", ini.ReadString("Main", "msgSave.0.Cap", null));
        }

        /// <summary>CopyLanguageFromSourceToTarget: translations of the source fill the target's rows with the same key.</summary>
        [Fact]
        public void TranslationsAreCopiedToTheTarget()
        {
            // The source has the Japanese text but an empty English cell, and the target has
            // English but no Japanese.
            string source = WriteWorkbook("source.xlsx", new[] { "Key", "English:en", "Japanese:ja" }, null, new[] { "btnOK", "", "OK-ja" });
            string target = WriteWorkbook("target.xlsx", new[] { "Key", "English:en", "Japanese:ja" }, new[] { "btnOK", "OK" }, null);
            SM_LanguageFileTransfer transfer = new SM_LanguageFileTransfer();
            Assert.True(transfer.CopyLanguageFromSourceToTarget(source, target), transfer.GetDebugMsg());
            using (FileStream stream = File.OpenRead(target))
            {
                IRow row = new XSSFWorkbook(stream).GetSheet("Main").GetRow(1);
                // The target keeps its English "OK", so the source's empty cell does not overwrite
                // it, and it gains the Japanese text.
                Assert.Equal(new[] { "btnOK", "OK", "OK-ja" }, new[] { row.GetCell(0).ToString(), row.GetCell(1).ToString(), row.GetCell(2).ToString() });
            }
        }

        [Fact]
        public void MissingWorkbookIsReported()
        {
            SM_LanguageFileTransfer transfer = new SM_LanguageFileTransfer();
            // A missing workbook returns false, and the debug message names the failing method.
            Assert.False(transfer.LoadLanguageToCollection_XamlFormat(TempFile("none.xlsx")));
            Assert.Contains("LoadLanguageToCollection_XamlFormat", transfer.GetDebugMsg());
        }
    }
}
