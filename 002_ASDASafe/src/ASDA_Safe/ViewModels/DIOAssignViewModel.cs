/*
 * Manages one row of a safety I/O assignment screen, which pairs one DSI function code with one
 * DSO function code. Each code is bound to a combo box that lists the device's channels as read
 * from the worker's CONFIG parameter source. A user selection goes through ChangeDSI or ChangeDSO,
 * which check what the target channel already holds and ask before replacing it. They then clear
 * the code's old channels and write the new ones through the shared worker. The update methods
 * rename items, recover the assigned position by scanning the worker, and refresh the MCU A/B
 * mismatch flags that drive error state, colours and tooltips. SAFE_HOME and DSIGBSE are cleared
 * as a group, and when AutoSetHomeSeosor is on, assigning DSIGBSE also writes SAFE_HOME to DSI4
 * and DSO6.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    public class DIOAssignViewModel : Screen
    {
        /// <summary>
        /// Raised from the DIHasError and DOHasError setters on every assignment, even when the
        /// value does not change. Each call site checks the field for null, so leaving it unset is
        /// allowed.
        /// </summary>
        public delegate void ErrorEvent();
        public ErrorEvent ErrorEventFunc;
        /// <summary>
        /// Called after the assignment index changes, whether from a user selection or from a
        /// rescan that finds a different position. It is also called after a cancelled selection.
        /// </summary>
        public delegate void RefreshAllFuncStatusEvent();
        public RefreshAllFuncStatusEvent RefreshAllFuncStatusEventFunc;
        public delegate void SelectionDSIEvent();
        public SelectionDSIEvent SelectionDSIEventFunc;

        /// <summary>
        /// debugMsg holds only the most recent failure text, because each catch block overwrites
        /// it. The text is prefixed with the runtime type name.
        /// </summary>
        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        public Visibility ItemVisibilty
        {
            set
            {
                itemVis = value;
                NotifyOfPropertyChange(() => ItemVisibilty);
            }
            get
            {
                return itemVis;
            }
        }
        /// <summary>
        /// Visible only when the row is usable, meaning DSI is enabled or the DSO combo is
        /// selectable, and a modification is pending. EnableDSOselect is true for any DSO code
        /// other than SAFE_HOME and INTERLOCK, so such rows can show the marker even while
        /// disabled.
        /// </summary>
        public Visibility ModifiedVis
        {
            get
            {
                if (IsDSI_Enable || EnableDSOselect)
                {
                    if (Is_Modified)
                        return Visibility.Visible;
                }
                return Visibility.Hidden;
            }

        }
        /// <summary>
        /// The getter combines the local flag with the worker's own modified state. Once the worker
        /// stops reporting a pending change, the marker hides even though isModified may still be
        /// true. The setter also notifies ModifiedVis because that property is derived from this
        /// one.
        /// </summary>
        public bool Is_Modified
        {
            set
            {
                isModified = value;
                NotifyOfPropertyChange(() => ModifiedVis);
                NotifyOfPropertyChange(() => Is_Modified);
            }
            get
            {
                return isModified && pDSIO_worker.Is_DSIO_Modified;
            }
        }
        /// <summary>
        /// Interlock entries name two outputs each, for example "DSO1 (x) &amp; DSO2 (y)", so those
        /// rows get the wider box.
        /// </summary>
        public int DSOComboBoxWidth //同時設定 DSO 10比較長
        {
            get
            {
                if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                    return 182;
                else
                    return 60;
            }
        }

        /// <summary>
        /// Setting this to true reads the A and B values of the channel at the current
        /// DIAssignment_idx and writes both into the tooltip. Setting it to false leaves the
        /// previous tooltip text in place.
        /// </summary>
        private bool IsDSI_MCUAB_Differ
        {
            set
            {
                _isDSI_MCUAB_Differ = value;
                if (_isDSI_MCUAB_Differ)
                {
                    ValvoRix.DSI_CODE iDSI_A, iDSI_B;
                    pDSIO_worker.Get_DSI_AB((ushort)this.DIAssignment_idx, out iDSI_A, out iDSI_B, ValvoRix.PAR_SURCE_TYPE.CONFIG);
                    this.DSI_ToolTipStr = GlobalVar.LoadMessage("msgMCUDifferent", "Parameter value out of sync detected:") + "\nMCU A = " + iDSI_A.ToString() + "\nMCU B = " + iDSI_B.ToString() + "\n\n" + GlobalVar.LoadMessage("msgDownloadAgain", "Please reassign the value and download parameter again.");
                }
                NotifyOfPropertyChange(() => IsDSI_MCUAB_Differ);
            }
            get
            {
                return _isDSI_MCUAB_Differ;
            }
        }
        /// <summary>
        /// For rows that are not interlock, DOAssignment_idx is used directly as the output number.
        /// </summary>
        private bool IsDSO_MCUAB_Differ
        {
            set
            {
                _isDSO_MCUAB_Differ = value;
                if (_isDSO_MCUAB_Differ)
                {
                    ValvoRix.DSO_CODE iDSO_A, iDSO_B;
                    pDSIO_worker.Get_DSO_AB((ushort)(DSO_Code == ValvoRix.DSO_CODE.INTERLOCK ? this.DOAssignment_idx * 2 - 1 : this.DOAssignment_idx), out iDSO_A, out iDSO_B, ValvoRix.PAR_SURCE_TYPE.CONFIG);
                    // For interlock rows the item index k stands for channels 2k-1 and 2k, so the
                    // pair's first output is read.
                    this.DSO_ToolTipStr = GlobalVar.LoadMessage("msgMCUDifferent", "Parameter value out of sync detected:") + "\nMCU A = " + iDSO_A.ToString() + "\nMCU B = " + iDSO_B.ToString() + "\n\n" + GlobalVar.LoadMessage("msgDownloadAgain", "Please reassign the value and download parameter again. ");
                }
                NotifyOfPropertyChange(() => IsDSO_MCUAB_Differ);
            }
            get
            {
                return _isDSO_MCUAB_Differ;
            }
        }
        /// <summary>
        /// Position 0 is the blank entry with ID 0. Positions 1 to DI_Count hold the inputs, and
        /// each item's ID equals its position.
        /// </summary>
        public BindableCollection<ComboBoxItem> DSIComboBoxItems
        {
            get;
            set;
        }
        /// <summary>
        /// For interlock rows, position k holds the output pair whose ID is 2k-1. For example,
        /// DO_Count 6 gives IDs 1, 3 and 5 at positions 1, 2 and 3. Other rows use ID equal to
        /// position.
        /// </summary>
        public BindableCollection<ComboBoxItem> DSOComboBoxItems
        {
            get;
            set;
        }

        /// <summary>
        /// Taken from the device in the constructor. Every read in this class uses the CONFIG
        /// source, and every change goes through the worker's Set_ and ClearSelected methods.
        /// </summary>
        private ValvoRix.SM_DSIO_Worker pDSIO_worker;


        private string debugMsg = string.Empty;
        private Visibility itemVis;
        private bool isModified = false;
        /// <summary>
        /// Both codes are fixed at construction. NON means the row has no output side, and
        /// _supportDSO is derived from that.
        /// </summary>
        private ValvoRix.DSO_CODE DSO_Code;
        private ValvoRix.DSI_CODE DSI_Code;
        private bool _isDSI_MCUAB_Differ = false;
        private bool _isDSO_MCUAB_Differ = false;
        private bool _isDSI_Enable = false;
        private bool _isDSO_Enable = false;
        /// <summary>
        /// Cleared in the constructor when the matching code is NON. It gates scanning, index
        /// recovery and clearing for that side.
        /// </summary>
        private bool _supportDSI = true;
        private bool _supportDSO = true;
        private bool _DIhasError = false;
        private bool _DOhasError = false;
        private bool _autoSetHomeSeosor = true;
        private string _DSI_toolTip = string.Empty;
        private string _DSO_toolTip = string.Empty;

        /// <summary>
        /// Holds a combo-box position, not a channel number. For interlock rows the position is the
        /// pair number.
        /// </summary>
        private int _DOAssignment_idx = 0;
        private int _DIAssignment_idx = 0;

        /// <summary>
        /// The order matters here. Support flags are set first, then the lists are built, then the
        /// settings are applied. Both enable fields start false, so the two Update calls only reset
        /// the indexes to 0. The delegate fields are still null at this point, so the error setters
        /// raise nothing.
        /// </summary>
        public DIOAssignViewModel(ValvoRix.SM_Device pDev, ValvoRix.DSI_CODE setDSI_Code, ValvoRix.DSO_CODE setDSO_Code)
        {
            pDSIO_worker = pDev.DIOWorker;

            DSO_Code = setDSO_Code;
            DSI_Code = setDSI_Code;

            if (setDSI_Code == ValvoRix.DSI_CODE.NON)
                _supportDSI = false;
            if (setDSO_Code == ValvoRix.DSO_CODE.NON)
                _supportDSO = false;


            // Setting the flags to false does not touch the worker. It only sends change
            // notifications.
            IsDSI_MCUAB_Differ = false;
            IsDSO_MCUAB_Differ = false;
            DIHasError = false;
            DOHasError = false;

            InitialComboxUIComponent();
            UpdateDSI_Setting();
            UpdateDSO_Setting();

        }
        /// <summary>
        /// Rebuilds both lists from scratch, replacing the collection objects. Any exception from
        /// the worker is logged and shown, and a list may be left partly filled.
        /// </summary>
        public void InitialComboxUIComponent()
        {
            try
            {
                DSIComboBoxItems = new BindableCollection<ComboBoxItem>();

                DSIComboBoxItems.Add(new ComboBoxItem() { Name = string.Empty, ID = 0 });    //Default to blank so that UI can refresh

                IsDSI_MCUAB_Differ = false;
                // Channel numbers start at 1, so after the blank entry each item's position
                // matches its channel ID.
                for (ushort i = 1; i <= pDSIO_worker.DI_Count; i++)
                {
                    bool hasError;
                    ValvoRix.DSI_CODE tmpDSICode = ValvoRix.DSI_CODE.NON;
                    pDSIO_worker.Get_DSIFunction(i, out tmpDSICode, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                    // When several inputs carry this row's code, the flag ends up reflecting the
                    // last one scanned.
                    if (tmpDSICode == DSI_Code)
                    {
                        IsDSI_MCUAB_Differ = hasError;
                    }
                    string name = string.Empty;
                    // SAFE_HOME inputs show only their A side. Other codes show both sides, so
                    // input 3 holding code X becomes "DSI3A DSI3B (X)".
                    if(tmpDSICode == ValvoRix.DSI_CODE.SAFE_HOME)
                        name = "DSI" + i.ToString() + "A" + " (" + tmpDSICode.ToString() + ")";
                    else
                        name = "DSI" + i.ToString() + "A " + "DSI" + i.ToString() + "B" + " (" + tmpDSICode.ToString() + ")";
                    DSIComboBoxItems.Add(new ComboBoxItem() { Name = name, ID = i });
                }

                IsDSO_MCUAB_Differ = false;
                DSOComboBoxItems = new BindableCollection<ComboBoxItem>();

                DSOComboBoxItems.Add(new ComboBoxItem() { Name = string.Empty, ID = 0 });
                // Pairs are taken two outputs at a time. With i = 3 the entry reads "DSO3 (a) &
                // DSO4 (b)" and gets ID 3.
                if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                {
                    for (ushort i = 1; i <= pDSIO_worker.DO_Count; i += 2)
                    {
                        bool hasError_1, hasErro2;
                        ValvoRix.DSO_CODE tmpDSOCode = ValvoRix.DSO_CODE.NON;
                        pDSIO_worker.Get_DSOFunction(i, out tmpDSOCode, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_1);
                        string name = "DSO" + i.ToString() + " (" + tmpDSOCode.ToString() + ")";

                        pDSIO_worker.Get_DSOFunction((ushort)(i + 1), out tmpDSOCode, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasErro2);
                        name += " & DSO" + (i + 1).ToString() + " (" + tmpDSOCode.ToString() + ")";
                        DSOComboBoxItems.Add(new ComboBoxItem() { Name = name, ID = i });
                        // By this point tmpDSOCode holds the second output's code, so the match is
                        // tested on the pair's second member. The error flag still combines both
                        // reads.
                        if (tmpDSOCode == DSO_Code)
                        {
                            IsDSO_MCUAB_Differ = hasError_1 || hasErro2;
                        }
                    }
                }
                else
                {
                    for (ushort i = 1; i <= pDSIO_worker.DO_Count; i++)
                    {
                        bool hasError;
                        ValvoRix.DSO_CODE tmpDSOCode = ValvoRix.DSO_CODE.NON;
                        pDSIO_worker.Get_DSOFunction(i, out tmpDSOCode, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                        string name = "DSO" + i.ToString() + " (" + tmpDSOCode.ToString() + ")";
                        DSOComboBoxItems.Add(new ComboBoxItem() { Name = name, ID = i });
                        if (tmpDSOCode == DSO_Code)
                        {
                            IsDSO_MCUAB_Differ = hasError;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // debugMsg is set first because GetDebugMsg builds the text from it.
                debugMsg = "::InitialComboxUIComponent() : " + ex.Message;
                GlobalVar.LogAndShowError(this.GetDebugMsg());
            }
        }


        #region Get/ Set DIO Res
        /// <summary>
        /// Renames the existing items in place from current CONFIG values instead of rebuilding the
        /// list, so positions and bindings stay the same. It also recomputes the DSI mismatch flag
        /// along the way.
        /// </summary>
        private void UpdateDSIComboBoxItemName()
        {
            IsDSI_MCUAB_Differ = false;
            ValvoRix.DSI_CODE dsi_code;
            for (ushort i = 1; i < DSIComboBoxItems.Count; i++)
            {
                bool hasError;
                pDSIO_worker.Get_DSIFunction(DSIComboBoxItems[i].ID, out dsi_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                if (dsi_code == DSI_Code) {
                    IsDSI_MCUAB_Differ = hasError;
                }

                string name = string.Empty;
                if (dsi_code == ValvoRix.DSI_CODE.SAFE_HOME)
                    name = "DSI" + DSIComboBoxItems[i].ID.ToString() + "A" + " (" + dsi_code.ToString() + ")";
                else
                    name = "DSI" + DSIComboBoxItems[i].ID.ToString() + "A " + "DSI" + DSIComboBoxItems[i].ID.ToString() + "B" + " (" + dsi_code.ToString() + ")";
                DSIComboBoxItems[i].Name = name;
            }
        }
        /// <summary>
        /// The mismatch flag is reset first, so it ends up true only if a matching channel reports
        /// an error.
        /// </summary>
        private void UpdateDSOComboBoxItemName()
        {
            IsDSO_MCUAB_Differ = false;
            ValvoRix.DSO_CODE dso_code;
            if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
            {
                for (ushort i = 1; i <= pDSIO_worker.DO_Count; i += 2)
                {
                    bool hasError_0, hasError_1;
                    pDSIO_worker.Get_DSOFunction(i, out dso_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_0);
                    string name = "DSO" + i.ToString() + " (" + dso_code.ToString() + ")";

                    pDSIO_worker.Get_DSOFunction((ushort)(i + 1), out dso_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_1);
                    name += " & DSO" + (i + 1).ToString() + " (" + dso_code.ToString() + ")";

                    // Maps the pair's first output to its list position, for example i = 5 to
                    // position 3.
                    DSOComboBoxItems[(i + 1) / 2].Name = name;
                    if (dso_code == DSO_Code)
                    {
                        IsDSO_MCUAB_Differ = hasError_0 || hasError_1;
                    }
                }
            }
            else
            {
                // Skips position 0, the blank entry, and reads each channel by its stored ID.
                for (ushort i = 1; i < DSOComboBoxItems.Count; i++)
                {
                    bool hasError;
                    pDSIO_worker.Get_DSOFunction(DSOComboBoxItems[i].ID, out dso_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                    if (dso_code == DSO_Code)
                    {
                        IsDSO_MCUAB_Differ = hasError;
                    }
                    string name = "DSO" + DSOComboBoxItems[i].ID.ToString() + " (" + dso_code.ToString() + ")";
                    DSOComboBoxItems[i].Name = name;
                }
            }
        }
        /// <summary>
        /// Scans every input for this row's code. The last matching position wins, and the result
        /// is 0 when none match. A changed result marks the row modified and triggers the refresh
        /// callback. The mismatch found during the scan is then copied into DIHasError, which
        /// raises ErrorEventFunc.
        /// </summary>
        private void UpdateDSIComboBoxIndex()
        {
            if (!_supportDSI)
                return;
            ushort saved_Idx = 0;
            IsDSI_MCUAB_Differ = false;
            ValvoRix.DSI_CODE dsi_code;
            for (ushort i = 1; i < DSIComboBoxItems.Count; i++)
            {
                bool hasError;
                pDSIO_worker.Get_DSIFunction(DSIComboBoxItems[i].ID, out dsi_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                if(dsi_code == DSI_Code)
                {
                    IsDSI_MCUAB_Differ = hasError;
                }
                // NON is excluded so that a row without a code does not lock onto an unassigned
                // input.
                if (dsi_code == DSI_Code && DSI_Code != ValvoRix.DSI_CODE.NON)
                    saved_Idx = i;
            }
            if (DIAssignment_idx != saved_Idx)
            {
                DIAssignment_idx = saved_Idx;
                Is_Modified = true;
                if (RefreshAllFuncStatusEventFunc != null)
                {
                    RefreshAllFuncStatusEventFunc();
                }
            }
            DIHasError = IsDSI_MCUAB_Differ;
        }
        /// <summary>
        /// For interlock rows, a pair counts only when both outputs carry INTERLOCK. The loop
        /// covers DO_Count / 2 pairs, so DO_Count 7 checks pairs 1 to 3, which are outputs 1 to 6.
        /// Unlike the other branch, a changed interlock index is stored without setting Is_Modified
        /// or calling the refresh callback.
        /// </summary>
        private void UpdateDSOComboBoxIndex()
        {
            if (!_supportDSO)
                return;
            ushort saved_Idx = 0;
            IsDSO_MCUAB_Differ = false;
            if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
            {
                for (ushort i = 1; i <= pDSIO_worker.DO_Count / 2; i++)
                {
                    ValvoRix.DSO_CODE dso_code_1, dso_code_2;
                    bool hasError_1, hasError_2;
                    pDSIO_worker.Get_DSOFunction((ushort)(i * 2 - 1), out dso_code_1, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_1);
                    pDSIO_worker.Get_DSOFunction((ushort)(i * 2), out dso_code_2, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_2);

                    if(dso_code_1 == DSO_Code && dso_code_2 == DSO_Code)
                    {
                        IsDSO_MCUAB_Differ = hasError_1 || hasError_2;
                    }
                    if (dso_code_1 == DSO_Code && dso_code_2 == DSO_Code && DSO_Code != ValvoRix.DSO_CODE.NON)
                        saved_Idx = i;
                }
                if (DOAssignment_idx != saved_Idx)
                {
                    DOAssignment_idx = saved_Idx;
                }
            }
            else
            {
                ValvoRix.DSO_CODE dso_code;
                for (ushort i = 1; i < DSOComboBoxItems.Count; i++)
                {
                    bool hasError;
                    pDSIO_worker.Get_DSOFunction(DSOComboBoxItems[i].ID, out dso_code, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                    if (dso_code == DSO_Code)
                    {
                        IsDSO_MCUAB_Differ = hasError;
                    }
                    // As on the DSI side, NON never selects a position.
                    if (dso_code == DSO_Code && DSO_Code != ValvoRix.DSO_CODE.NON)
                        saved_Idx = i;
                }
                if (DOAssignment_idx != saved_Idx)
                {
                    DOAssignment_idx = saved_Idx;
                    Is_Modified = true;
                    if (RefreshAllFuncStatusEventFunc != null)
                    {
                        RefreshAllFuncStatusEventFunc();
                    }
                }
            }
            // Assigning DOHasError raises ErrorEventFunc and refreshes DOWordColor.
            DOHasError = IsDSO_MCUAB_Differ;
        }

        public ValvoRix.DSO_CODE  GetCurrentDSO_Code()
        {
            return this.DSO_Code;
        }
        /// <summary>
        /// Setting true rescans the DSI assignment, and setting false resets the index to 0.
        /// SAFE_HOME rows always read false, even though the stored field may be true. DIWordColor,
        /// UpdateDSI_Setting and UpdateDIOIndex read the field directly.
        /// </summary>
        public bool IsDSI_Enable
        {
            set
            {
                _isDSI_Enable = value;
                UpdateDSI_Setting();

                NotifyOfPropertyChange(() => IsDSI_Enable);
                NotifyOfPropertyChange(() => DIWordColor);
                // EnableDSOselect depends on the DSI enable flag for interlock rows, so it is
                // notified here.
                NotifyOfPropertyChange(() => EnableDSOselect);
                NotifyOfPropertyChange(() => ModifiedVis);
            }
            get
            {
                if (DSI_Code == ValvoRix.DSI_CODE.SAFE_HOME)
                    return false;
                else
                    return _isDSI_Enable;
            }
        }
        /// <summary>
        /// Only enabling triggers a rescan. Disabling leaves DOAssignment_idx as it was. SAFE_HOME
        /// and INTERLOCK rows always read false, because interlock output selection follows
        /// EnableDSOselect instead.
        /// </summary>
        public bool IsDSO_Enable
        {
            set
            {
                _isDSO_Enable = value;
                if (_isDSO_Enable)
                    UpdateDSO_Setting();
                NotifyOfPropertyChange(() => IsDSO_Enable);
                NotifyOfPropertyChange(() => DOWordColor);
            }
            get
            {
                if (DSO_Code == ValvoRix.DSO_CODE.SAFE_HOME || DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                    return false;
                else
                    return _isDSO_Enable;
            }
        }
        /// <summary>
        /// Each assignment raises ErrorEventFunc before the notifications, whether or not the value
        /// changed.
        /// </summary>
        public bool DIHasError
        {
            set
            {
                _DIhasError = value;
                if (ErrorEventFunc != null)
                    ErrorEventFunc();
                NotifyOfPropertyChange(() => DIWordColor);
                NotifyOfPropertyChange(() => DIHasError);
            }
            get
            {
                return _DIhasError;
            }
        }
        public bool DOHasError
        {
            set
            {
                _DOhasError = value;
                if (ErrorEventFunc != null)
                    ErrorEventFunc();
                NotifyOfPropertyChange(() => DOWordColor);
                NotifyOfPropertyChange(() => DOHasError);
            }
            get
            {
                return _DOhasError;
            }
        }
        /// <summary>
        /// The checks run in priority order: grey when disabled, red on error, otherwise black. The
        /// stored enable field is checked, not the IsDSI_Enable getter.
        /// </summary>
        public Brush DIWordColor
        {
            get
            {
                if (!_isDSI_Enable)
                    return Brushes.Gray;
                if (DIHasError)
                    return Brushes.Red;
                return Brushes.Black;
            }
        }
        public Brush DOWordColor
        {
            get
            {
                if (!_isDSO_Enable)
                    return Brushes.Gray;
                if (DOHasError)
                    return Brushes.Red;
                return Brushes.Black;
            }
        }
        /// <summary>
        /// SAFE_HOME rows show a name whenever an index is set, because their IsDSI_Enable getter
        /// is always false. Other rows also require the row to be enabled. Index 2 gives "DSI2A",
        /// and no assignment gives "--".
        /// </summary>
        public string DSIName_1
        {
            get
            {
                string retStr = string.Empty;
                if (DSI_Code == ValvoRix.DSI_CODE.SAFE_HOME)
                {
                    if (_DIAssignment_idx > 0)
                    {
                        retStr = "DSI"+DSIComboBoxItems[_DIAssignment_idx].ID.ToString() + "A";
                    }
                    else
                    {
                        retStr = "--";
                    }
                }
                else 
                {
                    if (_DIAssignment_idx > 0 && IsDSI_Enable)
                    {
                        retStr = "DSI" + DSIComboBoxItems[_DIAssignment_idx].ID.ToString() + "A";
                       
                    }
                    else
                    {
                        retStr = "--";
                    }
                }
                return retStr;
            }
        }

        /// <summary>
        /// SAFE_HOME inputs use only their A side, so the second name is always "--" for those
        /// rows.
        /// </summary>
        public string DSIName_2
        {
            get
            {
                string retStr = string.Empty;
                if (DSI_Code == ValvoRix.DSI_CODE.SAFE_HOME)
                {
                    retStr = "--";
                }
                else 
                {
                    if (_DIAssignment_idx > 0 && IsDSI_Enable)
                    {
                        retStr = "DSI" + DSIComboBoxItems[_DIAssignment_idx].ID.ToString() + "B";
                    }
                    else
                    {
                        retStr = "--";
                    }
                }
                return retStr;
            }
        }
        #endregion

        #region Public Fun
        /// <summary>
        /// Returns at once when DSI is disabled, which also skips the DSO side. Names are refreshed
        /// before indexes on each side. The stale local modified flag is cleared first, so
        /// ModifiedVis follows the worker.
        /// </summary>
        public void UpdateDIOIndex()
        {
            if (!_isDSI_Enable)
                return;
            if (isModified && !pDSIO_worker.Is_DSIO_Modified)
                Is_Modified = false;
            if (_supportDSI)
            {
                UpdateDSIComboBoxItemName();
                UpdateDSIComboBoxIndex();
            }
            if (_supportDSO)
            {
                UpdateDSOComboBoxItemName();
                UpdateDSOComboBoxIndex();
            }

        }

        /// <summary>
        /// Disabling writes the field directly and sends only the index notification, leaving the
        /// other properties as they were.
        /// </summary>
        public void UpdateDSI_Setting()
        {
            if (_isDSI_Enable)
            {
                if (_supportDSI)
                {
                    UpdateDSIComboBoxIndex();
                }
            }
            else
            {
                _DIAssignment_idx = 0;
                NotifyOfPropertyChange(() => DIAssignment_idx);
            }
        }

        /// <summary>
        /// Mirrors UpdateDSI_Setting for the output side.
        /// </summary>
        public void UpdateDSO_Setting()
        {
            if (_isDSO_Enable)
            {
                if (_supportDSO)
                {
                    UpdateDSOComboBoxIndex();
                }
            }
            else
            {
                _DOAssignment_idx = 0;
                NotifyOfPropertyChange(() => DOAssignment_idx);
            }
        }
        /// <summary>
        /// Hidden rather than Collapsed, so WPF keeps the layout space of the missing side.
        /// </summary>
        public Visibility HasDSI
        {
            get
            {
                if (_supportDSI)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }
        public Visibility HasDSO
        {
            get
            {
                if (_supportDSO)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }
        /// <summary>
        /// SAFE_HOME rows can never select an output. Interlock rows follow the stored DSI enable
        /// flag, and all other rows can always select.
        /// </summary>
        public bool EnableDSOselect
        {
            get
            {
                if (DSO_Code == ValvoRix.DSO_CODE.SAFE_HOME)
                    return false;
                if (this.DSO_Code != ValvoRix.DSO_CODE.INTERLOCK)
                    return true;
                return _isDSI_Enable;
            }
        }

        public int DOAssignment_idx
        {
            set
            {
                _DOAssignment_idx = value;
                NotifyOfPropertyChange(() => DOAssignment_idx);
            }
            get
            {
                return _DOAssignment_idx;
            }
        }
        /// <summary>
        /// The two name properties are computed from this index, so they are notified along with
        /// it.
        /// </summary>
        public int DIAssignment_idx
        {
            set
            {
                _DIAssignment_idx = value;
                NotifyOfPropertyChange(() => DIAssignment_idx);
                NotifyOfPropertyChange(() => DSIName_1);
                NotifyOfPropertyChange(() => DSIName_2);
            }
            get
            {
                return _DIAssignment_idx;
            }
        }

        #region UI action for DSI DSO Combobox
        /// <summary>
        /// Renames the items just before the list opens, so they show the worker's current CONFIG
        /// values.
        /// </summary>
        public void DSIComboBox_DropDownOpened()
        {
            UpdateDSIComboBoxItemName();
        }
        public void DSOComboBox_DropDownOpened()
        {
            UpdateDSOComboBoxItemName();
        }
        /// <summary>
        /// The selected position is turned into a channel ID, and ChangeDSI may rewrite it. It
        /// becomes 0 when the user cancels or clears. Is_Modified and the refresh callback run even
        /// when nothing was written. The names are then refreshed to match the worker.
        /// </summary>
        public void DSISelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(DSI_Code == ValvoRix.DSI_CODE.SAFE_HOME)
            {
                return;
            }
            ComboBox comboBox = sender as ComboBox;
            int ID = DSIComboBoxItems[comboBox.SelectedIndex].ID;
            int hopeIdx = ID;
            if (ChangeDSI(ref hopeIdx))
            {
                if (hopeIdx != ID)
                {
                    // On the DSI side, position equals ID, so the returned value can be used as
                    // the position. The field is set directly, so only the index notification is
                    // sent.
                    _DIAssignment_idx = hopeIdx;
                    NotifyOfPropertyChange(() => DIAssignment_idx);
                }
            }
            Is_Modified = true;
            if (RefreshAllFuncStatusEventFunc != null)
            {
                RefreshAllFuncStatusEventFunc();
            }
            UpdateDSIComboBoxItemName();
        }
        /// <summary>
        /// Follows the same flow as DSISelectionChanged, except the result must be mapped back from
        /// an ID to a list position. Interlock positions differ from IDs.
        /// </summary>
        public void DSOSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DSO_Code == ValvoRix.DSO_CODE.SAFE_HOME)
            {
                return;
            }
            ComboBox comboBox = sender as ComboBox;
            int ID = DSOComboBoxItems[comboBox.SelectedIndex].ID;
            int hopeIdx = ID;
            if (ChangeDSO(ref hopeIdx))
            {
                if (hopeIdx != ID)
                {
                    // The returned ID is searched for among the items. After a cancel the ID is 0,
                    // which matches only the blank entry at position 0.
                    DOAssignment_idx = 0;
                    for (int i = 0; i < DSOComboBoxItems.Count; i++ )
                    {
                        if (DSOComboBoxItems[i].ID == hopeIdx)
                            DOAssignment_idx = i;
                    }
                }
            }
            Is_Modified = true;
            if (RefreshAllFuncStatusEventFunc != null)
            {
                RefreshAllFuncStatusEventFunc();
            }
            UpdateDSOComboBoxItemName();
        }

        #endregion

        #region Set DIO ( 會有最多三個DI一DO )
        /// <summary>
        /// Changing the flag immediately updates the visibility of the last item in both lists.
        /// </summary>
        public bool AutoSetHomeSeosor
        {
            set
            {
                _autoSetHomeSeosor = value;
                updateComboboxItmeVisible();
            }
            get
            {
                return _autoSetHomeSeosor;
            }
        }
         /// <summary>
         /// Interlock rows are left untouched. For a DSIGBSE row with auto on, the last item of
         /// both lists is collapsed and disabled. Otherwise those items are restored. Since the
         /// blank entry always exists, Count - 1 is at least 0.
         /// </summary>
         private void updateComboboxItmeVisible()
        {
            if (this.DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                return;
            if (DSI_Code == ValvoRix.DSI_CODE.DSIGBSE && _autoSetHomeSeosor)
            {
                DSIComboBoxItems[DSIComboBoxItems.Count - 1].Visible = System.Windows.Visibility.Collapsed;
                DSIComboBoxItems[DSIComboBoxItems.Count - 1].IsEnable = false;

                DSOComboBoxItems[DSOComboBoxItems.Count - 1].Visible = System.Windows.Visibility.Collapsed;
                DSOComboBoxItems[DSOComboBoxItems.Count - 1].IsEnable = false;
            }
            else
            {
                DSIComboBoxItems[DSIComboBoxItems.Count - 1].Visible = System.Windows.Visibility.Visible;
                DSIComboBoxItems[DSIComboBoxItems.Count - 1].IsEnable = true;

                DSOComboBoxItems[DSOComboBoxItems.Count - 1].Visible = System.Windows.Visibility.Visible;
                DSOComboBoxItems[DSOComboBoxItems.Count - 1].IsEnable = true;
            }
        }
        /// <summary>
        /// Returns false only when a worker read fails, after showing and logging the failure. It
        /// returns true in every other case, including a cancel, which sets DI_idx to 0 so the
        /// caller can reset the selection.
        /// </summary>
        public bool ChangeDSI(ref int DI_idx)
        {
            if(DI_idx>0)
            {
                ValvoRix.DSI_CODE oldDSICode = ValvoRix.DSI_CODE.NON;

                ValvoRix.DSI_CODE userInDSI4 = ValvoRix.DSI_CODE.NON;
                ValvoRix.DSO_CODE usedDSO6 = ValvoRix.DSO_CODE.NON;

                bool hasError;
                if (!pDSIO_worker.Get_DSIFunction((ushort)DI_idx, out oldDSICode, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError))
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgCheckDSI_NG", "Error occurred check current DSI setting."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                    debugMsg = "::ChangeDSI() : " + pDSIO_worker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    return false;
                }
                bool hasErrorDSI4;
                bool hasErrorDSO6;
                // DSI4 and DSO6 are read only for DSIGBSE rows with auto on. Otherwise both stay
                // NON, and the check below reduces to the target input's old code.
                if ((DSI_Code == ValvoRix.DSI_CODE.DSIGBSE)&&(AutoSetHomeSeosor))
                {
                    if (!pDSIO_worker.Get_DSIFunction(4, out userInDSI4, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasErrorDSI4))
                    {
                        MessageBox.Show(GlobalVar.LoadMessage("msgCheckDSI_NG", "Error occurred check current DSI setting."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                        debugMsg = "::ChangeDSI() : " + pDSIO_worker.GetDebugMsg();
                        GlobalVar.LogDebug(this.GetDebugMsg());
                        return false;
                    }
                    if (!pDSIO_worker.Get_DSOFunction(6, out usedDSO6, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasErrorDSO6))
                    {
                        MessageBox.Show(GlobalVar.LoadMessage("msgCheckDSO_NG", "Error occurred check current DSO setting."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                        debugMsg = "::ChangeDSI() : " + pDSIO_worker.GetDebugMsg();
                        GlobalVar.LogDebug(this.GetDebugMsg());
                        return false;
                    }
                }

                // 沒有要使用的功能被使用, 從無到有
                if ((oldDSICode == ValvoRix.DSI_CODE.NON || oldDSICode == DSI_Code) && (userInDSI4 == ValvoRix.DSI_CODE.NON || userInDSI4 == ValvoRix.DSI_CODE.SAFE_HOME) && (usedDSO6 == ValvoRix.DSO_CODE.NON || usedDSO6 == ValvoRix.DSO_CODE.SAFE_HOME))
                {
                    // No conflict was found, so the row's code is cleared wherever it is and then
                    // written to the chosen input.
                    ClearSpecifiedDSI(this.DSI_Code);
                    SetSpecifiedDSI((ushort)DI_idx);
                }
                else
                {
                    string msg = string.Empty;
                    // The confirmation text lists every channel that will change. For example,
                    // "DSI2: (X) >> (DSIGBSE)" is followed by the DSI4 and DSO6 lines.
                    if (DSI_Code == ValvoRix.DSI_CODE.DSIGBSE)
                    {
                        msg = "DSI" + DI_idx.ToString() + ": (" + oldDSICode.ToString() + ") >> (" + ValvoRix.DSI_CODE.DSIGBSE.ToString() + ")\n"
                            + "DSI4" + ": (" + userInDSI4.ToString() + ") >> (" + ValvoRix.DSI_CODE.SAFE_HOME.ToString() + ")\n"
                            + "DSO6" + ": (" + usedDSO6.ToString() + ") >> (" + ValvoRix.DSO_CODE.SAFE_HOME.ToString() + ")\n";
                    }
                    else
                    {
                        if (oldDSICode == ValvoRix.DSI_CODE.DSIGBSE)
                        {
                            msg = "DSI" + DI_idx.ToString() + ": (" + oldDSICode.ToString() + ") >> (" + DSI_Code.ToString() + ")\n"
                                + "DSI4" + ": (" + ValvoRix.DSI_CODE.SAFE_HOME.ToString() + ") >> (" + ValvoRix.DSI_CODE.NON.ToString() + ")\n"
                                + "DSO6" + ": (" + ValvoRix.DSO_CODE.SAFE_HOME.ToString() + ") >> (" + ValvoRix.DSO_CODE.NON.ToString() + ")\n";
                        }
                        else if (oldDSICode == ValvoRix.DSI_CODE.SAFE_HOME)
                        {
                            // Names the first input the worker lists as carrying DSIGBSE.
                            List<ushort> safe_home_idx = pDSIO_worker.GetDSI_CODE_InUsedList(ValvoRix.DSI_CODE.DSIGBSE);
                            msg = "DSI" + safe_home_idx[0].ToString() + ": (" + ValvoRix.DSI_CODE.DSIGBSE.ToString() + ") >> (" + ValvoRix.DSI_CODE.NON.ToString() + ")\n"
                                + "DSI4" + ": (" + ValvoRix.DSI_CODE.SAFE_HOME.ToString() + ") >> (" + DSI_Code.ToString() + ")\n"
                                + "DSO6" + ": (" + ValvoRix.DSO_CODE.SAFE_HOME.ToString() + ") >> (" + ValvoRix.DSO_CODE.NON.ToString() + ")\n";
                        }
                        else
                        {
                            msg = "DSI" + DI_idx.ToString() + "(" + oldDSICode.ToString() + ") >> (" + DSI_Code.ToString() + ")" + "\n";
                        }
                    }
                    msg += GlobalVar.LoadMessage("msgReplaceConfirm", "Replace it?");
                    MessageBoxResult dr = MessageBox.Show(msg, GlobalVar.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    // On confirmation, the row's own code is cleared first, then the code being
                    // displaced. Clearing SAFE_HOME or DSIGBSE removes the whole group. Only after
                    // that is the new input written.
                    if (dr == MessageBoxResult.OK)
                    {
                        ClearSpecifiedDSI(this.DSI_Code);
                        ClearSpecifiedDSI(oldDSICode);
                        SetSpecifiedDSI((ushort)DI_idx);
                    }
                    else
                    {
                        // After a cancel the worker is unchanged and the caller receives index 0.
                        DI_idx = 0;
                        return true;
                    }
                }

            } // DI_idx>0
            else
            {
                // IsDSI_Enable is false for SAFE_HOME rows, so choosing the blank entry clears
                // nothing for them.
                if (IsDSI_Enable)
                {
                    ClearSpecifiedDSI(this.DSI_Code);
                }
                DI_idx = 0;
            }
            return true;
        }
        /// <summary>
        /// Returns false only when reading an output fails, and true otherwise, including a cancel
        /// that sets DO_idx to 0. Interlock rows check and write both DO_idx and DO_idx + 1. For
        /// other rows oldDSO_2 stays NON.
        /// </summary>
        private bool ChangeDSO(ref int DO_idx)
        {
            if (DO_idx > 0)
            {
                ValvoRix.DSO_CODE oldDSO_1 = ValvoRix.DSO_CODE.NON;
                ValvoRix.DSO_CODE oldDSO_2 = ValvoRix.DSO_CODE.NON;
                bool hasError_1;
                if (!pDSIO_worker.Get_DSOFunction((ushort)DO_idx, out oldDSO_1, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_1))
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgCheckDSO_NG", "Error occurred check current DSO setting."), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    debugMsg = "::ChangeDSO() : " + pDSIO_worker.GetDebugMsg();
                    GlobalVar.LogDebug(this.GetDebugMsg());
                    return false;
                }
                bool hasError_2;
                if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                {
                    if (!pDSIO_worker.Get_DSOFunction((ushort)(DO_idx + 1), out oldDSO_2, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError_2))
                    {
                        MessageBox.Show(GlobalVar.LoadMessage("msgCheckDSO_NG", "Error occurred check current DSO setting."), GlobalVar.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        debugMsg = "::ChangeDSO() : " + pDSIO_worker.GetDebugMsg();
                        GlobalVar.LogDebug(this.GetDebugMsg());
                        return false;
                    }
                }
                // Each target output must be empty or already carry this row's code. Only then is
                // the row reassigned without asking.
                if ((oldDSO_1 == ValvoRix.DSO_CODE.NON || oldDSO_1 == DSO_Code)&& (oldDSO_2 == ValvoRix.DSO_CODE.NON || oldDSO_2 == DSO_Code))
                {
                    ClearSpecifiedDSO(this.DSO_Code);
                    SetSpecifiedDSO((ushort)DO_idx);
                    // Interlock rows write both outputs of the pair. SetSpecifiedDSO writes
                    // nothing to an output that is not empty, so both were cleared first.
                    if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                    {
                        SetSpecifiedDSO((ushort)(DO_idx + 1));
                    }
                }
                else
                {
                    string msg = string.Empty;
                    if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                    {
                        msg = "DSO" + DO_idx.ToString() + ": (" + oldDSO_1.ToString() + ") >> (" + ValvoRix.DSO_CODE.INTERLOCK.ToString() + ")" + "\n"
                            + "DSO" + (DO_idx + 1).ToString() + ": (" + oldDSO_2.ToString() + ") >> (" + ValvoRix.DSO_CODE.INTERLOCK.ToString() + ")" + "\n";
                    }
                    else
                    {
                        // Only outputs holding a different code are listed. For example, if DSO3
                        // holds Y, the message reads "DSO3: (Y) >> (row code)". The second term is
                        // empty for rows that are not interlock.
                        msg = ((oldDSO_1 != ValvoRix.DSO_CODE.NON && oldDSO_1 != DSO_Code) ? ("DSO" + DO_idx.ToString() + ": (" + oldDSO_1.ToString() + ") >> (" + DSO_Code.ToString() + ")\n") : string.Empty)
                            + ((oldDSO_2 != ValvoRix.DSO_CODE.NON && oldDSO_2 != DSO_Code) ? ("DSO" + (DO_idx + 1).ToString() + ": (" + oldDSO_2.ToString() + ") >> (" + DSO_Code.ToString() + ")\n") : string.Empty);

                    }
                    // Displacing SAFE_HOME clears the whole home group, so the message also lists
                    // the DSIGBSE input and DSI4.
                    if (oldDSO_1 == ValvoRix.DSO_CODE.SAFE_HOME || oldDSO_2 == ValvoRix.DSO_CODE.SAFE_HOME)
                    {
                        List<ushort> safe_home_idx = pDSIO_worker.GetDSI_CODE_InUsedList(ValvoRix.DSI_CODE.DSIGBSE);
                        msg += "DSI" + safe_home_idx[0].ToString() + ": (" + ValvoRix.DSI_CODE.DSIGBSE.ToString() + ") >> (" + ValvoRix.DSI_CODE.NON.ToString() + ")" + "\n" +
                            "DSI4" + ": (" + ValvoRix.DSI_CODE.SAFE_HOME.ToString() + ") >> (" + ValvoRix.DSI_CODE.NON.ToString() + ")" + "\n";
                    }
                    msg += GlobalVar.LoadMessage("msgReplaceConfirm", "Replace it?") + "\n";
                    MessageBoxResult dr = MessageBox.Show(msg, GlobalVar.AppTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (dr == MessageBoxResult.OK)
                    {
                        // Each displaced code is cleared before the row's own code. This empties
                        // the targets so that SetSpecifiedDSO accepts them.
                        if (oldDSO_1 != ValvoRix.DSO_CODE.NON)
                        {
                            ClearSpecifiedDSO(oldDSO_1);
                        }
                        if (oldDSO_2 != ValvoRix.DSO_CODE.NON)
                        {
                            ClearSpecifiedDSO(oldDSO_2);
                        }
                        ClearSpecifiedDSO(this.DSO_Code);
                        SetSpecifiedDSO((ushort)DO_idx);
                        if (DSO_Code == ValvoRix.DSO_CODE.INTERLOCK)
                        {
                            SetSpecifiedDSO((ushort)(DO_idx + 1));
                        }
                    }
                    else
                    {
                        DO_idx = 0;
                        return true;
                    }
                }
            } // DO_idx>0
            else
            {

                // Choosing the blank entry clears the row's code without checking the enable flag,
                // unlike the DSI path.
                ClearSpecifiedDSO(this.DSO_Code);
                DO_idx = 0;
            }
            return true;
        }

        /// <summary>
        /// SAFE_HOME and DSIGBSE are handled as one group. Clearing either one removes both input
        /// codes and the SAFE_HOME output. A failure is recorded only in debugMsg and returned as
        /// false.
        /// </summary>
        private bool ClearSpecifiedDSI(ValvoRix.DSI_CODE SpecifiedDSI)
        {
            try
            {
                if(SpecifiedDSI == ValvoRix.DSI_CODE.SAFE_HOME || SpecifiedDSI == ValvoRix.DSI_CODE.DSIGBSE)
                {
                    pDSIO_worker.ClearSelectedDSIFunc(ValvoRix.DSI_CODE.SAFE_HOME);
                    pDSIO_worker.ClearSelectedDSIFunc(ValvoRix.DSI_CODE.DSIGBSE);
                    pDSIO_worker.ClearSelectedDSOFunc(ValvoRix.DSO_CODE.SAFE_HOME);
                }
                else
                {
                    pDSIO_worker.ClearSelectedDSIFunc(SpecifiedDSI);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ClearSpecifiedDSI() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Clearing the SAFE_HOME output also clears both home input codes, which keeps the group
        /// consistent with ClearSpecifiedDSI.
        /// </summary>
        private bool ClearSpecifiedDSO(ValvoRix.DSO_CODE SpecifiedDSO)
        {
            try
            {
                if (SpecifiedDSO == ValvoRix.DSO_CODE.SAFE_HOME)
                {
                    pDSIO_worker.ClearSelectedDSIFunc(ValvoRix.DSI_CODE.SAFE_HOME);
                    pDSIO_worker.ClearSelectedDSIFunc(ValvoRix.DSI_CODE.DSIGBSE);
                    pDSIO_worker.ClearSelectedDSOFunc(ValvoRix.DSO_CODE.SAFE_HOME);
                }
                else
                {
                    pDSIO_worker.ClearSelectedDSOFunc(SpecifiedDSO);
                }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ClearSpecifiedDSO() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// For DSIGBSE rows with auto on, three values are written: the chosen input, SAFE_HOME on
        /// DSI4 and SAFE_HOME on DSO6. Other rows write only the chosen input. This method does not
        /// check whether the input is empty.
        /// </summary>
        private bool SetSpecifiedDSI(ushort index)
        {
            try
            {
                    if (DSI_Code == ValvoRix.DSI_CODE.DSIGBSE && AutoSetHomeSeosor)
                    {
                        pDSIO_worker.Set_DSIFunction(index, this.DSI_Code);
                        pDSIO_worker.Set_DSIFunction(4, ValvoRix.DSI_CODE.SAFE_HOME);
                        pDSIO_worker.Set_DSOFunction(6, ValvoRix.DSO_CODE.SAFE_HOME);
                    }
                    else
                    {
                        pDSIO_worker.Set_DSIFunction(index, this.DSI_Code);
                    }
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SetSpecifiedDSI() : " + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Reads the output first and refuses to overwrite one that is not NON. The thrown
        /// exception is caught here, so nothing is written and the method returns false.
        /// </summary>
        private bool SetSpecifiedDSO(ushort index)
        {
            try
            {
                ValvoRix.DSO_CODE targetDSO = ValvoRix.DSO_CODE.NON;
                bool hasError;
                pDSIO_worker.Get_DSOFunction(index, out targetDSO, ValvoRix.PAR_SURCE_TYPE.CONFIG, out hasError);
                if (targetDSO != ValvoRix.DSO_CODE.NON)
                    throw new Exception("DSO"+index.ToString()+" is not empty");
                pDSIO_worker.Set_DSOFunction(index, this.DSO_Code);
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SetSpecifiedDSO() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Clears each side the row supports. The inner methods catch their own exceptions, so this
        /// normally returns true.
        /// </summary>
        public bool ClearSelectItem()
        {
            try
            {
                if (_supportDSI)
                    ClearSpecifiedDSI(DSI_Code);
                if (_supportDSO)
                    ClearSpecifiedDSO(DSO_Code);
                
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::ClearSelectItem() : " + ex.Message;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Filled by the IsDSI_MCUAB_Differ setter when a mismatch is found, and notified so the
        /// bound tooltip updates.
        /// </summary>
        public string DSI_ToolTipStr
        {
            get
            {
                return this._DSI_toolTip;
            }
            set
            {
                _DSI_toolTip = value;
                NotifyOfPropertyChange(() => DSI_ToolTipStr);
            }
        }
        /// <summary>
        /// Filled the same way by the IsDSO_MCUAB_Differ setter.
        /// </summary>
        public string DSO_ToolTipStr
        {
            get
            {
                return this._DSO_toolTip;
            }
            set
            {
                _DSO_toolTip = value;
                NotifyOfPropertyChange(() => DSO_ToolTipStr);
            }
        }
        #endregion
    }
}
