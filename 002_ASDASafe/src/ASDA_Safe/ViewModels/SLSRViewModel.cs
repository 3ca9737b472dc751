/*
 * Edits two parallel parameter sets of a device, SLSR_1 and SLSR_2, in two tabs. Tab index 0 shows
 * ItemList, DIOAssign and MonitorType; any other index shows ItemList_2, DIOAssign_2 and
 * MonitorType_2. InitialUICompoment builds every child view model from the device's
 * SafeParaGroupList and wires their error, refresh and scaling callbacks back into this class. It
 * then applies the activation flag through EnableFunc. The monitor-type radios decide which
 * calculation rows are visible, and the scaling methods search for one unit exponent that suits
 * every visible value on the current tab.
 */
using ValvoRix;
using ValvoRix.Models;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// The second-set members declared here sit beside the base-class first-set members (ItemList,
    /// ParaSettingList, DIOAssign). Most methods repeat each step once per set, so a change to one
    /// set usually needs the same change in the other.
    /// </summary>
    public class SLSRViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Bound collection for the second tab. InitialUICompoment fills it from ItemList_2 in the
        /// same order, so index i here and in ItemList_2 refer to the same child view model.
        /// </summary>
        public BindableCollection<ParaItemBase> _paraList_2 = new BindableCollection<ParaItemBase>();
        /// <summary>
        /// Row list for the second set. Positions matter: Change_MonitorType_2 addresses rows 6, 7
        /// and 8 directly, so rows must be added in the order InitialUICompoment uses.
        /// </summary>
        private List<ParaSettingItem> ItemList_2 = new List<ParaSettingItem>();
        /// <summary>
        /// DI/DO assignment for the second set. It uses its own input code SLSR2_TRAV but the same
        /// output code SLSR_OUT as DIOAssign.
        /// </summary>
        private DIOAssignViewModel DIOAssign_2;
        /// <summary>
        /// Radio for the first set. Selection 0 is "SLS original" and any other selection is lamp
        /// monitoring; it drives row visibility and the chart image.
        /// </summary>
        private ParaRadioViewModel MonitorType;
        /// <summary>
        /// Second-set counterpart of MonitorType, bound to the SLSR_2 block parameter.
        /// </summary>
        private ParaRadioViewModel MonitorType_2;
        /// <summary>
        /// 0 selects the first set and any other value the second. Writing this public field
        /// directly skips the focus reset and chart update that the CurrentTabIndex setter
        /// performs.
        /// </summary>
        public int _currentTabIndex = 0;
        /// <summary>
        /// Set by ErrorHandle and read by Tab1_Color; tab2_error plays the same role for
        /// Tab2_Color.
        /// </summary>
        private bool tab1_error = false;
        private bool tab2_error = false;

        /// <summary>
        /// Creates no children itself. The child fields stay null until InitialUICompoment runs,
        /// which is why most methods check them for null.
        /// </summary>
        public SLSRViewModel(SM_Device pDev)
            : base(pDev)
        {
        }

        #region Normal Para Setting

        /// <summary>
        /// Replacing the collection notifies the view but leaves ItemList_2 unchanged, and the
        /// error and scaling code still reads ItemList_2.
        /// </summary>
        public BindableCollection<ParaItemBase> ParaSettingList_2
        {
            get { return _paraList_2; }
            set
            {
                _paraList_2 = value;
                NotifyOfPropertyChange(() => ParaSettingList_2);
            }
        }

        /// <summary>
        /// The activation flag is stored only on the SLSR_1 group. The second set has no flag of
        /// its own here and follows the same value.
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                // Without a device the getter returns false. Otherwise it reloads the cached
                // _enableFunc from the device on each read, so the cache cannot drift from the
                // device.
                if (dev != null)
                {
                    _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1].IsActivate;
                    return _enableFunc;
                }
                return false;
            }
            // Writes the flag to the SLSR_1 group, then pushes the enable state into every row of
            // both lists, both DIO assignments and both radios. Children that are still null are
            // skipped, but dev itself is used without a check.
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1].IsActivate = _enableFunc;

                // function setting sync
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }
                for (int i = 0; i < ParaSettingList_2.Count; i++)
                {
                    ParaSettingList_2[i].IsEnable = _enableFunc;
                }
                // A null sender matches no row, so this collapses every focus marker on the
                // current tab and leaves no disabled row highlighted.
                ParaSetting_PreviewMouseDown(null, null);

                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                if (DIOAssign_2 != null)
                {
                    DIOAssign_2.IsDSI_Enable = _enableFunc;
                    DIOAssign_2.IsDSO_Enable = _enableFunc;
                }

                if (MonitorType != null)
                {
                    MonitorType.IsEnable = _enableFunc;
                }
                if (MonitorType_2 != null)
                {
                    MonitorType_2.IsEnable = _enableFunc;
                }

                // Disabling clears HasError outright, so invalid values no longer flag the
                // function while it is off. Enabling leaves HasError as it is until the next
                // ErrorHandle.
                if ((_enableFunc == false))
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        /// <summary>
        /// By the time ParaSetting_PreviewMouseDown and ChangeTimeChart_viaSetting read
        /// CurrentTabIndex it already holds the new value. Focus markers on the newly selected tab
        /// are therefore collapsed, and the chart image follows that tab's radio.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                _currentTabIndex = value;
                ParaSetting_PreviewMouseDown(null, null);
                ChangeTimeChart_viaSetting();
                NotifyOfPropertyChange(() => CurrentTabIndex);
            }
        }

        /// <summary>
        /// ORs Is_Modified across both DIO assignments, both radios and every row of both lists,
        /// skipping null children. It raises property-change notifications along the way:
        /// Is_Modified on the components and ParaName on each row.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            bool tmp = false;
            try
            {
                if (DIOAssign != null)
                {
                    tmp |= DIOAssign.Is_Modified;
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }
                if (DIOAssign_2 != null)
                {
                    tmp |= DIOAssign_2.Is_Modified;
                    DIOAssign_2.NotifyOfPropertyChange(() => DIOAssign_2.Is_Modified);
                }
                if (MonitorType != null)
                {
                    tmp |= MonitorType.Is_Modified;
                    MonitorType.NotifyOfPropertyChange(() => MonitorType.Is_Modified);
                }
                if (MonitorType_2 != null)
                {
                    tmp |= MonitorType_2.Is_Modified;
                    MonitorType_2.NotifyOfPropertyChange(() => MonitorType_2.Is_Modified);
                }

                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        tmp |= ParaSettingList[i].Is_Modified;
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }
                if (ParaSettingList_2 != null)
                {
                    for (int i = 0; i < ParaSettingList_2.Count; i++)
                    {
                        tmp |= ParaSettingList_2[i].Is_Modified;
                        ParaSettingList_2[i].NotifyOfPropertyChange(() => ParaSettingList_2[i].ParaName);
                    }
                }
                return tmp;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckAnyModified() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Combines DIO and row errors into one flag for the whole function. On an exception the
        /// message is logged and false is returned, so a failure reads as "no error".
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool tmp = false;
            try
            {
                // DIO errors count only when both assignments exist. Then a DI error in either
                // set, or a DO error in either set, sets the flag.
                if ((DIOAssign != null) && (DIOAssign_2 != null))
                {
                    tmp |= ((DIOAssign.DIHasError == true) || (DIOAssign_2.DIHasError == true));
                    tmp |= DIOAssign.DOHasError;
                    tmp |= DIOAssign_2.DOHasError;
                }
                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        // A row counts only when it is both in error and enabled, so disabled rows
                        // never raise the function-level error.
                        tmp |= (ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable);
                    }
                }
                if (ItemList_2 != null)
                {
                    for (int i = 0; i < ItemList_2.Count; i++)
                    {
                        tmp |= (ItemList_2[i].UISetting.HasError && ItemList_2[i].UISetting.IsEnable);
                    }
                }
                return tmp;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Reloads displayed values from the models in this order: DIO indices, radio displays,
        /// then rows of both lists. IsAnyModified is recomputed last so it reflects the refreshed
        /// state.
        /// </summary>
        public override void UpdateUIComponment()
        {
            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            if (DIOAssign_2 != null)
            {
                DIOAssign_2.UpdateDIOIndex();
            }
            if (MonitorType != null)
            {
                MonitorType.UpdateParaDisplay();
            }
            if (MonitorType_2 != null)
            {
                MonitorType_2.UpdateParaDisplay();
            }
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }
            for (int i = 0; i < ParaSettingList_2.Count; i++)
            {
                ParaSettingList_2[i].UpdateParaDisplay();
            }

            IsAnyModified = CheckAnyModified();
        }

        /// <summary>
        /// Build order is DIO assignments, radios, first-set rows and bound list, second-set rows
        /// and bound list, then EnableFunc. Returns true on success. On an exception it stores the
        /// message in debugMsg and returns false, keeping whatever had already been built.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                // Each DIO assignment gets the error and refresh handlers of this class and is
                // activated as a conductor child.
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SLSR1_TRAV, DSO_CODE.SLSR_OUT);
                DIOAssign.ErrorEventFunc = ErrorHandle;
                DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);

                DIOAssign_2 = new DIOAssignViewModel(dev, DSI_CODE.SLSR2_TRAV, DSO_CODE.SLSR_OUT);
                DIOAssign_2.ErrorEventFunc = ErrorHandle;
                DIOAssign_2.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign_2);

                #region Monitor Type

                // Radio items take indices 0 and 1 in the order they are added. The stored block
                // SettingVal, cast to int, picks the initial selection, and the change callback is
                // attached after that selection is set.
                MonitorType = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_BLOCK]);
                MonitorType.AddRadioItem("SLS original");
                MonitorType.AddRadioItem("SLS with lamp monitoring");
                MonitorType.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_BLOCK].SettingVal);
                MonitorType.SetChangeItemFunc(Change_MonitorType);
                MonitorType.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(MonitorType);

                MonitorType_2 = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_BLOCK]);
                MonitorType_2.AddRadioItem("SLS original");
                MonitorType_2.AddRadioItem("SLS with lamp monitoring");
                MonitorType_2.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_BLOCK].SettingVal);
                MonitorType_2.SetChangeItemFunc(Change_MonitorType_2);
                MonitorType_2.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(MonitorType_2);

                // Clearing first keeps rows at fixed positions 0 to 8 on a repeat call, which
                // Change_MonitorType relies on.
                ItemList.Clear();

                // Row 0, speed. Edit boxes created with true also get a precision lookup on their
                // model and pulse/user-unit conversion delegates from unitScaling; rows created
                // with false get neither here.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_SPEED], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_SPEED].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                // Each edit-box row in this list gets one focus-marker slot at entry 0, and
                // ParaSetting_PreviewMouseDown toggles that slot.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // Row 1, stop mode. It is a plain edit box with error and refresh callbacks only.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_MODE], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // Row 2, stop deceleration-speed confirm.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_DECSPEED_CONFIRM], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // Row 3, stop target speed.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TARGETSPEED], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // Row 4, stop time. It is the only row in this list given a FocusImg.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TIME], true),
                    FocusImg = new Image()
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TIME].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // Row 5, error reaction. It gets refresh and page-jump callbacks but no error
                // callback and no focus slot.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_ERROR_REACTION])
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // Row 6, edit box over the calculation-exponent parameter. Its unit component
                // wraps this group's SLSR_DEC_CAL_METHOD model and is also kept in ExponentList;
                // ParaItemAutoScaling later reads UnitSetting[0] as that kind of component.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_CALCULATION_EXPONENT], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_CALCULATION_EXPONENT].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_DEC_CAL_METHOD]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Row 7, a second view over the same calculation-exponent model using the
                // acceleration calculator. It gets its own unit component over
                // SLSR_DEC_CAL_METHOD, and display keys select its time and speed labels.
                // CalPulseToSpeed runs only after the conversion and unit delegates are assigned.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_CALCULATION_EXPONENT])
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_DEC_CAL_METHOD]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).CalPulseToSpeed();
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Row 8, opposite-direction confirm. Change_MonitorType shows it whenever lamp
                // monitoring is selected.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_DECSPEED_CONFIRM_OPP], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // Rebuilds the bound collection in ItemList order and activates each child with
                // the conductor, so _paraList[i] and ItemList[i] stay paired.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // The second set repeats the first with SLSR_2 codes and the same row order. In
                // this list only row 8 receives a focus-marker slot.
                ItemList_2.Clear();

                // Row 0 of the second set, speed, with precision and conversion delegates like the
                // first set.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_SPEED], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_SPEED].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // Row 1 of the second set, stop mode.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_MODE], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                // Row 2 of the second set, stop deceleration-speed confirm.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_DECSPEED_CONFIRM], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                // Row 3 of the second set, stop target speed.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TARGETSPEED], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                // Row 4 of the second set, stop time, with precision and conversion delegates.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TIME], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TIME].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // Row 5 of the second set, error reaction, with refresh and page-jump callbacks.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_ERROR_REACTION])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // Row 6 of the second set. Its unit component wraps the SLSR_2 group's
                // SLSR_DEC_CAL_METHOD model.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_CALCULATION_EXPONENT], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_CALCULATION_EXPONENT].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_DEC_CAL_METHOD]));
                ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Row 7 of the second set, the acceleration-calculator view over the same SLSR_2
                // exponent model, set up like its first-set counterpart.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_CALCULATION_EXPONENT])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_DEC_CAL_METHOD]));
                ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).CalPulseToSpeed();
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Row 8 of the second set, opposite-direction confirm.
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_2]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_DECSPEED_CONFIRM_OPP], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);


                // Rebuilds the second bound collection in ItemList_2 order, pairing it index for
                // index with ItemList_2.
                _paraList_2.Clear();
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    _paraList_2.Add(ItemList_2[i].UISetting);
                    ActivateItem(_paraList_2[i]);
                }
                #endregion

                // Runs last because the setter pushes the enable state into every child created
                // above. The second set follows the SLSR_1 group's flag.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)FunctionCode.SLSR_1].IsActivate;
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Marks the clicked row: its focus slot becomes Visible if it is enabled, and every other
        /// edit-box row on the current tab is collapsed. For example, on tab 0, clicking enabled
        /// row 4 shows row 4's marker and collapses rows 0 to 3 and 6 to 8. Rows that are not
        /// ParaEditBoxViewModel, and the other tab's rows, are not touched.
        /// </summary>
        public override void ParaSetting_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (CurrentTabIndex == 0)
            {
                for (int j = 0; j < ItemList.Count; j++)
                {
                    if (ItemList[j].UISetting is ParaEditBoxViewModel)
                    {
                        if (sender == ItemList[j].UISetting && ItemList[j].UISetting.IsEnable == true)
                        {
                            ItemList[j].TabImgParaFocusList[0] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList[j].TabImgParaFocusList[0] = Visibility.Collapsed;
                        }
                    }
                }
            }
            else
            {
                for (int j = 0; j < ItemList_2.Count; j++)
                {
                    if (ItemList_2[j].UISetting is ParaEditBoxViewModel)
                    {
                        if (sender == ItemList_2[j].UISetting && ItemList_2[j].UISetting.IsEnable == true)
                        {
                            ItemList_2[j].TabImgParaFocusList[0] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList_2[j].TabImgParaFocusList[0] = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HasError comes from CheckComponentErrors, which counts enabled rows only. The tab flags
        /// count every row's HasError regardless of IsEnable, plus that tab's DI/DO errors, so a
        /// header can be red while HasError is false. Both DIO assignments are used without null
        /// checks, so this needs InitialUICompoment to have run.
        /// </summary>
        public override void ErrorHandle()
        {
            this.HasError = this.CheckComponentErrors();

            tab1_error = false;
            for (int i = 0; i < ItemList.Count; i++)
            {
                tab1_error |= ItemList[i].UISetting.HasError;
            }
            tab1_error |= (DIOAssign.DIHasError) || (DIOAssign.DOHasError);
            tab2_error = false;
            for (int i = 0; i < ItemList_2.Count; i++)
            {
                tab2_error |= ItemList_2[i].UISetting.HasError;
            }
            tab2_error |= (DIOAssign_2.DIHasError) || (DIOAssign_2.DOHasError);

            // The colour getters have no setters, so these notifications are the only way the
            // headers repaint.
            NotifyOfPropertyChange(() => Tab1_Color);
            NotifyOfPropertyChange(() => Tab2_Color);
        }

        /// <summary>
        /// Red while tab1_error is set, black otherwise. The value changes only when ErrorHandle
        /// recomputes the flag.
        /// </summary>
        public Brush Tab1_Color
        {
            get
            {
                if (tab1_error == true)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Same rule as Tab1_Color for the second tab, using tab2_error.
        /// </summary>
        public Brush Tab2_Color
        {
            get
            {
                if (tab2_error == true)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }
        #endregion

        #region Custom UI Method
        /// <summary>
        /// Selection 0 hides rows 6, 7 and 8. Any other selection shows row 8, plus row 6 when the
        /// device's deceleration method is normal and row 7 otherwise. For example, selection 1
        /// with the normal method shows rows 6 and 8 and hides row 7.
        /// </summary>
        public void Change_MonitorType(int index)
        {
            if (index == 0)
            {
                ItemList[6].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                ItemList[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                ItemList[8].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.DEC_Cal_Method_Normal)
                {
                    ItemList[6].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
                    ItemList[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    ItemList[6].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                    ItemList[7].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
                }
                ItemList[8].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
            }
            // The chart image follows the radio of the tab selected by CurrentTabIndex, not
            // necessarily the radio that just changed.
            ChangeTimeChart_viaSetting();
        }

        /// <summary>
        /// Second-set version of Change_MonitorType, with the same index rules applied to
        /// ItemList_2 rows 6, 7 and 8.
        /// </summary>
        public void Change_MonitorType_2(int index)
        {
            if(index == 0)
            {
                ItemList_2[6].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
            }
            else
            {
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.DEC_Cal_Method_Normal)
                {
                    ItemList_2[6].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    ItemList_2[6].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
                }
                ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
            }
            ChangeTimeChart_viaSetting();
        }

        /// <summary>
        /// Image tab 0 goes with "SLS original" and image tab 1 with any other selection, judged
        /// from the radio of the currently selected tab.
        /// </summary>
        public void ChangeTimeChart_viaSetting()
        {
            if (CurrentTabIndex == 0)
            {
                if (MonitorType.GetSelectRadio() == 0)
                {
                    CurrentImgTabIndex = 0;
                }
                else
                {
                    CurrentImgTabIndex = 1;
                }
            }
            else
            {
                if (MonitorType_2.GetSelectRadio() == 0)
                {
                    CurrentImgTabIndex = 0;
                }
                else
                {
                    CurrentImgTabIndex = 1;
                }
            }
        }
        #endregion

        #region Scaling Method

        /// <summary>
        /// Finds the smallest exponent, from the unit model's RawMinVal up to RawMaxVal, that
        /// CheckScalingFactor accepts for every candidate row. It writes that exponent back to the
        /// model and rescales the rows. Returns early when the row has no unit component.
        /// </summary>
        protected override void ParaItemAutoScaling(ParaItemBase parItemModel)
        {
            if ((parItemModel.UnitSetting == null) || (parItemModel.UnitSetting.Count <= 0))
            {
                return;
            }

            // Assumes the first unit component is a ParaUnitScalingViewModel; its parameter model
            // holds the exponent that is searched and written.
            ParaUnitScalingViewModel uintModel = (ParaUnitScalingViewModel)parItemModel.UnitSetting[0];
            List<ParaItemBase> AcceptList = new List<ParaItemBase>();
            AcceptList.Clear();

            // Candidates always come from the tab selected by CurrentTabIndex, whichever list
            // parItemModel belongs to. A row qualifies if it is visible and its first unit
            // component has the same Modbus address as this unit model.
            if (CurrentTabIndex == 0)
            {
                for (int j = 0; j < ItemList.Count; j++)
                {
                    if ((ItemList[j].UISetting.UnitSetting != null) && (ItemList[j].UISetting.ItemVisibilty == System.Windows.Visibility.Visible) &&
                        (ItemList[j].UISetting.UnitSetting.Count > 0) && (ItemList[j].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == uintModel.GetParaItemModel().ModbusAddress))
                    {
                        AcceptList.Add(ItemList[j].UISetting);
                    }
                }
            }
            else
            {
                for (int j = 0; j < ItemList_2.Count; j++)
                {
                    if ((ItemList_2[j].UISetting.UnitSetting != null) && (ItemList_2[j].UISetting.ItemVisibilty == System.Windows.Visibility.Visible) &&
                        (ItemList_2[j].UISetting.UnitSetting.Count > 0) && (ItemList_2[j].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == uintModel.GetParaItemModel().ModbusAddress))
                    {
                        AcceptList.Add(ItemList_2[j].UISetting);
                    }
                }
            }

            // Each pass resets working and sets it again if any checked row fails at tmp_i; a
            // failure moves tmp_i up by one. Example: RawMin 0, RawMax 3, SettingVal 2. If 0 fails
            // for some row and 1 passes for all, the loop stops at 1. If every value fails, it
            // exits at 4.
            int tmp_i = (int)uintModel.GetParaItemModel().RawMinVal;
            bool working = true;
            while ((tmp_i <= uintModel.GetParaItemModel().RawMaxVal) && (working == true))
            {
                working = false;
                for (int j = 0; j < AcceptList.Count; j++)
                {
                    // Rows with the same parameter index as the trigger are skipped, except the
                    // trigger itself, so one parameter is not checked twice.
                    if ((AcceptList[j] == parItemModel) || (AcceptList[j].GetParaItemModel().ModbusParaIndex != parItemModel.GetParaItemModel().ModbusParaIndex))
                    {
                        working |= (!CheckScalingFactor(AcceptList[j].GetParaItemModel(), (int)uintModel.GetParaItemModel().SettingVal, tmp_i));
                    }
                }
                if (working == true)
                {
                    tmp_i += 1;
                }
            }

            // When the search lands on the current exponent, nothing is written and no row is
            // rescaled.
            if (tmp_i == uintModel.GetParaItemModel().SettingVal)
            {
                return;
            }

            // Covers the case where every value failed: the exit value of RawMaxVal + 1 is
            // clamped, so the example's 4 becomes 3.
            if (tmp_i > (int)uintModel.GetParaItemModel().RawMaxVal)
            {
                tmp_i = (int)uintModel.GetParaItemModel().RawMaxVal;
            }
            // Both SettingVal and SettingVal_B receive the new exponent.
            uintModel.GetParaItemModel().SettingVal = tmp_i;
            uintModel.GetParaItemModel().SettingVal_B = tmp_i;

            // Every accepted row is rescaled, including rows that were skipped in the check.
            for (int j = 0; j < AcceptList.Count; j++)
            {
                UpdateParaSettingItemScaling(AcceptList[j]);
            }
        }

        /// <summary>
        /// Does nothing when ExponentList is empty. Otherwise, for each row on both tabs that has a
        /// unit component, visible or not, it first recomputes the pulse value (ConvertToPulse for
        /// plain edit boxes, CalAccToPulseUseParSource for the accelerator box) and then runs the
        /// row's own AutoScalingHandle.
        /// </summary>
        public override void AllFuncParaAutoScaling()
        {
            if (ExponentList.Count == 0)
            {
                return;
            }
            for (int j = 0; j < ItemList.Count; j++)
            {
                if ((ItemList[j].UISetting.UnitSetting != null) && (ItemList[j].UISetting.UnitSetting.Count > 0))
                {
                    if (ItemList[j].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList[j].UISetting).ConvertToPulse();
                    }
                    else if (ItemList[j].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList[j].UISetting).CalAccToPulseUseParSource();
                    }
                    ItemList[j].UISetting.AutoScalingHandle();
                }
            }
            for (int j = 0; j < ItemList_2.Count; j++)
            {
                if ((ItemList_2[j].UISetting.UnitSetting != null) && (ItemList_2[j].UISetting.UnitSetting.Count > 0))
                {
                    if (ItemList_2[j].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList_2[j].UISetting).ConvertToPulse();
                    }
                    else if (ItemList_2[j].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList_2[j].UISetting).CalAccToPulseUseParSource();
                    }
                    ItemList_2[j].UISetting.AutoScalingHandle();
                }
            }
        }

        /// <summary>
        /// Runs ParaItemAutoScaling for each visible row of both lists, first list first. An
        /// exception is logged and skips the rows that remain.
        /// </summary>
        public override void UpdateScaling()
        {
            try
            {
                for (int j = 0; j < ItemList.Count; j++)
                {
                    if (ItemList[j].UISetting.ItemVisibilty == System.Windows.Visibility.Visible)
                    {
                        this.ParaItemAutoScaling(ItemList[j].UISetting);
                    }
                }
                for (int j = 0; j < ItemList_2.Count; j++)
                {
                    if (ItemList_2[j].UISetting.ItemVisibilty == System.Windows.Visibility.Visible)
                    {
                        this.ParaItemAutoScaling(ItemList_2[j].UISetting);
                    }
                }
            }
            catch (Exception e)
            {
                debugMsg = "::UpdateScaling() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }
        #endregion
    }
}
