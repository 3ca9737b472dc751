/*
 * Shows the alarm state of a device for two value sets, A (RawVal) and B (RawVal_B): one current
 * alarm and five history entries for each, each an AlarmRecordItem row. The constructor builds
 * these fixed-size collections before any read, because ShowCurrentAlarm writes into them by
 * index. ShowCurrentAlarm is the single read path. It is called by the constructor, window
 * activation, reset and clear actions, and a BackgroundWorker loop that runs while IsAutoRefresh
 * is on. alarmLock keeps the worker and the UI thread from reading at once. Each read also picks
 * the selected item, which drives the embedded alarm info view.
 */
using ASDA_Safety;
using ASDA_Safety.ViewModels;
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Action = System.Action;
using BindableCollection = Caliburn.Micro.BindableCollection<ASDA_Safe.ViewModels.AlarmRecordItem>;
using Timer = System.Threading.Timer;
using System.Threading;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Bindable row for one alarm slot; each setter stores its value and raises PropertyChanged
    /// with the property name taken from a lambda.
    /// </summary>
    public class AlarmRecordItem : INotifyPropertyChanged
    {
        #region Properties
        private string _recordIndex;
        private int _alarmCode;
        private string _alarmName;

        /// <summary>
        /// Set only on history rows, as "1" to "5"; current-alarm rows leave it null.
        /// </summary>
        public string RecordIndex
        {
            get
            {
                return this._recordIndex;
            }
            set
            {
                this._recordIndex = value;
                OnPropertyChanged(() => RecordIndex);
            }
        }

        public int AlarmCode
        {
            get
            {
                return this._alarmCode;
            }
            set
            {
                this._alarmCode = value;
                OnPropertyChanged(() => AlarmCode);
                // AlarmName is announced too, so a view showing the name is told when the code
                // changes.
                this.OnPropertyChanged(() => AlarmName);
            }
        }

        /// <summary>
        /// Formats the code as uppercase hex with a dot before the last digit: 291 is "123" in hex
        /// and gives "0x12.3", and a single-digit code such as 5 gives "0x.5". Zero gives an empty
        /// string, so empty slots show no code.
        /// </summary>
        public string AlarmCodeText
        {
            get
            {
                string _aCode = Convert.ToString(this._alarmCode,16).ToUpper();
                if (_aCode != "0")
                {
                    return "0x" + _aCode.Substring(0, _aCode.Length - 1) + "." + _aCode.Substring(_aCode.Length - 1, 1);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string AlarmName
        {
            get
            {
                return this._alarmName;
            }
            set
            {
                this._alarmName = value;
                OnPropertyChanged(() => AlarmName);
            }
        }
        #endregion

        #region Collection
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the member name from the lambda body, so () =&gt; AlarmCode
        /// yields "AlarmCode". If there are no subscribers, or the body is not a member access,
        /// nothing is raised.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyName)
        {
            if (this.PropertyChanged != null)
            {
                MemberExpression memberExpression = propertyName.Body as MemberExpression;
                if (memberExpression != null)
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
            }
        }        
        #endregion
    }

    /// <summary>
    /// Conductor with all items active, so the embedded alarm info view stays live alongside the
    /// grids.
    /// </summary>
    public class AlarmViewModel : Conductor<Object>.Collection.AllActive, IDisposable
    {
        #region Properties
        private string debugMsg = string.Empty;
        private SM_Device dev;
        /// <summary>
        /// Hook mode of the safety module as last read by ShowCurrentAlarm; while it is true,
        /// CanCommand is false.
        /// </summary>
        private bool isHook = false;
        public BindableCollection _alarmRecordMCUA, _alarmRecordMCUB;
        /// <summary>
        /// Starts as an empty item so bindings have an item before the first read.
        /// </summary>
        public AlarmRecordItem _selectedAlarmItem = new AlarmRecordItem();
        /// <summary>
        /// Requested polling state; the RunWorkerCompleted handler reads it to decide whether to
        /// restart a cancelled worker.
        /// </summary>
        private bool enablePolling = false;
        private Visibility _alarmInfoVis;
        /// <summary>
        /// Pause between polling passes. A cancel request is only seen at the start of the next
        /// pass, so stopping can lag by up to this long.
        /// </summary>
        private const int refreshTime = 1000;//ms
        private BackgroundWorker AlarmMonitor;
        /// <summary>
        /// Guards ShowCurrentAlarm; it is taken with TryEnter, so a second caller skips instead of
        /// waiting.
        /// </summary>
        private readonly object alarmLock = new object();
        private AlarmInfoViewModel alarmInfoFrame = new AlarmInfoViewModel();

        public AlarmRecordItem SelectedAlarmItem
        {
            get
            {
                return (this._selectedAlarmItem);
            }
            set
            {
                // value must be non-null, because its AlarmCode is passed to the info view before
                // the change notice. As a result the info view follows every selection, including
                // those made by each read.
                this._selectedAlarmItem = value;
                alarmInfoFrame.SetDisplayAlarmInfo(_selectedAlarmItem.AlarmCode);
                NotifyOfPropertyChange(() => SelectedAlarmItem);
            }
        }

        public BindableCollection AlarmRecordMCUA
        {
            get
            {
                return this._alarmRecordMCUA;
            }
            set
            {
                this._alarmRecordMCUA = value;
                NotifyOfPropertyChange(() => AlarmRecordMCUA);
            }
        }

        public BindableCollection AlarmRecordMCUB
        {
            get
            {
                return this._alarmRecordMCUB;
            }
            set
            {
                this._alarmRecordMCUB = value;
                NotifyOfPropertyChange(() => AlarmRecordMCUB);
            }
        }

        public BindableCollection CurrentAlarmMCUA { get; set; }
        public BindableCollection CurrentAlarmMCUB { get; set; }

        public bool IsDevOnline
        {
            get
            {
                return (dev.OnlineMode);
            }
        }

        public bool CanCommand
        {
            get
            {
                // Commands need the device online and the safety module not in hook mode; isHook
                // is refreshed only by ShowCurrentAlarm.
                return (dev.OnlineMode && (!isHook));
            }
        }
        #region Action command
        public bool IsAutoRefresh
        {
            get
            {
                return (enablePolling);
            }
            // While a cancelled loop is still ending, the worker is busy; RunWorkerCompleted
            // starts it again then.
            set
            {
                this.enablePolling = value;
                // Turning polling on starts the loop only if the worker is idle; turning it off
                // only requests cancellation, which the loop sees at its next check.
                if (enablePolling)
                {
                    if (!this.AlarmMonitor.IsBusy)
                        this.AlarmMonitor.RunWorkerAsync();
                }
                else
                {
                    this.AlarmMonitor.CancelAsync();
                }

            }
        }

        public Visibility AlarmInfoVis
        {
            get
            {
                return (this._alarmInfoVis);
            }
            set
            {
                this._alarmInfoVis = value;
                NotifyOfPropertyChange(() => AlarmInfoVis);
            }
        }
        #endregion

        #endregion

        #region Methods
        #region Constructor and Destructor
        public AlarmViewModel(SM_Device pDev)
        {
            try
            {
                // Activated first, so the info view is live before the first read sets the
                // selection.
                ActivateItem(alarmInfoFrame);
                // The fixed-size collections must exist before ShowCurrentAlarm indexes them. On
                // failure, the message stored in debugMsg is thrown and then logged by the catch
                // below.
                if (!InitialAlarmRecordList())
                    throw new Exception(GetDebugMsg());

                dev = pDev;
                AlarmMonitor = new BackgroundWorker();
                AlarmMonitor.WorkerReportsProgress = false;
                AlarmMonitor.WorkerSupportsCancellation = true;
                AlarmMonitor.DoWork += AlarmMonitor_DoWork;
                // Restarts only after a cancelled run, and only if enablePolling is true again by
                // then.
                AlarmMonitor.RunWorkerCompleted += (s, e) => { if (e.Cancelled && enablePolling) AlarmMonitor.RunWorkerAsync(); };

                // Polling starts off; on the idle worker this only requests cancellation.
                IsAutoRefresh = false;
                AlarmRecordMCUA.Refresh();
                AlarmRecordMCUB.Refresh();
                // The first read fills the rows and the selection. If the device is offline it
                // only updates the online flags.
                ShowCurrentAlarm();
            }
            catch (Exception ex)
            {
                // The error is shown to the user and logged, and the view model is left
                // constructed.
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."), GlobalVar.LoadMessage("menuAlarm", "Alarm") + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization.") , "");
                debugMsg = "::CommViewModel() :" + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }
        #endregion

        #region Close Action Command

        public ICommand ClosingCommand
        {
            get { return new DelegateCommand<CancelEventArgs>(this.ExitHandle); }
        }
        /// <summary>
        /// On window closing, polling is stopped first and then the worker is disposed; e is not
        /// read here.
        /// </summary>
        public void ExitHandle(CancelEventArgs e)
        {
            if (IsAutoRefresh)
            {
                IsAutoRefresh =false;
            }
            Dispose(false);
        }        
        #endregion

        #region Activated Command
        public ICommand ActivatedCommand
        {
            get { return new DelegateCommand<object>(this.ActivatedHandle); }
        }
        /// <summary>
        /// Re-reads alarms each time the window is activated, so the view is current even with
        /// polling off.
        /// </summary>
        public void ActivatedHandle(object o)
        {
            ShowCurrentAlarm();
        }        
        #endregion

        /// <summary>
        /// Prefixes the class name to the last stored message, e.g.
        /// "AlarmViewModel::ShowCurrentAlarm() : ...".
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private int _currentAlarmTabIndex;

        public int CurrentAlarmTabIndex
        {
            get
            {
                return this._currentAlarmTabIndex;
            }
            set
            {
                this._currentAlarmTabIndex = value;
                NotifyOfPropertyChange(() => CurrentAlarmTabIndex);
            }
        }

        private bool disposed = false;
        /// <summary>
        /// Disposes the worker only once; the disposed flag makes later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                AlarmMonitor.Dispose();
                disposed = true;
            }
        }
        #endregion

        #region AlarmMonitor
        /// <summary>
        /// Runs on the worker thread: each pass checks for cancellation first, then reads, then
        /// sleeps refreshTime. Setting e.Cancel makes RunWorkerCompleted see Cancelled and decide
        /// whether to restart.
        /// </summary>
        public void AlarmMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (AlarmMonitor.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                ShowCurrentAlarm();
                System.Threading.Thread.Sleep(refreshTime);
            }
        }
        #endregion

        #region Read Current Alarm
        public void ShowCurrentAlarm()
        {
            // The worker and the UI thread both come here; a caller that finds the other one
            // reading skips, since with polling on the next pass reads again.
            if (!Monitor.TryEnter(alarmLock))
                return;
            try
            {
                // The online and command flags are announced before the read, so the view tracks
                // the device even when the read is skipped below.
                NotifyOfPropertyChange(() => IsDevOnline);
                NotifyOfPropertyChange(() => CanCommand);

                // Going offline stops polling; a running loop then ends at its next check.
                if (!dev.OnlineMode)
                {
                    IsAutoRefresh = false;
                    return;
                }

                // This call also refreshes isHook. On failure a popup is shown and the throw lands
                // in the catch below, which also stops polling, so no further passes run until
                // polling is turned on again.
                if (!dev.IsSafetyModuleHookMode(out isHook))
                {
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgConnectNG", "connect failed"), GlobalVar.LoadMessage("msgReadAlarmFromSafetyNG", "Read alarm information from Safety Function Extension module failed.") + "\n" + ErrorMsgHandle.GetDevErrMessage(dev), "");
                    throw new Exception(dev.ParaWorker.GetDebugMsg());
                }
                // CanCommand is announced again, now with the new isHook value.
                NotifyOfPropertyChange(() => CanCommand);


                // Entry 0 of the alarm group holds the current alarm. AlarmCode is set before
                // AlarmName because the name is looked up from the new code.
                CurrentAlarmMCUA[0].AlarmCode = (int)dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[0].RawVal;
                CurrentAlarmMCUA[0].AlarmName = GetAlarmName(CurrentAlarmMCUA[0].AlarmCode);
                CurrentAlarmMCUB[0].AlarmCode = (int)dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[0].RawVal_B;
                CurrentAlarmMCUB[0].AlarmName = GetAlarmName(CurrentAlarmMCUB[0].AlarmCode);


                // Entries 1 to 5 fill history rows 0 to 4; for example, entry 3 goes to the row
                // with RecordIndex "3".
                for (int i = 0; i < 5; i++)
                {
                    AlarmRecordMCUA[i].AlarmCode = (int)dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[i + 1].RawVal;
                    AlarmRecordMCUA[i].AlarmName = GetAlarmName(AlarmRecordMCUA[i].AlarmCode);
                    AlarmRecordMCUB[i].AlarmCode = (int)dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[i + 1].RawVal_B;
                    AlarmRecordMCUB[i].AlarmName = GetAlarmName(AlarmRecordMCUB[i].AlarmCode);
                }

                // Refresh raises a reset on each collection, so bound grids redraw all rows.
                CurrentAlarmMCUA.Refresh();
                CurrentAlarmMCUB.Refresh();
                AlarmRecordMCUA.Refresh();
                AlarmRecordMCUB.Refresh();

                // Selection follows the visible tab and always takes the A row; any other tab
                // value leaves the selection unchanged.
                if (CurrentAlarmTabIndex == (int)ALARM_TAB.CURRENT_ALARM)
                    SelectedAlarmItem = CurrentAlarmMCUA[0];
                else if (CurrentAlarmTabIndex == (int)ALARM_TAB.ALARM_HISTORY)
                    SelectedAlarmItem = AlarmRecordMCUA[0];

            }
            catch (Exception ex)
            {
                // Any failure in the read, including one from indexing the parameter list, is
                // logged and stops polling.
                debugMsg = "::ShowCurrentAlarm() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
                IsAutoRefresh = false;
            }
            finally
            {
                // Released in finally, so a throw or the early return above never leaves the lock
                // held.
                Monitor.Exit(alarmLock);
            }
        }
        #endregion

        #region Get Alarm Name
        /// <summary>
        /// Finds the code in GlobalDefine.AlarmInfoList, then loads the name under the key "AL" +
        /// four-digit hex + "-Name", passing the table entry's Name as the second argument. For
        /// example, code 291 uses the key "AL0123-Name". Any exception from the lookup or the load
        /// is swallowed and gives an empty string.
        /// </summary>
        private string GetAlarmName(int alarmCode)
        {
            string alarmName = String.Empty;
            try
            {
                AlarmInfo ai = GlobalDefine.AlarmInfoList.Find(x => {
                    return x.alarmCode == alarmCode;
                });

                alarmName = GlobalVar.LoadMessage("AL" + string.Format("{0:X4}", alarmCode).ToUpper() + "-Name", ai.Name);
                return alarmName;
            }
            catch (Exception)
            {

            }
            return string.Empty;

        }
        #endregion

        #region Alarm Reset
        public void AlarmReset()
        {
            // A failed reset is shown and logged; either way the alarms are read again, so the
            // view shows the device's state.
            if (!dev.AlarmReset())
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgErrorResetFailed", "Error reset failed"), ErrorMsgHandle.GetDevErrMessage(dev), "");
                GlobalVar.LogDebug(dev.GetDebugMsg());
            }
            ShowCurrentAlarm();
        }
        #endregion

        #region Fault Records Clear
        public void ClearAlarmHistory()
        {
            // Any answer other than OK, including closing the box, cancels the clear.
            if (MessageBox.Show(GlobalVar.LoadMessage("msgClearAlarmHistoryInfo", "The current alarm history will be cleared.") + "\n"
               + GlobalVar.LoadMessage("msgClearConfirm", "Are you sure to clear?")
        , GlobalVar.LoadMessage("msgClearAlarmHistory", "Alarm history clear "),
                 MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;

            // A failed clear is shown and logged; the re-read below runs in both cases.
            if (!dev.FaultRecordsClear())
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgClearAlarmHistoryNG", "Error occurred when clear alarm history."), ErrorMsgHandle.GetDevErrMessage(dev), "");
                GlobalVar.LogDebug(dev.GetDebugMsg());
            }
            ShowCurrentAlarm();
        }
        #endregion

        #region alarm record check via polling
        /// <summary>
        /// Builds one placeholder row per value set for the current alarm and five numbered rows
        /// per set for history; ShowCurrentAlarm depends on these exact sizes. Returns false with
        /// the reason in debugMsg on any exception.
        /// </summary>
        private bool InitialAlarmRecordList()
        {
            try
            {
                CurrentAlarmMCUA = new BindableCollection();
                CurrentAlarmMCUA.Clear();
                CurrentAlarmMCUB = new BindableCollection();
                CurrentAlarmMCUB.Clear();

                CurrentAlarmMCUA.Add(new AlarmRecordItem
                {
                    AlarmCode = 0,
                    AlarmName = ""
                });
                CurrentAlarmMCUB.Add(new AlarmRecordItem
                {
                    AlarmCode = 0,
                    AlarmName = ""
                });




                // Assigned through the properties so the view is told of the new history
                // collections; the current-alarm collections are auto-properties that raise no
                // notice.
                AlarmRecordMCUA = new BindableCollection();
                AlarmRecordMCUA.Clear();
                AlarmRecordMCUB = new BindableCollection();
                AlarmRecordMCUB.Clear();

                for (int i = 0; i < 5; i++)
                {
                    AlarmRecordMCUA.Add(new AlarmRecordItem
                    {
                        RecordIndex = (i + 1).ToString(),
                        AlarmCode = 0,
                        AlarmName = ""
                    });
                    AlarmRecordMCUB.Add(new AlarmRecordItem
                    {
                        RecordIndex = (i + 1).ToString(),
                        AlarmCode = 0,
                        AlarmName = ""
                    });

                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialAlarmRecordList() : " + ex.Message;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Mouse handler for the current-alarm grids: the grid's Name picks the A or B row. Any
        /// other sender or name changes nothing.
        /// </summary>
        public void ClickCurrentAlarm(object sender, MouseButtonEventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            if ( dg == null)
                return;
            if (dg.Name == "CurrentAlarmMCUA")
            {
                SelectedAlarmItem = CurrentAlarmMCUA[0];
            }
            else if (dg.Name == "CurrentAlarmMCUB")
            {
                SelectedAlarmItem = CurrentAlarmMCUB[0];
            }

        }


    }


}
