/*
 * Backs a parameter-list screen for one SM_Device: it fills a bindable list from the device's
 * parameter groups, exposes display flags and brushes that depend on GlobalVar.Is_RD and on
 * whether parameters were ever uploaded, and handles the screen's actions. Importing and comparing
 * with a .spar file both parse the file into a throwaway SM_Device first. Only an import then
 * copies setting values into the live device. Comparing with the device reads the safe groups into
 * a second worker over the same link. Per-group upload and download map the selected parameter's
 * AppGroupIndex onto the safe, hidden or reserved group lists.
 */
using System;
using System.Windows.Media;
using Caliburn.Micro;
using System.Windows;
using System.Collections.Generic;
using System.Globalization;
using ValvoRix;
using System.Windows.Controls;
using System.IO;
using ValvoRix.Models;
using Microsoft.Win32;

namespace ASDA_Safe.ViewModels
{
    public class ParaListViewModel : Screen
    {
        /// <summary>
        /// Signature of the callback raised after a successful file import so the owner can redraw
        /// the list.
        /// </summary>
        public delegate void ParaListRefreshEvent();

        /// <summary>
        /// Optional listener, checked for null before each call; only OpenParameterFile_Click
        /// raises it, after the imported values have been copied and rescaled.
        /// </summary>
        public ParaListRefreshEvent ParaListRefreshEventFunc;

        #region private var

        /// <summary>
        /// Device whose ParaWorker supplies every group, value and link used here; set once in the
        /// constructor.
        /// </summary>
        private SM_Device dev;
        /// <summary>
        /// Last failure text, read back through GetDebugMsg with the class name prefixed.
        /// </summary>
        private string debugMsg;
        private SM_ParaModel _selectedPara;
        private bool _isShowMCUB;

        #endregion

        #region define var

        /// <summary>
        /// Backing list for ParaList. It holds the device's own SM_ParaModel objects, not copies,
        /// so edits made through the grid land directly in the workspace.
        /// </summary>
        public BindableCollection<SM_ParaModel> _paraList;

        #endregion

        #region function implement

        /// <summary>
        /// Prefixes the type name so a logged message reads like
        /// "ParaListViewModel::InitialUICompoment() : Device is null.".
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        #endregion

        #region binding var


        /// <summary>
        /// Row currently chosen in the grid. OnCellLostFocus, ConvertParaStrToVal and the per-group
        /// upload and download actions all read it, so a row must be selected before they run.
        /// </summary>
        public SM_ParaModel SelectedPara
        {
            get { return this._selectedPara; }
            set
            {
                this._selectedPara = value;
                NotifyOfPropertyChange(() => SelectedPara);
            }
        }

        /// <summary>
        /// Values are editable only in RD mode; everywhere else this returns true.
        /// </summary>
        public bool IsValReadOnly
        {
            get { return GlobalVar.Is_RD ? false : true; }
        }

        /// <summary>
        /// Setter also raises a change for VisMCUB because that property is derived from the same
        /// field and has no setter of its own.
        /// </summary>
        public bool IsShowMCUB
        {
            get { return this._isShowMCUB; }
            set
            {
                this._isShowMCUB = value;
                NotifyOfPropertyChange(() => VisMCUB);
                NotifyOfPropertyChange(() => IsShowMCUB);
            }

        }

