/*
 * Builds a report about one SM_Device and writes it to a file the user picks. Read-only properties
 * pull the name, mode, serial number and firmware from the device. The CRC text is fixed once in
 * the constructor, while the date is read fresh on each access. Click_ExportReport fills the
 * reporter's header list from these values and the three user-entered texts. It then passes the
 * file name and device to the reporter's CSV or PDF writer, chosen by extension, and closes the
 * screen only when the export succeeds.
 */
using ASDA_Safe;
using ValvoRix;
using System;
using System.IO;
using System.Windows;
using Caliburn.Micro;

namespace ASDA_Safety.ViewModels
{
    public class ReportViewModel : Screen
    {
        private SM_Device sourceDevice;
        public string UserName { get; set; }
        public string OEMName { get; set; }
        public string UserDescription { get; set; }
        public string DeviceName
        {
            get { return this.sourceDevice.GetDeviceName(); }
        }
        public string OperationMode
        {
            get
            {
                // Every mode other than MODE_DI_Control is reported as FSoE activation; only DI
                // control shows the digital-inputs text.
                if (this.sourceDevice.OperationMode != OPERATION_MODE.MODE_DI_Control)
                    return GlobalVar.LoadMessage("rdoGNL-bus_type_2", "Activated via FSoE");
                else
                    return GlobalVar.LoadMessage("rdoGNL-bus_type_1", "Activated via Digital Safe Inputs");
            }
        }
        public string SerialNumber
        {
            get
            {
                return this.sourceDevice.SerialNumber;
            }
        }
        public string FirmwareVersion
        {
            get
            {
                return this.sourceDevice.FirmwareVersionStr;
            }
        }
        private string _projectCRC = string.Empty;
        public string DeviceCRC
        {
            get
            {
                return this._projectCRC;
            }

        }
        public string ReportDate
        {
            get
            {
                // Computed on every read, so each header gets the time of export in a 24-hour
                // yyyy/MM/dd - HH:mm:ss form.
                return DateTime.Now.ToString("yyyy/MM/dd - HH:mm:ss");
            }
        }

        public string GetDebugMsg()
        {
            // Prefixes the class name, so a failure log reads
            // "ReportViewModel::Click_ExportReport() : " followed by the reporter's message.
            return this.GetType().Name + debugMsg;
        }
        private SM_Repot reporter = new SM_Repot();
        private string debugMsg = string.Empty;

        /// <summary>
        /// Only the reference is stored, so the property getters read the device object's current
        /// values rather than a snapshot.
        /// </summary>
        public ReportViewModel(ref SM_Device pDev)
        {
            sourceDevice = pDev;

            // The CRC is taken for the mode in effect at construction, and "X" gives unpadded
            // uppercase hex, so 255 becomes "0xFF".
            this._projectCRC = "0x" + sourceDevice.GetDeviceCRC(sourceDevice.OperationMode).ToString("X");

        }


        public void Click_ExportReport()
        {
            var sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.DefaultExt = ".pdf";
            sfd.Filter = "Portable Document Format|*.pdf|Comma-Separated Values file|*.csv";

            // ShowDialog returns bool?, and a false or null result (cancel or close) leaves
            // without writing anything.
            if (sfd.ShowDialog() != true) return;

            var finfo = new FileInfo(sfd.FileName);
            // ToLower makes the check case-insensitive, so "Report.PDF" passes; any other typed
            // extension is rejected before any header is built.
            if (finfo.Extension.ToLower() != ".pdf" && finfo.Extension.ToLower() != ".csv")
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgFileFormatError", "Unsupported file format."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (sfd.CheckPathExists == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgPathNotExist", "Path does not exist."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Head information :
            reporter.HeaderInfo.Clear();

            // Each header entry is a "label :,value" pair; the comma splits label and value into
            // two CSV columns. The user, OEM and description texts are quoted as CSV fields, so a
            // comma inside them stays in the value.
            reporter.HeaderInfo.Add("Tool Version :, V" + typeof(ASDA_Safe.ViewModels.MainDialogViewModel).Assembly.GetName().Version);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxDeviceName", "Device Name") + " :," + DeviceName);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxOperationMode", "Operation Mode") + " :," + this.OperationMode);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxSerialNumber", "Serial Number") + " :," + SerialNumber);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("StrGNL-MainVersion", "Firmware Version") + " :," + FirmwareVersion);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxDeviceCRC", "CRC") + " :," + DeviceCRC);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxReportDate", "Date") + " :," + ReportDate);
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxUserName", "User Name") + " :," + SM_Repot.CsvField(UserName));
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxOEMName", "OEM Name") + " :," + SM_Repot.CsvField(OEMName));
            reporter.HeaderInfo.Add(GlobalVar.LoadMessage("tbxDescription", "User Description") + " :," + SM_Repot.CsvField(UserDescription));

            // Both writers read the shared HeaderInfo list, so it must be filled before either
            // export call.
            if (finfo.Extension.ToLower() == ".csv")
            {
                if (reporter.ExportReport_As_Csv(sfd.FileName, sourceDevice) == false)
                {
                    // On failure the reporter's message is kept in debugMsg and logged, and the
                    // screen stays open so the user can try again.
                    debugMsg = "::Click_ExportReport() : " + reporter.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgExportFailed", "Export failed"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else if (finfo.Extension.ToLower() == ".pdf")
            {
                if (reporter.ExportReport_As_pdf(sfd.FileName, sourceDevice) == false)
                {
                    debugMsg = "::Click_ExportReport() : " + reporter.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgExportFailed", "Export failed"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // Reached only when the chosen writer reported success.
            TryClose(null);
        }
        public void Click_Cancel()
        {
            // Closes the screen without exporting anything.
            TryClose(null);
        }
    }
}
