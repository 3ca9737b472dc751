/*
 * Presents the drive's digital safe inputs and outputs as bindable rows and polls them in the
 * background while auto refresh is on. The constructor takes the device's DIO worker and builds
 * the input, output and image lists once. It also wires a BackgroundWorker whose loop updates all
 * DSIO info, refreshes the four lists, and stops when the drive goes offline, an update fails or a
 * row reports an error. IsAutoRefresh is the single switch: setting it starts or cancels the loop
 * and shows or hides the status marker. The enablePolling flag is read and written both by the UI
 * thread and by the worker thread.
 */
namespace ASDA_Safe.ViewModels
{
    #region - Using Directives -
    using Caliburn.Micro;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Linq.Expressions;
    using System.IO;
    using System.Threading;
    using System.ComponentModel;
    using ASDA_Safe.Models;
    using Microsoft.Win32;

    #endregion

    public class DIOViewModel : Screen
    {
        #region change log
        /// <summary>
        /// Puts the class name in front of the last stored debug message; each failing method sets
        /// debugMsg before it logs or throws.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }
        #endregion
        /// <summary>
        /// Pause after each polling pass, so the loop runs at most about four passes a second plus
        /// the time each update takes.
        /// </summary>
        const int refreshTime = 250;  //unit : ms

        private string debugMsg = String.Empty;

        #region - Member Variables -  
        private ValvoRix.SM_Device dev;
        private ValvoRix.SM_DSIO_Worker sm_DIO_worker;
        /// <summary>
        /// Runs DSIO_Monitor_DoWork, accepts CancelAsync, and is restarted by its completion
        /// handler while polling stays enabled.
        /// </summary>
        private BackgroundWorker DSIO_Monitor;

        private Visibility vis = Visibility.Hidden;
        /// <summary>
        /// Input rows for the MASTER MCU, titled with an A suffix; _DSI_List_Even holds the same
        /// indices for SLAVER with a B suffix.
        /// </summary>
        public BindableCollection<SM_DSI_Model> _DSI_List_Odd;
        public BindableCollection<SM_DSI_Model> _DSI_List_Even;
        /// <summary>
        /// Output rows are split by index parity: odd DSO numbers go here and even ones go into
        /// _DSO_List_Even.
        /// </summary>
        public BindableCollection<SM_DSO_Model> _DSO_List_Odd;
        public BindableCollection<SM_DSO_Model> _DSO_List_Even;
        public BindableCollection<ImageItem> _ImageList;
        /// <summary>
        /// Backing flag for IsAutoRefresh; the completion handler reads it to decide whether a
        /// cancelled run starts again.
        /// </summary>
        private bool enablePolling;
        #endregion

        #region - Binding Members -
        /// <summary>
        /// Any value other than Visible is stored as Hidden, so Collapsed never reaches the view.
        /// </summary>
        public Visibility ShowStatus
        {
            get { return vis; }
            set
            {
                if (value == Visibility.Visible)
                {
                    vis = Visibility.Visible;   //Set SI status
                }
                else
                {
                    vis = Visibility.Hidden;  //Reset SI status
                }
                this.NotifyOfPropertyChange(() => this.ShowStatus);
            }
        }

        public BindableCollection<SM_DSI_Model> DSIListOdd
        {
            get
            {
                return _DSI_List_Odd;
            }
            set
            {
                this._DSI_List_Odd = value;
                this.NotifyOfPropertyChange(() => this.DSIListOdd);
            }
        }

        public BindableCollection<SM_DSI_Model> DSIListEven
        {
            get
            {
                return _DSI_List_Even;
            }
            set
            {
                this._DSI_List_Even = value;
                this.NotifyOfPropertyChange(() => this.DSIListEven);
            }
        }

        public BindableCollection<SM_DSO_Model> DSOListOdd
        {
            get
            {
                return _DSO_List_Odd;
            }
            set
            {
                this._DSO_List_Odd = value;
                this.NotifyOfPropertyChange(() => this.DSOListOdd);
            }
        }

