/*
 * Builds small Excel workbooks with NPOI in a temporary folder and feeds them to
 * ConfigFileTransfer. The load steps run first, then the export steps, which are reached by
 * reflection. The generated .pcf, .ini and .xlsx files are read back, and the test then lays them
 * out as a model folder for GlobalDefine.iniManager. The second test checks the messages given for
 * a missing sheet, a missing file and a folder that cannot be written. The "GlobalDefine"
 * collection keeps these tests from running in parallel with others that use the same global lists
 * and data folder.
 */
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using ValvoRix;
using Xunit;

namespace ValvoRix.Tests
{
    [Collection("GlobalDefine")]
    public class ConfigFileTransferTests : TempFolderTest
    {
        private static ICell Cell(ISheet sheet, int row, int col)
        {
            // Reuses an existing row and cell or creates them. Calling it without setting a value
            // leaves an empty cell, which the workbooks below use as blank placeholders.
            IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
            return r.GetCell(col) ?? r.CreateCell(col);
        }

        private static void Set(ISheet sheet, int row, int col, string text)
        {
            Cell(sheet, row, col).SetCellValue(text);
        }

        private string Save(IWorkbook workbook, string name)
        {
            string path = TempFile(name);
            // FileMode.Create overwrites a file of the same name. The stream is closed before the
            // path is returned, so the loaders can open the file.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                workbook.Write(stream);
            }
            return path;
        }

        /// <summary>
        /// Parameter list: group 0 (DSIO) with one parameter taken from "Safety_Function" row 3
        /// and one reserved placeholder, group 1 empty, hidden group 61 (GENERAL) with one
        /// placeholder; the "Error" sheet holds alarm 5C10.
        /// </summary>
        private string WriteParameterList()
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet group = workbook.CreateSheet("group");
            ISheet function = workbook.CreateSheet("Safety_Function");
            ISheet error = workbook.CreateSheet("Error");
            Set(group, 0, 0, "Group 0");
            Set(group, 0, 3, "Group 1");
            Set(group, 1, 0, "DSIO");
            Set(group, 1, 3, "RATIO");
            Set(group, 0, 6, "Group 61");
            Set(group, 1, 6, "GENERAL");
            // Touches rows 3 to 29, every second row, in columns 0, 3 and 6, so the parameter
            // slots of groups 0, 1 and 61 exist as blank cells.
            for (int row = 3; row < 30; row += 2)
            {
                Cell(group, row, 0);
                Cell(group, row, 3);
                Cell(group, row, 6);
            }
            ICell para = Cell(group, 3, 0);
            // The cell keeps both a formula pointing at row 3, column E of Safety_Function and the
            // cached text set on the next line.
            para.SetCellFormula("Safety_Function!E3");
            para.SetCellValue("DSI1 function");
            Set(group, 3, 1, "0x3000");
            Set(group, 5, 0, "reserved");
            Set(group, 5, 1, "0x3002");
            Set(group, 3, 6, "Model name");
            Set(group, 3, 7, "0x37A0");
            string[] generated = { "0x301C", "0x301E", "0x303C", "0x303E", "0x37BC", "0x37BE" };
            // Places the six generated addresses in rows 31 and 33 under the address columns 1, 4
            // and 7. For example, i = 3 gives row 33, column 4. 0x301C and 0x301E lie 28 and 30
            // bytes past 0x3000, which are words 14 and 15, matching the keys P0 - 14 and P0 - 15
            // asserted below.
            for (int i = 0; i < 6; i++)
            {
                Set(group, 31 + (i % 2) * 2, 1 + (i / 2) * 3, generated[i]);
            }

            // Fills columns 0 to 24 with "-" so that no cell of the row is missing. The lines
            // below then overwrite the columns that matter.
            for (int col = 0; col < 25; col++)
            {
                Set(function, 2, col, "-");
            }
            Set(function, 2, 1, "Function of DSI1");
            Set(function, 2, 2, "ro");
            Set(function, 2, 6, "UNSIGNED32");
            Set(function, 2, 16, "DSI1");
            Cell(function, 2, 17).SetCellValue(0);
            // 0x00FF is 255, the value expected after "(8)" in the P0 - 00 entry.
            Set(function, 2, 18, "0x00FF");
            Cell(function, 2, 19).SetCellValue(1);
            Set(function, 2, 24, "N/A");