        /// <summary>
        /// Hidden rather than Collapsed, so the column keeps its layout space when switched off.
        /// </summary>
        public Visibility VisMCUB
        {
            get { return this._isShowMCUB ? Visibility.Visible : Visibility.Hidden; }
        }
        public Visibility VisRD
        {
            get { return GlobalVar.Is_RD ? Visibility.Visible : Visibility.Hidden; }
        }
        /// <summary>
        /// Derived from IsEverUploadPara, which raises no change here; UpdateUIComponment must be
        /// called after an upload so the binding re-reads it.
        /// </summary>
        public bool OnlineCompareEnable
        {
            get { return dev.ParaWorker.IsEverUploadPara; }
        }
        public Visibility VisCustomer
        {
            get { return GlobalVar.Is_RD ? Visibility.Hidden : Visibility.Visible; }
        }
        /// <summary>
        /// In RD mode raw values are always drawn in black. Otherwise they stay transparent, and so
        /// invisible, until the device's parameters have been uploaded at least once.
        /// </summary>
        public Brush RawValColor
        {
            get
            {
                if (GlobalVar.Is_RD)
                {
                    return (Brushes.Black);
                }
                else
                {
                    return dev.ParaWorker.IsEverUploadPara ? Brushes.Black : Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Setter replaces the whole collection and notifies; InitialUICompoment fills the field
        /// directly instead.
        /// </summary>
        public BindableCollection<SM_ParaModel> ParaList
        {
            get
            {
                return this._paraList;
            }
            set
            {
                _paraList = value;
                NotifyOfPropertyChange(() => ParaList);
            }
        }

        #endregion

        /// <summary>
        /// Failures are caught here and shown as a popup, so the object is still built; after a
        /// failure _paraList may be null or only partly filled.
        /// </summary>
        public ParaListViewModel(SM_Device pDev)
        {
            try
            {
                this.dev = pDev;
                // A false return means InitialUICompoment already stored its reason in debugMsg;
                // the throw carries that text into the catch below.
                if (!InitialUICompoment())
                {
                    throw new Exception(this.GetDebugMsg());
                }
            }
            catch (Exception e)
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component.")
                    , GlobalVar.LoadMessage("StrParaListHeader", "Parameter list") + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."), "");
                // Overwrites the reason set by InitialUICompoment with the constructor's prefix
                // plus the exception message, which already contains that earlier text.
                debugMsg = "::ParaListViewModel() : " + e.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
        }

        /// <summary>
        /// Returns false instead of throwing, leaving the reason in debugMsg for the constructor.
        /// </summary>
        private bool InitialUICompoment()
        {
            try
            {

                if (this.dev == null)
                {
                    throw new Exception("Device is null.");
                }

                // A fresh collection is built each time, so repeated calls do not append
                // duplicates.
                this._paraList = new BindableCollection<SM_ParaModel>();

                // RD mode lists every parameter, in the order safe groups, then hidden groups,
                // then reserved groups, each group in its stored order.
                if (GlobalVar.Is_RD) // For RD
                {
                    for (int i = 0; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
                    {
                        for (int j = 0; j < dev.ParaWorker.SafeParaGroupList[i].Count; j++)
                        {
                            this._paraList.Add(dev.ParaWorker.SafeParaGroupList[i]._paraModelList[j]);
                        }
                    }

                    for (int i = 0; i < dev.ParaWorker.HiddenParaGroupList.Count; i++)
                    {
                        for (int j = 0; j < dev.ParaWorker.HiddenParaGroupList[i].Count; j++)
                        {
                            this._paraList.Add(dev.ParaWorker.HiddenParaGroupList[i]._paraModelList[j]);
                        }
                    }

                    for (int i = 0; i < dev.ParaWorker.ResParaGroupList.Count; i++)
                    {
                        for (int j = 0; j < dev.ParaWorker.ResParaGroupList[i].Count; j++)
                        {
                            this._paraList.Add(dev.ParaWorker.ResParaGroupList[i]._paraModelList[j]);
                        }
                    }

                }
                else // For non-RD
                {
                    // Outside RD mode only safe groups are listed, and the last two entries of
                    // each group are left out.
                    for (int i = 0; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
                    {
                        // Example: a group with 10 entries yields indices 0 to 7; a group with two
                        // or fewer entries yields nothing, since the bound is zero or negative.
                        for (int j = 0; j < dev.ParaWorker.SafeParaGroupList[i].Count - 2; j++)
                        {
                            
                            // In safe group 1 the first six entries are also skipped, so a
                            // 10-entry group 1 contributes only indices 6 and 7.
                            if (i == 1 && j < 6)
                            {
                                continue;
                            }
                            
                            this._paraList.Add(dev.ParaWorker.SafeParaGroupList[i]._paraModelList[j]);
                        }
                    }
                }

                // The brush depends on IsEverUploadPara, which may already be true when this
                // screen is built.
                NotifyOfPropertyChange(() => RawValColor);
                return true;
            }
            catch (Exception e)
            {
                debugMsg = "::InitialUICompoment() : " + e.Message;
            }
            return false;
        }

        /// <summary>
        /// Import flow: confirm, pick a file, check that it exists and has the .spar extension,
        /// check its header against this device, parse it into a temporary device, then copy
        /// setting values across. Each failure shows a message and returns before the live device
        /// is touched.
        /// </summary>
        public void OpenParameterFile_Click()
        {
            // Only OK continues; Cancel or closing the box ends the import with nothing changed.
            MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgConfirmImportParFile", "The parameter value in the parameter file will replace the Setting Value in current workspace.")
                                                    , GlobalVar.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
            if (res != MessageBoxResult.OK)
            {
                return;
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DefaultExt = ".spar";
            fileDialog.Filter = "Parameter file|*.spar";

            if (fileDialog.ShowDialog() == true)
            {
                #region Check if the file is exist

                FileInfo file = new FileInfo(fileDialog.FileName);
                if (!file.Exists)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileNotExist", "File not exist.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The extension check ignores case, so ".SPAR" passes.
                if (file.Extension.ToLower() != ".spar")
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileFormatError", "Unsupported file format.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                #endregion

                #region Check if file is same with current device

                SM_ParaFile_Worker parFileWorker = new SM_ParaFile_Worker();
                string modelName, cfgVer;
                // Reads only the model name and configuration version from the file header, so a
                // mismatch can be rejected before the full parse.
                if (!parFileWorker.GetModelNameCfgVer(fileDialog.FileName, out modelName, out cfgVer))
                {
                    debugMsg = "::OpenParameterFile_Click() : " + parFileWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Both the model name and the configuration string must match the device exactly;
                // the comparison is ordinal and case-sensitive.
                if (this.dev.SelectedModelName != modelName)
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.LoadMessage("msgFileModelNameError", "The model name of the file does not match the current device. Unable to import.")
                        , "");
                    return;
                }

                if (this.dev.ConfigVerStr != cfgVer)
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.LoadMessage("msgFileCfgError", "The configuration of the file does not match the current device. Unable to import.")
                        , "");
                    return;
                }

                #endregion

                #region Import
                // The file is parsed into a separate device built from the file's own model and
                // configuration, so a parse failure leaves the workspace unchanged.
                SM_Device tmpDev = new SM_Device(modelName, cfgVer);
                if (!parFileWorker.Import_Spar_File(fileDialog.FileName, ref tmpDev))
                {
                    debugMsg = "::OpenParameterFile_Click() : " + parFileWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Only setting values are copied from the temporary worker; a failure here is
                // reported with the live worker's debug text.
                if (!this.dev.ParaWorker.CopyParaSettingVal(tmpDev.ParaWorker))
                {
                    debugMsg = "::OpenParameterFile_Click() : " + this.dev.ParaWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Runs after the copy so the derived values and user units are computed from the
                // newly imported raw values.
                this.dev.ParaWorker.UpdateAllScaledParaVal();
                this.dev.ParaWorker.unitSelecter.UpdateUserUnit();

                // Lets the owner rebuild or refresh the list once every value has been updated.
                if (ParaListRefreshEventFunc != null)
                    ParaListRefreshEventFunc();

                MessageBox.Show(GlobalVar.LoadMessage("msgImportOK", "Import completed")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                #endregion

            }
        }

        /// <summary>
        /// Chooses which values to export, asks for a path, and writes the .spar file stamped with
        /// this application's assembly version.
        /// </summary>
        public void SaveParameterFile_Click()
        {
            // Select source type
            PAR_SURCE_TYPE selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
            // In CONFIG mode online values are always saved with no prompt. Otherwise the user is
            // asked only if parameters were ever uploaded; with no upload, setting values are
            // saved.
            if (dev.OperationMode == OPERATION_MODE.CONFIG)
            {
                selOpt = PAR_SURCE_TYPE.ONLINE_VALUE;
            }
            else if (dev.ParaWorker.IsEverUploadPara)
            {
                OptionSelectViewModel optSelVM;
                optSelVM = new OptionSelectViewModel();
                optSelVM.AddRadioItem(GlobalVar.LoadMessage("msgSaveOptionOnlineVal", "Save Online Values to file."));
                optSelVM.AddRadioItem(GlobalVar.LoadMessage("msgSaveOptionSettingVal", "Save Setting Values to file."));

                // Radio 0 is online values and radio 1 is setting values, matching the order the
                // items were added.
                optSelVM.SetSelectedRadio(0);

                WindowManager wManager = new WindowManager();
                wManager.ShowDialog(optSelVM, null, null);

                // Any result other than OK aborts the save before a file dialog is shown.
                if (optSelVM.SelectedResult != Result_ID.ID_OK)
                {
                    return;
                }

                if (optSelVM.GetSelectRadio() == 0)
                {
                    selOpt = PAR_SURCE_TYPE.ONLINE_VALUE;
                }
                else
                {
                    selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
                }
            }

            // SaveFileDialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".spar";
            saveFileDialog.Filter = "Parameter file |*.spar";

            if (saveFileDialog.ShowDialog() == true)
            {
                FileInfo file = new FileInfo(saveFileDialog.FileName);
                // SaveFileDialog may return a name with another extension typed by the user; that
                // name is rejected here, case-insensitively.
                if (file.Extension.ToLower() != ".spar")
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileFormatError", "Unsupported file format.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (!saveFileDialog.CheckPathExists)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgPathNotExist", "Path does not exist.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                string swVer = "V" + typeof(MainDialogViewModel).Assembly.GetName().Version?.ToString();
                SM_ParaFile_Worker parFileWorker = new SM_ParaFile_Worker();
                if (!parFileWorker.Export_File_As_Spar(saveFileDialog.FileName, this.dev, swVer, selOpt))
                {
                    debugMsg = "::SaveParameterFile_Click() : " + parFileWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgExportFailed", "Export failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                MessageBox.Show(GlobalVar.LoadMessage("msgExportOK", "Export completed")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Parses a chosen .spar file into a temporary device and shows its setting values side by
        /// side with the workspace's online or setting values. Unlike import, the model name and
        /// configuration are read here but not compared with the device.
        /// </summary>
        public void CompareParameterWithFile_Click()
        {
            // Select the file you want to compare
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DefaultExt = ".spar";
            fileDialog.Filter = "Parameter file |*.spar";

            if (fileDialog.ShowDialog() == true)
            {
                #region Check if the file is exist

                FileInfo file = new FileInfo(fileDialog.FileName);
                if (!file.Exists)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileNotExist", "File not exist.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (file.Extension.ToLower() != ".spar")
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileFormatError", "Unsupported file format.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                #endregion
                SM_ParaFile_Worker parFileWorker = new SM_ParaFile_Worker();
                string modelName, cfgVer;
                // Model and configuration come from the file so the temporary device is shaped
                // like the file, not like the current device.
                if (!parFileWorker.GetModelNameCfgVer(fileDialog.FileName, out modelName, out cfgVer))
                {
                    debugMsg = "::OpenParameterFile_Click() : " + parFileWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                #region Import
                SM_Device tmpDev = new SM_Device(modelName, cfgVer);
                if (!parFileWorker.Import_Spar_File(fileDialog.FileName, ref tmpDev))
                {
                    debugMsg = "::CompareParameterWithFile_Click() : " + parFileWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgImportFailed", "Import failed")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                #endregion

                #region compare parameter
                WindowManager wM = new WindowManager();
                // Defaults to setting values; the user gets a choice only when online values
                // exist, that is after at least one upload.
                PAR_SURCE_TYPE selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
                if (this.dev.ParaWorker.IsEverUploadPara)
                {
                    OptionSelectViewModel optSelVM;
                    optSelVM = new OptionSelectViewModel();
                    optSelVM.OptionDescription = GlobalVar.LoadMessage("msgCompareParaWithWho", "Compare the import parameter values with ");
                    optSelVM.AddRadioItem(GlobalVar.LoadMessage("tbxOnlineValue", "Online values"));
                    optSelVM.AddRadioItem(GlobalVar.LoadMessage("tbxSettingValue", "Setting values"));

                    optSelVM.SetSelectedRadio(0);
                    wM.ShowDialog(optSelVM, null, null);

                    if (optSelVM.SelectedResult != Result_ID.ID_OK)
                    {
                        return;
                    }

                    if (optSelVM.GetSelectRadio() == 0)
                    {
                        selOpt = PAR_SURCE_TYPE.ONLINE_VALUE;
                    }
                    else
                    {
                        selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
                    }
                }

                List<string> compareResultList = new List<string>();
                // The file side is always taken as SETTING_VALUE and the workspace side as the
                // chosen source; lines describing the differences are collected into
                // compareResultList.
                if (!this.dev.ParaWorker.CompareParaWorkerWith(tmpDev.ParaWorker, PAR_SURCE_TYPE.SETTING_VALUE, selOpt, ref compareResultList))
                {
                    debugMsg = "::CompareParameterWithFile_Click() : " + this.dev.ParaWorker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCompareError", "Error occurred when comparing process.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The left column is labelled as the workspace and the right one with the file
                // path.
                CompareResultViewModel comRetVM = new CompareResultViewModel(GlobalVar.LoadMessage("msgCurrentWorkspace", "Current Workspaces")
                                                                             , fileDialog.FileName, compareResultList);
                wM.ShowDialog(comRetVM, null, null);
                #endregion
            }
        }

        /// <summary>
        /// Compares live device values with the workspace; it needs the device to be online and
        /// returns with a prompt otherwise.
        /// </summary>
        public void CompareParameterWithDevice_Click()
        {
            if (!this.dev.OnlineMode)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgOnlineRequest", "Please go online.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            WindowManager wM = new WindowManager();
            PAR_SURCE_TYPE selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
            if (this.dev.ParaWorker.IsEverUploadPara)
            {
                OptionSelectViewModel optSelVM;
                optSelVM = new OptionSelectViewModel();
                optSelVM.OptionDescription = GlobalVar.LoadMessage("msgCompareSelect", "Compare the online device parameter values with : ");
                optSelVM.AddRadioItem(GlobalVar.LoadMessage("tbxOnlineValue", "Online values"));
                optSelVM.AddRadioItem(GlobalVar.LoadMessage("tbxSettingValue", "Setting values"));

                optSelVM.SetSelectedRadio(0);
                wM.ShowDialog(optSelVM, null, null);

                if (optSelVM.SelectedResult != Result_ID.ID_OK)
                {
                    return;
                }

                if (optSelVM.GetSelectRadio() == 0)
                {
                    selOpt = PAR_SURCE_TYPE.ONLINE_VALUE;
                }
                else
                {
                    selOpt = PAR_SURCE_TYPE.SETTING_VALUE;
                }
            }

            List<string> compareResultList = new List<string>();
            // The device's values are read afresh into a second worker over this device's link and
            // compared with the workspace's online or setting values.
            SM_Device tmpDev = new SM_Device(this.dev.SelectedModelName, this.dev.ConfigVerStr);
            // The temporary worker shares this device's communication link instead of opening a
            // new one.
            bool isRead = tmpDev.ParaWorker.SetDevCOMM(this.dev.Comm);
            // Reads the safe groups only, in order, and stops at the first group that fails,
            // because isRead is part of the loop condition.
            for (int i = 0; isRead && i < tmpDev.ParaWorker.SafeParaGroupList.Count; i++)
                isRead = tmpDev.ParaWorker.ReadParaGroupImage(tmpDev.ParaWorker.SafeParaGroupList[i]);
            // Device values are taken from the temporary worker's ONLINE_VALUE slot, which the
            // reads above fill; the workspace side is the source the user chose.
            if (!isRead || !this.dev.ParaWorker.CompareParaWorkerWith(tmpDev.ParaWorker, PAR_SURCE_TYPE.ONLINE_VALUE, selOpt, ref compareResultList))
            {
                // The debug text comes from whichever worker failed: the temporary one if reading
                // failed, otherwise the live one whose compare failed.
                debugMsg = "::CompareParameterWithDevice_Click() : " + (isRead ? this.dev.ParaWorker : tmpDev.ParaWorker).GetDebugMsg();
                GlobalVar.LogDebug(this.GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgCompareError", "Error occurred when comparing process.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            CompareResultViewModel comRetVM = new CompareResultViewModel(GlobalVar.LoadMessage("msgCurrentWorkspace", "Current Workspaces")
                                                                         , GlobalVar.LoadMessage("msgCurrentDevice", "Device")
                                                                         , compareResultList);
            wM.ShowDialog(comRetVM, null, null);
        }

        /// <summary>
        /// Reads one whole group from the device, chosen by the selected parameter's AppGroupIndex,
        /// and reports failure with the device's error text.
        /// </summary>
        public void UpdataSelectGroupImage()
        {
            // upload group image by selected argument
            bool retVal = false;
            GlobalVar.LogAndShowInfo("Upload Group " + SelectedPara.AppGroupIndex.ToString());
            // Index mapping: below 61 the safe list at that index; exactly 83 the hidden ICT
            // group; 80 to 82 the reserved list at index minus 80 (81 gives ResParaGroupList[1]);
            // any other value the hidden list at index minus 61 (65 gives HiddenParaGroupList[4]).
            if (SelectedPara.AppGroupIndex < 61)
            {
                retVal = dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.SafeParaGroupList[SelectedPara.AppGroupIndex]);
            }
            else if (SelectedPara.AppGroupIndex == 83)
            {
                retVal = dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ICT]);
            }
            else if (SelectedPara.AppGroupIndex >= 80 && SelectedPara.AppGroupIndex < 83)
            {
                int resIndex = SelectedPara.AppGroupIndex - 80;
                retVal = dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.ResParaGroupList[resIndex]);
            }
            else
            {
                retVal = dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[SelectedPara.AppGroupIndex - 61]);
            }
            // The worker's info text is logged whether the read succeeded or not.
            GlobalVar.LogAndShowInfo(dev.ParaWorker.GetInfoMsg());
            if (!retVal)
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgUploadParaNG", "Upload parameters from device failed.")
                    , GlobalVar.LoadMessage("msgGroup", "group") + " " + SelectedPara.AppGroupIndex.ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev), "");
                return;
            }
        }

        /// <summary>
        /// Writes the selected parameter's whole group to the device using the same index mapping
        /// as UpdataSelectGroupImage, then for safe groups sends a save request.
        /// </summary>
        public void DownloadSelectGroupImage()
        {
            // download setting value of selectd group
            bool retVal = false;
            GlobalVar.LogAndShowInfo("Select " + SelectedPara.ModbusAddressStr + ", Val = " + SelectedPara.SettingValStr);
            GlobalVar.LogAndShowInfo("Download Select Group " + SelectedPara.AppGroupIndex.ToString());
            if (SelectedPara.AppGroupIndex < 61)
            {
                retVal = dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.SafeParaGroupList[SelectedPara.AppGroupIndex]);
            }
            else if (SelectedPara.AppGroupIndex == 83)
            {
                retVal = dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ICT]);
            }
            else if (SelectedPara.AppGroupIndex >= 80 && SelectedPara.AppGroupIndex < 83)
            {
                int resIndex = SelectedPara.AppGroupIndex - 80;
                retVal = dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.ResParaGroupList[resIndex]);
            }
            else
            {
                retVal = dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.HiddenParaGroupList[SelectedPara.AppGroupIndex - 61]);
            }
            GlobalVar.LogAndShowInfo(dev.ParaWorker.GetInfoMsg());
            // send download failed message
            if (!retVal)
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgDownloadParaError", "Error occurred when downloading parameter.")
                    , GlobalVar.LoadMessage("msgGroup", "group") + " " + SelectedPara.AppGroupIndex.ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev), "");
                return;
            }