        public BindableCollection<SM_DSO_Model> DSOListEven
        {
            get
            {
                return _DSO_List_Even;
            }
            set
            {
                this._DSO_List_Even = value;
                this.NotifyOfPropertyChange(() => this.DSOListEven);
            }
        }

        public BindableCollection<ImageItem> DSIOImage
        {
            get { return _ImageList; }
        }

        /// <summary>
        /// Both item lists are fetched from the DIO worker on every read, not cached here.
        /// </summary>
        public List<string> DSI_ItemList { get { return sm_DIO_worker.Get_DSI_ItemList(); } }

        public List<string> DSO_ItemList { get { return sm_DIO_worker.Get_DSO_ItemList(); } }

        /// <summary>
        /// A new list on every read; Released is at index 0 and Activated at index 1.
        /// </summary>
        public List<string> DSI_Status_Items { get { return new List<string>() { "Released", "Activated" }; } }

        public List<string> DSO_Control_Items { get { return new List<string>() { "OFF", "ON" }; } }

        #endregion
        #region - Functions -  
        /// <summary>
        /// DIOViewModel constructor
        /// </summary>
        /// <param name="pDev"></param>
        public DIOViewModel(ValvoRix.SM_Device pDev)
        {
            try
            {
                // The device and its DIO worker are stored first because Initial_DSIO_Items reads
                // the worker's DI and DO counts.
                this.dev = pDev;
                this.sm_DIO_worker = pDev.DIOWorker;

                DSIO_Monitor = new BackgroundWorker();
                DSIO_Monitor.WorkerReportsProgress = false;
                DSIO_Monitor.WorkerSupportsCancellation = true;
                DSIO_Monitor.DoWork +=
                    new DoWorkEventHandler(DSIO_Monitor_DoWork);
                // A cancelled run restarts only if enablePolling is true again when it completes,
                // which covers refresh being turned off and back on while the loop is still
                // ending.
                DSIO_Monitor.RunWorkerCompleted += (s, e) => { if (e.Cancelled && enablePolling) DSIO_Monitor.RunWorkerAsync(); };
                // A failed build leaves its reason in debugMsg, and the throw carries that text
                // into the catch below.
                if (!Initial_DSIO_Items())
                {
                    // The worker exists already, so IsAutoRefresh and the finalizer still work.
                    throw new Exception(GetDebugMsg());
                }
                // Skipped when initialization fails, because the throw jumps past it.
                UpdateUIComponment();
            }
            catch (Exception ex)
            {
                // The error is shown and logged but not rethrown, so the view model still exists
                // with whatever lists were created before the failure.
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."),
                    "DI/DO" + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."),"");
                debugMsg = "::DIOViewModel() :" + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }

        /// <summary>
        /// Re-announces the four lists and the online-dependent EnableRefresh and WordColor so the
        /// view reads them again; the lists must already exist.
        /// </summary>
        public void UpdateUIComponment()
        {
            this.DSIListOdd.Refresh();
            this.DSIListEven.Refresh();
            this.DSOListOdd.Refresh();
            this.DSOListEven.Refresh();
            NotifyOfPropertyChange(() => EnableRefresh);
            NotifyOfPropertyChange(() => WordColor);
        }

        /// <summary>
        /// Disconstructor
        /// </summary>
        ~DIOViewModel()
        {
            // Goes through SwitchAutoRefreshStatus(false), which clears the flag and cancels the
            // worker without any online check.
            IsAutoRefresh = false;
        }
        #endregion
        /// <summary>
        /// being the list of DSI and DSO.
        /// </summary>
        /// <returns></returns>
        private bool Initial_DSIO_Items()
        {
            // Example: with DI_Count 2 and DO_Count 3 the lists become DSI1A, DSI2A / DSI1B, DSI2B
            // / DSO1, DSO3 / DSO2, and the image list gets 2 + 1 + 2 + 1 = 6 entries.
            try
            {
                _ImageList = new BindableCollection<ImageItem>();
                // The path is built from the current working directory, and every image item
                // points to this same picture.
                string file_path = System.IO.Directory.GetCurrentDirectory() + @"\Data\Picture\DSIO_Unit.png";

                //Create DSI and DSO items
                _DSI_List_Odd = new BindableCollection<SM_DSI_Model>();
                _DSI_List_Even = new BindableCollection<SM_DSI_Model>();
                _DSO_List_Odd = new BindableCollection<SM_DSO_Model>();
                _DSO_List_Even = new BindableCollection<SM_DSO_Model>();

                // Counting starts at 1 so indices match the titles; a DI_Count of zero leaves both
                // input lists empty.
                for (UInt16 i = 1; i <= sm_DIO_worker.DI_Count; i++)
                {
                    string stitle = "DSI" + i.ToString() + "A";
                    _DSI_List_Odd.Add(new SM_DSI_Model(stitle, i, ValvoRix.MCU_Type.MASTER, this.sm_DIO_worker));
                    // Only the A side adds an image, so the images grow by one per index rather
                    // than one per row.
                    _ImageList.Add(new ImageItem { ImageFilePath = new Uri (file_path) });

                    string my_title = "DSI" + i.ToString() + "B";
                    _DSI_List_Even.Add(new SM_DSI_Model(my_title, i, ValvoRix.MCU_Type.SLAVER, this.sm_DIO_worker));
                }

                //to make a line break
                _ImageList.Add(new ImageItem { ImageFilePath = new Uri(file_path) });

                for (UInt16 i = 1; i <= sm_DIO_worker.DO_Count; i++)
                {
                    // Odd numbers go to the odd list and add an image; even numbers add none, so
                    // there is one image per odd/even pair.
                    if (i % 2 == 1)
                    {
                        _DSO_List_Odd.Add(new SM_DSO_Model("DSO" + i.ToString(), i, sm_DIO_worker));
                        _ImageList.Add(new ImageItem { ImageFilePath = new Uri(file_path) });
                    }
                    else
                    {
                        _DSO_List_Even.Add(new SM_DSO_Model("DSO" + i.ToString(), i, sm_DIO_worker));
                    }
                }

                //to make a line break
                _ImageList.Add(new ImageItem { ImageFilePath = new Uri(file_path) });
                return true;
            }
            catch (Exception ex)
            {
                // The exception is reported only through the false return and debugMsg; the
                // constructor turns that into its own error.
                this.debugMsg = "::Initial_DSIO_Items() : " + ex.Message;
            }
            return false;
        }
        
        /// <summary>
        /// Monitors DSI and DSO status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DSIO_Monitor_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop runs on the worker thread. It ends when the drive goes offline, on
            // cancellation, on a failed read, or when any row reports an error; each exit but
            // cancellation turns polling off, so polling turned back on meanwhile restarts.
            while (true)
            {
                // Offline is checked before cancellation on every pass; only the offline case
                // turns polling off here, since a cancel means the flag was already cleared.
                if (!dev.OnlineMode || DSIO_Monitor.CancellationPending)
                {
                    // Marking the run cancelled lets the completion handler restart it, but in the
                    // offline case the IsAutoRefresh call below clears enablePolling first.
                    e.Cancel = true;
                    if (!dev.OnlineMode)
                        IsAutoRefresh = false;
                    return;
                }

                // A failed update ends the run without setting e.Cancel, so the completion handler
                // never restarts it.
                if (!sm_DIO_worker.UpdateAllDSIOInfo())
                {
                    IsAutoRefresh = false;
                    return;
                }
                   
                // Refreshing after each update makes bound rows read the values the worker has
                // just written.
                this.DSIListOdd.Refresh();
                this.DSIListEven.Refresh();
                this.DSOListOdd.Refresh();
                this.DSOListEven.Refresh();

                // One faulty row in any of the four lists is enough to stop polling and warn the
                // user.
                if (CheckDSIOListError())
                {
                    IsAutoRefresh = false;
                    MessageBox.Show(GlobalVar.LoadMessage("msgIOMonitorError", "Error occurred during DSI/DSO monitoring.") + "\n" 
                        + GlobalVar.LoadMessage("msgAutoFreshStop", "Auto refresh stopped."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Thread.Sleep(refreshTime);
            }

        }

        /// <summary>
        /// ORs the error flags of every row in all four lists, visiting every row even after one
        /// flag is found. An exception during the scan is logged and reported as no error, which
        /// keeps polling running.
        /// </summary>
        private bool CheckDSIOListError()
        {
            bool hasErr = false;
            try
            {
                for (int i = 0; i < DSIListOdd.Count; i++)
                {
                    hasErr |= DSIListOdd[i].DSI_HasError;
                }
                for (int i = 0; i < DSIListEven.Count; i++)
                {
                    hasErr |= DSIListEven[i].DSI_HasError;
                }
                for (int i = 0; i < DSOListOdd.Count; i++)
                {
                    hasErr |= DSOListOdd[i].DSOHasError;
                }
                for (int i = 0; i < DSOListEven.Count; i++)
                {
                    hasErr |= DSOListEven[i].DSOHasError;
                }
                return hasErr;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckDSIOListError() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        
        /// <summary>
        /// AutoRefresh
        /// </summary>
        public bool IsAutoRefresh
        {
            get { return this.enablePolling; }
            set
            {
                // The value is not compared with the current state; a busy worker is not started
                // again, and one that is ending after a cancel restarts in RunWorkerCompleted.
                SwitchAutoRefreshStatus(value);
                // Raised even when the switch fell back to false because the drive was offline, so
                // a bound toggle returns to off.
                NotifyOfPropertyChange(() => IsAutoRefresh);
            }
        }

        /// <summary>
        /// Turning on requires the drive to be online: it sets the flag, shows the marker and
        /// starts the worker if it is idle. Turning off clears the flag, hides the marker and
        /// requests cancellation.
        /// </summary>
        private void SwitchAutoRefreshStatus(bool enable)
        {
            if (enable)
            {
                if (!dev.OnlineMode)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgOnlineRequest", "Please go online."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    // When the drive is offline, the prompt is shown and only the flag is reset;
                    // ShowStatus is left unchanged.
                    enablePolling = false;
                    return;
                }

                this.enablePolling = true;  //Set to TRUE
                this.ShowStatus = Visibility.Visible;
                if (!this.DSIO_Monitor.IsBusy)
                    this.DSIO_Monitor.RunWorkerAsync();
            }
            else
            {
                this.enablePolling = false;  //Reset to FALSE.
                this.ShowStatus = Visibility.Hidden;
                // CancelAsync only sets CancellationPending; the loop sees it at its next check,
                // up to one refreshTime pause later.
                this.DSIO_Monitor.CancelAsync();
                
            }
        }

        /// <summary>
        /// Read live from the device, so the view sees a change only after UpdateUIComponment
        /// raises its notification.
        /// </summary>
        public bool EnableRefresh
        {
            get { return dev.OnlineMode; }
        }

        /// <summary>
        /// Gray while the drive is offline and black while it is online, following EnableRefresh.
        /// </summary>
        public Brush WordColor
        {
            get
            {
                if (!EnableRefresh)
                { return Brushes.Gray; }
                else
                { return Brushes.Black; }
            }
        }
        /// <summary>
        /// Holds one picture path for the image strip; it raises no change notification, so paths
        /// are set only when items are created.
        /// </summary>
        public class ImageItem
        {
            public Uri ImageFilePath { get; set; }
        }

    }
}
