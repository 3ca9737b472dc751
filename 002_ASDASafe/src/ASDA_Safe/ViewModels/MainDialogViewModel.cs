/*
 * Main window view model that wires the application together and handles its menu commands. The
 * constructor registers global callbacks for messages, the waiting flag and logging, creates the
 * project tree view model, starts the communication DLL and a background worker that polls online
 * devices about once a second. Project commands such as new, open, close and exit all follow one
 * sequence: offer to save through SaveProject_Click, release the old project, clear CurrentProject
 * and the displayer's current device, then call projectDisplayer.UpdateProject. Device commands
 * build a CommViewModel over the displayer's _currentDevice field and end with RefreshProject.
 * RefreshProject calls UpdateCurrentDeviceInfo, which raises change notifications for the enable
 * flags, since they are computed from the current device each time they are read.
 */
#pragma warning disable 1591
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;


namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// ViewModel for MainDialog.xaml
    /// </summary>
    public class MainDialogViewModel : Caliburn.Micro.Conductor<object>.Collection.AllActive
    {
        #region DataMember
        /// <summary>
        /// Backing field for OnlineStatusImg; SetOnOffImg points it at the ON or OFF bitmap.
        /// </summary>
        private Uri _onlineStatusImg;
        /// <summary>
        /// One window manager shows the splash window and every dialog opened by this view model.
        /// </summary>
        private Caliburn.Micro.WindowManager _windowManager;
        /// <summary>
        /// Activated as a child item, and reached from anywhere through GlobalVar, because ShowInfo
        /// is registered as the global display function.
        /// </summary>
        private MessageViewModel MessageWindow;
        /// <summary>
        /// Its Log method becomes the global log function in the constructor, and
        /// ProgramLeaveProcess disposes it as the last cleanup step.
        /// </summary>
        private ValvoRix.LogWorker logManager;
        /// <summary>
        /// Holds the project tree and the current device. The enable properties and most click
        /// handlers dereference it, so they rely on the constructor having reached the step that
        /// creates it.
        /// </summary>
        private ProjectDisplayerViewModel projectDisplayer;
        /// <summary>
        /// Created once and shown again on every OpenAbout_Click, so one instance serves all
        /// openings.
        /// </summary>
        private AboutViewModel aboutWindow;
        private ASDA_Safety.ViewModels.WaitingViewModel watingWindow;
        /// <summary>
        /// Starts collapsed, so the firmware update entry stays hidden until EnableFwUpdate is
        /// switched on.
        /// </summary>
        private Visibility _fwUpdateVis = Visibility.Collapsed;
        #endregion
        #region Propertys
        /// <summary>
        /// Returns the title that the constructor composes into GlobalVar.AppTitle; it raises no
        /// change notification.
        /// </summary>
        public string AppTitle
        {
            get { return GlobalVar.AppTitle; }
        }
        /// <summary>
        /// current project 
        /// </summary>
        private ValvoRix.SM_Project_Worker _currentProject;
        /// <summary>
        /// relate with current project
        /// </summary>
        public Uri OnlineStatusImg
        {
            get { return _onlineStatusImg; }
            // The setter raises a change notification so the bound status image is redrawn.
            set
            {
                _onlineStatusImg = value;
                NotifyOfPropertyChange(() => OnlineStatusImg);
            }
        }
        /// <summary>
        /// Has no backing field of its own: it reads FwUpdateVis, and setting it writes FwUpdateVis
        /// and logs the new state. Only FwUpdateVis raises a notification.
        /// </summary>
        public bool EnableFwUpdate
        {
            get { return FwUpdateVis == Visibility.Visible; }
            set
            {
                if (value)
                {
                    FwUpdateVis = Visibility.Visible;
                    GlobalVar.LogAndShowInfo("Enable Firmware Update");
                }
                else
                {
                    FwUpdateVis = Visibility.Collapsed;
                    GlobalVar.LogAndShowInfo("Disable Firmware Update");
                }
            }
        }
        /// <summary>
        /// Visibility that the view binds to; EnableFwUpdate is a bool view of the same value.
        /// </summary>
        public Visibility FwUpdateVis
        {
            get { return _fwUpdateVis; }
            set
            {
                _fwUpdateVis = value;
                NotifyOfPropertyChange(() => FwUpdateVis);
            }
        }

        /// <summary>
        /// Context text set by a failing method in the form "::Method() : detail". GetDebugMsg
        /// prefixes the class name, so a failed language switch logs
        /// "MainDialogViewModel::SwtichLanguage() : " followed by the exception message.
        /// </summary>
        private string debugMsg = string.Empty;
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg; ;
        }
        /// <summary>
        /// The setter also notifies EnableProjectFunction, because that property is computed from
        /// _currentProject.
        /// </summary>
        public ValvoRix.SM_Project_Worker CurrentProject
        {
            get { return _currentProject; }
            set
            {
                _currentProject = value;
                NotifyOfPropertyChange(() => CurrentProject);
                NotifyOfPropertyChange(() => EnableProjectFunction);
            }
        }
        /// <summary>
        /// Display name of the current device; it becomes empty when no device is selected.
        /// </summary>
        public string CurrentDeviceName
        {
            get { return _currentDeviceName; }
            set
            {
                _currentDeviceName = value;
                NotifyOfPropertyChange(() => CurrentDeviceName);
            }
        }

        /// <summary>
        /// return authority level of logged-in user. If user not logged-in or device disconnected,
        /// it will return 0 (Guest). Notice that you can only get effective information when the
        /// "NonHookMode" is true, which means there are no safety module in servo device.
        /// </summary>
        public int AuthorityLevel
        {
            // Returns the device's level only if the displayer, its device, online mode and
            // NonHookMode all hold. For example, an online device in hook mode returns 0 here,
            // whatever its own authorityLevel is.
            get
            {
                if (projectDisplayer != null &&
                    projectDisplayer.CurrentDevice != null &&
                    projectDisplayer.CurrentDevice.OnlineMode &&
                    NonHookMode)
                {
                    return projectDisplayer.CurrentDevice.authorityLevel;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Called back by the project displayer, by RefreshProject and after login or close. It
        /// sets the name and the status image, then notifies every property derived from the
        /// current device, because none of them stores a value of its own.
        /// </summary>
        public void UpdateCurrentDeviceInfo(ValvoRix.SM_Device pDev)
        {
            // A null device resets the name to empty and the image to OFF.
            if (pDev != null)
            {
                CurrentDeviceName = pDev.GetDeviceName();
                SetOnOffImg(pDev.OnlineMode);
            }
            else
            {
                CurrentDeviceName = string.Empty;
                SetOnOffImg(false);
            }
            // The getters below are recomputed on each read, so these notifications make bindings
            // query them again.
            NotifyOfPropertyChange(() => NonHookMode);
            NotifyOfPropertyChange(() => AuthorityLevel);
            NotifyOfPropertyChange(() => EnableDeviceFunction);
            NotifyOfPropertyChange(() => EnableGoOnline);
            NotifyOfPropertyChange(() => EnableGoOffline);
            NotifyOfPropertyChange(() => AllOperation);
            NotifyOfPropertyChange(() => CanDownload);
        }
        private string _currentDeviceName = "";

        /// <summary>
        /// Registered as the global display function, so every GlobalVar message ends up in the
        /// message window's list.
        /// </summary>
        public void ShowInfo(string message)
        {
            MessageWindow.AddMessage(message);
        }
        #endregion
        #region PublicVariable
        /// <summary>
        /// Runs DeviceStatusMonitor_DoWork on a thread pool thread from construction until
        /// CancelAsync is called.
        /// </summary>
        private BackgroundWorker DeviceStatusMonitor;
        /// <summary>
        /// Writing this field directly skips the change notification that IsWaiting raises.
        /// </summary>
        public bool _isWaiting;
        /// <summary>
        /// Set through WaitingFormDisplay, which the constructor registers as the global
        /// waiting-form function.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            set
            {
                _isWaiting = value;
                NotifyOfPropertyChange(() => IsWaiting);
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The startup steps run in order inside one try block. An exception at any step skips all
        /// of the steps after it, so fields such as projectDisplayer or DeviceStatusMonitor can
        /// stay null.
        /// </summary>
        public MainDialogViewModel()
        {
            _windowManager = new Caliburn.Micro.WindowManager();
            watingWindow = new ASDA_Safety.ViewModels.WaitingViewModel();
            try
            {
                //show splash window
                SplashViewModel splashWindow = new SplashViewModel();
                // The splash window gets this view model as its parent before it is shown.
                splashWindow.Parent = this;
                _windowManager.ShowWindow(splashWindow);
                //set application title
                GlobalVar.AppTitle = "AlteVex -V" + typeof(MainDialogViewModel).Assembly.GetName().Version + (GlobalVar.Is_RD ? " < Engineering version > 20250311" : "");
                //initial internal componment(don't maintain window resource)
                #region initial nternal componment

                MessageWindow = new MessageViewModel();
                // The message window is activated before it becomes the display target, so
                // messages sent through GlobalVar have a live list to land in.
                ActivateItem(MessageWindow);
                GlobalVar.SetDisplayFunction(ShowInfo);
                GlobalVar.SetWatingFormFunction(WaitingFormDisplay);

                // The log worker has to exist before any LogDebug call, including the ones a few
                // lines below for a failed ini load.
                logManager = new ValvoRix.LogWorker();
                GlobalVar.SetLogFunction(logManager.Log);

                // The data folder must be set before LoadSupportDeviceInfo reads from it.
                ValvoRix.GlobalDefine.iniManager.SetDataFolderPath(GlobalVar.DataFolderPath);
                // A failed load only shows a message and logs; construction goes on.
                if (ValvoRix.GlobalDefine.iniManager.LoadSupportDeviceInfo() == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgLoadIniFailed", "Load configuration information failed."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    debugMsg = "::MainDialogViewModel() : " + ValvoRix.GlobalDefine.iniManager.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                }
                #endregion
                // initial SM Project and other Window
                #region initial mainform componment
                aboutWindow = new AboutViewModel();
                // UpdateCurrentDeviceInfo is passed in as the callback for device changes.
                // GoOnlineFunc lets the displayer start this class's connect sequence.
                projectDisplayer = new ProjectDisplayerViewModel(null, UpdateCurrentDeviceInfo);
                projectDisplayer.GoOnlineFunc = GoOnline_Click;
                ActivateItem(projectDisplayer);
                #endregion
                #region initial communication componment

                // A false result from the communication DLL's start call is reported and logged,
                // and startup continues.
                if (ASD_SCOPE.ASD_Scope_Header.ASD_StartDLL() == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgInitialCommFailed", "An exception occurred when ASDA_Safety started."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    debugMsg = "::MainDialogViewModel() :Initial Communication Componments failed. ASD_StartDLL() return false.";
                    GlobalVar.LogDebug(GetDebugMsg()); ;
                }
                #endregion

                // Cancellation is enabled so that ExitHandle, ProgramLeaveProcess and similar
                // paths can stop the loop; progress reporting is not used.
                DeviceStatusMonitor = new BackgroundWorker();
                DeviceStatusMonitor.WorkerReportsProgress = false;
                DeviceStatusMonitor.WorkerSupportsCancellation = true;
                DeviceStatusMonitor.DoWork += DeviceStatusMonitor_DoWork;
                DeviceStatusMonitor.RunWorkerAsync();

                // This only sets GlobalVar.LangSW; LoadedHandle applies it later. The read method
                // stores its error in debugMsg but does not log it, so the log call is made here.
                if (ReadLanguageFormSettingFile() == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                        , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    GlobalVar.LogDebug(GetDebugMsg()); ;
                }
            }
            catch (Exception ex)
            {
                // Any exception during startup produces a generic popup plus a log entry with the
                // exception message. The application is not stopped.
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component.")
                    , $"AlteVex" + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."), "");
                debugMsg = "::MainDialogViewModel() :" + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg()); ;
            }
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// The conductor calls this when the view model is deactivated. It runs the full shutdown
        /// cleanup whatever the close flag says.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            ProgramLeaveProcess();
        }

        #region window event
        /// <summary>
        /// Each read builds a new DelegateCommand around the handler.
        /// </summary>
        public ICommand LoadedCommand
        {
            get { return new DelegateCommand<object>(LoadedHandle); }
        }
        /// <summary>
        /// When the window loads, the stored language is applied first so the new-project dialog
        /// that follows appears in that language.
        /// </summary>
        public void LoadedHandle(object o)
        {
            SwtichLanguage(GlobalVar.LangSW);
            NewProject_Click();
        }
        public ICommand ActivatedCommand
        {
            get { return new DelegateCommand<object>(ActivatedHandle); }
        }
        public void ActivatedHandle(object o)
        {
            // The flag limits the refresh to the switch from inactive to active, so the device
            // views are refreshed once each time the window regains focus.
            if (isActiveFlag == false)
            {
                isActiveFlag = true;
                //device is modify by other tool
                RefreshProject();
            }
        }

        public ICommand DeactivatedCommand
        {
            get { return new DelegateCommand<object>(DeactivatedHandle); }
        }
        /// <summary>
        /// Clearing the flag lets the next activation refresh again.
        /// </summary>
        public void DeactivatedHandle(object o)
        {
            if (isActiveFlag == true)
            {
                isActiveFlag = false;
            }
        }
        private bool isActiveFlag = false;
        public ICommand ExitCommand
        {
            get { return new DelegateCommand<CancelEventArgs>(ExitHandle); }
        }
        /// <summary>
        /// Window closing handler. Choosing Cancel, or a save that does not return ID_OK, sets
        /// e.Cancel and keeps the window open. If releasing or detaching the project fails, the
        /// method returns early without calling Shutdown.
        /// </summary>
        public void ExitHandle(CancelEventArgs e)
        {
            if (CurrentProject != null)
            {
                MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgSaveBeforeClose", "Save project before close?")
                    , GlobalVar.LoadMessage("msgSaveProject", "Save project?"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    if (this.SaveProject_Click() != Result_ID.ID_OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                // CancelAsync only raises a flag. The polling loop notices it at the start of its
                // next pass, which can be up to about one refresh interval later.
                DeviceStatusMonitor.CancelAsync();
                if (CurrentProject.ReleaseProject() == false)
                {
                    debugMsg = "::CloseProject_Click() : " + CurrentProject.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // CurrentProject is cleared before UpdateProject, so the displayer receives null
                // and empties its tree.
                CurrentProject = null;
                if (projectDisplayer.UpdateProject(CurrentProject) == false)
                {
                    debugMsg = "::CloseProject_Click() : " + projectDisplayer.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                projectDisplayer.CurrentDevice = null;
                UpdateCurrentDeviceInfo(null);
            }
            // Two collect-and-wait rounds run before shutdown, so objects freed by finalizers in
            // the first round can be collected in the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Application.Current.Shutdown();
        }

        public ICommand EnableFwUpdateCommand
        {
            get { return new DelegateCommand<CancelEventArgs>(EnableFwUpdateHandle); }
        }
        /// <summary>
        /// Acts only in an engineering build (GlobalVar.Is_RD). It toggles the firmware update
        /// entry and refreshes the project view.
        /// </summary>
        public void EnableFwUpdateHandle(object o)
        {
            if (GlobalVar.Is_RD)
            {
                EnableFwUpdate = !EnableFwUpdate;
                RefreshProject();
            }
        }
        #endregion
        /// <summary>
        /// Stops the poller, frees all communication ports, stops the DLL and disposes the logger.
        /// It returns true when no exception occurs; a false result from the DLL stop call is only
        /// logged.
        /// </summary>
        public bool ProgramLeaveProcess()
        {
            try
            {
                DeviceStatusMonitor.CancelAsync();
                DeviceStatusMonitor.Dispose();

                ASD_SCOPE.ASD_Scope_Header.Free_All_Port();
                if (ASD_SCOPE.ASD_Scope_Header.ASD_StopDLL() == false)
                {
                    GlobalVar.LogDebug(this.GetType().Name + "::ASD_StopDLL() return false.");
                }

                // The logger is disposed last, so a failure of the DLL stop call above can still
                // be written.
                logManager.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                GlobalVar.LogDebug(this.GetType().Name + "::ProgramLeaveProcess() : " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Open alarm information window
        /// </summary>
        public void OpenAlarmInfo_Click()
        {
            AlarmViewModel alarmDlg = new AlarmViewModel(projectDisplayer.CurrentDevice);
            _windowManager.ShowDialog(alarmDlg);
        }
        /// <summary>
        /// Open IP setting window of current device
        /// </summary>
        public void OpenIPsetting_Click()
        {
            // Without a selected device, a prompt is shown and nothing else happens.
            if (projectDisplayer.CurrentDevice == null)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSelectDevRequest", "Please select a device first"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            OpenIPsetting(projectDisplayer.CurrentDevice);
        }
        public void OpenIPsetting(ValvoRix.SM_Device pDev)
        {
            // The device is made current first, because CommViewModel works on the displayer's
            // _currentDevice field. That field is passed by ref, so the constructor can read it
            // and also replace it.
            projectDisplayer.CurrentDevice = pDev;
            CommViewModel CommForm = new CommViewModel(ref this.projectDisplayer._currentDevice, CurrentProject, RefreshProject);
            CommForm.Parent = this;
            _windowManager.ShowDialog(CommForm);
            // The modal dialog has closed by this point, so CommForm can be disposed here.
            CommForm.Dispose();
        }
        /// <summary>
        /// Open login window
        /// </summary>
        public void Login_Click()
        {
            // After the login dialog closes, UpdateCurrentDeviceInfo re-notifies AuthorityLevel,
            // CanDownload and AllOperation, which depend on the new login.
            LogInViewModel loginDlg = new LogInViewModel(ref this.projectDisplayer._currentDevice);
            _windowManager.ShowDialog(loginDlg);
            UpdateCurrentDeviceInfo(projectDisplayer.CurrentDevice);
        }
        /// <summary>
        /// Open password setting window
        /// </summary>
        public void OpenPasswordSetting_Click()
        {
            // Opens the password setting dialog for the current device.
            PasswordSettingViewModel passwordDlg = new PasswordSettingViewModel(projectDisplayer.CurrentDevice);
            _windowManager.ShowDialog(passwordDlg);
        }
        /// <summary>
        /// Connect current device
        /// </summary>
        public void GoOnline_Click()
        {
            // Expects a selected device, since CurrentDevice is dereferenced at once;
            // EnableGoOnline is false when there is none. An already online device is left as it
            // is.
            if (projectDisplayer.CurrentDevice.OnlineMode)
            {
                return;
            }
            CommViewModel CommForm = new CommViewModel(ref this.projectDisplayer._currentDevice, CurrentProject, RefreshProject);
            CommForm.Parent = this;
            bool IPChangeFlag = false;
            // get ip error before open modal window
            if (CommForm.HasError)
            {
                _windowManager.ShowDialog(CommForm);
                RefreshProject();
                CommForm.Dispose();
                return;
            }
            bool isGroupRead;
            //disconnect when go online failed
            if (CommForm.GoOnlineProcess(out IPChangeFlag, out isGroupRead) == false)
            {
                // A failed attempt is followed by a go-offline call to drop any partial
                // connection. The dialog opens only when IPChangeFlag is false.
                CommForm.GoOfflineProcess();
                if (IPChangeFlag == false)
                {
                    _windowManager.ShowDialog(CommForm);
                }
            }
            else
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgConnectOK", "Connect OK."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                // After a successful connect, all parameters are read only when GoOnlineProcess
                // reports that the group read was not already done.
                if (!isGroupRead)
                {
                    CommForm.ReadAllParaProcess();
                }
            }
            // Every path past the HasError check ends by refreshing the views and disposing the
            // dialog.
            RefreshProject();
            CommForm.Dispose();
        }
        /// <summary>
        /// Disconnect current device
        /// </summary>
        public void GoOffline_Click()
        {
            // Does nothing for a device that is already offline.
            if (projectDisplayer.CurrentDevice.OnlineMode == false)
            {
                return;
            }
            CommViewModel CommForm = new CommViewModel(ref this.projectDisplayer._currentDevice, CurrentProject, RefreshProject);
            //disconnect when go off line failed
            if (CommForm.GoOfflineProcess() == false)
            {
                // The dialog gets a parent and is shown only when disconnecting fails.
                CommForm.Parent = this;
                _windowManager.ShowDialog(CommForm);
            }
            RefreshProject();
            CommForm.Dispose();
        }
        /// <summary>
        /// Reads Global/LangSW from Setting.ini in the data folder, with 0 as the default. A
        /// missing file is turned into an exception so that it reaches the same catch and returns
        /// false. A stored number that matches no Culture member is still assigned, and
        /// SwtichLanguage later maps it to EN through its default branch.
        /// </summary>
        private bool ReadLanguageFormSettingFile()
        {
            try
            {
                string path = GlobalVar.DataFolderPath + @"\Setting.ini";
                FileInfo fInfo = new FileInfo(path);
                if (fInfo.Exists == false)
                {
                    throw new Exception(path + " not exist.");
                }
                ValvoRix.IniLoader iniManager = new ValvoRix.IniLoader(path);
                GlobalVar.LangSW = (Culture)iniManager.ReadInteger("Global", "LangSW", 0);
                return true;
            }
            catch (Exception ex)
            {
                // Only records the reason; the constructor is the one that logs it.
                debugMsg = "::ReadLanguageFormSettingFile() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Persists the chosen language. It requires Setting.ini to exist already and never creates
        /// it; a missing file is logged here and reported as false.
        /// </summary>
        private bool WriteLanguageToSettingFile(Culture lang)
        {
            try
            {
                string path = GlobalVar.DataFolderPath + @"\Setting.ini";
                FileInfo fInfo = new FileInfo(path);
                if (fInfo.Exists == false)
                {
                    throw new Exception(path + " not exist.");
                }
                ValvoRix.IniLoader iniManager = new ValvoRix.IniLoader(path);
                iniManager.WriteInteger("Global", "LangSW", (int)lang);
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::WriteLanguageToSettingFile() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        public void FwUpdate_Click()
        {
            try
            {
                // Anything other than OK in this reminder cancels the whole firmware update.
                if (MessageBox.Show(GlobalVar.LoadMessage("msgStartFwUpdateRemind", "Before using firmware update, please switch the target device to offline.")
                      , AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
                {
                    return;
                }
                ASDA_Safety_Update.Password_F p = new ASDA_Safety_Update.Password_F(GlobalVar.LangSW.ToString());
                // The password form is a Windows Forms dialog, so its result is compared with
                // System.Windows.Forms.DialogResult.OK.
                if (System.Windows.Forms.DialogResult.OK == p.ShowDialog())
                {
                    if (projectDisplayer.CurrentDevice != null)
                    {
                        // The current device is disconnected and the views refreshed. The UI
                        // thread then blocks for 500 ms before the update form is created.
                        projectDisplayer.CurrentDevice.Comm.DisConnect();
                        RefreshProject();
                        System.Threading.Thread.Sleep(500);
                    }

                    ASDA_Safety_Update.FwUpdate_F Update_Page = new ASDA_Safety_Update.FwUpdate_F(GlobalVar.Is_RD,GlobalVar.LangSW.ToString());
                    // The update form gets the IP stored under the "IP" configuration key, not the
                    // address of the current device.
                    Update_Page.SetIPAddress(GlobalVar.GetConfigurationValue("IP"));
                    // Show is not modal, so this method returns while the update form is still
                    // open.
                    Update_Page.Show();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to enable firmware update function.", GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                debugMsg = "::FwUpdate_Click() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }

        /// <summary>
        /// Registered as the global waiting-form function; it only sets IsWaiting.
        /// </summary>
        public void WaitingFormDisplay(bool enable)
        {
            IsWaiting = enable;
        }
        
        /// <summary>
        /// Pause between two passes of the device status loop, in milliseconds.
        /// </summary>
        private int deviceStatusRefreshRate = 1000; //unit : ms

        /// <summary>
        /// Loops on the worker thread until cancellation is requested. On each pass it takes a
        /// snapshot of the devices, checks those in online mode and then sleeps. A device that
        /// fails CheckOnline is marked offline, disconnected and reported.
        /// </summary>
        public void DeviceStatusMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Checked once per pass, so a stop request is honoured only here at the top of the
                // loop.
                if (DeviceStatusMonitor.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // The project and its device list are taken once per pass, since the UI thread
                // may close, replace or clear them meanwhile.
                ValvoRix.SM_Project_Worker project = CurrentProject;
                if (project != null)
                {
                    ValvoRix.SM_Device[] devList = project.devList.ToArray();
                    for (int i = 0; i < devList.Length; i++)
                    {
                        // The snapshot can contain null entries; they are skipped.
                        if (devList[i] != null)
                        {
                            if (devList[i].OnlineMode && devList[i].OnlineMode)
                            {
                                // Only devices that believe they are online are checked; offline
                                // ones cost no communication.
                                if (devList[i].Comm.CheckOnline() == false)
                                {
                                    // OnlineMode is cleared before the refresh, so the refreshed
                                    // views show the device as offline and later passes skip it.
                                    devList[i].OnlineMode = false;
                                    devList[i].Comm.DisConnect();
                                    RefreshProject();
                                    // The message box blocks this loop until it is dismissed, so
                                    // no polling takes place while it is open.
                                    MessageBox.Show(devList[i].GetDeviceName() + " : " + GlobalVar.LoadMessage("msgDisconnect", "disconnected."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                }
                            }
                        }
                    }
                }
                // With the 1000 ms rate, a lost connection is noticed about one second after a
                // pass, plus the time the checks take.
                System.Threading.Thread.Sleep(deviceStatusRefreshRate);
            }
        }
        /// <summary>
        /// True exactly when a project is loaded.
        /// </summary>
        public bool EnableProjectFunction
        {
            get
            {
                if (_currentProject == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// True exactly when the displayer has a current device.
        /// </summary>
        public bool EnableDeviceFunction
        {
            get
            {
                if (projectDisplayer.CurrentDevice == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// True only for a selected device that is offline. EnableGoOffline is its counterpart, and
        /// both are false when no device is selected.
        /// </summary>
        public bool EnableGoOnline
        {
            get
            {
                if (projectDisplayer.CurrentDevice != null && projectDisplayer.CurrentDevice.OnlineMode == false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// True only for a selected device that is online; NonHookMode uses it as its first gate.
        /// </summary>
        public bool EnableGoOffline
        {
            get
            {
                if (projectDisplayer.CurrentDevice != null && projectDisplayer.CurrentDevice.OnlineMode == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Reads the device's authorityLevel field directly rather than the AuthorityLevel
        /// property. A level of 2 or more enables download even in hook mode, where AuthorityLevel
        /// returns 0.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                if (projectDisplayer.CurrentDevice != null && projectDisplayer.CurrentDevice.authorityLevel >= 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same rule as CanDownload with a threshold of 3. For example, a level of 2 allows
        /// download but not all operations.
        /// </summary>
        public bool AllOperation
        {
            get
            {
                if (projectDisplayer.CurrentDevice != null && projectDisplayer.CurrentDevice.authorityLevel >= 3)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// False when no device is selected, when the device is offline, or when the hook-mode
        /// query fails. Otherwise it is the inverse of the reported hook mode. Each read queries
        /// the device again.
        /// </summary>
        public bool NonHookMode
        {
            get
            {
                if (EnableGoOffline == false)
                {
                    return false;
                }

                bool isHookMode;
                if (projectDisplayer.CurrentDevice.IsSafetyModuleHookMode(out isHookMode) == false)
                {
                    return false;
                }

                return !isHookMode;
            }
        }
        #endregion
        #region Private
        /// <summary>
        /// Read all para. from device once and
        /// fill them to current project
        /// </summary>
        public void ReadAllParaOnce_Click()
        {
            // Three guards must all pass in order: a project is loaded, a device is selected and
            // that device is online. Each failure shows its own prompt.
            if (_currentProject == null)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgNoPorjectInWordspace", "There is no project in workspace."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            if (projectDisplayer.CurrentDevice == null)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSelectDevRequest", "Please select a device first"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            if (!(projectDisplayer.CurrentDevice.OnlineMode))
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgOnlineRequest", "Please go online."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Confirmation is asked only when the local safety parameters have been changed,
            // because the read overwrites them.
            if (projectDisplayer.CurrentDevice.ParaWorker.IsSafeParaModified())
            {
                if (MessageBox.Show(GlobalVar.LoadMessage("msgConfirmUpload", "Are you sure to upload all parameters?")
                    + "\n" + GlobalVar.LoadMessage("msgParaUpdate", "After uploading, the current workspace parameters will be updated."), GlobalVar.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            // Queued at Background priority, so the wait cursor is set as soon as the dispatcher
            // pumps.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(delegate
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }));
            bool bRetVal = false;
            // ContextIdle ranks below Background, so the queued wait-cursor change runs before
            // ReadAllGroup, which then runs synchronously on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                bRetVal = projectDisplayer.CurrentDevice.ReadAllGroup();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

            // The views are refreshed before the result is checked, so the data that was read is
            // shown whether the read succeeded or not.
            RefreshProject();

            // The arrow cursor is queued the same way and takes effect once the result's message
            // box pumps messages.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(delegate
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                }));
            if (bRetVal == false)
            {
                // On failure, the device's own error text is shown together with the fixed
                // heading, and the device debug message is logged.
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgUploadParaNG", "Upload parameters from device failed."), ErrorMsgHandle.GetDevErrMessage(projectDisplayer.CurrentDevice), "");
                GlobalVar.LogDebug(projectDisplayer.CurrentDevice.GetDebugMsg());
                return;
            }
            MessageBox.Show(GlobalVar.LoadMessage("msgUploadParaOK", "Upload parameters from device successfully"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);

        }
        /// <summary>
        /// Open Safety downloadAll form
        /// </summary>
        public void DownloadAllPara_Click()
        {
            // Without a node for the current device, the user is only asked to select one.
            ASDA_Safe.Models.NodeModel NM = projectDisplayer.GetCurrentDeviceNode();
            if (NM == null)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSelectDevRequest", "Please select a device first"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // When the node carries an error flag, download is refused. If the user agrees, the
            // view jumps to the first child page that has an error and the method returns. If no
            // child is flagged, the loop finds nothing and the download dialog still opens.
            if (NM.HasError == true)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgCheckErrorBeforeDownload", "Please check that the parameter setting errors have been eliminated before downloading."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                if (MessageBox.Show(GlobalVar.LoadMessage("msgJumpToErrorPage", "Jump to that error page?"), GlobalVar.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                for (int i = 0; i < NM.Children.Count; i++)
                {
                    if (NM.Children[i].HasError == true)
                    {
                        projectDisplayer.ChangeCurrentNodeTo(projectDisplayer.CurrentDevice, NM.Children[i].FunctionType);
                        return;
                    }
                }
            }
            DownloadAllViewModel dlg = new DownloadAllViewModel(projectDisplayer.CurrentDevice);
            // The dialog is shown only when it built a non-empty list of parameters to check; the
            // refresh runs in both cases.
            if (dlg.CheckParaList.Count != 0)
            {
                _windowManager.ShowDialog(dlg);
            }
            RefreshProject();
        }

        /// <summary>
        /// Pop up factory reset form
        /// </summary>
        public void FactoryReset_Click()
        {
            // Opens the factory reset dialog for the current device.
            FactoryResetViewModel FR = new FactoryResetViewModel(projectDisplayer.CurrentDevice);
            _windowManager.ShowDialog(FR);

        }

        /// <summary>
        /// Clear current device's safety position
        /// </summary>
        public void SafetyPositionClear_Click()
        {
            // Needs an OK before anything is sent to the device.
            if (MessageBox.Show(GlobalVar.LoadMessage("msgClearConfirm", "Are you sure to clear?"), GlobalVar.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            {
                return;
            }
            if (projectDisplayer.CurrentDevice.SafetyPositionClear() == false)
            {
                // The combination of Password_Exception and exception code 98 on MCU A is reported
                // with the servo-on message. Any other failure shows the device's error text.
                if (projectDisplayer.CurrentDevice.ParaWorker.packageHandler.MCU_A_Error == ValvoRix.SAFETY_DATA_ERROR.Password_Exception &&
                    projectDisplayer.CurrentDevice.ParaWorker.packageHandler.MCU_A_ExceptionCode == 98)
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgSafetyPosClearNG", "Safety position clear failed.")
                        , GlobalVar.LoadMessage("msgServoOnNotAvailable", "This function is not available when Servo On."), "");
                }
                else
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgSafetyPosClearNG", "Safety position clear failed.")
                        , ErrorMsgHandle.GetDevErrMessage(projectDisplayer.CurrentDevice), "");
                }
                GlobalVar.LogDebug(projectDisplayer.CurrentDevice.GetDebugMsg());
                return;
            }
            MessageBox.Show(GlobalVar.LoadMessage("msgSafetyPosClearOK", "Safety position clear complete.")
                , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Builds an absolute file URI under Data\Picture of the process's current working
        /// directory, so the image depends on that directory and not on where the executable lies.
        /// </summary>
        public void SetOnOffImg(bool isOnline)
        {
            //Set other image
            string picPath = Directory.GetCurrentDirectory() + @"\Data\Picture\";
            if (isOnline)
            {
                OnlineStatusImg = new Uri(picPath + "ON.bmp");
            }
            else
            {
                OnlineStatusImg = new Uri(picPath + "OFF.bmp");
            }
        }
        /// <summary>
        /// Close current project(if exist) and create a new project
        /// </summary>
        public void NewProject_Click()
        {
            // When a project is open, it offers to save it. Cancel, or a save that does not return
            // ID_OK, leaves everything unchanged.
            if (CurrentProject != null)
            {
                MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgSaveConfirm", "Save project?"), GlobalVar.AppTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    if (this.SaveProject_Click() != Result_ID.ID_OK)
                    {
                        return;
                    }
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    return;
                }

                // The old project is released and both references are cleared before the displayer
                // is told, so UpdateProject receives null.
                CurrentProject.ReleaseProject();
                projectDisplayer.CurrentDevice = null;
                CurrentProject = null;
                if (projectDisplayer.UpdateProject(CurrentProject) == false)
                {
                    debugMsg = "::NewProject_Click() : " + projectDisplayer.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project.") + "\n", GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            // The new project object is filled in by the dialog, which is opened with true here
            // and with false in SaveProject_Click. On any result other than ID_OK the object is
            // dropped and the workspace stays empty.
            ValvoRix.SM_Project_Worker newProject = new ValvoRix.SM_Project_Worker();
            NewProjectViewModel newProjectDlg = new NewProjectViewModel(newProject, true);
            _windowManager.ShowDialog(newProjectDlg);

            if (newProjectDlg.SelectedResult != Result_ID.ID_OK)
            {
                return;
            }

            // when new project success
            CurrentProject = newProject;
            if (projectDisplayer.UpdateProject(CurrentProject) == false)
            {
                debugMsg = "::NewProject_Click() : " + projectDisplayer.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgUpdateProjectInfoNG", "Error occurred during update project information.") + "\n", GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            //show add device form
            projectDisplayer.AddDevice_Click();
        }
        /// <summary>
        /// Redraws the displayer and then re-reads the current device's state. Dialogs, the polling
        /// worker and most handlers call it after a device's state changes.
        /// </summary>
        public void RefreshProject()
        {
            this.projectDisplayer.Refresh_UI_Componment_Click();
            UpdateCurrentDeviceInfo(projectDisplayer.CurrentDevice);
        }
        /// <summary>
        /// Same as RefreshProject, but it reloads the displayer's language texts instead of its
        /// components.
        /// </summary>
        public void RefreshLanguage()
        {
            this.projectDisplayer.Refresh_UI_Language_Click();
            UpdateCurrentDeviceInfo(projectDisplayer.CurrentDevice);
        }
        /// <summary>
        /// Open project from file
        /// </summary>
        public void OpenProject_Click()
        {
            // Only .sprj files are offered. Cancelling the file dialog ends the method.
            Microsoft.Win32.OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".sprj"; // Required file extension 
            openFileDialog.Filter = "Project file (.sprj)|*.sprj"; // Optional file extensions

            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            // checked whether project need password
            ValvoRix.SM_ProjectFile_Worker projectFileManager = new ValvoRix.SM_ProjectFile_Worker();
            string projectPassword = string.Empty;
            // The file is tried first with an empty password. Only when that fails is the user
            // asked, and the entered password gets a single retry.
            if (projectFileManager.CheckProjectPassword(openFileDialog.FileName, projectPassword) == false)
            {
                PasswordConfirmViewModel pDlg = new PasswordConfirmViewModel();
                _windowManager.ShowDialog(pDlg);
                if (pDlg.SelectedResult != Result_ID.ID_OK)
                {
                    return;
                }
                projectPassword = pDlg.Password;
                if (projectFileManager.CheckProjectPassword(openFileDialog.FileName, projectPassword) == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgPasswordError", "Password error"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            ValvoRix.SM_Project_Worker newProject;
            // The file is imported before the current project is touched. A failed import
            // therefore leaves the open project in place.
            if (projectFileManager.ImportProjectFile(openFileDialog.FileName, out newProject, projectPassword) == false)
            {
                debugMsg = "::OpenProject_Click() : " + projectFileManager.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(" \"" + openFileDialog.FileName + "\" " + GlobalVar.LoadMessage("msgOpenFileFailed", "Open file failed."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (CurrentProject != null)
            {
                // The save prompt comes after a successful import. Cancelling it, or a failed
                // save, discards the imported project and keeps the current one.
                MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgSaveBeforeOpen", "Save project before open?"), GlobalVar.LoadMessage("msgSaveProject", "Save project"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    if (this.SaveProject_Click() != Result_ID.ID_OK)
                    {
                        return;
                    }
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    return;
                }
                // The old project is released and the current device cleared before the new
                // project is assigned.
                CurrentProject.ReleaseProject();
                projectDisplayer.CurrentDevice = null;
            }
            CurrentProject = newProject;
            if (projectDisplayer.UpdateProject(CurrentProject) == false)
            {
                debugMsg = "::OpenProject_Click() : " + projectDisplayer.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project.") , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The views are refreshed before the success message is shown.
            RefreshProject();
            MessageBox.Show(" \"" + openFileDialog.FileName + "\" " + GlobalVar.LoadMessage("msgOpenFileComplete", "Open file completed."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Save the current project to a file
        /// </summary>
        public Result_ID SaveProject_Click()
        {
            // Returns ID_OK only after a successful export. Every other path, including the
            // absence of a project, returns ID_CANCEL, and the close, open, new and exit flows
            // treat that as an abort.
            if (CurrentProject == null)
            {
                return Result_ID.ID_CANCEL;
            }
            // The project dialog is shown with false here, against true in NewProject_Click, and
            // it must be confirmed before the file dialog appears.
            NewProjectViewModel newProjectDlg = new NewProjectViewModel(CurrentProject, false);
            _windowManager.ShowDialog(newProjectDlg);

            if (newProjectDlg.SelectedResult != Result_ID.ID_OK)
            {
                return Result_ID.ID_CANCEL;
            }
            //check the save file

            Microsoft.Win32.SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".sprj"; // Required file extension 
            saveFileDialog.Filter = "Project file (.sprj)|*.sprj"; // Optional file extensions
            if (saveFileDialog.ShowDialog() != true)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSaveProjectCancel", "Save project canceled"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return Result_ID.ID_CANCEL;
            }

            FileInfo info = new FileInfo(saveFileDialog.FileName);
            // The extension check ignores case, so "plant.SPRJ" passes while "plant.txt" is
            // rejected.
            if (info.Extension.ToLower() != ".sprj")
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgFileFormatError", "Unsupported file format."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return Result_ID.ID_CANCEL;
            }
            if (saveFileDialog.CheckPathExists == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgPathNotExist", "Path does not exist."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return Result_ID.ID_CANCEL;
            }
            //Export project to file
            ValvoRix.SM_ProjectFile_Worker projectFileManager = new ValvoRix.SM_ProjectFile_Worker();
            if (projectFileManager.ExportProjectFile(saveFileDialog.FileName, CurrentProject, "V" + typeof(MainDialogViewModel).Assembly.GetName().Version) == false)
            {
                debugMsg = "::SaveProject_Click() : " + projectFileManager.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgExportFailed", "Export failed"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return Result_ID.ID_CANCEL;
            }
            MessageBox.Show(" \"" + saveFileDialog.FileName + "\" " + GlobalVar.LoadMessage("msgSaveFileComplete", "completed"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            return Result_ID.ID_OK;
        }
        /// <summary>
        /// Opent a project (from file) and compare it with current project
        /// </summary>
        public void ProjectCompare_Click()
        {
            // Loads a second project with the same file-dialog and password steps as
            // OpenProject_Click, without touching the workspace. It expects CurrentProject to be
            // set, since the comparison is called on it.
            Microsoft.Win32.OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".sprj"; // Required file extension 
            openFileDialog.Filter = "Project file (.sprj)|*.sprj"; // Optional file extensions
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            // checked whether project need password
            ValvoRix.SM_ProjectFile_Worker projectFileManager = new ValvoRix.SM_ProjectFile_Worker();
            string projectPassword = string.Empty;
            if (projectFileManager.CheckProjectPassword(openFileDialog.FileName, projectPassword) == false)
            {
                PasswordConfirmViewModel pDlg = new PasswordConfirmViewModel();
                _windowManager.ShowDialog(pDlg);
                if (pDlg.SelectedResult != Result_ID.ID_OK)
                {
                    return;
                }
                projectPassword = pDlg.Password;
                if (projectFileManager.CheckProjectPassword(openFileDialog.FileName, projectPassword) == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgPasswordError", "Password error"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            ValvoRix.SM_Project_Worker projectWorker;
            if (projectFileManager.ImportProjectFile(openFileDialog.FileName, out projectWorker, projectPassword) == false)
            {
                debugMsg = "::ProjectCompare_Click() : " + projectFileManager.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(" \"" + openFileDialog.FileName + "\" " + GlobalVar.LoadMessage("msgOpenFileFailed", "Open file failed."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            List<string> errorList = new List<string>();

            // CompareProjectWorkerWith fills errorList through the ref argument. A false result
            // means the comparison itself failed, not that the two projects differ.
            if (CurrentProject.CompareProjectWorkerWith(projectWorker, ref errorList) == false)
            {
                debugMsg = "::ProjectCompare_Click() : " + CurrentProject.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgCompareError", "Error occurred when comparing process."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // The result dialog labels the left side as the current workspace and the right side
            // with the chosen file name, and lists the collected differences.
            CompareResultViewModel resultDlg = new CompareResultViewModel(GlobalVar.LoadMessage("msgCurrentWorkspace", "Current Workspaces"), openFileDialog.FileName, errorList);
            _windowManager.ShowDialog(resultDlg);
        }

        /// <summary>
        /// Close current project(if exist). Save project before close if not saved.
        /// </summary>
        public void CloseProject_Click()
        {

            // Does nothing when no project is open.
            if (CurrentProject == null)
            {
                return;
            }
            MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgSaveBeforeClose", "Save project before close?"), GlobalVar.LoadMessage("msgSaveProject", "Save project"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (res == MessageBoxResult.Yes)
            {
                if (this.SaveProject_Click() != Result_ID.ID_OK)
                {
                    return;
                }
            }
            else if (res == MessageBoxResult.Cancel)
            {
                return;
            }
            //save success if user need save
            if (CurrentProject.ReleaseProject() == false)
            {
                debugMsg = "::CloseProject_Click() : " + CurrentProject.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project.") , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            CurrentProject = null;
            if (projectDisplayer.UpdateProject(CurrentProject) == false)
            {
                debugMsg = "::CloseProject_Click() : " + projectDisplayer.GetDebugMsg();
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project.") , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // The current device is cleared and the enable flags are re-notified, then two
            // collection rounds free the released project.
            projectDisplayer.CurrentDevice = null;
            UpdateCurrentDeviceInfo(null);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Leave program
        /// </summary>
        public void ProgramLeave_Click()
        {
            // Follows the same save, release and detach sequence as ExitHandle, but a cancel or
            // failure simply returns, as there is no closing event to cancel.
            if (CurrentProject != null)
            {
                MessageBoxResult res = MessageBox.Show(GlobalVar.LoadMessage("msgSaveBeforeClose", "Save project before close?"), GlobalVar.LoadMessage("msgSaveProject", "Save project"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    if (this.SaveProject_Click() != Result_ID.ID_OK)
                    {
                        //save fail
                        return;
                    }
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    return;
                }
                //save success if user need save
                if (CurrentProject.ReleaseProject() == false)
                {
                    debugMsg = "::CloseProject_Click() : " + CurrentProject.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                CurrentProject = null;
                if (projectDisplayer.UpdateProject(CurrentProject) == false)
                {
                    debugMsg = "::CloseProject_Click() : " + projectDisplayer.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    MessageBox.Show(GlobalVar.LoadMessage("msgCloseProjectNG", "Error occurred when close project."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                projectDisplayer.CurrentDevice = null;
                UpdateCurrentDeviceInfo(null);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Shutdown is reached only when no project was open or it was released and detached
            // without error.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Open function manual PDF
        /// </summary>
        public void OpenManual_Click()
        {
            try
            {
                // The manual folder is Data\Document under the current working directory; if the
                // folder is missing, a prompt is shown and the method returns.
                string path = Directory.GetCurrentDirectory() + @"\Data\Document\";
                if (Directory.Exists(path) == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileNotExist", "File not exist"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                string targetFile = string.Empty;
                // Every language branch selects the same file-name fragment, so the manual opened
                // does not depend on the language.
                if (GlobalVar.LangSW == Culture.JA)
                {
                    targetFile = "PELRELIN-ASD_AlteVex_UM_EN";
                }
                else if (GlobalVar.LangSW == Culture.CHS)
                {
                    targetFile = "PELRELIN-ASD_AlteVex_UM_EN";
                }
                else if (GlobalVar.LangSW == Culture.CHT)
                {
                    targetFile = "PELRELIN-ASD_AlteVex_UM_EN";
                }
                else
                {
                    targetFile = "PELRELIN-ASD_AlteVex_UM_EN";
                }
                string[] PDFFile = Directory.GetFiles(path);
                // The last file whose path contains the fragment wins. If none matches, path still
                // names the folder, FileInfo.Exists is false for it, and "File not exist" is
                // shown.
                for (int i = 0; i < PDFFile.Length; i++)
                {
                    if (PDFFile[i].Contains(targetFile))
                        path = PDFFile[i];
                }
                FileInfo info = new FileInfo(path);
                if (info.Exists == false)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgFileNotExist", "File not exist"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // With shell execute and the Open verb, the file opens in the application
                // registered for its type.
                System.Diagnostics.Process Proc = new System.Diagnostics.Process();
                Proc.StartInfo.FileName = path;
                Proc.StartInfo.UseShellExecute = true;
                Proc.StartInfo.Verb = "Open";
                Proc.Start();
            }
            catch (Exception ex)
            {
                debugMsg = "::OpenManual_Click() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
                MessageBox.Show(GlobalVar.LoadMessage("msgOpenManualError", "Open manual failed."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        public void UnitCalculator_Click()
        {
            // Requires a current device node whose attached view model is a
            // FunctionContainerViewModel; a null node or another type throws here.
            FunctionContainerViewModel device = (FunctionContainerViewModel)projectDisplayer.GetCurrentDeviceNode().AttachedViewModel;
            device.EnableUnitSetting(true);
        }
        /// <summary>
        /// Open about window 
        /// </summary>
        public void OpenAbout_Click()
        {
            // Shows the one about dialog created at startup.
            _windowManager.ShowDialog(aboutWindow);
        }
        /// <summary>
        /// Even when switching fails, the views are still refreshed and EN is still written to the
        /// setting file; each failure gets its own message.
        /// </summary>
        public void English_Click()
        {
            if (SwtichLanguage(Culture.EN) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            RefreshLanguage();
            if (WriteLanguageToSettingFile(Culture.EN) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Same three steps as English_Click, with CHT.
        /// </summary>
        public void ChineseTraditional_Click()
        {
            if (SwtichLanguage(Culture.CHT) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            RefreshLanguage();
            if (WriteLanguageToSettingFile(Culture.CHT) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Same three steps as English_Click, with CHS.
        /// </summary>
        public void ChineseSimplified_Click()
        {
            if (SwtichLanguage(Culture.CHS) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            RefreshLanguage();
            if (WriteLanguageToSettingFile(Culture.CHS) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Same three steps as English_Click, with JA.
        /// </summary>
        public void Japanese_Click()
        {
            if (SwtichLanguage(Culture.JA) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            RefreshLanguage();
            if (WriteLanguageToSettingFile(Culture.JA) == false)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgSwitchLanguageError", "Error occurred when switching language.")
                    , GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Replaces all merged application dictionaries with one string dictionary and records the
        /// language in GlobalVar.LangSW. Any value not listed falls through to English. Since the
        /// clear comes before the Source assignment, a failing load leaves no merged dictionary and
        /// returns false.
        /// </summary>
        public bool SwtichLanguage(Culture type)
        {
            try
            {
                ResourceDictionary newDic = new ResourceDictionary();
                Application.Current.Resources.MergedDictionaries.Clear();
                switch (type)
                {
                    case Culture.JA:
                        newDic.Source = new Uri(@"..\Views\Language\StringDictionary.ja.xaml", UriKind.Relative);
                        GlobalVar.LangSW = Culture.JA;
                        break;
                    case Culture.CHT:
                        newDic.Source = new Uri(@"..\Views\Language\StringDictionary.cht.xaml", UriKind.Relative);
                        GlobalVar.LangSW = Culture.CHT;
                        break;
                    case Culture.CHS:
                        newDic.Source = new Uri(@"..\Views\Language\StringDictionary.chs.xaml", UriKind.Relative);
                        GlobalVar.LangSW = Culture.CHS;
                        break;
                    case Culture.EN:
                    default:
                        newDic.Source = new Uri(@"..\Views\Language\StringDictionary.en.xaml", UriKind.Relative);
                        GlobalVar.LangSW = Culture.EN;
                        break;
                }
                // Adding the dictionary makes dynamic resource references pick up the new strings.
                Application.Current.Resources.MergedDictionaries.Add(newDic);

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SwtichLanguage() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        public void Report_Click()
        {
            // A report needs data read from the device. If no read has happened yet, the user must
            // accept a full read first, and Cancel ends the method.
            if (this.projectDisplayer._currentDevice.ParaWorker.IsEverUploadPara == false)
            {
                if (MessageBox.Show(GlobalVar.LoadMessage("msgReportRequire", "Report function requires upload information from device.")
                    + "\n" + GlobalVar.LoadMessage("msgUploadParaConfirm", "Update all parameters from device?"), GlobalVar.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                {
                    return;
                }
                //update all parameter from device, and then do read all group
                bool bRetVal = false;
                // Same cursor sequence as ReadAllParaOnce_Click: the wait cursor is queued at
                // Background, the read runs at ContextIdle, then the arrow cursor is queued.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(delegate
                    {
                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    }));

                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    bRetVal = this.projectDisplayer._currentDevice.ReadAllGroup();
                }),
                 System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                      new Action(delegate
                      {
                          System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                      }));
                // A failed read aborts with the device error text and skips the report.
                if (bRetVal == false)
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgUploadParaNG", "Upload parameters from device failed.")
                                + "\n" + GlobalVar.LoadMessage("msgProcessAborted","Process aborted."), ErrorMsgHandle.GetDevErrMessage(this.projectDisplayer._currentDevice), "");
                                GlobalVar.LogDebug(this.projectDisplayer._currentDevice.GetDebugMsg());
                                return;
                }
            }
            //if ok,show report window
            ASDA_Safety.ViewModels.ReportViewModel ReportPage = new ASDA_Safety.ViewModels.ReportViewModel(ref this.projectDisplayer._currentDevice);
            ReportPage.Parent = this;
            _windowManager.ShowDialog(ReportPage);
        }
        /// <summary>
        /// Open communication window
        /// </summary>
        public void Connect_Click()
        {
            // Toggles the connection of the current device: an offline device goes through the
            // same connect sequence as GoOnline_Click, and an online one is disconnected. Here the
            // dialog gets its parent before either branch runs.
            CommViewModel CommForm = new CommViewModel(ref this.projectDisplayer._currentDevice, CurrentProject, RefreshProject);
            CommForm.Parent = this;
            bool IPChangeFlag = false;
            // get ip error before open modal window
            if (CommForm.HasError)
            {
                _windowManager.ShowDialog(CommForm);
                RefreshProject();
                CommForm.Dispose();
                return;
            }
            if (projectDisplayer.CurrentDevice.OnlineMode == false)
            {
                bool isGroupRead;
                //disconnect when go online failed
                if (CommForm.GoOnlineProcess(out IPChangeFlag,out isGroupRead) == false)
                {
                    CommForm.GoOfflineProcess();
                    // After a failed connect, the dialog appears only when no IP change was made.
                    if (IPChangeFlag == false)//communication error(disconnection or without modify IP) 
                    {
                        _windowManager.ShowDialog(CommForm);
                    }
                }
                else
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgConnectOK", "Connect OK."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    if (!isGroupRead)
                    {
                        CommForm.ReadAllParaProcess();
                    }
                }
            }
            else
            {
                //disconnect when go off line failed
                if (CommForm.GoOfflineProcess() == false)
                {
                    _windowManager.ShowDialog(CommForm);
                }
            }
            // Both branches end with a refresh and the disposal of the dialog.
            RefreshProject();
            CommForm.Dispose();
        }
        #endregion
    }
}
#pragma warning restore 1591