            // Custeomr download for only once.
            if (SelectedPara.AppGroupIndex >= 61)
            {
                MessageBox.Show("download OK");
                return;
            }
            // send saving request to device
            if (MessageBox.Show("Saving group " + SelectedPara.AppGroupIndex.ToString() + " ?", GlobalVar.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                retVal = dev.ParaWorker.SavingGroupRequest(dev.ParaWorker.SafeParaGroupList[SelectedPara.AppGroupIndex], SAVING_CMD.SAVE_TO_EEPROM);
            }
            else
            {
                retVal = dev.ParaWorker.SavingGroupRequest(dev.ParaWorker.SafeParaGroupList[SelectedPara.AppGroupIndex], SAVING_CMD.SAVE_TO_RAM);
            }
            // Only logged to the debug log, unlike the info text after the download step.
            GlobalVar.LogDebug(dev.ParaWorker.GetInfoMsg());

            if (!retVal)
            {
                GlobalVar.LogAndPopupError("Saving Request : Group" + SelectedPara.AppGroupIndex.ToString() + " Failed!"
                    , GlobalVar.LoadMessage("msgGroup", "group") + " " + SelectedPara.AppGroupIndex.ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev), "");
            }
            else
            {
                MessageBox.Show("download OK");

            }
        }

        /// <summary>
        /// Commits grid text to the selected parameter on losing focus. Text that does not parse,
        /// or that falls outside RawMinVal to RawMaxVal inclusive, is dropped silently and the
        /// model keeps its old value.
        /// </summary>
        public void OnCellLostFocus(object sender, RoutedEventArgs e)
        {

            TextBox tmpCom = sender as TextBox;
            long inputRawValue = 0;
            // Parsing goes through SelectedPara, so the hex rule follows the currently selected
            // row.
            if (!ConvertParaStrToVal(tmpCom.Text, out inputRawValue))
            {
                return;
            }

            if (inputRawValue > SelectedPara.RawMaxVal ||
                inputRawValue < SelectedPara.RawMinVal)
            {
                return;
            }

            // The accepted raw value is written to both SettingVal and SettingVal_B.
            SelectedPara.SettingVal = inputRawValue;
            SelectedPara.SettingVal_B = inputRawValue;
        }