            Set(error, 1, 4, "Error content for ASDAsafe");
            // The code "5C1" and the number 0 in the next column together give alarm 0x5C10, which
            // is asserted at the end.
            Set(error, 2, 2, "5C1");
            Cell(error, 2, 3).SetCellValue(0);
            Set(error, 2, 4, "Parameter reset");
            Set(error, 2, 5, "Parameters are reset");
            Set(error, 2, 8, "o");
            // A blank cell right after the single alarm row.
            Cell(error, 3, 2);
            return Save(workbook, "parameter list.xlsx");
        }

        /// <summary>
        /// ErrorHandle.xlsx, one sheet per language: code title, name, content, then a block merged
        /// in column A with a header row and one reason with one handle.
        /// </summary>
        private void WriteErrorHandle()
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            foreach (string lang in new[] { "en", "cht", "ja", "chs" })
            {
                ISheet sheet = workbook.CreateSheet(lang);
                Set(sheet, 0, 0, "1");
                Set(sheet, 0, 1, "AL5C1.0");
                Set(sheet, 1, 1, "Name " + lang);
                Set(sheet, 2, 1, "Content " + lang);
                Set(sheet, 3, 0, "Reason");
                Cell(sheet, 4, 0);
                // Merges rows 3 and 4 in column A, so "Reason" spans the header row and the one
                // reason/handle row. Row 5 is created empty after it.
                sheet.AddMergedRegion(new CellRangeAddress(3, 4, 0, 0));
                Set(sheet, 4, 1, "Reason " + lang);
                Set(sheet, 4, 2, "Handle " + lang);
                sheet.CreateRow(5);
            }
            Save(workbook, "ErrorHandle.xlsx");

            workbook = new XSSFWorkbook();
            // Each exception kind gets its own sheet holding a code and its text. 0x02 is read
            // back under the key "2.0", and 0x62 as "[98]".
            foreach (string[] row in new[] { new[] { "Modbus Exception Code", "0x02", "Illegal data address" }, new[] { "ASD Exception Code", "0x62", "Not available when servo on" } })
            {
                ISheet sheet = workbook.CreateSheet(row[0]);
                Set(sheet, 0, 0, "Code");
                Set(sheet, 1, 0, row[1]);
                Set(sheet, 1, 1, row[2]);
            }
            Save(workbook, "Communication Exception Code.xlsx");
        }

        private static bool Step(ConfigFileTransfer transfer, string name)
        {
            // Calls a parameterless instance method by name, public or not, and casts its result
            // to bool. A wrong name makes GetMethod return null, and the test fails with an
            // exception.
            return (bool)typeof(ConfigFileTransfer).GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(transfer, null);
        }

        [Fact]
        public void WorkbooksBecomeModelDataFiles()
        {
            WriteErrorHandle();
            // fileFolder is where the loader looks for ErrorHandle.xlsx and the exception
            // workbook, and where the export writes its files.
            ConfigFileTransfer transfer = new ConfigFileTransfer() { fileFolder = TempFolder };
            string paraList = WriteParameterList();
            // Each assertion carries the transfer's debug message, so a failing load shows why it
            // failed.
            Assert.True(transfer.LoadItemInfoFromExcel(paraList), transfer.GetDebugMsg());
            Assert.True(transfer.LoadAlarmInfoFromParaListFile(paraList), transfer.GetDebugMsg());
            Assert.True(transfer.LoadAlarmInfoFromErrorHandleFile(), transfer.GetDebugMsg());
            Assert.True(transfer.LoadModbusExceptionCodeInfo(), transfer.GetDebugMsg());
            Assert.True(transfer.LoadASDExceptionCodeInfo(), transfer.GetDebugMsg());

            // The steps of ExportToFolder, in its order (it names WPF's MessageBox).
            foreach (string step in new[] { "ExportPCF_0001", "ExportUNIT", "ExportAlarmInfoToFile", "ExportAlarmLanguageToLanguageList",
                "ExportParaDescrptionToLanguageList", "ExportParaInfoToLangFile", "ExportModbusExceptionToLangFile", "ExportASDExceptionToLangFile" })
            {
                Assert.True(Step(transfer, step), step + ": " + transfer.GetDebugMsg());
            }

            IniWorker pcf = new IniWorker(TempFile("ACS3-SF0301-V1000.pcf"));
            // OKFLAG 1 is read from the Head section, and 4 is the capacity of group 0, which has
            // four keys (checked below).
            Assert.Equal(1, pcf.ReadInteger("Head", "OKFLAG", 0));
            Assert.Equal(4, pcf.ReadInteger("Capacity", "P0", 0));
            // Group 1 has no parameters, so it gets no Config_ section.
            Assert.False(pcf.SectionExist("Config_P1"));
            // The type letter follows the group number, not the group's place in the list.
            Assert.Equal(3, pcf.ReadInteger("Capacity", "H61", 0));
            Assert.True(pcf.SectionExist("Config_H61"));
            StringCollection keys = new StringCollection();
            pcf.ReadSection("Config_P0", keys);
            // The reserved placeholder is listed as H0 - 01, and the two generated addresses
            // follow the two filled slots.
            Assert.Equal(new[] { "P0 - 00", "H0 - 01", "P0 - 14", "P0 - 15" }, new[] { keys[0], keys[1], keys[2], keys[3] });
            // read-only, unsigned, 32-bit and hex are bits of the attribute code (11).
            Assert.Equal("(1)(2)(3)(4)(5)0(6)0(7)(8)255(9)0(10)1(11)33664(12)0(13)0(14) (15) (16) (end)", pcf.ReadString("Config_P0", "P0 - 00", ""));
            Assert.StartsWith("(1)(2)(3)(4)(5)0(6)15(7)", pcf.ReadString("Config_P0", "P0 - 15", ""));

            // "N/A" comes from column 24 of the Safety_Function row.
            Assert.Equal("N/A", new IniWorker(TempFile("Unit.ini")).ReadString("SM-UNIT", "P0 - 00", null));
            IniWorker sys = new IniWorker(TempFile("SysMessage.ini"));
            Assert.Equal("Function of DSI1", sys.ReadString("SM_PARA", "P0 - 00.0", null));
            // The reserved placeholder's name is the group name joined to "reserved".
            Assert.Equal("DSIO_reserved", sys.ReadString("FUN_PARA_NAME", "H0 - 01", null));
            Assert.Equal("Illegal data address", sys.ReadString("MODBUS_EXCPTION", "2.0", null));
            Assert.True(File.Exists(TempFile("Alarm Language.xlsx")) && File.Exists(TempFile("Parameter Language.xlsx")));
            using (FileStream stream = File.OpenRead(TempFile("Alarm Language.xlsx")))
            {
                IRow row = new XSSFWorkbook(stream).GetSheet("Alarm").GetRow(1);
                // Row 1 of the Alarm sheet holds the key and the English and Traditional Chinese
                // names taken from ErrorHandle.xlsx.
                Assert.Equal(new[] { "AL5C10-Name", "Name en", "Name cht" }, new[] { row.GetCell(0).ToString(), row.GetCell(1).ToString(), row.GetCell(2).ToString() });
            }

            // The files as a model folder: the library's loader fills the alarm and exception lists.
            string model = Path.Combine(TempFolder, "Data", "Model", "ACS3-SF0301", "V1000");
            // Model data sits under Data/Model/<model>/<version>. Config.pcf is the renamed .pcf,
            // and ParaType.ini holds only an empty section header.
            Directory.CreateDirectory(model);
            File.Copy(TempFile("ACS3-SF0301-V1000.pcf"), Path.Combine(model, "Config.pcf"));
            foreach (string file in new[] { "Unit.ini", "SysMessage.ini", "AlarmInf.ini" })
            {
                File.Copy(TempFile(file), Path.Combine(model, file));
            }
            File.WriteAllText(Path.Combine(model, "ParaType.ini"), "[ParaAppType]\n");
            GlobalDefine.iniManager.SetDataFolderPath(TempFile("Data"));
            // No V0000 folder exists, so loading fails and the message names LoadModelData.
            Assert.False(GlobalDefine.iniManager.LoadModelData("ACS3-SF0301", "V0000"));
            Assert.Contains("LoadModelData", GlobalDefine.iniManager.GetDebugMsg());
            Assert.True(GlobalDefine.iniManager.LoadModelData("ACS3-SF0301", "V1000"), GlobalDefine.iniManager.GetDebugMsg());
            // Exactly one alarm, 5C10, is in the list. Its name and its release flag come from the
            // "Error" sheet row.
            AlarmInfo alarm = Assert.Single(GlobalDefine.AlarmInfoList);
            Assert.Equal(0x5C10, alarm.alarmCode);
            Assert.Equal("Parameter reset", alarm.Name);
            Assert.True(alarm.errorRelease);
            // 0x62 from the exception workbook is 98.
            Assert.Equal("[98]:Not available when servo on", new SafetyData_Worker().Get_ASDErrTxt(98));
        }

        [Fact]
        public void MissingSheetIsReported()
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            // The workbook has a group sheet but no Safety_Function sheet.
            workbook.CreateSheet("group");
            ConfigFileTransfer transfer = new ConfigFileTransfer() { fileFolder = TempFolder };
            Assert.False(transfer.LoadItemInfoFromExcel(Save(workbook, "no function sheet.xlsx")));
            Assert.Contains("Safety_Function tab not found!", transfer.GetDebugMsg());
            // No ErrorHandle.xlsx was written in this test's folder.
            Assert.False(transfer.LoadAlarmInfoFromErrorHandleFile());
            Assert.Contains("file not exist", transfer.GetDebugMsg());
            // A folder that cannot be written fails the export step, also when the partial workbook is saved.
            Assert.False(Step(new ConfigFileTransfer() { fileFolder = TempFile("missing") }, "ExportAlarmLanguageToLanguageList"));
        }
    }
}
