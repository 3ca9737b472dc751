/*
 * Downloads modified safety parameter groups to the device as soon as the view model is built,
 * then lets the user decide whether to commit them. The constructor runs DownloadGroups, which
 * marks in record each safe group it sent, and BuildDownloadParaList then lists the changed
 * parameters of those groups for display. ClickOK sends a confirm save request per recorded group
 * and reads the values back. ClickCancel, a failed download, or closing the window without a
 * successful save sends a cancel request instead. record must be filled before
 * BuildDownloadParaList or SavingGroup runs, since both index it by group position.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ASDA_Safe.ViewModels
{
    public class DownloadAllViewModel : Screen
    {

        #region Field

        /// <summary>
        /// Device whose ParaWorker holds the safe and hidden group lists; every method here reaches
        /// the groups through it by index.
        /// </summary>
        SM_Device dev;
        /// <summary>
        /// True once a save request, confirm or cancel, returned success; ExitHandle checks it so
        /// closing the window does not send another cancel.
        /// </summary>
        private bool isSaving = false;
        /// <summary>
        /// One flag per safe group, at the same index as SafeParaGroupList; set only after that
        /// group downloaded successfully, so listing and saving touch only groups the device
        /// actually received.
        /// </summary>
        private bool[] record;
        /// <summary>
        /// Set just before DownloadGroups aborts on a safe-group download error.
        /// </summary>
        private bool downloadfailed = false;
        private string debugMsg = string.Empty;
        /// <summary>
        /// Filled by BuildDownloadParaList; the property below returns this same instance, so
        /// clearing and refilling it is visible through CheckParaList.
        /// </summary>
        public List<ParaDisplayModel> _checkParaList = new List<ParaDisplayModel>();

        public List<ParaDisplayModel> CheckParaList
        {
            get { return _checkParaList; }
        }
        #endregion

        #region constructor

        /// <summary>
        /// All the work happens during construction. A failed download cancels pending saves for
        /// the groups already sent and stops, leaving the list empty.
        /// </summary>
        public DownloadAllViewModel(SM_Device pDev)
        {
            dev = pDev;
            if (!DownloadGroups())
            {
                SavingGroup(SAVING_CMD.CANCEL);
                return;
            }

            if (!BuildDownloadParaList())
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."), GlobalVar.LoadMessage("menuDownloadPara", "Download parameters") + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."),"");
               
                return;
            }

            // An empty list here means no downloaded safe group had a changed parameter in its
            // checked range, for example when only hidden groups were modified, so success is
            // shown at once and there is nothing to confirm.
            if (CheckParaList.Count == 0 && !downloadfailed)    
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDownloadParaOK", "Download parameters to device successfully."), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        #endregion

        #region Method

        public string GetDebugMsg()
        {
            // Prefixes the runtime class name, giving log text such as
            // "DownloadAllViewModel::SavingGroup() : <message>".
            return this.GetType().Name + debugMsg;
        }

        private void initialRecoed()
        {
            // Reallocated on each call, so flags from an earlier run never carry over; the length
            // follows the current group count.
            record = new bool[dev.ParaWorker.SafeParaGroupList.Count];
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = false;
            }
            downloadfailed = false;
        }
        private bool BuildDownloadParaList()
        {
            try
            {
                _checkParaList.Clear();
                // Only groups that are both modified and recorded as downloaded are scanned.
                for (int i = 0; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
                {
                    if (dev.ParaWorker.SafeParaGroupList[i].IsGroupModified && record[i])
                    {
                        // Stops two entries short of the end, so the last two parameters of a
                        // group are never listed. A group with 10 entries checks indices 0 to 7,
                        // and one with two or fewer entries checks none.
                        for (int j = 0; j < dev.ParaWorker.SafeParaGroupList[i]._paraModelList.Count - 2; j++)
                        {
                            //Parameter Setting
                            if (dev.ParaWorker.SafeParaGroupList[i]._paraModelList[j].IsModified)
                            {
                                _checkParaList.Add(new ParaDisplayModel(dev.ParaWorker.SafeParaGroupList[i]._paraModelList[j]));
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as false, which makes the constructor show
                // the initialization error.
                debugMsg = "::BuildDownloadParaList() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        private bool DownloadGroups()
        {
            string devInfo = string.Empty;
            string devhint = string.Empty;
            string handleGuide = string.Empty;

            string userhint = string.Empty;
            try
            {

                //Step.0 Initial
                initialRecoed();


                //Step.1 Download only modified processing parameters to servo
                for (int i = 0; i < 2; i++)
                {
                    // Groups 0 and 1 go first, then the rest from index 2; both loops apply the
                    // same download, error report and record logic.
                    if (dev.ParaWorker.SafeParaGroupList[i].IsGroupModified)
                    {
                        // At the first failing group the error is shown, the flag is set and the
                        // exception jumps to the catch, so later groups are not sent. Groups sent
                        // before it keep their record flag, and the constructor cancels them.
                        if (!dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.SafeParaGroupList[i]))
                        {
                            devInfo = GlobalVar.LoadMessage("msgDownloadParaError", "Error occurred when downloading parameter.") + "\n";
                            // Casting the index to SAFE_GROUP_NAME puts the group's name in the
                            // message, so the enum order has to follow the list order; an index
                            // with no enum member prints as a number.
                            devhint = GlobalVar.LoadMessage("msgGroup", "group") + " " + ((SAFE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev) + "\n";
                            handleGuide = ErrorMsgHandle.GetDevErrHandleMessage(dev);
                            GlobalVar.LogAndPopupError(devInfo, devhint, handleGuide);

                            downloadfailed = true;
                            throw new Exception(dev.ParaWorker.GetDebugMsg());
                        }
                        // Marked only after a successful download.
                        record[i] = true;

                    }
                }

                for (int i = 2; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
                {
                    if (dev.ParaWorker.SafeParaGroupList[i].IsGroupModified)
                    {
                        if (!dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.SafeParaGroupList[i]))
                        {
                            devInfo = GlobalVar.LoadMessage("msgDownloadParaError", "Error occurred when downloading parameter.") + "\n";
                            devhint = GlobalVar.LoadMessage("msgGroup", "group") + " " + ((SAFE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev) + "\n";
                            handleGuide = ErrorMsgHandle.GetDevErrHandleMessage(dev);
                            GlobalVar.LogAndPopupError(devInfo, devhint, handleGuide);

                            downloadfailed = true;
                            throw new Exception(dev.ParaWorker.GetDebugMsg());
                        }
                        record[i] = true;

                    }
                }


                //Step.2 Download modified hidden groups (except monitor groups)
                userhint = string.Empty;
                for (int i = 0; i < dev.ParaWorker.HiddenParaGroupList.Count; i++)
                {
                    // Hidden groups follow other rules. Monitor groups, unmodified groups, indices
                    // PASSWORD_1 to PASSWORD_3 and ENC_OTHER are skipped, and a failure neither
                    // stops the loop nor makes the method return false.
                    if (!dev.ParaWorker.HiddenParaGroupList[i].IsMonitorGroup && dev.ParaWorker.HiddenParaGroupList[i].IsGroupModified)
                    {
                        if (i >= (int)HIDE_GROUP_NAME.PASSWORD_1 && i <= (int)HIDE_GROUP_NAME.PASSWORD_3)
                            continue;
                        else if (i == (int)HIDE_GROUP_NAME.ENC_OTHER)//parameter of TB Teaching
                            continue;
                        else
                        {
                            //Write paramter to Extion module
                            if (!dev.ParaWorker.DownloadParaGroup(dev.ParaWorker.HiddenParaGroupList[i]))
                            {
                                // Each failing step appends its group name, device error and
                                // worker debug text, so one group can add up to three entries.
                                userhint =  userhint + GlobalVar.LoadMessage("msgGroup", "group") + " " + ((HIDE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev) + "\n" ;
                                userhint = userhint + dev.ParaWorker.GetDebugMsg() + "\n";
                            }

                            // Read from extion module to parameter image
                            if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[i]))
                            {
                                userhint = userhint + GlobalVar.LoadMessage("msgGroup", "group") + " " + ((HIDE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev) + "\n";
                                userhint = userhint + dev.ParaWorker.GetDebugMsg() + "\n";
                            }

                            //sync parameter with Setting value
                            if (!dev.ParaWorker.SyncGroupSettingVal_wtih_OnlineVal(dev.ParaWorker.HiddenParaGroupList[i]))
                            {
                                userhint = userhint + GlobalVar.LoadMessage("msgGroup", "group") + " " + ((HIDE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev) + "\n";
                                userhint = userhint + dev.ParaWorker.GetDebugMsg() + "\n";
                            }
                        }

                    }
                }


                // All hidden-group errors are logged together and shown as one generic popup after
                // the loop.
                if (userhint != string.Empty)
                {
                    GlobalVar.LogDebug(userhint);
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgDownloadParaError", "Error occurred when downloading parameter."), "", "");
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::DownloadGroup() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }
        /// <summary>
        /// Sends cmd for every safe group that was modified and downloaded in this session. A
        /// rejected request stops the loop through the exception and returns false. For CONFIRM the
        /// group is then read back and its setting values synced with the online values; a read
        /// failure aborts, while a sync failure is only reported and the loop goes on.
        /// </summary>
        private bool SavingGroup(SAVING_CMD cmd)
        {
            string devInfo = string.Empty;
            string devhint = string.Empty;
            string handleGuide = string.Empty;
            try
            {
                for (int i = 0; i < dev.ParaWorker.SafeParaGroupList.Count; i++)
                {
                    if (dev.ParaWorker.SafeParaGroupList[i].IsGroupModified && record[i])
                    {
                        if (!dev.ParaWorker.SavingGroupRequest(dev.ParaWorker.SafeParaGroupList[i], cmd))
                        {
                            // The message text depends on cmd, so the same path serves both
                            // confirm and cancel.
                            devInfo = cmd == SAVING_CMD.CONFIRM ? GlobalVar.LoadMessage("msgSavingRequestConfirmError", "Error occurred when saving parameter to flash") + "\n" : GlobalVar.LoadMessage("msgSavingRequestCancelError", "Error occurred while canceling saving parameters to flash.") + "\n";
                            devhint = GlobalVar.LoadMessage("msgGroup", "group") + " " + ((SAFE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev);
                            handleGuide = ErrorMsgHandle.GetDevErrHandleMessage(dev);
                            GlobalVar.LogAndPopupError(devInfo, devhint, handleGuide);

                            throw new Exception(dev.ParaWorker.GetDebugMsg());
                        }

                        // A cancel needs only the request; reading back and syncing apply only to
                        // confirmed saves.
                        if (cmd == SAVING_CMD.CANCEL)
                            continue;

                        if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.SafeParaGroupList[i]))
                        {
                            devInfo = GlobalVar.LoadMessage("msgRefreshOnlineValToSettingValError", "Error occurred when refreshing online value to setting value") + "\n";
                            devhint = GlobalVar.LoadMessage("msgGroup", "group") + " " + ((SAFE_GROUP_NAME)i).ToString() + ":" + ErrorMsgHandle.GetDevErrMessage(dev);
                            handleGuide = ErrorMsgHandle.GetDevErrHandleMessage(dev);

                            GlobalVar.LogAndPopupError(devInfo, devhint, handleGuide);

                            throw new Exception(dev.ParaWorker.GetDebugMsg());
                        }

                        // Sync failures are shown and logged but do not throw, so the remaining
                        // groups are still saved.
                        if (!dev.ParaWorker.SyncGroupSettingVal_wtih_OnlineVal(dev.ParaWorker.SafeParaGroupList[i]))
                        {
                            devInfo =
                                GlobalVar.LoadMessage("msgRefreshOnlineValToSettingValError", "Error occurred when refreshing online value to setting value") + " : "
                                + GlobalVar.LoadMessage("msgGroup", "group") + " " + ((SAFE_GROUP_NAME)i).ToString() + "\n";


                            GlobalVar.LogAndPopupError(devInfo, devhint, "");
                            GlobalVar.LogDebug(dev.ParaWorker.GetDebugMsg());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SavingGroup() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        #endregion

        #region event

        public void ClickOK()
        {
            // The success box appears only when every confirm request and read-back passed; the
            // window closes either way.
            isSaving = SavingGroup(SAVING_CMD.CONFIRM);
            if (isSaving)
                System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDownloadParaOK", "Download parameters to device successfully."), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            FormClose();
        }
        public void ClickCancel()
        {
            // A successful cancel also sets isSaving, so the close handler will not cancel again;
            // if it failed, closing tries the cancel once more.
            isSaving = SavingGroup(SAVING_CMD.CANCEL);
            FormClose();
        }

        /// <summary>
        /// 視窗關閉時，cancel store paramter 指令
        /// </summary>
        public System.Windows.Input.ICommand ExitCommand
        {
            // A new command object is created each time the property is read.
            get { return new DelegateCommand<CancelEventArgs>(ExitHandle); }
        }
        public void ExitHandle(CancelEventArgs e)
        {
            // Sends cancel only when no save request has succeeded yet, for example when the user
            // closes the window without pressing a button.
            if (!isSaving)
                SavingGroup(SAVING_CMD.CANCEL);
        }
        private void FormClose()
        {
            TryClose();
        }

        #endregion

        #region Class
        /// <summary>
        /// Read-only wrapper that presents one modified SM_ParaModel in the confirmation list.
        /// </summary>
        public class ParaDisplayModel
        {
            private SM_ParaModel paraModel;

            public ParaDisplayModel(SM_ParaModel pParaModel)
            {
                paraModel = pParaModel;
            }
            public string ParaName
            {
                get { return paraModel.ParaName; }
            }
            public string ParaDescription
            {
                get { return paraModel.Description; }
            }
            public string AppSettingValStr
            {
                get
                {
                    // tmpDisplay stays empty unless the display type maps the setting value to a
                    // label.
                    string tmpDisplay = string.Empty;
                    string tmpStr = string.Empty;
                    switch (paraModel.DisplayType)
                    {
                        case ParaAppType.DI:
                            // DI and DO values get their DSI_CODE or DSO_CODE name only when the
                            // value is a defined member; otherwise no label is added.
                            if (Enum.IsDefined(typeof(DSI_CODE), (int)paraModel.SettingVal))
                            {
                                tmpDisplay = ((DSI_CODE)Enum.ToObject(typeof(DSI_CODE), paraModel.SettingVal)).ToString();
                            }
                            break;
                        case ParaAppType.DO:
                            if (Enum.IsDefined(typeof(DSO_CODE), (int)paraModel.SettingVal))
                            {
                                tmpDisplay = ((DSO_CODE)Enum.ToObject(typeof(DSO_CODE), paraModel.SettingVal)).ToString();
                            }
                            break;
                        case ParaAppType.SAFESWITCH1:
                            // The resource key joins the parameter name and the value plus one, so
                            // a value of 0 on a parameter named X looks up "rdoX_1"; a missing key
                            // adds no label.
                            tmpStr = "rdo" + paraModel.ParaName + "_" + (paraModel.SettingVal + 1).ToString();
                            if (System.Windows.Application.Current.Resources[tmpStr] != null)
                            {
                                tmpDisplay = (string)System.Windows.Application.Current.Resources[tmpStr];
                            }
                            break;
                        case ParaAppType.SAFESWITCH2:
                            // Only STO_SWITCH.ENABLE maps to suffix 1; every other value maps to
                            // 2.
                            int value = paraModel.SettingVal == (int)STO_SWITCH.ENABLE ? 1 : 2;
                            tmpStr = "rdo" + paraModel.ParaName + "_" + value.ToString();
                            if (System.Windows.Application.Current.Resources[tmpStr] != null)
                            {
                                tmpDisplay = (string)System.Windows.Application.Current.Resources[tmpStr];
                            }
                            break;
                        case ParaAppType.SAFESWITCH3:
                            // Only STO_0 and SS1_1 get labels; other values show the value string
                            // alone.
                            if (paraModel.SettingVal == (int)SAFESWITCH.STO_0)
                                tmpDisplay = "STO";
                            else if (paraModel.SettingVal == (int)SAFESWITCH.SS1_1)
                                tmpDisplay = "SS1";
                            break;
                        case ParaAppType.U16ASCII:
                        case ParaAppType.U32ASCII:
                        case ParaAppType.STR:
                        case ParaAppType.DEC:
                        default:
                            break;
                    }
                    // Produces for example "<value> (STO)"; with no label the value is followed by
                    // a single trailing space.
                    return paraModel.SettingValStr + " " + (tmpDisplay!=string.Empty?"(" + tmpDisplay + ")":string.Empty);
                }
            }
        }
        #endregion
    }



}