        /// <summary>
        /// Returns false with outputVal 0 on any parse error, including overflow, instead of
        /// throwing.
        /// </summary>
        private bool ConvertParaStrToVal(string inputValStr, out long outputVal)
        {
            outputVal = 0;
            try
            {

                // Hex parsing applies only when the parameter is hex and the text holds a
                // lowercase "0x"; everything after the first "0x" is read, so "0x1F" gives 31.
                // Uppercase "0X1F" takes the decimal path and fails.
                if (SelectedPara.IsHex && inputValStr.IndexOf("0x") != -1)
                {
                    outputVal = long.Parse(inputValStr.Substring(inputValStr.IndexOf("0x") + 2), NumberStyles.HexNumber);
                }
                else
                {
                    // Decimal parsing uses the current culture and accepts only integers, so
                    // "12.5" returns false.
                    outputVal = long.Parse(inputValStr);
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Replaces each description with the localized text under the key "Str" plus the parameter
        /// name, keeping the current description when the key has no entry.
        /// </summary>
        public void UpdateParaDesceiption()
        {
            for (int i = 0; i < ParaList.Count; i++)
            {
                string key = "Str" + ParaList[i].ParaName;
                ParaList[i].Description = GlobalVar.LoadMessage(key, ParaList[i].Description);
            }
            // The models do not report a Description change here, so a collection reset makes the
            // grid re-read every row.
            ParaList.Refresh();
            NotifyOfPropertyChange(() => RawValColor);

        }

        /// <summary>
        /// Call after uploads or mode changes: both properties are computed from device state that
        /// raises no change notifications of its own.
        /// </summary>
        public void UpdateUIComponment()
        {
            NotifyOfPropertyChange(() => RawValColor);
            NotifyOfPropertyChange(() => OnlineCompareEnable);
        }
    }
}
