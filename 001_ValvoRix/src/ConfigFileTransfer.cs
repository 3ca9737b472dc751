/*
 * Converts spreadsheet data about parameters, alarms and exception codes into device configuration
 * files in the Data folder under the current directory. Load methods read .xlsx workbooks through
 * NPOI into three private lists: parameter groups, alarms and exception codes. ExportToFolder then
 * writes the .pcf, Unit.ini, AlarmInf.ini, SysMessage.ini and two language workbooks from those
 * lists. The loaders must run before the exports, and the alarm-list loader must run before the
 * error-handle loader, which attaches per-language troubleshooting text to alarms already in the
 * list. Each Load and Export method that returns bool reports failure by returning false and
 * leaving its reason in a shared debug message, read through GetDebugMsg.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using NPOI.XSSF.UserModel;

// Using cell i/f
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace ValvoRix
{
    /// <summary>
    /// Holds the loaded groups, alarms and exception codes between the Load calls and the exports.
    /// The item, alarm and exception loaders clear their list before refilling it, so reloading
    /// replaces rather than appends. The error-handle loader is the exception: it only adds culture
    /// entries to alarms that already exist.
    /// </summary>
    public class ConfigFileTransfer
    {
        #region Property
        /// <summary>
        /// File path
        /// </summary>
        public string fileFolder = Directory.GetCurrentDirectory() + "\\Data";
        #endregion


        #region Member
        // Unit.ini member
        private string unitFileSectionName = "SM-UNIT";

        // Language file memeber
        private string langFileName = "SysMessage.ini";
        /// <summary>
        /// Section names inside SysMessage.ini. The parameter, Modbus and ASD exporters each erase
        /// and rewrite only their own sections of that shared file.
        /// </summary>
        private string lang_DescSec = @"SM_PARA";
        private string lang_ModbusExcptionSec = @"MODBUS_EXCPTION";
        private string lang_ASDExcptionSec = @"ASD_EXCPTION";

        /// <summary>
        /// These three sections, together with the description section above, are written only by
        /// ExportParaInfoToLangFile, keyed by each item's AppIndexName.
        /// </summary>
        private string lang_FunParSec = @"FUN_PARA_NAME";
        private string lang_SymSec = @"SYMBOL";
        private string lang_CoEAddressSec = @"CoE_ADDRESS";

        // Safety pcf file member
        private string pcfFileName = @"ACS3-SF0301-V1000.pcf";

        // *.xlsx file member
        private string Xlsx_Par_FileName = @"ACS3-SF_SC annex1 Safety parameter list.xlsx";
        /// <summary>
        /// Read from fileFolder by LoadAlarmInfoFromErrorHandleFile; each sheet of that workbook
        /// supplies one language's alarm texts.
        /// </summary>
        private string Xlsx_ErrorHandle_FileName = @"ErrorHandle.xlsx";
        private string Xlsx_Language_FileName = @"Language List.xlsx";

        /// <summary>
        /// Filled by LoadItemInfoFromExcel with one ItemGroup per three-column block of the group
        /// sheet. The pcf, Unit.ini, parameter language and SysMessage parameter exports all read
        /// it.
        /// </summary>
        private List<ItemGroup> _itemGroupList = new List<ItemGroup>();


        // AlarmInfo.ini member
        private string alarmFileName = @"AlarmInf.ini";

        // Communication Exception Code.xlsx
        private string Xlsx_Comm_FileName = @"Communication Exception Code.xlsx";


        /// <summary>
        /// Built by LoadAlarmInfoFromParaListFile in row order. LoadAlarmInfoFromErrorHandleFile
        /// then appends language entries to matching alarms, and the alarm exports read both.
        /// </summary>
        private List<AlarmItem> _alarmList = new List<AlarmItem>();
        /// <summary>
        /// Code/text pairs from the two sheets of the communication exception workbook, each
        /// written to its own SysMessage.ini section.
        /// </summary>
        private List<ExceptionItem> _modbunExceptionList = new List<ExceptionItem>();
        private List<ExceptionItem> _asdExceptionList = new List<ExceptionItem>();
        #endregion



        #region PCF file paser (Excel file version)
        /// <summary>
        /// Load parameter information from exel file
        /// </summary>
        /// <param name="filepath">filepath</param>
        /// <returns>true : success</returns>
        public const int UPDATE_DATE_ROW = 31;
        /// <summary>
        /// Zero-based row indexes in the group sheet. Rows 31 and 33 hold the Modbus addresses of
        /// the two trailer entries appended to every group, and parameter rows are read only below
        /// row 31.
        /// </summary>
        public const int TOOL_VERSION_ROW = 32;
        public const int CHECK_SUM_ROW = 33;

        /// <summary>
        /// Zero-based column indexes into the Safety_Function row that a parameter's formula points
        /// at. For example, DESC_CELL_INDEX 1 is column B and BUS_UNIT_CELL_INDEX 24 is column Y.
        /// </summary>
        public const int DESC_CELL_INDEX = 1;
        public const int ATTR_CELL_INDEX = 2;
        public const int PARA_CELL_INDEX = 4;
        public const int PARA_TYPE_CELL_INDEX = 6;

        public const int FSOE_CELL_INDEX = 9;
        public const int FSOE_INDEX_CELL_INDEX = 10;
        public const int FSOE_TYPE_CELL_INDEX = 12;

        /// <summary>
        /// Range columns come in an IO set (R to U) and a bus set (V to Y). The loader uses the IO
        /// column unless the group is an "O" group or the IO cell reads "-".
        /// </summary>
        public const int SYM_CELL_INDEX = 16;
        public const int IO_MIN_CELL_INDEX = 17;
        public const int IO_MAX_CELL_INDEX = 18;
        public const int IO_DEF_CELL_INDEX = 19;
        public const int IO_UNIT_CELL_INDEX = 20;
        public const int BUS_MIN_CELL_INDEX = 21;
        public const int BUS_MAX_CELL_INDEX = 22;
        public const int BUS_DEF_CELL_INDEX = 23;
        public const int BUS_UNIT_CELL_INDEX = 24;

        /// <summary>
        /// Holds the last failure text. Any failing loader, exporter or cell conversion overwrites
        /// it, so earlier failures are lost; it is read through GetDebugMsg.
        /// </summary>
        string debugMsg;
        /// <summary>
        /// Reads the workbook's "group" sheet and builds one ItemGroup per block. Each group
        /// occupies three columns: a header in row 0, the group name in row 1, and parameter cells
        /// on rows 3, 5, ... 29 with their hex Modbus address one column to the right. Formula
        /// cells point into Safety_Function and pull range, unit, symbol and type from that row;
        /// plain text cells become H-prefixed entries. Every group ends with two fixed entries, 14
        /// and 15. Returns false on any failure, with the row and column recorded in debugMsg.
        /// </summary>
        public bool LoadItemInfoFromExcel(string filepath, bool isFakeConfig = false)
        {
            string tmpPath = "";
            

            // Declared outside the try so the catch can report where parsing stopped.
            int row = 0;
            int col = 0;
            try
            {
                tmpPath = filepath;
                FileInfo fileExist = new FileInfo(tmpPath);
                // A missing file is turned into an exception so it gets the same false return and
                // debug message as any other failure.
                if (!fileExist.Exists) { throw new Exception(tmpPath + ": file not exist"); }
                

                XSSFWorkbook data_XlsxWorkbook = null;
                XSSFSheet dataSheet = null;
                XSSFSheet ParSheet = null;

                XSSFRow data_XlsxRow = null;
                XSSFRow Par_XlsxRow = null;


                // The workbook is built from the stream before the stream is disposed. ReadWrite
                // access means a read-only or locked file fails here instead of being parsed.
                using (FileStream fileStream = new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite)) { data_XlsxWorkbook = new XSSFWorkbook(fileStream); }

                // dataSheet is set back to null on each mismatch, so after the loop it is null
                // unless a sheet named exactly "group" was found.
                for (int sheetIdx = 0; sheetIdx < data_XlsxWorkbook.NumberOfSheets; sheetIdx++)
                {
                    dataSheet = (XSSFSheet)data_XlsxWorkbook.GetSheetAt(sheetIdx);

                    if (dataSheet.SheetName == "group")
                    {
                        break;
                    }
                    dataSheet = null;
                }

                if (dataSheet == null) { throw new Exception("group tab not found!"); }


                for (int sheetIdx = 0; sheetIdx < data_XlsxWorkbook.NumberOfSheets; sheetIdx++)
                {
                    ParSheet = (XSSFSheet)data_XlsxWorkbook.GetSheetAt(sheetIdx);

                    if (ParSheet.SheetName == "Safety_Function")
                    {
                        break;
                    }
                    ParSheet = null;
                }

                if (ParSheet == null) { throw new Exception("Safety_Function tab not found!"); }



                //Get first row.
                data_XlsxRow = (XSSFRow)dataSheet.GetRow(0);

                // Get last column number.
                int colNum = data_XlsxRow.LastCellNum;
                
                // Starting empty makes a reload replace the groups. A failure partway through
                // keeps the groups built so far, including a partly filled last one.
                _itemGroupList.Clear();

                // The loop steps three columns per group. A blank header cell shifts the block one
                // column right, and because col itself changes, that shift carries into every
                // later block.
                for (col = 0; col < colNum; col += 3)
                {
                    data_XlsxRow = (XSSFRow)dataSheet.GetRow(0);
                    if (data_XlsxRow.GetCell(col).CellType == CellType.Blank)
                    { col++; } // 直接拜訪下一個cell

                    // The group number is the header text after its first six characters. A header
                    // whose seventh character onward reads "12" gives group 12; non-numeric
                    // trailing text throws and aborts the load.
                    int groupIndex = int.Parse(data_XlsxRow.GetCell(col).RichStringCellValue.ToString().Substring(6));

                    // The letter P, O, H or R returned here prefixes every AppIndexName in this
                    // group and chooses between IO and bus range columns.
                    string paraType = GetParaTypeStr(groupIndex);


                    data_XlsxRow = (XSSFRow)dataSheet.GetRow(1);
                    
                    string matrixGroupName = data_XlsxRow.GetCell(col).RichStringCellValue.ToString(); // 服務名稱

                    // paraIndex counts only non-blank parameter rows and the trailer entries, so
                    // it always equals the index of the item just added to this group's list. The
                    // flag setters below rely on that.
                    int paraIndex = 0;
                    _itemGroupList.Add(new ItemGroup());                    
                    // Rows 3, 5, ... 29 give at most 14 parameters, numbered 00 to 13, so they
                    // never collide with the fixed trailer indexes 14 and 15. Blank rows are
                    // skipped without using up a number.
                    for (row = 3; row < UPDATE_DATE_ROW; row = row + 2)
                    {
                        data_XlsxRow = (XSSFRow)dataSheet.GetRow(row);                        
                        if (data_XlsxRow.GetCell(col).CellType != CellType.Blank)
                        {
                            // A formula cell is a reference into the Safety_Function sheet. Its
                            // cached string result is the parameter name, and the reference
                            // locates the detail row.
                            if (data_XlsxRow.GetCell(col).CellType == CellType.Formula) // AppIndexName
                            {                                
                                string formulaStr = data_XlsxRow.GetCell(col).CellFormula;
                                // Everything after '!' is the cell reference:
                                // "Safety_Function!E12" gives "E12", whose zero-based row is 11. A
                                // formula without '!' is used whole, because IndexOf returns -1
                                // and the substring then starts at 0.
                                string paraCode = formulaStr.Substring(formulaStr.IndexOf('!') + 1);
                                CellReference paraCellRef = new CellReference(paraCode);

                                string paraName = data_XlsxRow.GetCell(col).RichStringCellValue.ToString(); // 參數名稱
                                // The address cell holds text like "0x0102". The first two
                                // characters are dropped and the rest is read as hex, giving 258.
                                // Values above 0x7FFF overflow Int16 and fail the whole load.
                                int modbusAddress = Int16.Parse(data_XlsxRow.GetCell(col + 1).RichStringCellValue.ToString().Substring(2),
                                                                                 NumberStyles.HexNumber); // Modbus address

                                
                                // The detail row is the Safety_Function row named by the formula
                                // reference, not the current row of the group sheet.
                                Par_XlsxRow = (XSSFRow)ParSheet.GetRow(paraCellRef.Row);

                                // Symbol, unit and description cells may be merged across rows, so
                                // the top-left cell of the region supplies the text.
                                string symStr = GetFirstCellInMergedRegionContainingCell(Par_XlsxRow.GetCell(SYM_CELL_INDEX)).RichStringCellValue.ToString(); // 符號名稱

                                // 判斷io或者bus
                                long tmpMini = (paraType!="O" && !Par_XlsxRow.GetCell(IO_MIN_CELL_INDEX).ToString().Trim().Equals("-")) ? GetCellContent(Par_XlsxRow.GetCell(IO_MIN_CELL_INDEX)) : GetCellContent(Par_XlsxRow.GetCell(BUS_MIN_CELL_INDEX));
                                // Each bound uses the IO column unless the group is type "O" or
                                // that IO cell's text is "-", in which case it falls back to the
                                // bus column. GetCellContent then turns the chosen cell into a
                                // number, for example "0x00FF" to 255 and "N/A" to 0.
                                long tmpMax = (paraType != "O" && !Par_XlsxRow.GetCell(IO_MAX_CELL_INDEX).ToString().Trim().Equals("-")) ? GetCellContent(Par_XlsxRow.GetCell(IO_MAX_CELL_INDEX)) : GetCellContent(Par_XlsxRow.GetCell(BUS_MAX_CELL_INDEX));
                                long tmpDef = (paraType != "O" && !Par_XlsxRow.GetCell(IO_DEF_CELL_INDEX).ToString().Trim().Equals("-")) ? GetCellContent(Par_XlsxRow.GetCell(IO_DEF_CELL_INDEX)) : GetCellContent(Par_XlsxRow.GetCell(BUS_DEF_CELL_INDEX));

                                string unitStr;
                                // A blank unit cell is stored as "N/A". RotaryUnit and RawUnit
                                // both receive the same text.
                                if (GetFirstCellInMergedRegionContainingCell(Par_XlsxRow.GetCell(BUS_UNIT_CELL_INDEX)).CellType != CellType.Blank)
                                {
                                    unitStr = GetFirstCellInMergedRegionContainingCell(Par_XlsxRow.GetCell(BUS_UNIT_CELL_INDEX)).RichStringCellValue.ToString(); // 單位
                                }
                                else
                                {
                                    unitStr = "N/A";
                                }

                                // The attribute text is split on '+' further down to set the
                                // read-only and volatile flags.
                                string rolvStr = Par_XlsxRow.GetCell(ATTR_CELL_INDEX).RichStringCellValue.ToString();
                                string descStr = GetFirstCellInMergedRegionContainingCell(Par_XlsxRow.GetCell(DESC_CELL_INDEX)).RichStringCellValue.ToString();

                                // Only "O" groups carry an address from column K. Other groups
                                // store an empty string, which is still written as a key in the
                                // CoE section.
                                string coEAddress = (paraType == "O") ? GetFirstCellInMergedRegionContainingCell(Par_XlsxRow.GetCell(FSOE_INDEX_CELL_INDEX)).RichStringCellValue.ToString() : "";



                                // The group added at the start of this column iteration is the
                                // last one in _itemGroupList, and it is the one being filled
                                // throughout.
                                _itemGroupList[_itemGroupList.Count - 1]._itemList.Add(new ExcelItem()
                                {
                                    AppIndexName = paraType + groupIndex.ToString() + " - " + string.Format("{0:00}", paraIndex),
                                    ParaName = paraName,
                                    ModbusAddress = modbusAddress,
                                    Symbol = symStr,
                                    RotaryUnit = unitStr,
                                    RawUnit = unitStr,
                                    RawMaxVal = tmpMax,
                                    RawMinVal = tmpMini,
                                    RawDefVal = tmpDef,
                                    Description = descStr,
                                    AttributeCode1 = 0,
                                    AttributeCode2 = 0,
                                    CoEAddressStr = coEAddress
                                });


                                // Check rolv and vt
                                string[] attrList = rolvStr.Split(new char[] { '+' });
                                // Matching is exact and case-sensitive, so "ro+Volatile" sets both
                                // flags while "RO" sets neither.
                                for (int attrIdx = 0; attrIdx < attrList.Length; attrIdx++)
                                {
                                    if (attrList[attrIdx] == "ro") { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsReadOnly = true; }
                                    if (attrList[attrIdx] == "Volatile") { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsVolatile = true; }
                                }


                                Par_XlsxRow = (XSSFRow)ParSheet.GetRow(paraCellRef.Row);
                                // Check is hex type
                                if (Par_XlsxRow.GetCell(IO_MAX_CELL_INDEX).ToString().IndexOf("0x") == 0)
                                {
                                    _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsHex = true;
                                }
                                

                                // Check is 32 bit / unsigned type
                                if (paraCode.Substring(0, 1) == "E")
                                {
                                    // The first character of the reference is its column letter.
                                    // References into column E take their data type from column G;
                                    // any other column takes it from column M. The type text sets
                                    // 32-bit when "32" appears after its first character, and
                                    // unsigned when it contains "UNSIGNED".
                                    if (Par_XlsxRow.GetCell(PARA_TYPE_CELL_INDEX).ToString().IndexOf("32") > 0) { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].Is32Bit = true; }
                                    if (Par_XlsxRow.GetCell(PARA_TYPE_CELL_INDEX).ToString().Contains("UNSIGNED")) { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsUnsigned = true; }
                                }
                                else
                                {
                                    if (Par_XlsxRow.GetCell(FSOE_TYPE_CELL_INDEX).ToString().IndexOf("32") > 0) { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].Is32Bit = true; }
                                    if (Par_XlsxRow.GetCell(FSOE_TYPE_CELL_INDEX).ToString().Contains("UNSIGNED")) { _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsUnsigned = true; }
                                }
                            }
                            else
                            {
                                // A non-blank, non-formula cell becomes an "H" entry whatever the
                                // group type. Its name is the group name plus the cell text, its
                                // range is fixed at 0..65535, and its attribute code depends only
                                // on whether the text is "reserved" in any case.
                                _itemGroupList[_itemGroupList.Count - 1]._itemList.Add(new ExcelItem()
                                {
                                    AppIndexName = "H" + groupIndex.ToString() + " - " + string.Format("{0:00}", paraIndex),
                                    ParaName = matrixGroupName + "_" + data_XlsxRow.GetCell(col).RichStringCellValue.ToString(),
                                    ModbusAddress = Int16.Parse(data_XlsxRow.GetCell(col + 1).RichStringCellValue.ToString().Substring(2), NumberStyles.HexNumber),
                                    Symbol = "",
                                    RotaryUnit = "",
                                    RawUnit = "",
                                    RawMaxVal = 65535,
                                    RawMinVal = 0,
                                    RawDefVal = 0,
                                    Description = "",
                                    AttributeCode1 = (data_XlsxRow.GetCell(col).RichStringCellValue.ToString().ToLower() == "reserved") ? (ushort)0x0480 : (ushort)0xC080,
                                    AttributeCode2 = 0,
                                    CoEAddressStr = ""
                                });                                
                            }


                            // A fake config overrides every parameter-row entry to an unsigned
                            // 32-bit hex field spanning 0 to uint.MaxValue. The trailer entries
                            // added after the row loop are not affected.
                            if (isFakeConfig==true)
                            {
                                _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].RawMaxVal = uint.MaxValue;
                                _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].RawMinVal = 0;
                                _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsHex = true;
                                _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].Is32Bit = true;
                                _itemGroupList[_itemGroupList.Count - 1]._itemList[paraIndex].IsUnsigned = true;
                            }

                            paraIndex++;
                        }


                    }// // End of row loop


                    // Load update date / tool version parameter info from excel file
                    Par_XlsxRow =  (XSSFRow)dataSheet.GetRow(UPDATE_DATE_ROW);
                    // Every group gets these two trailer entries at fixed indexes 14 and 15, with
                    // Modbus addresses taken from the column right of the block on rows 31 and 33.
                    // A group whose parameter rows were all blank therefore holds exactly two
                    // items, which is how the exporters recognise and skip it.
                    _itemGroupList[_itemGroupList.Count - 1]._itemList.Add(new ExcelItem()
                    {
                        AppIndexName = paraType + groupIndex.ToString() + " - " + string.Format("{0:00}", 14),
                        ParaName = "Pud/Ptv",
                        ModbusAddress = Int16.Parse(Par_XlsxRow.GetCell(col + 1).RichStringCellValue.ToString().Substring(2), NumberStyles.HexNumber),
                        Symbol = "",
                        RotaryUnit = "N/A",
                        RawUnit = "N/A",
                        RawMaxVal = uint.MaxValue,
                        RawMinVal = 0,
                        RawDefVal = 0,
                        Description = "Update Date/Tool Version",
                        AttributeCode1 = 0xE080, //RO + Volatile
                        AttributeCode2 = 0,
                        CoEAddressStr = ""
                    });
                    paraIndex++;
                    

                    // Load check sum parameter info from excel file
                    Par_XlsxRow = (XSSFRow)dataSheet.GetRow(CHECK_SUM_ROW);
                    
                    
                    _itemGroupList[_itemGroupList.Count - 1]._itemList.Add(new ExcelItem()
                    {
                        AppIndexName = paraType + groupIndex.ToString() + " - " + string.Format("{0:00}", 15),
                        ParaName = "Pcs",
                        ModbusAddress = Int16.Parse(Par_XlsxRow.GetCell(col + 1).RichStringCellValue.ToString().Substring(2), NumberStyles.HexNumber),
                        Symbol = "",
                        RotaryUnit = "N/A",
                        RawUnit = "N/A",
                        RawMaxVal = 65535,
                        RawMinVal = 0,
                        RawDefVal = 0,
                        Description = "Check Sum",
                        AttributeCode1 = 0xC080,
                        AttributeCode2 = 0,
                        CoEAddressStr = ""
                    });                    
                    paraIndex++;
                    


                } // End of column loop
                // The workbook is closed only on this success path.
                data_XlsxWorkbook.Close();
                return true;
            }
            catch (Exception ex)
            {
                // The column index is shown as letters (col 4 appears as "E"), together with the
                // zero-based row of the last row visited.
                debugMsg = ex.Message + " at row : " + row.ToString() + ", cell :" + IntToExcelCellCode(col);
                return false;
            }
        }

        /// <summary>
        /// Maps GlobalDefine's group type for a group number to its prefix letter. Any type other
        /// than SAFE, FSOE or HIDDEN maps to "R".
        /// </summary>
        private string GetParaTypeStr(int groupNum)
        {
            GROUP_TYPE tmpGrouptype = GlobalDefine.GetGroupType(groupNum);

            if (tmpGrouptype == GROUP_TYPE.SAFE) { return "P"; }
            if (tmpGrouptype == GROUP_TYPE.FSOE) { return "O"; }
            if (tmpGrouptype == GROUP_TYPE.HIDDEN) { return "H"; }

            return "R";
        }

        /// <summary>
        /// Converts a zero-based column index to Excel letters for messages: 0 gives "A", 25 gives
        /// "Z", 26 gives "AA" ('@' plus 1, then 'A') and 27 gives "AB". Only one- and two-letter
        /// results are produced.
        /// </summary>
        public string IntToExcelCellCode(int cell)
        {
            string reference = string.Empty;
            int quotient = cell / 26;
            int remainder = cell % 26;

            if (quotient <= 0){ return Convert.ToChar(((ushort)'A') + remainder).ToString(); }

            return Convert.ToChar(((ushort)'@') + quotient).ToString()
                + Convert.ToChar(((ushort)'A') + remainder).ToString();
        }

        /// <summary>
        /// Reads a cell as a long. Numeric and formula cells are truncated toward zero, and
        /// booleans give 1 or 0. Strings starting with "0x" or "0X" are parsed as hex after spaces
        /// are removed. "N/A", other strings, blank cells and any conversion error give 0, and
        /// errors are also noted in debugMsg.
        /// </summary>
        private long GetCellContent(ICell inputCell)
        {
            long returnVal = 0;
            try
            {
                switch (inputCell.CellType)
                {
                    case CellType.String:

                        if (inputCell.ToString().Trim() == "N/A")
                        {
                            returnVal = 0;
                        }
                        else if (inputCell.ToString().IndexOf("0x")==0 || inputCell.ToString().IndexOf("0X") == 0)
                        {
                            // For example, "0x 1F" becomes "0x1F", then "1F", then 31.
                            returnVal = long.Parse(inputCell.ToString().Replace(" ", "").Substring(2), NumberStyles.HexNumber);
                        }

                        break;
                    case CellType.Numeric:
                        returnVal = (long)inputCell.NumericCellValue;
                        break;
                    case CellType.Boolean:
                        returnVal = inputCell.BooleanCellValue ? (long)1 : (long)0;
                        break;
                    case CellType.Formula:
                        returnVal = (long)inputCell.NumericCellValue;
                        break;

                    default:

                        break;
                }
            }
            catch (Exception e)
            {
                debugMsg = inputCell.ToString() + ":" + e.Message;
            }
            return returnVal;
        }

        /// <summary>
        /// Returns the top-left cell of the merged region containing the given cell, or the cell
        /// itself when it is null or not merged. It returns null if no region matches or the
        /// region's first row does not exist. Every merged region of the sheet is scanned, so each
        /// call costs time in proportion to their number.
        /// </summary>
        public ICell GetFirstCellInMergedRegionContainingCell(ICell cell)
        {

            if (cell != null && cell.IsMergedCell)
            {
                ISheet sheet = cell.Sheet;

                for (int i = 0; i < sheet.NumMergedRegions; i++)
                {
                    CellRangeAddress mergedRegion = sheet.GetMergedRegion(i);
                    if (mergedRegion.IsInRange(cell.RowIndex, cell.ColumnIndex))
                    {
                        IRow cellRow = sheet.GetRow(mergedRegion.FirstRow);

                        if( cellRow != null)
                        { return cellRow.GetCell(mergedRegion.FirstColumn); }

                        return null;
                    }
                }

                return null;
            }


            return cell;
        }
        #endregion

        #region pcf file transfer
        /// <summary>
        /// Runs every export in sequence against the lists loaded earlier. Nothing here checks that
        /// the loaders ran, so exporting before loading writes files from empty lists.
        /// </summary>
        public void ExportToFolder()
        {
            if (ExportPCF_0001() == false)
            {
                // Each export is attempted even if an earlier one failed; a failure only shows a
                // WPF message box.
                System.Windows.MessageBox.Show("Export .pcf failed");
            }

            if (ExportUNIT() == false)
            {
                System.Windows.MessageBox.Show("Export Unit.ini failed");
            }

            if (ExportAlarmInfoToFile() == false)
            {
                System.Windows.MessageBox.Show("Export AlarmInf.ini failed");
            }

            if (ExportAlarmLanguageToLanguageList() == false)
            {
                // Only this failure message includes the debug text, which reflects whichever step
                // failed most recently.
                System.Windows.MessageBox.Show("Export Alarm Language.xles failed" + GetDebugMsg());
            }


            if (ExportParaDescrptionToLanguageList() == false)
            {
                System.Windows.MessageBox.Show("Export Para Descrption To Language List failed");
            }

            if (ExportParaInfoToLangFile() == false)
            {
                System.Windows.MessageBox.Show("Export Parameter Info to SysMessage.ini failed");
            }

            if (ExportModbusExceptionToLangFile() == false)
            {
                System.Windows.MessageBox.Show("Export Modbus Exception to SysMessage.ini failed");
            }

            if (ExportASDExceptionToLangFile() == false)
            {
                System.Windows.MessageBox.Show("Export ASD Exception to SysMessage.ini failed");
            }
        }

        /// <summary>
        /// Rewrites Data\Unit.ini with one key per item, mapping AppIndexName to its unit text, and
        /// skips groups that hold only the two trailer entries.
        /// </summary>
        private bool ExportUNIT()
        {
            try
            {
                string tmpPath = fileFolder + "\\Unit.ini";

                FileInfo file = new FileInfo(tmpPath);
                // The file is created if missing or truncated to zero length, so no key from an
                // earlier run survives.
                if (!file.Exists) { File.Create(tmpPath).Close(); }
                else { new FileStream(tmpPath, FileMode.Truncate, FileAccess.ReadWrite).Close(); }

                IniLoader unit = new IniLoader(tmpPath);

                unit.EraseSection(unitFileSectionName);
                for (int i = 0; i < _itemGroupList.Count; i++)
                {
                    // A count of exactly 2 means the group holds only the update-date and checksum
                    // trailers, that is, no parameter rows.
                    if (_itemGroupList[i]._itemList.Count != 2)
                    {
                        for (int j = 0; j < _itemGroupList[i]._itemList.Count; j++)
                        {

                            if (_itemGroupList[i]._itemList[j].AppIndexName != null)
                            {
                                if (_itemGroupList[i]._itemList[j].RotaryUnit != null)
                                {
                                    unit.WriteString(unitFileSectionName, _itemGroupList[i]._itemList[j].AppIndexName, _itemGroupList[i]._itemList[j].RotaryUnit);
                                }
                                else
                                {
                                    unit.WriteString(unitFileSectionName, _itemGroupList[i]._itemList[j].AppIndexName, "");
                                }
                            }
                            else
                            {
                                // Entries without a name are logged to trace listeners and skipped
                                // instead of failing the export.
                                Trace.WriteLine("g = " + i.ToString() + ", p = " + j.ToString() + "is null.");
                            }


                        }
                    }
                }




                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportUNIT() : " + ex.Message;
                return false;
            }
            
        }

        /// <summary>
        /// Export the information of language from pcf file to language file(*.ini).
        /// </summary>
        /// <returns> true : success </returns>
        private bool ExportParaInfoToLangFile()
        {
            try
            {

                string tmpPath = fileFolder + "\\" + langFileName;

                FileInfo file = new FileInfo(tmpPath);
                // Unlike Unit.ini and the pcf, SysMessage.ini is opened without truncation,
                // because the Modbus and ASD exception exporters keep their own sections in it.
                // The four parameter sections are erased and rebuilt instead.
                if (!file.Exists) { File.Create(tmpPath).Close(); }
                else { new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite).Close(); }

                IniLoader lang = new IniLoader(tmpPath);

                // Each owned section is erased before it is rewritten, so keys for items no longer
                // in the workbook do not linger.
                lang.EraseSection(lang_DescSec);
                lang.EraseSection(lang_FunParSec);
                lang.EraseSection(lang_SymSec);
                lang.EraseSection(lang_CoEAddressSec);

                for (int i = 0; i < _itemGroupList.Count; i++)
                {
                    if (_itemGroupList[i]._itemList.Count != 2)
                    {
                        for (int j = 0; j < _itemGroupList[i]._itemList.Count; j++)
                        {
                            if (_itemGroupList[i]._itemList[j].AppIndexName != null)
                            {
                                if (_itemGroupList[i]._itemList[j].Description != null)
                                {
                                    // Each item yields three description keys, for example "P3 -
                                    // 00.0" with the English text and ".1" and ".2" left empty. It
                                    // also gets one key each in the name, symbol and CoE address
                                    // sections.
                                    lang.WriteString(lang_DescSec, _itemGroupList[i]._itemList[j].AppIndexName + ".0", _itemGroupList[i]._itemList[j].Description);
                                }
                                else
                                {
                                    lang.WriteString(lang_DescSec, _itemGroupList[i]._itemList[j].AppIndexName + ".0", "");
                                }

                                lang.WriteString(lang_DescSec, _itemGroupList[i]._itemList[j].AppIndexName + ".1", "");
                                lang.WriteString(lang_DescSec, _itemGroupList[i]._itemList[j].AppIndexName + ".2", "");

                                lang.WriteString(lang_FunParSec, _itemGroupList[i]._itemList[j].AppIndexName, _itemGroupList[i]._itemList[j].ParaName);
                                lang.WriteString(lang_SymSec, _itemGroupList[i]._itemList[j].AppIndexName, _itemGroupList[i]._itemList[j].Symbol);
                                lang.WriteString(lang_CoEAddressSec, _itemGroupList[i]._itemList[j].AppIndexName, _itemGroupList[i]._itemList[j].CoEAddressStr);

                            }
                            else
                            {
                                Trace.WriteLine("g = " + i.ToString() + ", p = " + j.ToString() + "is null.");
                            }

                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportLanguageFile() : " + ex.Message;
                return false;
            }


        }

        /// <summary>
        /// Export pcf file(*.pcf)
        /// </summary>
        /// <returns>true : success</returns>
        private bool ExportPCF_0001()
        {
            // Writes the .pcf file in three parts: a Head section; a Capacity section with group
            // counts and per-group item counts; and one Config_<type><group> section per non-empty
            // group. Each Config value packs Modbus indexes, range, default, attributes and raw
            // value into a fixed (1)...(end) template.
            try
            {
                
                string tmpPath = fileFolder + "\\" + pcfFileName;

                FileInfo file = new FileInfo(tmpPath);
                // The file is created or truncated, so every section is rebuilt from scratch.
                if (!file.Exists){ File.Create(tmpPath).Close();}
                else{new FileStream(tmpPath, FileMode.Truncate, FileAccess.ReadWrite).Close();}

                IniLoader pcf = new IniLoader(tmpPath);


                string head = @"Head";
                pcf.WriteString(head, "FileCode", "5346");
                pcf.WriteString(head, "FileVer", "0001");
                pcf.WriteString(head, "DEV0", "0");
                pcf.WriteString(head, "DEV1", "0");
                pcf.WriteString(head, "DEV2", "0");
                pcf.WriteString(head, "ModelName", "ACS3-SF0301");
                pcf.WriteString(head, "FWVer", "V1000");
                // The date uses the current culture's short date format and a 24-hour clock
                // without AM/PM.
                pcf.WriteString(head, "Date", DateTime.Now.ToShortDateString() + "-" + System.DateTime.Now.ToString("HH:mm:ss"));
                // OKFLAG starts at 0 and is set to 1 only after every section has been written, so
                // a file left by a failed export still reads 0.
                pcf.WriteInteger(head, "OKFLAG", 0x0000);


                // 計算g01 ~ g63 數量
                string capacity = @"Capacity";
                int p_grpCount = 0;
                int o_grpCount = 0;
                int h_grpCount = 0;

                for (int i = 0; i < _itemGroupList.Count; i++)
                {
                    // A group's type is the first letter of its first item's name, so "P3 - 00"
                    // counts as P. A group completed by the loader has at least its two trailers,
                    // so index 0 exists. "R" groups are not counted in any size, while
                    // trailer-only groups are still counted here.
                    string tmpStr = _itemGroupList[i]._itemList[0].AppIndexName.Substring(0, 1);

                    if (tmpStr == "P")
                    {
                        p_grpCount++;
                    }
                    else if (tmpStr == "O")
                    {
                        o_grpCount++;                        
                    }
                    else if (tmpStr == "H")
                    {
                        h_grpCount++;
                    }
                }

                pcf.WriteInteger(capacity, "P_GROUP_SIZE", p_grpCount);
                pcf.WriteInteger(capacity, "O_GROUP_SIZE", o_grpCount);
                pcf.WriteInteger(capacity, "H_GROUP_SIZE", h_grpCount);



                // 依類別寫入 g01 ~ g63 size
                for (int i = 0; i < _itemGroupList.Count; i++)
                {  
                    if (_itemGroupList[i]._itemList.Count != 2)
                    {                        
                        // The key combines the type letter with AppGroupIndex, for example "P3".
                        // The count written includes the two trailer entries.
                        string key = GetParaTypeStr(_itemGroupList[i]._itemList[0].AppGroupIndex) + _itemGroupList[i]._itemList[0].AppGroupIndex.ToString();
                        pcf.WriteInteger(capacity,key, _itemGroupList[i]._itemList.Count);
                    }
                }


                // 依類別寫入內容
                string config = "";
                for (int i = 0; i < _itemGroupList.Count; i++)
                {
                    if (_itemGroupList[i]._itemList.Count != 2)
                    {                        
                        string paraType = GetParaTypeStr(_itemGroupList[i]._itemList[0].AppGroupIndex);
                        config = "Config_" + paraType + _itemGroupList[i]._itemList[0].AppGroupIndex.ToString();

                        for (int j = 0; j < _itemGroupList[i]._itemList.Count; j++)
                        {
                            if (_itemGroupList[i]._itemList[j] != null)
                            {
                                string key = _itemGroupList[i]._itemList[j].AppIndexName;
                                // Fields 1 to 4, 7 and 14 to 16 stay empty. Numbers are written in
                                // decimal, so an attribute code of 0xC080 appears as
                                // "(11)49280(12)0(13)", and a fake-config maximum appears as
                                // 4294967295.
                                string value = "(1)(2)(3)(4)(5)" + _itemGroupList[i]._itemList[j].ModbusGroupIndex.ToString() + "(6)"
                                                                + _itemGroupList[i]._itemList[j].ModbusParaIndex.ToString() + "(7)(8)"
                                                                + _itemGroupList[i]._itemList[j].RawMaxVal.ToString() + "(9)"
                                                                + _itemGroupList[i]._itemList[j].RawMinVal.ToString() + "(10)"
                                                                + _itemGroupList[i]._itemList[j].RawDefVal.ToString() + "(11)"
                                                                + _itemGroupList[i]._itemList[j].AttributeCode1.ToString() + "(12)"
                                                                + _itemGroupList[i]._itemList[j].AttributeCode2.ToString() + "(13)"
                                                                + _itemGroupList[i]._itemList[j].RawVal.ToString() + "(14) (15) (16) (end)";

                                pcf.WriteString(config,key, value);
                            }
                        }
                    }
                }

                pcf.WriteInteger(head, "OKFLAG", 0x0001);

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportPCF() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes Data\Parameter Language.xlsx with one row per parameter entry, keyed "Str" plus
        /// its name. The English column holds the description, or "Empty" when it is an empty
        /// string; the next column is filled with "Empty", and the last two columns get no cells.
        /// </summary>
        private bool ExportParaDescrptionToLanguageList()
        {
            try
            {
                XSSFWorkbook data_XlsxWorkbook = new XSSFWorkbook();
                ISheet sheet1 = data_XlsxWorkbook.CreateSheet("Parameter");

                sheet1.CreateRow(0);
                sheet1.GetRow(0).CreateCell(0).SetCellValue("Key");
                sheet1.GetRow(0).CreateCell(1).SetCellValue("English:en");
                sheet1.GetRow(0).CreateCell(2).SetCellValue("Traditional Chinese:cht");
                sheet1.GetRow(0).CreateCell(3).SetCellValue("Japanese:ja");
                sheet1.GetRow(0).CreateCell(4).SetCellValue("Simplified Chinese:chs");






                int rowIdx = 1;
                for (int g = 0; g < _itemGroupList.Count; g++)
                {
                    // Stopping at Count - 2 leaves out the two trailer entries, so a trailer-only
                    // group adds no rows.
                    for (int p = 0; p < _itemGroupList[g]._itemList.Count - 2; p++)
                    {
                        sheet1.CreateRow(rowIdx);
                        sheet1.GetRow(rowIdx).CreateCell(0).SetCellValue("Str" + _itemGroupList[g]._itemList[p].ParaName);
                        sheet1.GetRow(rowIdx).CreateCell(1).SetCellValue((_itemGroupList[g]._itemList[p].Description != string.Empty) ? _itemGroupList[g]._itemList[p].Description : "Empty");
                        sheet1.GetRow(rowIdx).CreateCell(2).SetCellValue("Empty");
                        rowIdx++;
                    }
                }

                // FileMode.Create replaces any existing workbook of that name.
                FileStream xlsxFile = new FileStream(fileFolder + "\\Parameter Language.xlsx", FileMode.Create);
                data_XlsxWorkbook.Write(xlsxFile);
                xlsxFile.Close();

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportParaDescrptionToLanguageList() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes Data\Alarm Language.xlsx. Each alarm gets a Name row and a Content row, then one
        /// Reason row per troubleshooting item, each followed by its Handle rows. Columns 1 to 4
        /// come from the alarm's first four culture entries in the order they were appended; an
        /// alarm with fewer than four fails the export at that row.
        /// </summary>
        private bool ExportAlarmLanguageToLanguageList()
        {
            // Declared outside the try so the catch can report which alarm, reason and handle were
            // being written.
            int g = 0;
            int r = 0;
            int h = 0;

            XSSFWorkbook data_XlsxWorkbook = new XSSFWorkbook();


            try
            {
                ISheet sheet1 = data_XlsxWorkbook.CreateSheet("Alarm");

                sheet1.CreateRow(0);
                sheet1.GetRow(0).CreateCell(0).SetCellValue("Key");
                sheet1.GetRow(0).CreateCell(1).SetCellValue("English:en");
                sheet1.GetRow(0).CreateCell(2).SetCellValue("Traditional Chinese:cht");
                sheet1.GetRow(0).CreateCell(3).SetCellValue("Japanese:ja");
                sheet1.GetRow(0).CreateCell(4).SetCellValue("Simplified Chinese:chs");


                int rowIdx = 1;

                for (g = 0; g < _alarmList.Count; g++)
                {
                    sheet1.CreateRow(rowIdx);
                    // Keys look like "AL<code>-Name", "AL<code>-Content", "AL<code>-Reason_0", and
                    // "AL<code>-Handle_0.1" for the second handle of the first reason.
                    sheet1.GetRow(rowIdx).CreateCell(0).SetCellValue("AL" + _alarmList[g].alarmCode + "-Name");
                    sheet1.GetRow(rowIdx).CreateCell(1).SetCellValue(_alarmList[g].alarmCultureInfo[0].Name.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(2).SetCellValue(_alarmList[g].alarmCultureInfo[1].Name.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(3).SetCellValue(_alarmList[g].alarmCultureInfo[2].Name.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(4).SetCellValue(_alarmList[g].alarmCultureInfo[3].Name.ToString());
                    rowIdx++;

                    sheet1.CreateRow(rowIdx);
                    sheet1.GetRow(rowIdx).CreateCell(0).SetCellValue("AL" + _alarmList[g].alarmCode + "-Content");
                    sheet1.GetRow(rowIdx).CreateCell(1).SetCellValue(_alarmList[g].alarmCultureInfo[0].Content.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(2).SetCellValue(_alarmList[g].alarmCultureInfo[1].Content.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(3).SetCellValue(_alarmList[g].alarmCultureInfo[2].Content.ToString());
                    sheet1.GetRow(rowIdx).CreateCell(4).SetCellValue(_alarmList[g].alarmCultureInfo[3].Content.ToString());
                    rowIdx++;

                    // Reason and handle counts come from the first culture entry. The other three
                    // entries must have at least as many, or the export fails at that row.
                    for (r = 0; r < _alarmList[g].alarmCultureInfo[0].TroubleShootingList.Count; r++)
                    {
                        sheet1.CreateRow(rowIdx);
                        sheet1.GetRow(rowIdx).CreateCell(0).SetCellValue("AL" + _alarmList[g].alarmCode + "-Reason_" + r.ToString());
                        sheet1.GetRow(rowIdx).CreateCell(1).SetCellValue(_alarmList[g].alarmCultureInfo[0].TroubleShootingList[r].Reason);
                        sheet1.GetRow(rowIdx).CreateCell(2).SetCellValue(_alarmList[g].alarmCultureInfo[1].TroubleShootingList[r].Reason);
                        sheet1.GetRow(rowIdx).CreateCell(3).SetCellValue(_alarmList[g].alarmCultureInfo[2].TroubleShootingList[r].Reason);
                        sheet1.GetRow(rowIdx).CreateCell(4).SetCellValue(_alarmList[g].alarmCultureInfo[3].TroubleShootingList[r].Reason);
                        rowIdx++;

                        for (h = 0; h < _alarmList[g].alarmCultureInfo[0].TroubleShootingList[r].HandleList.Count; h++)
                        {
                            sheet1.CreateRow(rowIdx);
                            sheet1.GetRow(rowIdx).CreateCell(0).SetCellValue("AL" + _alarmList[g].alarmCode + "-Handle_" + r.ToString() + "." + h.ToString());
                            sheet1.GetRow(rowIdx).CreateCell(1).SetCellValue(_alarmList[g].alarmCultureInfo[0].TroubleShootingList[r].HandleList[h].ToString());
                            sheet1.GetRow(rowIdx).CreateCell(2).SetCellValue(_alarmList[g].alarmCultureInfo[1].TroubleShootingList[r].HandleList[h].ToString());
                            sheet1.GetRow(rowIdx).CreateCell(3).SetCellValue(_alarmList[g].alarmCultureInfo[2].TroubleShootingList[r].HandleList[h].ToString());
                            sheet1.GetRow(rowIdx).CreateCell(4).SetCellValue(_alarmList[g].alarmCultureInfo[3].TroubleShootingList[r].HandleList[h].ToString());
                            rowIdx++;
                        }
                    }
                

                }

                
                
                FileStream xlsxFile = new FileStream(fileFolder + "\\Alarm Language.xlsx", FileMode.Create);
                data_XlsxWorkbook.Write(xlsxFile);
                xlsxFile.Close();

                return true;
            }
            catch (Exception ex)
            {

                // For example, "g=5 r=1 h=0" means the sixth alarm, second reason and first
                // handle.
                debugMsg = "::ExportAlarmLanguageToLanguageList() : " + ex.Message + "{ g=" + g.ToString() +
                                                                                     " r=" + r.ToString() +
                                                                                     " h=" + h.ToString() + " }";


                // On failure, the rows written so far are still saved, so the partial workbook can
                // be inspected, unless the file itself cannot be written.
                try
                {
                    FileStream xlsxFile = new FileStream(fileFolder + "\\Alarm Language.xlsx", FileMode.Create);
                    data_XlsxWorkbook.Write(xlsxFile);
                    xlsxFile.Close();
                }
                catch (Exception) { }

                return false;
            }



        }

        /// <summary>
        /// Prefixes the class name to the last recorded failure. Several stored messages start with
        /// "::", so the result reads like "ConfigFileTransfer::ExportUNIT() : ...".
        /// </summary>
        public string GetDebugMsg()
        {
            return GetType().Name + debugMsg;
        }



        #endregion

        #region AlarmInfo file paser
        /// <summary>
        /// Builds _alarmList from the "Error" sheet of the given workbook. It skips to the row
        /// after the marker text in column E, then reads one alarm per row until column C is blank
        /// and unmerged. Each alarm gets its code, English name and release flag; language texts
        /// are added later by LoadAlarmInfoFromErrorHandleFile.
        /// </summary>
        public bool LoadAlarmInfoFromParaListFile(string filepath)
        {
            string tmpPath = string.Empty;
            try
            {
                tmpPath = filepath;
                FileInfo fileExist = new FileInfo(tmpPath);
                if (!fileExist.Exists) { throw new Exception(tmpPath + ": file not exist"); }

                XSSFWorkbook xlsxWorkbook = null;
                XSSFSheet tmpSheet = null; 

                using (FileStream fileStream = new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite)) { xlsxWorkbook = new XSSFWorkbook(fileStream); }

                
                tmpSheet = (XSSFSheet)xlsxWorkbook.GetSheet("Error");
                if (tmpSheet == null) { throw new Exception("Error tab not found!"); }

                int startRow = 1;
                // If the marker is never found, startRow ends past LastRowNum, the read loop does
                // not run, and the method returns true with an empty list.
                for (; startRow <= tmpSheet.LastRowNum; startRow++)
                {
                    if (tmpSheet.GetRow(startRow).GetCell(4).CellType == CellType.String)
                    {
                        if (tmpSheet.GetRow(startRow).GetCell(4).ToString()== "Error content for ASDAsafe")
                        {
                            startRow++;
                            break;
                        }
                    }
                }

                string alarmCodeStr = string.Empty;
                string alarmContentStr = string.Empty;
                var strBuf = string.Empty;

                // Clear alarm list 
                _alarmList.Clear();

                for (int i = startRow; i <= tmpSheet.LastRowNum; i++)
                {
                    // A blank, unmerged column-C cell ends the table. Blank cells inside a merged
                    // region do not, since they belong to an alarm spanning several rows.
                    if (tmpSheet.GetRow(i).GetCell(2).IsMergedCell == false && tmpSheet.GetRow(i).GetCell(2).CellType == CellType.Blank)
                    {
                        strBuf = tmpSheet.GetRow(i - 1).GetCell(2).ToString();

                        // Load file completed
                        break;
                    }

                    // Cells are resolved to the top-left of their merged region, so every row of a
                    // merged alarm repeats the same name, code and release flag.
                    ICell cellAlarmName = GetFirstCellInMergedRegionContainingCell(tmpSheet.GetRow(i).GetCell(4));
                    ICell cellAlarmContent = GetFirstCellInMergedRegionContainingCell(tmpSheet.GetRow(i).GetCell(5));
                    ICell cellASDAsafe = GetFirstCellInMergedRegionContainingCell(tmpSheet.GetRow(i).GetCell(2));
                    ICell cellErrorCode = GetFirstCellInMergedRegionContainingCell(tmpSheet.GetRow(i).GetCell(3));
                    ICell cellErrorReleased = GetFirstCellInMergedRegionContainingCell(tmpSheet.GetRow(i).GetCell(8));

                    // A row that fails the checks below leaves the code at "0" and adds nothing.
                    alarmCodeStr = "0";
                    
                    if (cellAlarmName.CellType != CellType.Blank && cellErrorCode.CellType != CellType.Blank)
                    {
                        // Rows whose column-C text contains '-' are skipped.
                        if (cellASDAsafe.ToString().Contains("-") == false)
                        {

                            alarmCodeStr = cellASDAsafe.ToString().Trim() + ((cellErrorCode.CellType == CellType.Numeric) ? cellErrorCode.ToString() : "0");
                            bool errorReleased = (cellErrorReleased.ToString().Trim().ToLower() == "o") ? true : false;                            

                            // A new alarm starts only when its code differs from the last one
                            // added, which collapses the rows of one merged alarm. The same code
                            // appearing again later, not adjacent, is added a second time.
                            if ( (_alarmList.Count < 1) || (_alarmList[_alarmList.Count-1].alarmCode != alarmCodeStr) )
                            {                                
                                _alarmList.Add(new AlarmItem()
                                {
                                    alarmCode = alarmCodeStr,
                                    alarmInfo_EN = cellAlarmName.ToString(),
                                    errorRelease = errorReleased
                                });
                            }

                        }
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadAlarmInfoFromParaListFile() : " + ex.Message;
                return false;
            }

        }


        /// <summary>
        /// Walks every sheet of Data\ErrorHandle.xlsx, one language per sheet. Each block that
        /// starts with a non-blank column-A cell goes to ParseSheet_AddToList, which moves row past
        /// the block. _alarmList must already be loaded, since every code in a block must match an
        /// existing alarm. Entries are appended, not cleared, so loading twice gives each alarm
        /// duplicate culture entries.
        /// </summary>
        public bool LoadAlarmInfoFromErrorHandleFile()
        {
            string tmpPath = string.Empty;
            try
            {
                tmpPath = fileFolder + "\\" + Xlsx_ErrorHandle_FileName;
                FileInfo fileExist = new FileInfo(tmpPath);
                if (!fileExist.Exists) { throw new Exception(tmpPath + ": file not exist"); }

                XSSFWorkbook xlsxWorkbook = null;


                using (FileStream fileStream = new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite)) { xlsxWorkbook = new XSSFWorkbook(fileStream); }

                for (int sheetIdx = 0; sheetIdx < xlsxWorkbook.NumberOfSheets; sheetIdx++)
                {
                    XSSFSheet tmpSheet = (XSSFSheet)xlsxWorkbook.GetSheetAt(sheetIdx);

                    int row = 0;
                    // The loop stops before the last row, so a block starting on the sheet's last
                    // row is not parsed.
                    while (row < tmpSheet.LastRowNum)
                    {
                        // Missing rows or cells throw here and are skipped the same way as blank
                        // ones.
                        try
                        {
                            CellType tmpType = tmpSheet.GetRow(row).GetCell(0).CellType;
                        }
                        catch (Exception)
                        {
                            row++;
                            continue;
                        }


                        if (tmpSheet.GetRow(row).GetCell(0).CellType == CellType.Blank)
                        {
                            row++;
                            continue;
                        }

                        // A failed block aborts the whole load, but culture entries attached to
                        // alarms by earlier blocks remain.
                        if (ParseSheet_AddToList(tmpSheet, ref row) == false)
                        {
                            // The nested message is embedded here; the catch below then replaces
                            // debugMsg with a text containing it.
                            throw new Exception("Parse error : " + GetDebugMsg());
                        }
                        
                    }
                }



                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadAlarmInfoFromErrorHandleFile() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Parses one block. The column-B title cell holds one or more alarm codes, and the next
        /// two rows hold the name and content. Below them, a column-A merged region lists
        /// troubleshooting reasons in column B, each with handle lines in column C spanning the
        /// reason's merged height. The finished AlarmCultureInfo is tagged with the sheet name and
        /// attached to every listed alarm, and row ends up after the block.
        /// </summary>
        private bool ParseSheet_AddToList(XSSFSheet pSheet, ref int row)
        {
            try
            {
                List<string> alarmCodeQueue;

                ICell titleCell = pSheet.GetRow(row).GetCell(1);
                // A title may name several codes separated by '/' or a range, so it is expanded to
                // a list before anything is attached.
                String alarmCodeStr = titleCell.ToString().Trim();

                // 有時候list會用/分開 而我不expand list 會無法通過發爐
                if (GetAlarmCodeList(alarmCodeStr, out alarmCodeQueue) == false) { throw new Exception(""); }


                for (int x = 0; x < alarmCodeQueue.Count; x++)
                {
                    Trace.WriteLine("alarmCodeQueue[" + x.ToString() + "] : " + alarmCodeQueue[x]);
                }

                row += 1; // Move to Name

                AlarmCultureInfo tmpInfo = new AlarmCultureInfo();
                tmpInfo.TroubleShootingList = new List<TroubleShootingItem>();
                tmpInfo.TroubleShootingList.Clear();
                // The sheet name serves as the culture, so each sheet stands for one language.
                tmpInfo.culture = titleCell.Sheet.SheetName;

                tmpInfo.Name = pSheet.GetRow(row).GetCell(1).ToString(); // name
                row += 1;
                tmpInfo.Content = pSheet.GetRow(row).GetCell(1).ToString(); // content

                row += 1;

                // 檢查有幾個multiple row
                var mcell = pSheet.GetRow(row).GetCell(0);

                // mergeCount is the height of the column-A region that starts at this row. Because
                // m starts at 1, the first row of that region is not read as a reason.
                int mergeCount = GetMergeCount(pSheet, row, 0);
                for (int m = 1; m < mergeCount;)
                {
                    TroubleShootingItem troubleShootingTemp = new TroubleShootingItem();
                    troubleShootingTemp.Reason = pSheet.GetRow(row + m).GetCell(1).ToString();
                    troubleShootingTemp.HandleList = new List<string>();
                    troubleShootingTemp.HandleList.Clear();

                    // Each reason's handle count is the height of its column-B merged region. A
                    // reason merged over rows 11 and 12 takes handles from column C of both rows,
                    // and m then jumps by 2 to the next reason.
                    int mergeCount2 = GetMergeCount(pSheet, row + m, 1);
                    for (int x = 0; x < mergeCount2; x++)
                    {
                        pSheet.GetRow(row + m + x).GetCell(2).ToString();
                        troubleShootingTemp.HandleList.Add(pSheet.GetRow(row + m + x).GetCell(2).ToString());
                    }

                    m = m + mergeCount2;
                    tmpInfo.TroubleShootingList.Add(troubleShootingTemp);
                }

                // After the column-A region, any further rows whose column-B cell is merged are
                // skipped, which moves past the tail of the last merged reason.
                row = row + mergeCount;

                while(pSheet.GetRow(row).GetCell(1) != null && pSheet.GetRow(row).GetCell(1).IsMergedCell != false) { row = row + 1; }

                #region Assign TroubleShootingInfo to _alarmList
                // The same tmpInfo object is added to every listed code, so those alarms share one
                // instance. A code missing from _alarmList throws and fails the block, after
                // earlier codes in the list have already received the entry.
                for (int i = 0; i < alarmCodeQueue.Count; i++)
                {
                    bool isMatched = false;
                    for (int j = 0; j < _alarmList.Count; j++)
                    {
                        if (_alarmList[j].alarmCode == alarmCodeQueue[i])
                        {

                            if (_alarmList[j].alarmCultureInfo == null)
                            {
                                _alarmList[j].alarmCultureInfo = new List<AlarmCultureInfo>();
                                _alarmList[j].alarmCultureInfo.Clear();
                            }

                            _alarmList[j].alarmCultureInfo.Add(tmpInfo);
                            Trace.WriteLine("Add : " + alarmCodeQueue[i] );
                            isMatched = true;
                            break;
                        }                        
                    }

                    if (!isMatched) { throw new Exception(alarmCodeQueue[i] + " not exist."); }
                }
                #endregion


                return true;



            }
            catch (Exception ex)
            {
                // The row in the message is how far parsing got within the block, not necessarily
                // the title row.
                debugMsg = "ParseSheet_AddToList() : " + ex.Message + pSheet.SheetName + ", row = " + row.ToString();
                return false;
            }
        }

        /// <summary>
        /// Expands a title such as "AL01.1~3 / AL02" into codes. Each '/'-separated part loses its
        /// spaces and its first two characters. A '~' or '-' range uses the single characters on
        /// either side as bounds and the text between prefix and '.' as the group, giving "011",
        /// "012", "013". A part with '.' just loses the dot ("AL01.2" becomes "012"); a part
        /// without one gets "0" appended ("AL02" becomes "020").
        /// </summary>
        private bool GetAlarmCodeList(string alarmCodeStr, out List<string> alarmList)
        {
            
            alarmList = new List<string>();
            alarmList.Clear();

            
            try
            {
                string[] alarmListStr = alarmCodeStr.Trim().Split(new char[] { '/' });

                foreach (string alarm in alarmListStr)
                {
                    string tmpStr = alarm.Replace(" ", "");

                    if (tmpStr.Contains("~"))
                    {
                        int lowBound = int.Parse(tmpStr.Substring(tmpStr.IndexOf('~')-1, 1));
                        int highBound = int.Parse(tmpStr.Substring(tmpStr.IndexOf('~')+1, 1));
                        string alarmGroup = tmpStr.Substring(2, tmpStr.IndexOf('.') - 2);
                        for (int i = lowBound; i <= highBound; i++)
                        {
                            alarmList.Add(alarmGroup + i.ToString());
                        }
                    }
                    else if (tmpStr.Contains("-"))
                    {
                        int lowBound = int.Parse(tmpStr.Substring(tmpStr.IndexOf('-')-1, 1));
                        int highBound = int.Parse(tmpStr.Substring(tmpStr.IndexOf('-')+1, 1));
                        string alarmGroup = tmpStr.Substring(2, tmpStr.IndexOf('.') - 2);
                        for (int i = lowBound; i <= highBound; i++)
                        {
                            alarmList.Add(alarmGroup + i.ToString());
                        }

                    }
                    else if (tmpStr.Contains("."))
                    {
                        alarmList.Add(tmpStr.Substring(2, tmpStr.Length - 2).Replace(".", ""));
                    }
                    else
                    {
                        alarmList.Add(tmpStr.Substring(2, tmpStr.Length - 2)+"0");
                    }
                }

                // A part too short for its substrings or with non-digit bounds throws, and the
                // method returns false with the reason in debugMsg.
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::GetAlarmCodeList() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns how many rows, starting at row, the cell's merged region covers: 1 for an
        /// unmerged cell, otherwise 1 plus the following rows whose cell in that column exists, is
        /// merged and is blank. Counting stops at a merged cell holding a value, such as the top
        /// cell of the next region.
        /// </summary>
        private int GetMergeCount(XSSFSheet pSheet, int row, int cell)
        {            

            if (pSheet.GetRow(row).GetCell(cell).IsMergedCell == false)
            {
                return 1;
            }

            int cnt = 1;
            for (; (pSheet.GetRow(row + cnt).GetCell(cell) != null) &&
                   (pSheet.GetRow(row + cnt).GetCell(cell).IsMergedCell != false) &&
                   (pSheet.GetRow(row + cnt).GetCell(cell).CellType == CellType.Blank) ;
               cnt++);

            return cnt;
        }

        /// <summary>
        /// Rewrites Data\AlarmInf.ini with one section per alarm. Name0 and Content0 both hold the
        /// English name, and the other language keys stay empty.
        /// </summary>
        public bool ExportAlarmInfoToFile()
        {
            try
            {
                string tmpPath = fileFolder + "\\" + alarmFileName;

                FileInfo file = new FileInfo(tmpPath);
                // The file is created or truncated, so only alarms in the current list appear.
                if (!file.Exists) { File.Create(tmpPath).Close(); }
                else { new FileStream(tmpPath, FileMode.Truncate, FileAccess.ReadWrite).Close(); }

                IniLoader ini = new IniLoader(tmpPath);


                
                for (int i = 0; i < _alarmList.Count; i++)
                {
                    // Characters 1 to 3 of the code are read as hex, so "A12F" gives 0x12F = 303
                    // and section "ALE303". A code shorter than four characters, or with non-hex
                    // characters in that span, fails the export.
                    UInt16 alarmCodeIntValue  = UInt16.Parse(_alarmList[i].alarmCode.Substring(1, 3), NumberStyles.HexNumber);
                    
                    string tmpSection = "ALE" + alarmCodeIntValue.ToString();
                    ini.WriteString(tmpSection, "HEX", _alarmList[i].alarmCode);
                    ini.WriteString(tmpSection, "Name0", _alarmList[i].alarmInfo_EN);
                    ini.WriteString(tmpSection, "Name1", "");
                    ini.WriteString(tmpSection, "Name2", "");
                    ini.WriteString(tmpSection, "Content0", _alarmList[i].alarmInfo_EN);
                    ini.WriteString(tmpSection, "Content1", "");
                    ini.WriteString(tmpSection, "Content2", "");
                    ini.WriteInteger(tmpSection, "ErrorRelease", (_alarmList[i].errorRelease) ? 1 : 0);
                }

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportAlarmInfo() : " + ex.Message;
                return false;
            }
        }
        #endregion

        #region Exception Code
        /// <summary>
        /// Reads the "Modbus Exception Code" sheet of Data\Communication Exception Code.xlsx into
        /// _modbunExceptionList. Each row after the header with a non-blank column A gives one
        /// entry, pairing the column-A code text with the column-B description.
        /// </summary>
        public bool LoadModbusExceptionCodeInfo()
        {
            string tmpPath = string.Empty;
            try
            {
                tmpPath = fileFolder + "\\" + Xlsx_Comm_FileName;
                FileInfo fileExist = new FileInfo(tmpPath);
                if (!fileExist.Exists) { throw new Exception(tmpPath + ": file not exist"); }

                XSSFWorkbook xlsxWorkbook = null;

                using (FileStream fileStream = new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite)) { xlsxWorkbook = new XSSFWorkbook(fileStream); }


                XSSFSheet tmpSheet = (XSSFSheet)xlsxWorkbook.GetSheet("Modbus Exception Code");
                if (tmpSheet == null) { throw new Exception("Error tab not found!"); }
                // Clearing first makes a reload replace the list. A failed read keeps the entries
                // read before the failure.
                _modbunExceptionList.Clear();


                for (int i = 1; i <= tmpSheet.LastRowNum; i++)
                {
                    if(tmpSheet.GetRow(i).GetCell(0).CellType != CellType.Blank)
                    {
                        _modbunExceptionList.Add(
                            new ExceptionItem()
                            {
                                exceptionCode = tmpSheet.GetRow(i).GetCell(0).ToString(),
                                exceptionInfo = tmpSheet.GetRow(i).GetCell(1).ToString(),
                            }
                            );
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadModbusExceptionCodeInfo() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Rewrites only the Modbus exception section of SysMessage.ini, which is opened without
        /// truncation so the parameter and ASD sections stay.
        /// </summary>
        private bool ExportModbusExceptionToLangFile()
        {
            try
            {
                string tmpPath = fileFolder + "\\" + langFileName;



                FileInfo file = new FileInfo(tmpPath);
                if (!file.Exists) { File.Create(tmpPath).Close(); }
                else { new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite).Close(); }
                IniLoader lang = new IniLoader(tmpPath);


                lang.EraseSection(lang_ModbusExcptionSec);
                for (int i = 0; i < _modbunExceptionList.Count; i++)
                {
                    // A code like "0x0B" loses its prefix and is read as hex, so the keys become
                    // "11.0" (the description), "11.1" and "11.2" (empty). Codes above 0x7FFF
                    // overflow Int16 and fail the export.
                    Int16 exceptionCodeValue = Int16.Parse(_modbunExceptionList[i].exceptionCode.Substring(2), NumberStyles.HexNumber);
                    lang.WriteString(lang_ModbusExcptionSec, exceptionCodeValue.ToString() + ".0", _modbunExceptionList[i].exceptionInfo);
                    lang.WriteString(lang_ModbusExcptionSec, exceptionCodeValue.ToString() + ".1", "");
                    lang.WriteString(lang_ModbusExcptionSec, exceptionCodeValue.ToString() + ".2", "");
                }

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportModbusExceptionToFile() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Uses the same layout as the Modbus loader, reading the "ASD Exception Code" sheet of the
        /// same workbook into _asdExceptionList.
        /// </summary>
        public bool LoadASDExceptionCodeInfo()
        {
            string tmpPath = string.Empty;
            try
            {
                tmpPath = fileFolder + "\\" + Xlsx_Comm_FileName;
                FileInfo fileExist = new FileInfo(tmpPath);
                if (!fileExist.Exists) { throw new Exception(tmpPath + ": file not exist"); }

                XSSFWorkbook xlsxWorkbook = null;

                using (FileStream fileStream = new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite)) { xlsxWorkbook = new XSSFWorkbook(fileStream); }


                XSSFSheet tmpSheet = (XSSFSheet)xlsxWorkbook.GetSheet("ASD Exception Code");
                if (tmpSheet == null) { throw new Exception("Error tab not found!"); }
                _asdExceptionList.Clear();
                

                for (int i = 1; i <= tmpSheet.LastRowNum; i++)
                {
                    if (tmpSheet.GetRow(i).GetCell(0).CellType != CellType.Blank)
                    {
                        _asdExceptionList.Add(
                            new ExceptionItem()
                            {
                                exceptionCode = tmpSheet.GetRow(i).GetCell(0).ToString(),
                                exceptionInfo = tmpSheet.GetRow(i).GetCell(1).ToString(),
                            }
                            );
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::LoadASDExceptionCodeInfo() : " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Mirrors the Modbus exporter for the ASD exception section, with the same hex-to-decimal
        /// key scheme and the same untruncated open of SysMessage.ini.
        /// </summary>
        private bool ExportASDExceptionToLangFile()
        {
            try
            {
                string tmpPath = fileFolder + "\\" + langFileName;

                FileInfo file = new FileInfo(tmpPath);
                if (!file.Exists) { File.Create(tmpPath).Close(); }
                else { new FileStream(tmpPath, FileMode.Open, FileAccess.ReadWrite).Close(); }
                IniLoader lang = new IniLoader(tmpPath);


                lang.EraseSection(lang_ASDExcptionSec);
                for (int i = 0; i < _asdExceptionList.Count; i++)
                {
                    Int16 exceptionCodeValue = Int16.Parse(_asdExceptionList[i].exceptionCode.Substring(2), NumberStyles.HexNumber);
                    lang.WriteString(lang_ASDExcptionSec, exceptionCodeValue.ToString() + ".0", _asdExceptionList[i].exceptionInfo);
                    lang.WriteString(lang_ASDExcptionSec, exceptionCodeValue.ToString() + ".1", "");
                    lang.WriteString(lang_ASDExcptionSec, exceptionCodeValue.ToString() + ".2", "");
                }

                return true;
            }
            catch (Exception ex)
            {

                debugMsg = "::ExportASDExceptionToFile() : " + ex.Message;
            }
            return false;
        }
        #endregion

    }




}
