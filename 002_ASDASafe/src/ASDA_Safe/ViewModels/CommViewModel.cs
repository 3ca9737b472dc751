/*
 * Backs a WPF settings screen for one device's communication link, using Caliburn.Micro property
 * notification. It holds an editable IP address, port and station ID, checks the address, and
 * drives connecting and disconnecting the device. The constructor copies the device's current comm
 * settings into the form and checks them, and TextChanged checks again as the user edits.
 * Connect_Click runs GoOnlineProcess, then either reads all parameters or, on a false result, runs
 * GoOfflineProcess. Both click handlers then re-raise the state properties and call the main-form
 * refresh callback. The device and project references are shared with the caller, and Dispose
 * clears them after saving an address that passed the checks.
 */
using ValvoRix;
using System;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using ValvoRix.Models;
using System.Threading;
using System.CodeDom.Compiler;
using System.Security.Permissions;
using System.Linq.Expressions;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Lifetime runs from construction with a device and project, through display, to Dispose. Most
    /// properties read dev directly, so they need a device that the constructor accepted and that
    /// Dispose has not yet cleared.
    /// </summary>
    public class CommViewModel : Screen, IDisposable
    {
        #region Delegate Member variable
        /// <summary>
        /// Optional callback run after every connect, disconnect or activation so the main form can
        /// redraw. The constructor adds the caller's handler when one is given.
        /// </summary>
        public RefreshMainFormEvent RefreshMainFormFunc;
        #endregion
        /// <summary>
        /// Device whose Comm settings this form edits and whose OnlineMode it reports. It is the
        /// same object the caller holds, so changes made here are seen there.
        /// </summary>
        private SM_Device dev;
        /// <summary>
        /// Project whose device list IsDuplicateIP searches; it has no other use here.
        /// </summary>
        private SM_Project_Worker pProject;
        private int _port;
        private short _stationID;
        /// <summary>
        /// Guards Dispose so the address is saved and the references cleared at most once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Text of the last caught exception, with the failing method's name in front.
        /// </summary>
        private string debugMsg;
        /// <summary>
        /// Prefixes the class name, so a failed go-online logs as CommViewModel::GoOnlineProcess()
        /// : followed by the exception message.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        /// <summary>
        /// Form-side copy of the address. The device's own Comm.IPAddress changes only in
        /// TextChanged, GoOnlineProcess and GoOfflineProcess.
        /// </summary>
        private string _ipAddress = "0.0.0.0";
        private string _commTipStr = string.Empty;
        /// <summary>
        /// True when the address failed a check, conflicts with another device, or construction
        /// failed. It disables both connect buttons and stops Dispose from saving.
        /// </summary>
        private bool _hasError;
        /// <summary>
        /// Parameterless callback type used for RefreshMainFormFunc.
        /// </summary>
        public delegate void RefreshMainFormEvent();

        /// <summary>
        /// The device is taken by ref but only its current reference is stored, so reassigning the
        /// caller's variable later does not affect this form.
        /// </summary>
        public CommViewModel(ref SM_Device pSM_Dev, SM_Project_Worker pSM_Project, RefreshMainFormEvent refreshMainFormEvent = null)
        {
            try
            {
                if (pSM_Dev == null || pSM_Project == null)
                {
                    GlobalVar.LogAndPopupError(
                        GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."),
                        GlobalVar.LoadMessage("menuCommunicationSetting", "Communication setting") + GlobalVar.SysEnter + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."),
                        "");
                    // This exception is caught by the handler below. Construction still completes,
                    // with dev and pProject left null, and the form is marked in error, so its
                    // callers show it instead of going online and its address is not saved.
                    throw new Exception(
                        (string.Empty +
                        (pSM_Dev == null ? "Device pointer is null": string.Empty)) +
                        (pSM_Project == null ? "Project pointer is null" : string.Empty));
                }

                this.dev = pSM_Dev;
                this.pProject = pSM_Project;

                // Seeds the form fields from the device's stored comm settings so the screen opens
                // showing them.
                this.IPAddress = dev.Comm.IPAddress;
                this.PortID = dev.Comm.Port;
                this.StationID = dev.Comm.StationID;
                // Queries the link instead of trusting the stored flag, so the light and status
                // text start out correct.
                dev.OnlineMode = dev.Comm.CheckOnline();
                if (refreshMainFormEvent != null)
                {
                    this.RefreshMainFormFunc += refreshMainFormEvent;
                }
                // LightColor and StatusStr depend on OnlineMode, which changed just above without
                // a notification of its own.
                NotifyOfPropertyChange(() => LightColor);
                NotifyOfPropertyChange(() => StatusStr);
                // Both checks run. When both fail, the duplicate message replaces the
                // invalid-address text in CommTipStr.
                if (!IsValidIP(IPAddress))
                {
                    HasError = true;
                }
                if (IsDuplicateIP(IPAddress))
                {
                    HasError = true;
                }
            }
            catch (Exception e)
            {
                // The failure is only logged here; any popup was already shown before the throw.
                debugMsg = "::CommViewModel() :" + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
                HasError = true;
            }
        }
        /// <summary>
        /// Saves nothing: the address is saved by Dispose, on the caller's thread.
        /// </summary>
        ~CommViewModel()
        {
            Dispose(false);
        }
        #region Member & Property for Connect

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // The finalizer is suppressed because the save and cleanup have already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once. The saved value goes under the configuration key IP, and dev and
        /// pProject are dropped so the form no longer holds the device.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Saves the address only when it passed validation.
                    if (!this.HasError)
                        GlobalVar.SetConfigurationValue("IP", this.IPAddress);
                    // After this, reads of IsOnline or DeviceName and the click handlers would
                    // fail, so Dispose must come after the screen is finished with.
                    dev = null;
                    pProject = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Deactivation does nothing here; the address is saved only through Dispose.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
        }
        public string DeviceName 
        { 
            // Throws if dev is null, as after a failed construction or after Dispose.
            get { return dev.GetDeviceName(); }
        }
        public string IPAddress 
        { 
            get 
            { 
                return _ipAddress; 
            } 
            set 
            {
                // An empty entry reverts to the device's stored address instead of leaving the
                // field blank.
                if (!value.Equals(""))
                {
                    _ipAddress = value;
                }
                else
                {
                    _ipAddress = dev.Comm.IPAddress;
                }
                NotifyOfPropertyChange(() => IPAddress);
            } 
        }
        public int PortID 
        {
            get 
            {
                return _port;
            } 
            set 
            {
                if (!value.Equals(""))
                {
                   _port = value;
                }
                else
                {
                    _port = dev.Comm.Port;
                }
                NotifyOfPropertyChange(() => PortID);
            } 
        }
        public short StationID 
        { 
            get 
            {
                return _stationID;
            } 
            set 
            {
                if (!value.Equals(""))
                {
                    _stationID = value;
                }
                else
                {
                    _stationID = 255;
                }    
                NotifyOfPropertyChange(() => StationID);
            } 
        }

        /// <summary>
        /// Returns a new command on each read. Bound to the view's activation, it re-raises the
        /// state properties and calls the refresh callback.
        /// </summary>
        public ICommand ActivatedCommand
        {
            get { return new DelegateCommand<object>(ActivatedHandle); }
        }

        /// <summary>
        /// Re-reads every property that depends on the online state, because IsOnline can change
        /// outside this form through the shared device.
        /// </summary>
        public void ActivatedHandle(object o)
        {
            NotifyOfPropertyChange(() => IsOnline);
            NotifyOfPropertyChange(() => EnableOnline);
            NotifyOfPropertyChange(() => EnableOffline);
            NotifyOfPropertyChange(() => CanEditIP);
            NotifyOfPropertyChange(() => LightColor);
            NotifyOfPropertyChange(() => StatusStr);
            if (RefreshMainFormFunc != null)
            {
                RefreshMainFormFunc();
            }
        }
        /// <summary>
        /// Live read of the shared device's flag, which is refreshed from CheckOnline after each
        /// connect or disconnect attempt.
        /// </summary>
        public bool IsOnline
        {
            get 
            {
                return dev.OnlineMode;
            }
        }

        
        /// <summary>
        /// GoOnlineProcess
        /// </summary>
        /// <returns></returns>
        public bool GoOnlineProcess(out bool isCancel, out bool isHook)
        {
            // Returns true only when the device is online and either the module is in hook mode or
            // the user logged in. isCancel reports a stop by the user or by the drive setting, and
            // isHook reports a hook-mode module. Every early return or throw leaves isConnect
            // false.
            bool isConnect = false;
            isCancel = false;
            isHook = false;
            try
            {
                // Form values are pushed to the device first, so the connect uses what the user
                // typed and not the last stored settings.
                dev.Comm.IPAddress = this.IPAddress;
                dev.Comm.Port = this.PortID;
                dev.Comm.StationID = this.StationID;
                dev.Comm.ComPortID = dev.Comm.ConvertIPToPortID(this.IPAddress);

                // Connect, retry up to 3 times
                bool isLinked = dev.Comm.Connect();
                // Up to three retries follow the first try, 500 ms apart: at most four attempts
                // and 1.5 s of sleeping on the calling thread.
                for (ushort retry = 0; !isLinked && retry < 3; retry++)
                {
                    Thread.Sleep(500);
                    isLinked = dev.Comm.Connect();
                }

                // The receive timeout has not been raised yet on this path, so it returns without
                // restoring it.
                if (!isLinked)
                {
                    GlobalVar.LogAndPopupError(
                        GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                                            // Connect failed
                        GlobalVar.LoadMessage("msgTcpBuildFailed", "Failed to establish TCP communication."),                               // Fail on build TCP/IP communication
                        GlobalVar.LoadMessage("msgConnectAbnormalHandle", "Please check whether the connection is abnormal.") +
                        GlobalVar.SysEnter +
                        GlobalVar.LoadMessage("msgNoAbnormalReConnect", "Please make sure there are no abnormalities, then go online again."));   // Please make sure abnormal is handled, and go online again
                    return false;
                }

                // A link that connects but does not report online counts as a failure. Past this
                // check the longer receive timeout is in force. The setting-disabled return and
                // the catch block set it back to 500000 themselves, and the normal path does so
                // after the handshake.
                if (dev.Comm.CheckOnline())
                {
                    // Set Recv TimeOut
                    if (!dev.Comm.Set_RecvTimeOut(0, 2000000))
                    {
                        throw new Exception("Set_RecvTimeOut failed. " + dev.Comm.GetDllErrMsg().ToString());
                    }

                    //===========================================================
                    // Read Station ID form Drive
                    short stationID = 0;
                    if (!dev.Comm.ReadStationID_fromDrive(out stationID))
                    {
                        GlobalVar.LogAndPopupError(
                            GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                      // Connect failed
                            GlobalVar.LoadMessage("msgReadStationIdNG", "Read Station ID failed."),
                            "");
                        throw new Exception(dev.Comm.GetDllErrMsg().ToString());
                    }
                    // The drive's own station ID replaces the one in the form, then is written to
                    // the link and to dev.Comm so later traffic uses it.
                    StationID = stationID;

                    if (!dev.Comm.Set_Station(StationID))
                    {
                        GlobalVar.LogAndPopupError(
                            GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                      // Connect failed
                            GlobalVar.LoadMessage("msgSetStationIdNG", "Set station ID failed."),
                            "");
                        throw new Exception(dev.Comm.GetDllErrMsg().ToString());
                    }
                    dev.Comm.StationID = StationID;


                    //=================
                    // Read FW Ver.
                    if (!dev.ReadFirmwareVersion())
                    {
                        // A firmware read failure is reported and logged but does not stop the
                        // connect.
                        GlobalVar.LogAndShowError(GlobalVar.LoadMessage("msgFirmwareVersionFailed", "Read firmware version failed.") + GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev));
                        GlobalVar.LogDebug(dev.GetDebugMsg());
                    }

                    //=================
                    // Check Driver setting status
                    bool isSettingCheck = false;
                    // Reads whether the drive is set up to use the safety module. A failed read
                    // aborts through the catch block, while a result of false is handled below as
                    // a stop shown to the user.
                    if (!dev.Comm.IsDriveSettingSafetyCardCorrect(out isSettingCheck))
                    {
                        GlobalVar.LogAndPopupError(
                            GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                      // Connect failed
                            GlobalVar.LoadMessage("msgReadDriveSettingSafetyFailed.", "Read drive setting failed."),      // Failed when read drive setting
                            "");
                        throw new Exception(dev.Comm.GetDllErrMsg().ToString());
                    }


                    // Marks the stop as a cancel and shows the warning both as a dialog and in the
                    // status output. It restores the normal timeout itself because it returns
                    // before the common restore.
                    if (!isSettingCheck)
                    {
                        isCancel = true;
                        string strMsg = GlobalVar.LoadMessage("msgDriveSettingSafetyWarning", "Warning: Safety Function Extension module is disabled.") + GlobalVar.SysEnter + GlobalVar.LoadMessage("msgSettingSafetyOperation", "To connect to Safety Function Extension module, please set the parameter P1.100 X bit of the servo drive to 1(IO type), 2(FSoE type), 3(FSoE with nomal DI) or 4(FSoE with Safety DI) and re-power on the servo");
                        MessageBox.Show(strMsg, GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        GlobalVar.LogAndShowInfo(strMsg);
                        dev.Comm.Set_RecvTimeOut(0, 500000);
                        return false;
                    }
                    else
                    {
                        // Hook mode is read from the module. When set, the serial number read,
                        // firmware check, password and login are skipped, and the connect counts
                        // as successful.
                        if (!dev.IsSafetyModuleHookMode(out isHook))
                        {
                            GlobalVar.LogAndPopupError(
                                GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                                                          // Connect failed
                                GlobalVar.LoadMessage("msgReadAlarmFromSafetyNG", "Read alarm information from Safety Function Extension module failed.") + GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev),   // Failed when reading alarm from safety module
                                "");
                            throw new Exception(dev.ParaWorker.GetDebugMsg());
                        }

                        if (isHook) // is hook mode
                        {
                            // Formats the first alarm parameter's raw value as at least three
                            // upper-case hex digits, then puts a dot before the last one. For
                            // example, a raw value of 0x1A3 gives 1A3 and then AL1A.3.
                            string strAlarmCode = string.Format("{0:X3}", dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[0].RawVal).ToUpper();
                            strAlarmCode = "AL" + strAlarmCode.Substring(0, strAlarmCode.Length - 1) + "." + strAlarmCode.Substring(strAlarmCode.Length - 1, 1);
                            MessageBox.Show(GlobalVar.LoadMessage("msgHookModeMsg", "Safety module is in hook mode.") + " " + strAlarmCode + "\n" +
                                GlobalVar.LoadMessage("msgFunctionLimit", "Some functions are not available.") + "\n" +
                                GlobalVar.LoadMessage("msgReleaseErrorMsg", "Please release the error for leaving the hook mode."),
                                GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                            isConnect = true;
                        }
                        else    // Not Hook Mode
                        {
                            //=================
                            // Read SN and Model Name
                            if (!dev.ReadSerialNumberAndModelName())
                            {
                                GlobalVar.LogAndPopupError(
                                    GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                          // Connect failed
                                    GlobalVar.LoadMessage("msgSerialNumberFailed", "Read serial number failed.") + GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev), // Read serial number failed.
                                    "");
                                throw new Exception(dev.ParaWorker.GetDebugMsg());
                            }


                            //=================
                            // Check firmware version consistency
                            if ((!GlobalVar.Is_RD) && (dev.FirmwareVersionStr != dev.ConfigVerStr))
                            {
                                // The version read from the device must equal the workspace's
                                // configured version unless GlobalVar.Is_RD is set. A mismatch
                                // aborts through the catch block.
                                GlobalVar.LogAndPopupError(
                                    GlobalVar.LoadMessage("msgConnectNG", "connect failed"),
                                    GlobalVar.LoadMessage("msgCfgMisMatch", "The firmware version of the connected device is inconsistent with the workspace."),                                            // The firmware version of the connected device is inconsistent with the workspace.
                                    GlobalVar.LoadMessage("msgMisCfgRecommend", "It is recommended to add device with non - offline operation to automatically detect and add matching device versions."));  // It is recommended to add device with non-offline operation to automatically detect and add matching device versions.
                                throw new Exception(GlobalVar.LoadMessage("msgUnsupportedFW", "Unsupported firmware version."));   // Unsupported firmware version.
                            }

                            //=================
                            // Clear Paramer & CRC State
                            if (!dev.ClearParaState())
                            {
                                GlobalVar.LogAndPopupError(
                                    GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                          // Connect failed
                                    GlobalVar.LoadMessage("msgClearParaStatusNG", "Clear parameter status failed.") + GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev),
                                    "");
                                throw new Exception(dev.GetDebugMsg()+"\n"+dev.Comm.GetDllErrMsg().ToString());
                            }

                            //=================
                            // Read drive device password status
                            PWD_STATE pwd_status = PWD_STATE.NULL;
                            // pwd_status stays at PWD_STATE.NULL only if the read fails, and a
                            // failed read aborts before the value is used.
                            if (!dev.ReadPasswordStatus(out pwd_status))
                            {
                                GlobalVar.LogAndPopupError(
                                    GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                                          // Connect failed
                                    GlobalVar.LoadMessage("msgReadPwdNG", "Read Device Password failed")+ GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev),               // Failed when read PWD_STATUS
                                    "");
                                throw new Exception(dev.GetDebugMsg()+"\n"+dev.Comm.GetDllErrMsg().ToString());
                            }

                            //=================
                            // Check deive has pwd or not
                            bool hasPwd = !(pwd_status == PWD_STATE.NULL || pwd_status == PWD_STATE.NOT_SET);

                            //=================
                            // If drive has no pwd, show window to ask user set it
                            WindowManager winMgr = new WindowManager();
                            // A device without a password must get one first. Cancelling the
                            // password dialog sets isCancel and leaves hasPwd false, so login is
                            // skipped and isConnect stays false.
                            if (!hasPwd)
                            {
                                MessageBox.Show(
                                    GlobalVar.LoadMessage("msgNoPwdHint", "The connected device has no password.") + GlobalVar.SysEnter +
                                    GlobalVar.LoadMessage("msgSetPwdToLogin", "Set passwords before login."),
                                    GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                                PasswordSettingViewModel dlgPwdSetting = new PasswordSettingViewModel(dev);
                                winMgr.ShowDialog(dlgPwdSetting);
                                if (dlgPwdSetting.SelectedResult != Result_ID.ID_OK)
                                {
                                    isCancel = true;
                                }
                                else
                                {
                                    // It is setting OK, So means it has pwd already.
                                    hasPwd = true;
                                }
                            }

                            //=================
                            // Show login winodw
                            if (hasPwd)
                            {
                                // The login dialog gets the device by ref. Only an OK result marks
                                // the connect successful; any other result is a cancel.
                                LogInViewModel dlgLogin = new LogInViewModel(ref dev);
                                winMgr.ShowDialog(dlgLogin);
                                if (dlgLogin.SelectedResult == Result_ID.ID_OK)
                                {
                                    isConnect = true;
                                }
                                else
                                {
                                    //does not click ok
                                    isCancel = true;
                                }
                            }
                        }

                    }
                }
                else
                {
                    GlobalVar.LogAndPopupError(
                            GlobalVar.LoadMessage("msgConnectNG", "connect failed"),                              // Connect failed
                            GlobalVar.LoadMessage("msgReadAlarmFromDriveNG", "Read alarm from servo failed."),   // Failed when reading alarm from servo
                            "");
                    return false;
                }

                // Recover Recv TimeOut
                if (!dev.Comm.Set_RecvTimeOut(0, 500000))
                {
                    throw new Exception("Set_RecvTimeOut failed. " + dev.Comm.GetDllErrMsg().ToString());
                }

                // If Connect and not hook, then Read Operation Mode
                if (isConnect && (!isHook))
                {
                    // Only a logged-in, non-hook connection reads the operation mode. A failure
                    // there is reported, but the method still returns true.
                    if (!dev.ReadOperationMode())
                    {
                        GlobalVar.LogAndShowError(GlobalVar.LoadMessage("msgReadOperationModeFailed", "Read operation mode failed.") + GlobalVar.SysEnter + ErrorMsgHandle.GetDevErrMessage(dev));
                        GlobalVar.LogDebug(dev.GetDebugMsg());
                    }
                }

                
                
                // Online state is re-read from the link even when isConnect is false, as after a
                // cancelled login; Connect_Click then disconnects.
                dev.OnlineMode = dev.Comm.CheckOnline();
                NotifyOfPropertyChange(() => IsOnline);
                return isConnect;
                                     
            }
            catch (Exception e)
            {
                debugMsg = "::GoOnlineProcess() :" + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
                // Restores the normal receive timeout, which may still be at the longer handshake
                // value.
                if (dev != null) dev.Comm.Set_RecvTimeOut(0, 500000);
            }

            // Any exception above ends here, the receive timeout restored. isCancel and isHook
            // keep whatever values were set before the throw.
            return false;
            
        }
        /// <summary>
        /// ReadAllParaProcess
        /// </summary>
        public void ReadAllParaProcess()
        {
            // Popup warnning when uploading para from device
            if (MessageBox.Show(GlobalVar.LoadMessage("msgUploadParaConfirm", "Update all parameters from device?"), GlobalVar.AppTitle, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                // Declining the prompt leaves the parameters unchanged and shows nothing else.
                return;
            }

            // Set inside the dispatcher delegate and read after Invoke returns.
            bool ret = false;
            //Show wait cursor
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(delegate()
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
            }));

            // Invoke blocks until the read finishes. Its ContextIdle priority is lower than
            // Background, so the wait-cursor change queued just above runs before the read starts.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(delegate()
            {
                ret = dev.ReadAllGroup();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

            //Restore cursor
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(delegate()
            {
                // Queued after the read has finished, so the arrow cursor returns once the
                // dispatcher is free.
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
            }));

            // Both outcomes are shown to the user; only a failure also logs the device's debug
            // text.
            if (ret)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgUploadParaOK", "Upload parameters from device successfully"), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                GlobalVar.LogAndPopupError(
                    GlobalVar.LoadMessage("msgUploadParaNG", "Upload parameters from device failed.") + GlobalVar.SysEnter + GlobalVar.LoadMessage("msgProcessAborted", "Process aborted."),
                    ErrorMsgHandle.GetDevErrMessage(dev),
                    "");
                GlobalVar.LogDebug(dev.GetDebugMsg());
            }
        }
        #endregion

        #region Member & Property for IP
        /// <summary>
        /// IsValidIP
        /// </summary>
        /// <param name="strIP"></param>
        /// <returns></returns>
        private bool IsValidIP(string strIP)
        {
            bool isValid = false;
            try
            {
                bool isMatchIPPattern;
                isMatchIPPattern = System.Text.RegularExpressions.Regex.IsMatch(strIP, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$");
                if (isMatchIPPattern)
                {
                    string[] ip_arr = strIP.Split('.');
                    if (ip_arr.Length == 4)
                    {
                        if (Int32.Parse(ip_arr[0]) < 256 && Int32.Parse(ip_arr[1]) < 256 && Int32.Parse(ip_arr[2]) < 256 && Int32.Parse(ip_arr[3]) < 256)
                        {
                            isValid = true;
                        }
                        else
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }
            }
            catch (Exception)
            { }
            // Any exception, such as a null address making the regex call throw, leaves isValid
            // false, so the invalid-address tip is shown.
            if (!isValid)
            {
                CommTipStr = GlobalVar.LoadMessage("msgInvalidIP", "Invalid IP Address.");
            }
            return isValid;
        }
        /// <summary>
        /// IsDuplicateIP
        /// </summary>
        /// <param name="strIP"></param>
        /// <returns></returns>
        private bool IsDuplicateIP(string strIP)
        {
            // Without a project there is nothing to compare against, so there is no conflict.
            if (pProject == null) return false;
            for (int i = 0; i < pProject.devList.Count; i++)
            {
                // The form's own device is skipped by reference, so its current address never
                // conflicts with itself.
                if (dev != pProject.devList[i])
                {
                    if (strIP == pProject.devList[i].Comm.IPAddress)
                    {
                        CommTipStr = GlobalVar.LoadMessage("msgDuplicateIP", "This Address conflicts with the following devices:");
                        CommTipStr += pProject.devList[i].GetDeviceName();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// CommTipStr
        /// </summary>
        public string CommTipStr
        {
            get
            {
                return _commTipStr;
            }
            set
            {
                // Written only by the two checking methods, each time on failure.
                _commTipStr = value;
                NotifyOfPropertyChange(() => CommTipStr);
            }
        }
        /// <summary>
        /// IP_PreviewTextInput
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void IP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }
        public void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Swallows the Space key so a space cannot be typed into the box.
            e.Handled = (e.Key == System.Windows.Input.Key.Space);
        }
        /// <summary>
        /// TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TextChanged(object sender, TextCompositionEventArgs e)
        {
            // Clears the error first so a corrected address re-enables the buttons. An invalid
            // address returns before touching the device.
            HasError = false;
            if (!IsValidIP(IPAddress))
            {
                HasError = true;
                return;
            }
            // A well-formed address is written to the device before the duplicate check. The
            // self-skip in IsDuplicateIP keeps this write from matching itself.
            dev.Comm.IPAddress = IPAddress;
            if (IsDuplicateIP(IPAddress))
            {
                HasError = true;
            }
            
        }
        /// <summary>
        /// Caliburn.Micro use this property to catch error in viewmodel, and then update to view
        /// </summary>
        public bool HasError
        {
            get
            {
                return  _hasError;
            }
            set
            {
                // Each assignment re-raises the properties that depend on the flag: the text
                // colour and both connect buttons.
                _hasError = value;
                NotifyOfPropertyChange(() => HasError);
                NotifyOfPropertyChange(() => ForegroundColor);
                NotifyOfPropertyChange(() => EnableOnline);
                NotifyOfPropertyChange(() => EnableOffline);
            }
        }
        public Brush ForegroundColor
        {
            get
            {
                // Red text marks an address in error.
                if (!HasError)
                {
                    return Brushes.Black;
                }
                else
                {
                    return Brushes.Red;
                }

            }
         }
        #endregion


        #region Caliburn.Micro action for click event

        /// <summary>
        /// Any false return, including a user cancel or a disabled safety setting, is followed by
        /// GoOfflineProcess. A hook-mode success skips reading the parameters.
        /// </summary>
        public void Connect_Click()
        {
            bool isCancel = false;
            bool isHook;

            //1. Connect
            if (!GoOnlineProcess(out isCancel, out isHook))
            {
                //If false, means connect failed
                GoOfflineProcess();
            }
            else
            {
                //2. Read All
                if (!isHook)
                    ReadAllParaProcess();
            }

            // IsOnline and everything derived from it are re-raised after either outcome, then the
            // main form is told to refresh.
            NotifyOfPropertyChange(() => IsOnline);
            NotifyOfPropertyChange(() => EnableOnline);
            NotifyOfPropertyChange(() => EnableOffline);
            NotifyOfPropertyChange(() => CanEditIP);

            NotifyOfPropertyChange(() => LightColor);
            NotifyOfPropertyChange(() => StatusStr);
            if (RefreshMainFormFunc != null)
            {
                RefreshMainFormFunc();
            }
        }


        public void DisConnect_Click()
        {
            // The result of GoOfflineProcess is ignored; the properties and callback are refreshed
            // the same way as in Connect_Click.
            GoOfflineProcess();
            NotifyOfPropertyChange(() => IsOnline);
            NotifyOfPropertyChange(() => EnableOnline);
            NotifyOfPropertyChange(() => EnableOffline);
            NotifyOfPropertyChange(() => CanEditIP);
            NotifyOfPropertyChange(() => LightColor);
            NotifyOfPropertyChange(() => StatusStr);
            if (RefreshMainFormFunc != null)
            {
                RefreshMainFormFunc();
            }
        }
        #endregion



        public Brush LightColor
        {
            get
            {
                // Green when the shared device reports online, red otherwise.
                if(this.IsOnline)
                    return Brushes.Green;
                else
                    return Brushes.Red;
            }
        }
        

        public string StatusStr
        {
            get
            {
                // Fixed English text, not looked up through LoadMessage like the other strings.
                if (this.IsOnline)
                    return "Online";
                else
                    return "Offline";
            }
        }

        /// <summary>
        /// GoOfflineProcess
        /// </summary>
        /// <returns></returns>
        public bool GoOfflineProcess()
        {

            bool isSuccess = false;
            try
            {
                // Pushes the form values to the device before disconnecting, as GoOnlineProcess
                // does, so the port ID is derived from the same address.
                dev.Comm.IPAddress = this.IPAddress;
                dev.Comm.Port = this.PortID;
                dev.Comm.StationID = this.StationID;
                dev.Comm.ComPortID = dev.Comm.ConvertIPToPortID(this.IPAddress);		
                
                // A failed disconnect shows a dialog and a status error, then throws into the
                // catch block. The catch logs it, and the method returns false without refreshing
                // OnlineMode.
                if (!dev.Comm.DisConnect())
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgConnectAbnormality", "Communication abnormality occurred."), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    GlobalVar.LogAndShowError(GlobalVar.LoadMessage("msgConnectAbnormality", "Communication abnormality occurred."));
                    throw new Exception(dev.Comm.GetDllErrMsg().ToString());
                }
                isSuccess = true;
                dev.OnlineMode = dev.Comm.CheckOnline();
                NotifyOfPropertyChange(() => IsOnline);
                return isSuccess;
            }
            catch (Exception e)
            {

                debugMsg = "::GoOfflineProcess() :" + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;

        }
        public bool CanEditIP
        {
            get
            {
                // The address can be edited only while the device is offline.
                return !this.IsOnline;
            }
        }

        public bool EnableOnline
        {
            get
            {
                // Connect needs the device offline and no address error.
                return (!this.IsOnline) && !this.HasError;
            }
        }

        public bool EnableOffline
        {
            get
            {
                // Disconnect needs the device online and no address error.
                return this.IsOnline && !this.HasError;
            }
        }
    }
}
