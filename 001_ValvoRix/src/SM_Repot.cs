/*
 * Builds a device parameter report as text rows and writes it either as a CSV file or through the
 * PDF printer. BuildParameterData turns the device's parameters into CSV lines, choosing between
 * safety parameter groups and FSoE object lists by operation mode. The CSV export writes those
 * lines after HeaderInfo and a caption. The PDF export prints them page by page in OnPrintPage,
 * re-splitting each line into columns. sourceDev and paraCount are set by the export methods and
 * shared with the print callbacks, so they must be set before printing starts.
 */
using ValvoRix.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Printing;


namespace ValvoRix
{
    public class SM_Repot
    {

        #region debug
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion

        #region public variable

        #endregion
        private SM_Device sourceDev;
        /// <summary>
        /// Nothing in this class fills HeaderInfo; its lines are expected in CSV form. Both exports
        /// print them as they are, and the PDF removes the separating commas.
        /// </summary>
        public List<string> HeaderInfo = new List<string>();
        public List<string> ParameterData = new List<string>();
        public string debugMsg = "";
        private int page_w = 827;
        /// <summary>
        /// The page height is used only to work out how many text rows fit between the top and
        /// bottom margins.
        /// </summary>
        private int page_h = 1169;
        private int edge_x = 30;
        private int edge_y = 30;
        private int row_h = 20;
        /// <summary>
        /// Each entry is the distance from the previous column's x position to this one. The
        /// leading 0 places the first column at the margin. For the IO layout the columns land at x
        /// = 30, 150, 250, 350, 430 and 510.
        /// </summary>
        private int[] grid_w_CoE = new int[] { 0,120, 120, 100, 100, 80, 80 };
        private int[] grid_w_IO = new int[] { 0,120, 100, 100, 80, 80 };
        private Font printFont = new Font("Arial", 8);

