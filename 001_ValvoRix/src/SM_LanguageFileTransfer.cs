/*
 * Converts multilingual spreadsheets into WPF string resource dictionaries and INI files, and
 * merges translations between workbooks. In each sheet, row 0 holds headers whose text after the
 * first colon names a language, column 0 holds keys, and columns from 1 onward hold translations.
 * The XAML path fills LangCollection with one line list per language column, and
 * ExportLangCollectionToXamlFiles then writes one file per language into folderPath. The INI path
 * fills SectionCollection with one section per sheet, and ExportLangCollectionToIniFiles writes
 * them all into a single file. Each load method clears its collection, so it must run before its
 * export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using NPOI.XSSF.UserModel;

namespace ValvoRix
{
    public class SM_LanguageFileTransfer
    {
        /// <summary>
        /// Holds only the last failure as "::Method() : message". Successful calls leave it
        /// unchanged.
        /// </summary>
        private string debugMsg = string.Empty;
        /// <summary>
        /// Opening lines of every generated XAML file. They declare the namespaces that the
        /// "system:" and "x:" prefixes in lineHeader depend on.
        /// </summary>
        private string[] xamlFileHeader = { "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"",
                                            "                    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"",
                                            "                    xmlns:system=\"clr-namespace:System;assembly=mscorlib\"",
                                            "                    xmlns:local=\"clr-namespace:ASDA_Safe.Views.Language\">" };
        private string xamlFileEnd = "</ResourceDictionary>";
        /// <summary>
        /// Position k holds the language that comes from spreadsheet column k+1.
        /// </summary>
        private List<LangStringList> LangCollection = new List<LangStringList>();
        private List<LangSectionList> SectionCollection = new List<LangSectionList>();
        /// <summary>
        /// Each XAML entry is lineHeader, then the key, then "\"&gt;", then the text, then lineEnd.
        /// </summary>
        private string lineHeader = "    <system:String x:Key=\"";
        private string lineEnd = "</system:String>";
        /// <summary>
        /// Destination folder used by ExportLangCollectionToXamlFiles. The INI export takes its
        /// folder as a parameter instead.
        /// </summary>
        public string folderPath = @"D:\Source Code\ASDA_Safe\ASDA_Safe\Views\Language\Temp";

        public string GetDebugMsg()
        {
            // Prefixes the class name, for example "SM_LanguageFileTransfer::ExportOneLangXaml() :
            // ...", and gives just the class name if nothing has failed yet.
            return this.GetType().Name + debugMsg;
        }

        #region Xaml File
        public bool LoadLanguageToCollection_XamlFormat(string LangPath)
        {
            string sourceFilePath = LangPath;

            try
            {
                XSSFWorkbook xssfWorkbook1 = null;

                // The whole workbook is read into memory, so the stream can close right away.
                using (FileStream fileStream1 = new FileStream(sourceFilePath, FileMode.Open, FileAccess.ReadWrite)) { xssfWorkbook1 = new XSSFWorkbook(fileStream1); }

                LangCollection.Clear();

                for (int i = 0; i < xssfWorkbook1.NumberOfSheets; i++)
                {
                    XSSFSheet tmpSheet = (XSSFSheet)xssfWorkbook1.GetSheetAt(i);
                    // Column 0 is the key column, so language columns start at 1. Row 0 of every
                    // sheet must exist.
                    for (int j = 1; j < tmpSheet.GetRow(0).LastCellNum; j++)
                    {
                        string langTmpStr = tmpSheet.GetRow(0).GetCell(j).ToString();
                        // A language entry is created only the first time its column index
                        // appears, so it is named from the first sheet's header. Later sheets feed
                        // the same entry by column position, whatever their headers say.
                        if (LangCollection.Count < j)
                        {
                            // The language code is the text after the first colon, so "Lang:EN"
                            // gives "EN". With no colon, IndexOf returns -1, the start becomes 0,
                            // and the whole header is kept.
                            LangCollection.Add(new LangStringList() { LangTypeStr = langTmpStr.Substring((langTmpStr.IndexOf(":") + 1)) });
                        }

                        // Each sheet adds an XML comment carrying its name to every language, so
                        // the output is grouped by sheet.
                        LangCollection[j - 1].stringList.Add("<!--" + tmpSheet.SheetName + "-->");

                        for (int r = 1; r <= tmpSheet.LastRowNum; r++)
                        {
                            // Rows that are blank, have no key, or have no cell for this language
                            // are skipped for this language only.
                            if (tmpSheet.GetRow(r) != null && tmpSheet.GetRow(r).GetCell(j) != null && tmpSheet.GetRow(r).GetCell(0) != null)
                            {
                                LangCollection[j - 1].stringList.Add(BuildXamlLineStr(tmpSheet.GetRow(r).GetCell(0).ToString(), tmpSheet.GetRow(r).GetCell(j).ToString()));
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadLanguageToCollection_XamlFormat() : " + ex.Message;
            }

            return false;
        }

        public bool ExportLangCollectionToXamlFiles()
        {
            try
            {
                for (int i = 0; i < LangCollection.Count; i++)
                {
                    // Stops at the first language that fails, and files already written stay on
                    // disk. The debug message then holds this method's text, which replaces the
                    // inner one set by ExportOneLangXaml.
                    if (!ExportOneLangXaml(folderPath, LangCollection[i]))
                    {
                        throw new Exception("Export xaml failed");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportLangCollectionToXamlFiles() : " + ex.Message;
            }

            return false;
        }

        private bool ExportOneLangXaml(string exportFolder, LangStringList pLangStringList)
        {
            // Gives names like "Stringdictionary.EN.xaml" and overwrites any file that already has
            // that name.
            string fileFullPathName = exportFolder + @"\Stringdictionary." + pLangStringList.LangTypeStr + ".xaml";

            try
            {
                // Create or clear the xaml file
                new FileStream(fileFullPathName, FileMode.Create).Close();

                // Without an encoding argument, StreamWriter writes UTF-8 with no byte-order mark.
                StreamWriter sw = new StreamWriter(fileFullPathName);

                for (int j = 0; j < xamlFileHeader.Length; j++)
                {
                    sw.WriteLine(xamlFileHeader[j]);
                }

                for (int i = 0; i < pLangStringList.stringList.Count; i++)
                {
                    sw.WriteLine(pLangStringList.stringList[i]);
                }

                sw.WriteLine(xamlFileEnd);

                sw.Close();

                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::ExportOneLangXaml() : " + ex.Message;
            }
            return false;
        }

        public string BuildXamlLineStr(string keyStr, string description)
        {
            // An empty translation is written as the literal text "Empty", so the key still
            // resolves. Every "&" becomes a full-width ampersand, and the rest is XML-escaped.
            return lineHeader + System.Security.SecurityElement.Escape(keyStr.Replace("&", "＆")) + "\">"
                + (description != string.Empty ? System.Security.SecurityElement.Escape(description.Replace("&", "＆")) : "Empty") + lineEnd;
        }
        #endregion Xaml File

        #region Ini file
        /// <summary>
        /// Produces "key=value" with no escaping, so any "=" or line break in the text passes
        /// through unchanged.
        /// </summary>
        public string BuildIniLineStr(string keyStr, string description)
        {
            return keyStr + "=" + description;
        }

        /// <summary>
        /// Merges translations from the source workbook into the target workbook, matching sheets
        /// by name and rows by the key in column 0. Only the target file is rewritten.
        /// </summary>
        public bool CopyLanguageFromSourceToTarget(string sourceFilePath, string targetFilePath)
        {
            XSSFWorkbook xssfWorkbook1 = null;
            XSSFWorkbook xssfWorkbook2 = null;

            try
            {
                using (FileStream fileStream1 = new FileStream(sourceFilePath, FileMode.Open, FileAccess.ReadWrite)) { xssfWorkbook1 = new XSSFWorkbook(fileStream1); }

                using (FileStream fileStream2 = new FileStream(targetFilePath, FileMode.Open, FileAccess.ReadWrite)) { xssfWorkbook2 = new XSSFWorkbook(fileStream2); }

                for (int i = 0; i < xssfWorkbook1.NumberOfSheets; i++)
                {

                    XSSFSheet sourceSheet = (XSSFSheet)xssfWorkbook1.GetSheetAt(i);
                    XSSFSheet targetSheet = null;

                    for (int k = 0; k < xssfWorkbook2.NumberOfSheets; k++)
                    {
                        if (xssfWorkbook2.GetSheetAt(k).SheetName == sourceSheet.SheetName)
                        {
                            targetSheet = (XSSFSheet)xssfWorkbook2.GetSheetAt(k);
                            break;
                        }
                    }

                    // Source sheets with no target sheet of the same name are ignored.
                    if (targetSheet != null)
                    {
                        for (int r = 1; r <= sourceSheet.LastRowNum; r++)
                        {
                            if (sourceSheet.GetRow(r) == null || sourceSheet.GetRow(r).GetCell(0) == null) continue;
                            string keyStr = sourceSheet.GetRow(r).GetCell(0).ToString();
                            // Every target row with a matching key is updated, so keys that appear
                            // twice in the target both receive the text.
                            for (int k = 1; k <= targetSheet.LastRowNum; k++)
                            {
                                if (targetSheet.GetRow(k) != null && targetSheet.GetRow(k).GetCell(0) != null && keyStr == targetSheet.GetRow(k).GetCell(0).ToString())
                                {
                                    for (int j = 1; j < sourceSheet.GetRow(r).LastCellNum; j++)
                                    {
                                        string str = sourceSheet.GetRow(r).GetCell(j) != null ? sourceSheet.GetRow(r).GetCell(j).ToString() : string.Empty;
                                        // Empty or missing source cells leave the existing target
                                        // translation in place. Non-empty cells are written as
                                        // text, even when the source cell was numeric.
                                        if (str != string.Empty)
                                        {
                                            // CreateCell replaces any cell already at index j in
                                            // that row.
                                            targetSheet.GetRow(k).CreateCell(j).SetCellValue(str);
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
                // The target was fully loaded earlier, so it can now be truncated and written
                // again in full.
                using (FileStream tmpFileStream = new FileStream(targetFilePath, FileMode.Create, FileAccess.Write))
                {
                    xssfWorkbook2.Write(tmpFileStream);
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::CopyLanguageFromSourceToTarget() : " + ex.Message;
            }

            return false;
        }
        
        public bool LoadLanguageToCollection(string LangPath)
        {
            string sourceFilePath = LangPath;

            try
            {
                XSSFWorkbook xssfWorkbook1 = null;

                using (FileStream fileStream1 = new FileStream(sourceFilePath, FileMode.Open, FileAccess.ReadWrite)) { xssfWorkbook1 = new XSSFWorkbook(fileStream1); }

                SectionCollection.Clear();

                for (int i = 0; i < xssfWorkbook1.NumberOfSheets; i++)
                {
                    XSSFSheet tmpSheet = (XSSFSheet)xssfWorkbook1.GetSheetAt(i);
                    // Sections are added in sheet order, which keeps SectionCollection[i] lined up
                    // with sheet i.
                    SectionCollection.Add(new LangSectionList() { SectionName = "[" + tmpSheet.SheetName + "]" });
                    // Lines are ordered by row, with all languages of one key together, unlike the
                    // XAML path, which groups by language.
                    for (int j = 1; j <= tmpSheet.LastRowNum; j++)
                    {
                        for (int l = 1; l < tmpSheet.GetRow(0).LastCellNum; l++)
                        {
                            // Uses the same colon rule as the XAML loader, then upper-cases the
                            // code, so "lang:cht" becomes "CHT".
                            string languageType = tmpSheet.GetRow(0).GetCell(l).ToString().Substring(tmpSheet.GetRow(0).GetCell(l).ToString().IndexOf(":") + 1).ToUpper();
                            int languageInt = GetASDALangValue(languageType);

                            if (tmpSheet.GetRow(j) != null && tmpSheet.GetRow(j).GetCell(l) != null && tmpSheet.GetRow(j).GetCell(0) != null)
                            {
                                // Key text, language number and ".Cap" are joined. For key "Title"
                                // under a CHT column this gives
                                // "Title.<(int)ASDALang.CHT>.Cap=text".
                                SectionCollection[i].stringList.Add(BuildIniLineStr(tmpSheet.GetRow(j).GetCell(0).ToString() + "." + languageInt.ToString() + ".Cap", tmpSheet.GetRow(j).GetCell(l).ToString()));
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadLanguageToCollection() : " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Matches the upper-cased code against the enum names CHT, CHS and JA. Any other text,
        /// including "EN" and unknown codes, maps to EN.
        /// </summary>
        private int GetASDALangValue(string langStr)
        {
            if (langStr == ASDALang.CHT.ToString())
            {
                return (int)ASDALang.CHT;
            }
            else if (langStr == ASDALang.CHS.ToString())
            {
                return (int)ASDALang.CHS;
            }
            else if (langStr == ASDALang.JA.ToString())
            {
                return (int)ASDALang.JA;
            }
            return (int)ASDALang.EN;
        }

        public bool ExportLangCollectionToIniFiles(string exportFolder, string fileName)
        {
            try
            {
                string fileFullPathName = exportFolder + @"\" + fileName;

                // Create or clear the ini file
                new FileStream(fileFullPathName, FileMode.Create).Close();
                // After the truncation above, append mode starts writing at an empty file.
                // UTF8Encoding(false) leaves out the byte-order mark.
                StreamWriter sw = new StreamWriter(fileFullPathName, true, new UTF8Encoding(false));

                for (int i = 0; i < SectionCollection.Count; i++)
                {
                    // SectionName already carries its brackets, as in "[Sheet1]".
                    sw.WriteLine(SectionCollection[i].SectionName);

                    for (int j = 0; j < SectionCollection[i].stringList.Count; j++)
                    {
                        sw.WriteLine(SectionCollection[i].stringList[j]);
                    }
                    // A blank line ends each section, including the last one.
                    sw.WriteLine();
                }

                sw.Close();

                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::ExportLangCollectionToIniFiles() : " + ex.Message;
            }
            return false;
        }
        #endregion Ini file
    }
}