        public bool ExportReport_As_Csv(string exportPath, SM_Device pDev)
        {
            try
            {
                sourceDev = pDev;
                if (!BuildParameterData()) throw new Exception(GetDebugMsg());
                // FileMode.Create overwrites any existing report at this path.
                FileStream reportFs = new FileStream(exportPath, FileMode.Create);
                StreamWriter sw = new StreamWriter(reportFs, Encoding.Default);
                string captionLine = "";
                for (int i = 0; i < HeaderInfo.Count; i++)
                {
                    sw.WriteLine(HeaderInfo[i]);
                }
                sw.WriteLine("");
                // The caption must match the column count of the rows BuildParameterData produced.
                // Both methods choose their layout from the device's operation mode.
                if (sourceDev.OperationMode == OPERATION_MODE.FSOE_INPUT)
                {
                    captionLine = "Name,CoE Address,MCU A Value,MCU B Value,Unit,Acronyms,Description";
                }
                else
                {
                    captionLine = "Name,MCU A Value,MCU B Value,Unit,Acronyms,Description";
                }
                sw.WriteLine(captionLine);
                for (int i = 0; i < ParameterData.Count; i++)
                {
                    sw.WriteLine(ParameterData[i]);
                }
                sw.Close();
                reportFs.Close();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportReport_As_Csv() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds ParameterData from sourceDev on every call, so each export reflects the
        /// device's current values.
        /// </summary>
        public bool BuildParameterData()
        {
            try
            {
                ParameterData.Clear();
                string paraLine = string.Empty;
                if (sourceDev.OperationMode == OPERATION_MODE.IO_INPUT)
                {
                    for (int i = 0; i < sourceDev.ParaWorker.SafeParaGroupList.Count; i++)
                    {
                        // The last two entries of each group are left out of the report.
                        for (int j = 0; j < sourceDev.ParaWorker.SafeParaGroupList[i].Count - 2; j++)
                        {
                            // In the RATIO group, the first six entries are skipped as well.
                            if (i == (int)SAFE_GROUP_NAME.RATIO && j < 6)
                                continue;
                            // Values are joined with commas; a text holding a comma or a quote is
                            // quoted, so the CSV and the PDF split keep their columns.
                            paraLine = CsvField(sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].ParaName) + ",";
                            paraLine += sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].RawValStr + ",";
                            paraLine += sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].RawValStr_B + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].RotaryUnit) + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].Symbol) + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].Description);
                            ParameterData.Add(paraLine);

                        }
                    }
                }
                else
                {
                    // Lists the first 36 FSoE object lists. Each row has an extra CoE address
                    // column, placed after the name.
                    for (int i = 0; i < 36; i++)
                    {
                        for (int j = 0; j < sourceDev.ParaWorker.FSoEobjList[i].Count - 2; j++)
                        {
                            paraLine = CsvField(sourceDev.ParaWorker.FSoEobjList[i]._objList[j].ParaName) + ",";
                            paraLine += sourceDev.ParaWorker.FSoEobjList[i]._objList[j].CoEAddressStr + ",";
                            paraLine += sourceDev.ParaWorker.FSoEobjList[i]._objList[j].RawValStr + ",";
                            paraLine += sourceDev.ParaWorker.FSoEobjList[i]._objList[j].RawValStr_B + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.FSoEobjList[i]._objList[j].RotaryUnit) + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.FSoEobjList[i]._objList[j].Symbol) + ",";
                            paraLine += CsvField(sourceDev.ParaWorker.FSoEobjList[i]._objList[j].Description);
                            ParameterData.Add(paraLine);

                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::BuildParameterData() : " + ex.Message;
            }
            return false;
        }

        public bool ExportReport_As_pdf(string exportPath, SM_Device pDev)
        {

            try
            {
                sourceDev = pDev;
                if (!BuildParameterData()) throw new Exception(GetDebugMsg());
                // paraCount is the position in ParameterData across pages. It is reset here
                // because each OnPrintPage call resumes from where the previous page stopped.
                paraCount = 0;
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = "Microsoft Print to PDF";
                pd.PrinterSettings.PrintFileName = exportPath;
                pd.PrinterSettings.PrintToFile = true;
                pd.PrintPage += new PrintPageEventHandler(this.OnPrintPage);
                pd.Print();
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ExportReport_As_pdf() : " + ex.Message;
            }
            return false;
        }

        private int lineIndex = 0;
        /// <summary>
        /// Runs once per page. Each page repeats the header lines and the column captions, then
        /// prints data rows until the page's row count is used up or the data runs out.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            float printableRow;
            lineIndex = 0;
            row_h = (int)printFont.GetHeight(e.Graphics);
            // The division is done on integers before being stored as a float. For example, with a
            // 13-unit font height: (1169 − 60) / 13 = 85 rows per page, including the header rows.
            printableRow = (page_h - edge_y * 2) / row_h;
            Pen blackPen = new Pen(Color.Black);
            PrintHeaderInfo(ref e);
            PrintGridHeader(ref e);
            // After this step lineIndex equals HeaderInfo.Count + 3 (one for each header line, one
            // for the rule, one for the captions, plus this one). With four header lines and a row
            // height of 13, the first data row is drawn at y = 30 + 7 × 13 = 121.
            lineIndex++;
            while (lineIndex < printableRow && paraCount < ParameterData.Count)
            {
                PrintOneParaLine(ref e, ParameterData[paraCount], edge_x + lineIndex * row_h);
                lineIndex++;
                paraCount++;
            }

            // Setting HasMorePages makes the print system call OnPrintPage again for another page.
            if (paraCount < ParameterData.Count)
                e.HasMorePages = true;
            else
                e.HasMorePages = false;
        }

        /// <summary>
        /// Draws the captions one row below the header lines, using row_h + 2 spacing. The x
        /// positions come from the same cumulative widths used for the data rows, so captions and
        /// values line up.
        /// </summary>
        private bool PrintGridHeader(ref PrintPageEventArgs e)
        {
            try
            {
                int curPrintXLimit = edge_x;
                if (sourceDev.OperationMode == OPERATION_MODE.IO_INPUT)
                {
                    e.Graphics.DrawString("Name", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[0], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("MCU A Value", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[1], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("MCU B Value", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[2], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Unit", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[3], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Acronyms", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[4], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Description", printFont, Brushes.Black, curPrintXLimit += grid_w_IO[5], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    lineIndex++;
                }
                else
                {
                    e.Graphics.DrawString("Name", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[0], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("CoE Address", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[1], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("MCU A Value", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[2], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("MCU B Value", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[3], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Unit", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[4], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Acronyms", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[5], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    e.Graphics.DrawString("Description", printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[6], edge_y + (HeaderInfo.Count) * (row_h + 2));
                    lineIndex++;
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::PrintGridHeader() : " + ex.Message;
            }
            return false;
        }

        private bool PrintHeaderInfo(ref PrintPageEventArgs e)
        {
            try
            {
                for (int i = 0; i < HeaderInfo.Count; i++)
                {
                    // The separating commas are left out because the header lines are stored in CSV form.
                    e.Graphics.DrawString(string.Join("", SplitCsvLine(HeaderInfo[i])), printFont, Brushes.Black, edge_x, edge_y + i * (row_h));
                    lineIndex++;
                }
                Pen blackPen = new Pen(Color.Black);
                // The rule sits between the last header line and the captions and runs to x = 800.
                e.Graphics.DrawLine(blackPen, edge_x, edge_y + HeaderInfo.Count * (row_h + 1), 800, edge_y + HeaderInfo.Count * (row_h + 1));
                lineIndex++;

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::PrintHeaderInfo() : " + ex.Message;
            }
            return false;
        }
        private int paraCount;

        /// <summary>
        /// Quotes a CSV field that holds a comma, a quote or a line break; quotes inside are doubled.
        /// </summary>
        public static string CsvField(string text)
        {
            // Null and text without a comma, quote or line break pass through unchanged. For
            // example, a,b becomes "a,b" and say "hi" becomes "say ""hi""".
            if (text == null || text.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits a CSV line at the commas outside quotes and unquotes each field.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            // A comma is a split point only when an even number of quotes follows it up to the end
            // of the line, meaning it lies outside any quoted field. For example, "a,b",x splits
            // into "a,b" and x.
            string[] fields = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
            for (int i = 0; i < fields.Length; i++)
            {
                // Surrounding quotes are removed and doubled quotes are turned back into single
                // ones, reversing CsvField.
                if (fields[i].Length > 1 && fields[i].StartsWith("\"") && fields[i].EndsWith("\""))
                    fields[i] = fields[i].Substring(1, fields[i].Length - 2).Replace("\"\"", "\"");
            }
            return fields;
        }
        private bool PrintOneParaLine(ref PrintPageEventArgs e, string paraLine, int position_y)
        {
            try
            {
                string[] spiltedString = SplitCsvLine(paraLine);
                int curPrintXLimit = edge_x;

                // Field i is drawn at the running x total of the widths up to index i. A row with
                // more fields than the width array makes the indexing throw, which stops that row
                // and returns false.
                for (int i = 0; i < spiltedString.Length; i++)
                {
                    if (sourceDev.OperationMode == OPERATION_MODE.IO_INPUT)
                        e.Graphics.DrawString(spiltedString[i], printFont, Brushes.Black, curPrintXLimit += grid_w_IO[i], position_y);
                    else
                        e.Graphics.DrawString(spiltedString[i], printFont, Brushes.Black, curPrintXLimit += grid_w_CoE[i], position_y);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::PrintOneParaLine() : " + ex.Message;
            }
            return false;
        }
    }
}
