/*
 * Builds and drives the settings page for the SS2_FUNC safety parameter group. It has four
 * radio-style components (check type, restart behaviour, stop mode, error reaction), a DI/DO
 * assignment component, and two lists of numeric edit boxes: ItemList for the time-monitoring
 * layout and ItemList_2 for the deceleration layout. Every component wraps a parameter model taken
 * from dev.ParaWorker, so edits go straight into the device's parameter group. The radio callbacks
 * keep monitorIndex, the chosen restart radio and CurrentImgTabIndex in step, and these decide
 * which list's focus markers are updated when a component is clicked. InitialUICompoment must run
 * first, because the property setters and checks below reach into the components it creates.
 */
using ValvoRix;
using ValvoRix.Models;
using ASDA_Safe.Models;
using ASDA_Safe.ViewModels;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Page view model whose component fields stay null until InitialUICompoment fills them. That
    /// is why most methods test each component for null before using it.
    /// </summary>
    public class SS2ViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Radio bound to SS2_CHECK_SELECT: item 0 is time monitoring, item 1 is deceleration. Its
        /// change callback sets monitorIndex.
        /// </summary>
        private ParaRadioViewModel TypeSetting;
        /// <summary>
        /// Radio bound to the group's common stop-mode parameter. Its change callback,
        /// ChangeDeceleration, shows or hides the time and deceleration edit boxes.
        /// </summary>
        private ParaRadioViewModel StopSetting;
        /// <summary>
        /// Radio bound to SS2_ACKNOWLEDGE_BEHAVIOR, with items valued 0 and 1. Its selected index
        /// is read directly whenever the chart image or the focus markers are recomputed, so it
        /// must exist before those paths run.
        /// </summary>
        private ParaRadioViewModel RestartSetting;
        /// <summary>
        /// Error-reaction component for SS2_ERROR_RECATION. It can also request a page jump through
        /// JumpToPageFuncHandle.
        /// </summary>
        private ParaErrorReactionViewModel ErrorReactionSetting;
        /// <summary>
        /// Backing store for CurrentTabIndex. It is public, so writing it directly skips the focus
        /// and display refresh that the property setter performs.
        /// </summary>
        public int _currentTabIndex = 0;
        /// <summary>
        /// Selected check type, 0 or 1, set only by ChangeTimeChart_MonitorType. It picks which
        /// item list and which chart images are used.
        /// </summary>
        private int monitorIndex = 0;
        /// <summary>
        /// Items for the deceleration layout, in a fixed order that ChangeDeceleration addresses by
        /// position (0 to 7). Each item carries two focus-marker slots, one per restart option.
        /// </summary>
        public BindableCollection<ParaSettingItem> ItemList_2 { get; set; } = new BindableCollection<ParaSettingItem>();
        public BindableCollection<ParaItemBase> _paraList_2 = new BindableCollection<ParaItemBase>();
        /// <summary>
        /// Bindable list of the UI components taken from ItemList_2, filled in InitialUICompoment
        /// in the same order. Replacing the whole collection raises a change notification so the
        /// view rebinds.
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
        /// Only hands the device to the base class. The components are built later by
        /// InitialUICompoment.
        /// </summary>
        public SS2ViewModel(SM_Device pDev) : base(pDev)
        {

        }

        /// <summary>
        /// Activation flag of the SS2_FUNC group. It is stored in the device's parameter group
        /// rather than in this view model.
        /// </summary>
        public override bool EnableFunc
        {
            // Reads IsActivate afresh on each get, so the flag reflects changes made elsewhere to
            // the group, and caches it in _enableFunc for the checks that test the field.
            get { _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC].IsActivate; return _enableFunc; }
            // Writes the flag back to the group first, then enables or disables every dependent
            // component. Because it calls ParaSetting_PreviewMouseDown, RestartSetting must
            // already exist, which is why InitialUICompoment assigns this property last.
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC].IsActivate = _enableFunc;
                // Both layouts are switched together, whichever one is currently shown.
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }

                for (int i = 0; i < ParaSettingList_2.Count; i++)
                {
                    ParaSettingList_2[i].IsEnable = _enableFunc;
                }
                // With a null sender no component matches, so every focus marker in the active
                // list's current slot is hidden. This clears a highlight left over from before the
                // toggle.
                ParaSetting_PreviewMouseDown(null, null);
                //DIO
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                //Brake
                if (StopSetting != null)
                {
                    StopSetting.IsEnable = _enableFunc;
                }
                if (TypeSetting != null)
                {
                    TypeSetting.IsEnable = _enableFunc;
                }
                if (RestartSetting != null)
                { RestartSetting.IsEnable = _enableFunc; }
                if (ErrorReactionSetting != null)
                { ErrorReactionSetting.IsEnable = _enableFunc; }
                // When the function is switched off, any error shown on the page is cleared, since
                // disabled items are also excluded from CheckComponentErrors.
                if (_enableFunc == false)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }

            }
        }

        /// <summary>
        /// Refreshes every component from its parameter model. Radios and both edit-box lists are
        /// always updated; the DIO index, the exponent components and the modified flag are updated
        /// only while the function is enabled.
        /// </summary>
        public override void UpdateUIComponment()
        {
            //display JumpHint warnning
            NotifyOfPropertyChange(() => JumpHintVis);

            //update ui display
            if (StopSetting != null)
            { StopSetting.UpdateParaDisplay(); }
            if (TypeSetting != null)
            { TypeSetting.UpdateParaDisplay(); }
            if (RestartSetting != null)
            { RestartSetting.UpdateParaDisplay(); }
            if (ErrorReactionSetting != null)
            { ErrorReactionSetting.UpdateParaDisplay(); }

            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }
            for (int i = 0; i < ParaSettingList_2.Count; i++)
            {
                ParaSettingList_2[i].UpdateParaDisplay();
            }
            // Uses the cached _enableFunc, which was last refreshed by the getter or setter, to
            // stop here for a disabled function. IsAnyModified then keeps its previous value.
            if (_enableFunc == false) return;

            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }

            //Update exponent .
            if (ExponentList != null)
                for (int i = 0; i < ExponentList.Count; i++)
                    ExponentList[i].UpdateParaDisplay();
            //check modified
            IsAnyModified = CheckAnyModified();
        }
        /// <summary>
        /// Index of the displayed settings tab. ChangeTimeChart_MonitorType sets it to the check
        /// type, so 0 shows the time-monitoring list and 1 shows the deceleration list.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                _currentTabIndex = value;
                // The marker refresh runs before the displays update and before the change
                // notification is raised. By the time the view switches tabs, stale highlights are
                // already hidden.
                ParaSetting_PreviewMouseDown(null, null);

                //update ui display
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].UpdateParaDisplay();
                }
                for (int i = 0; i < ParaSettingList_2.Count; i++)
                {
                    ParaSettingList_2[i].UpdateParaDisplay();
                }
                NotifyOfPropertyChange(() => CurrentTabIndex);
            }
        }
        /// <summary>
        /// ORs together the modified flags of the DIO component, both edit-box lists, the exponent
        /// components and the four radio-style components. Along the way it raises change
        /// notifications so the bound views re-read each component's modified state and name.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            bool isModified = false;
            try
            {
                if (DIOAssign != null)
                {
                    isModified |= DIOAssign.Is_Modified;
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }
                if (ParaSettingList != null)
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        isModified |= ParaSettingList[i].Is_Modified;
                        // Raises a ParaName notification on each item, so the view re-evaluates
                        // the name display that depends on the item's modified state.
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                if (ParaSettingList_2 != null)
                    for (int i = 0; i < ParaSettingList_2.Count; i++)
                    {
                        isModified |= ParaSettingList_2[i].Is_Modified;
                        ParaSettingList_2[i].NotifyOfPropertyChange(() => ParaSettingList_2[i].ParaName);
                    }
                if (ExponentList != null)
                    for (int i = 0; i < ExponentList.Count; i++)
                        isModified |= ExponentList[i].Is_Modified;
                //Special setting
                isModified |= TypeSetting.Is_Modified;
                TypeSetting.NotifyOfPropertyChange(() => TypeSetting.ParaName);
                isModified |= RestartSetting.Is_Modified;
                RestartSetting.NotifyOfPropertyChange(() => RestartSetting.ParaName);
                isModified |= ErrorReactionSetting.Is_Modified;
                ErrorReactionSetting.NotifyOfPropertyChange(() => ErrorReactionSetting.ParaName);
                isModified |= StopSetting.Is_Modified;
                StopSetting.NotifyOfPropertyChange(() => StopSetting.ParaName);

                // The four special settings are read without null tests, so they must exist. If
                // one is null, the exception is logged in the catch and the method reports false,
                // meaning "not modified".
                return isModified;
            }
            catch (Exception err)
            {
                debugMsg = "::CheckAnyModified() : " + err.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Reports true if any component has an error. Edit-box items only count while enabled, so
        /// a disabled function hides their errors. An exception is logged and treated as no error.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool isError = false;
            try
            {
                if (DIOAssign != null)
                {
                    isError |= DIOAssign.DIHasError;
                    isError |= DIOAssign.DOHasError;
                }
                if (ErrorReactionSetting != null)
                    isError |= ErrorReactionSetting.HasError;
                if (TypeSetting != null)
                    isError |= TypeSetting.HasError;
                if (StopSetting != null)
                    isError |= StopSetting.HasError;
                if (RestartSetting != null)
                    isError |= RestartSetting.HasError;
                if (ItemList != null)
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        // Example: an item with HasError true but IsEnable false adds nothing; the
                        // same item while enabled makes the result true.
                        isError |= (ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable);
                    }
                if (ItemList_2 != null)
                {
                    for (int i = 0; i < ItemList_2.Count; i++)
                    {
                        isError |= (ItemList_2[i].UISetting.HasError && ItemList_2[i].UISetting.IsEnable);
                    }
                }
                return isError;
            }
            catch (Exception err)
            {
                debugMsg = "::CheckComponentErrors() : " + err.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Creates every component in a fixed order: special radios, DIO, the time-monitoring list,
        /// then the deceleration list. Each component is activated as a child, and the setup ends
        /// by applying the stored activation flag. Returns true on success. On an exception it
        /// records the message in debugMsg and returns false, so later components may not exist.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                //Special Setting
                TypeSetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_CHECK_SELECT]);
                // Radio position here matters: index 0 is time monitoring and index 1 is
                // deceleration, matching monitorIndex and the branches in
                // ChangeTimeChart_viaSetting.
                TypeSetting.AddRadioItem("SS2 with Time Monitoring");
                TypeSetting.AddRadioItem("SS2 with Deceleration");
                TypeSetting.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_CHECK_SELECT].SettingVal);
                // Both handlers are attached after the initial selection has been applied from the
                // stored SettingVal.
                TypeSetting.SetChangeItemFunc(ChangeTimeChart_MonitorType);
                TypeSetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;// board cast refresh event
                ActivateItem(TypeSetting);

                // Restart radio items get explicit values 0 and 1 and localized labels loaded with
                // English fallbacks.
                RestartSetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_ACKNOWLEDGE_BEHAVIOR]);
                // Value 0, automatic restart, selects the even image tabs (0 and 2) in
                // ChangeTimeChart_viaSetting. Value 1 selects the odd tabs.
                RestartSetting.AddRadioItem(GlobalVar.LoadMessage("StrSS2-P7_1", "automatic restart"), 0);
                RestartSetting.AddRadioItem(GlobalVar.LoadMessage("StrSS2-P7_2", "manual restart"), 1);
                RestartSetting.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_ACKNOWLEDGE_BEHAVIOR].SettingVal);
                RestartSetting.SetChangeItemFunc(ChangeTimeChart_AckBehavior);
                RestartSetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;// board cast refresh event
                ActivateItem(RestartSetting);

                ErrorReactionSetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_ERROR_RECATION]);
                ErrorReactionSetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;// board cast refresh event
                ErrorReactionSetting.JumpToPageFunc = JumpToPageFuncHandle;
                ActivateItem(ErrorReactionSetting);

                // Stop mode uses the common stop-mode parameter of the SS2 group. Position 0 means
                // stop by drive and position 1 means stop by controller, as ChangeDeceleration
                // expects.
                StopSetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFETY_COMMON_PARA.COMMON_StopMode]);
                StopSetting.AddRadioItem("Stop by Drive");
                StopSetting.AddRadioItem("Stop by Controller");
                StopSetting.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFETY_COMMON_PARA.COMMON_StopMode].SettingVal);
                // Selecting a stop mode re-runs the visibility rules for the time and deceleration
                // edit boxes.
                StopSetting.SetChangeItemFunc(ChangeDeceleration);
                StopSetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;// board cast refresh event
                ActivateItem(StopSetting);

                //DIO Setting
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.DSI2, DSO_CODE.DSO2);
                // Errors and refresh requests from the DI/DO assignment flow into the same
                // handlers as those from the edit boxes.
                DIOAssign.ErrorEventFunc = ErrorHandle;
                DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);

                // Clearing first keeps item positions fixed at 0 to 4 if initialisation runs
                // again. ChangeDeceleration relies on those positions.
                ItemList.Clear();
                #region with monitoring

                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_VELOCITY_LIMIT], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                // Two focus slots per item: slot 0 for automatic restart, slot 1 for manual
                // restart. ParaSetting_PreviewMouseDown indexes them by the restart radio value.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_SOS_TIMER], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                // Items 2 and 3 both edit SS2_MONITOR_DELTATIME. Item 2 is a plain edit box that
                // gets a precision callback and pulse/unit converters. Item 3 is an
                // acceleration-calculating box. ChangeDeceleration keeps only one of them visible
                // at a time.
                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME], true)
                });
                // The precision callback is set on the shared parameter model, so both boxes that
                // wrap it see the same precision source.
                dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                // Exponent components are created only when the device reports SAFE_P2 support of
                // level 2 or higher. Without them, AllFuncParaAutoScaling returns immediately and
                // the UnitSetting tests skip these items.
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                // A change to this box triggers ParaItemAutoScaling, which may raise or lower the
                // shared exponent for every visible box on the same exponent parameter.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME])
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDec");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDec");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).CalPulseToSpeed();
                // Before this line, CalPulseToSpeed derives the displayed time/speed values from
                // the stored pulse value, after the converters and unit callback it needs were
                // assigned.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_OVERSPEED_THRESHOLD], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic
                #endregion

                //Add UI component to List.
                _paraList.Clear();
                // The bound list holds the UI components in ItemList order, so _paraList[i] is
                // ItemList[i].UISetting for every i.
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // The deceleration list repeats the five items of the time list as new components
                // over the same parameter models, then adds three more, giving positions 0 to 7.
                ItemList_2.Clear();
                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_VELOCITY_LIMIT], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_SOS_TIMER], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDec");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDec");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).CalPulseToSpeed();
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_OVERSPEED_THRESHOLD], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                // Position 5, deceleration delay: a plain box with no unit scaling.
                // ChangeDeceleration never hides it.
                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_DECELERATION_DELAY], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                // Positions 6 and 7 both edit SS2_MONITOR_DECELERATION, as a plain box and an
                // acceleration-calculating box. Like positions 2 and 3, only one is visible at a
                // time.
                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DECELERATION], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DECELERATION].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DECELERATION])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle; // board cast error event
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle; // board cast refresh event
                if (dev.SupportFunctionList[(int)SUPPORT_FUNC_INDEX.SAFE_P2] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC]._paraModelList[(int)SAFTY_SS2_PARA.SS2_MONITOR_DELTATIME_EXPONENT]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with monitoring pic
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden); // with decelration pic

                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).CalPulseToSpeed();
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Fills the second bound list in ItemList_2 order, mirroring the first list.
                _paraList_2.Clear();
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    _paraList_2.Add(ItemList_2[i].UISetting);

                    ActivateItem(_paraList_2[i]);
                }
                // Assigning through the setter, rather than the field, pushes the stored
                // activation state into every component just built. It must come last because the
                // setter needs RestartSetting and both lists.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)SAFETY_FUNC.SS2_FUNC].IsActivate;
                return true;
            }
            catch (Exception err)
            {
                // Unlike the other catch blocks in this class, this one does not call
                // GlobalVar.LogDebug.
                debugMsg = "::InitialUICompoment() : " + err.Message;
            }
            return false;
        }

        /// <summary>
        /// Handler for the check-type radio. Storing the index before setting CurrentTabIndex
        /// matters, because that setter refreshes focus markers using monitorIndex.
        /// </summary>
        public void ChangeTimeChart_MonitorType(int index)
        {
            monitorIndex = index;
            CurrentTabIndex = index;
            ChangeTimeChart_viaSetting();
        }

        /// <summary>
        /// Handler for the restart radio. The new index is not stored, because
        /// ChangeTimeChart_viaSetting reads RestartSetting's selection itself.
        /// </summary>
        public void ChangeTimeChart_AckBehavior(int index)
        {
            ChangeTimeChart_viaSetting();
        }

        /// <summary>
        /// Maps (check type, restart radio) to the chart image tab as check type × 2 + restart.
        /// Example: deceleration (1) with manual restart (1) gives tab 3. Any other combination
        /// leaves CurrentImgTabIndex unchanged.
        /// </summary>
        private void ChangeTimeChart_viaSetting()
        {

            // Reads RestartSetting without a null test, so this is valid only after
            // InitialUICompoment has created it.
            if ((monitorIndex == 0) && (RestartSetting.GetSelectRadio() == 0))
            {
                //monitoring && motion for restart
                CurrentImgTabIndex = 0;
            }
            else if ((monitorIndex == 0) && (RestartSetting.GetSelectRadio() == 1))
            {
                //monitoring && sos for restart
                CurrentImgTabIndex = 1;
            }
            else if ((monitorIndex == 1) && (RestartSetting.GetSelectRadio() == 0))
            {
                //decelartion && motion for restart
                CurrentImgTabIndex = 2;
            }
            else if ((monitorIndex == 1) && (RestartSetting.GetSelectRadio() == 1))
            {
                //decelartion && sos for restart
                CurrentImgTabIndex = 3;
            }

        }

        /// <summary>
        /// Shows the focus marker for the clicked component and hides it on the rest. The list
        /// comes from the check type (ItemList for 0, ItemList_2 for 1) and the marker slot from
        /// the restart radio (0 or 1). It also sets CurrentImgTabIndex using the same mapping as
        /// ChangeTimeChart_viaSetting. A null sender, as the setters pass, hides every marker in
        /// the chosen slot.
        /// </summary>
        public override void ParaSetting_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the active list and slot are touched. Markers in the other list or slot keep
            // whatever values they last had.
            if ((monitorIndex == 0) && (RestartSetting.GetSelectRadio() == 0))
            {
                //monitoring && motion for restart
                CurrentImgTabIndex = 0;
                // A marker becomes visible only when sender is this exact component instance and
                // it is enabled. Clicking a disabled box therefore leaves all markers hidden.
                for (int i = 0; i < ItemList.Count; i++)
                {

                    //Zero is current used tab image
                    if ((ItemList[i].UISetting is ParaEditBoxViewModel) || (ItemList[i].UISetting is ParaEditBoxAccCalViewModel))
                        if ((sender == (ItemList[i].UISetting)) && (ItemList[i].UISetting.IsEnable == true))
                        { ItemList[i].TabImgParaFocusList[0] = Visibility.Visible; }
                        else
                        { ItemList[i].TabImgParaFocusList[0] = Visibility.Hidden; }
                }
            }
            else if ((monitorIndex == 0) && (RestartSetting.GetSelectRadio() == 1))
            {
                //monitoring && sos for restart
                CurrentImgTabIndex = 1;
                for (int i = 0; i < ItemList.Count; i++)
                {
                    if ((ItemList[i].UISetting is ParaEditBoxViewModel) || (ItemList[i].UISetting is ParaEditBoxAccCalViewModel))
                        if ((sender == (ItemList[i].UISetting)) && (ItemList[i].UISetting.IsEnable == true))
                        { ItemList[i].TabImgParaFocusList[1] = Visibility.Visible; }
                        else
                        { ItemList[i].TabImgParaFocusList[1] = Visibility.Hidden; }
                }
            }
            else if ((monitorIndex == 1) && (RestartSetting.GetSelectRadio() == 0))
            {
                //decelartion && motion for restart
                CurrentImgTabIndex = 2;
                // Same rule as above, applied to the deceleration list's slot 0.
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    //Zero is current used tab image
                    if ((ItemList_2[i].UISetting is ParaEditBoxViewModel) || (ItemList_2[i].UISetting is ParaEditBoxAccCalViewModel))
                        if ((sender == (ItemList_2[i].UISetting)) && (ItemList_2[i].UISetting.IsEnable == true))
                        { ItemList_2[i].TabImgParaFocusList[0] = Visibility.Visible; }
                        else
                        { ItemList_2[i].TabImgParaFocusList[0] = Visibility.Hidden; }
                }
            }
            else if ((monitorIndex == 1) && (RestartSetting.GetSelectRadio() == 1))
            {
                //decelartion && sos for restart
                CurrentImgTabIndex = 3;
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if ((ItemList_2[i].UISetting is ParaEditBoxViewModel) || (ItemList_2[i].UISetting is ParaEditBoxAccCalViewModel))
                        if ((sender == (ItemList_2[i].UISetting)) && (ItemList_2[i].UISetting.IsEnable == true))
                        { ItemList_2[i].TabImgParaFocusList[1] = Visibility.Visible; }
                        else
                        { ItemList_2[i].TabImgParaFocusList[1] = Visibility.Hidden; }
                }
            }

        }

        /// <summary>
        /// Asks the host, if it registered a handler, to switch to the function page identified by
        /// FUNC_ID.ID_SOS for this device.
        /// </summary>
        public void JumpToPageClick()
        {
            if (SFuncJumpPageEventFunc != null)
            {
                SFuncJumpPageEventFunc(dev, FUNC_ID.ID_SOS);
            }
        }

        /// <summary>
        /// Stop-mode handler. Index 0 (stop by drive) shows one box of each time pair, positions 2
        /// and 3 in both lists. Index 1 (stop by controller) hides both time boxes. In either mode,
        /// dev.DecCalculateMethod picks which deceleration box (ItemList_2 position 6 or 7) stays
        /// visible. The positions assume the build order in InitialUICompoment.
        /// </summary>
        public void ChangeDeceleration(int index)
        {
            // Example with stop by drive and CAC_BY_TIME_155: the plain boxes 2 and 6 are shown
            // and the calculating boxes 3 and 7 are collapsed. With any other method it is the
            // reverse.
            if (index == 0) //Stop by drive
            {
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.CAC_BY_TIME_155)
                {
                    ItemList[2].UISetting.ItemVisibilty = Visibility.Visible;
                    ItemList_2[2].UISetting.ItemVisibilty = Visibility.Visible;
                    ItemList[3].UISetting.ItemVisibilty = Visibility.Collapsed;
                    ItemList_2[3].UISetting.ItemVisibilty = Visibility.Collapsed;

                    ItemList_2[6].UISetting.ItemVisibilty = Visibility.Visible;
                    ItemList_2[7].UISetting.ItemVisibilty = Visibility.Collapsed;
                }
                else
                {
                    ItemList[2].UISetting.ItemVisibilty = Visibility.Collapsed;
                    ItemList_2[2].UISetting.ItemVisibilty = Visibility.Collapsed;
                    ItemList[3].UISetting.ItemVisibilty = Visibility.Visible;
                    ItemList_2[3].UISetting.ItemVisibilty = Visibility.Visible;

                    ItemList_2[6].UISetting.ItemVisibilty = Visibility.Collapsed;
                    ItemList_2[7].UISetting.ItemVisibilty = Visibility.Visible;
                }
            }
            else //Stop by Controller
            {
                // Stop by controller collapses both time boxes in both lists, so neither takes
                // part in the visibility-filtered scaling below.
                ItemList[2].UISetting.ItemVisibilty = Visibility.Collapsed;
                ItemList_2[2].UISetting.ItemVisibilty = Visibility.Collapsed;
                ItemList[3].UISetting.ItemVisibilty = Visibility.Collapsed;
                ItemList_2[3].UISetting.ItemVisibilty = Visibility.Collapsed;
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.CAC_BY_TIME_155)
                {
                    ItemList_2[6].UISetting.ItemVisibilty = Visibility.Visible;
                    ItemList_2[7].UISetting.ItemVisibilty = Visibility.Collapsed;
                }
                else
                {
                    ItemList_2[6].UISetting.ItemVisibilty = Visibility.Collapsed;
                    ItemList_2[7].UISetting.ItemVisibilty = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Finds the smallest exponent value that every visible box sharing the changed box's
        /// exponent parameter can accept, then writes it to the exponent model and rescales those
        /// boxes. Items without a unit component return at once.
        /// </summary>
        protected override void ParaItemAutoScaling(ParaItemBase parItemModel)
        {
            if (parItemModel.UnitSetting == null) return;
            if (parItemModel.UnitSetting.Count <= 0) return;
            // Only the first unit component of the item is used as the exponent to adjust.
            ParaUnitScalingViewModel unitChange = (ParaUnitScalingViewModel)parItemModel.UnitSetting[0];
            List<ParaItemBase> scalingTargetParItems = new List<ParaItemBase>();
            scalingTargetParItems.Clear();
            // Boxes are grouped by the Modbus address of their exponent parameter, not by
            // component instance. The separate ParaUnitScalingViewModel objects built over one
            // exponent model therefore fall into the same group.
            for (int i = 0; i < ItemList.Count; i++)
            {
                if ((ItemList[i].UISetting.UnitSetting != null) && (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible) && (ItemList[i].UISetting.UnitSetting.Count > 0))
                    if (ItemList[i].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == unitChange.GetParaItemModel().ModbusAddress)
                        scalingTargetParItems.Add(ItemList[i].UISetting);
            }
            // Only visible boxes are gathered from both lists, so collapsed alternatives do not
            // constrain the exponent.
            for (int i = 0; i < ItemList_2.Count; i++)
            {
                if ((ItemList_2[i].UISetting.UnitSetting != null) && (ItemList_2[i].UISetting.ItemVisibilty == Visibility.Visible) && (ItemList_2[i].UISetting.UnitSetting.Count > 0))
                    if (ItemList_2[i].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == unitChange.GetParaItemModel().ModbusAddress)
                        scalingTargetParItems.Add(ItemList_2[i].UISetting);
            }

            //check min
            int minChecked = (int)unitChange.GetParaItemModel().RawMinVal;
            // Starts at RawMinVal and steps up one at a time while any checked box rejects the
            // candidate. A box that shares the trigger's ModbusParaIndex but is not the trigger is
            // skipped, so paired boxes over one parameter are checked once.
            bool isChecked = true;
            // Example: range 0 to 3, current value 2. Candidate 0 fails for some box and candidate
            // 1 passes for all, so the loop stops at 1, which then replaces 2. If every candidate
            // fails, the loop ends at RawMaxVal + 1.
            while ((minChecked <= unitChange.GetParaItemModel().RawMaxVal) && (isChecked == true))
            {
                isChecked = false;
                for (int i = 0; i < scalingTargetParItems.Count; i++)
                {
                    // isChecked is reset on each pass and set again by any failure. The loop
                    // therefore exits at the first candidate that all checked boxes accept.
                    if ((scalingTargetParItems[i] == parItemModel) || (scalingTargetParItems[i].GetParaItemModel().ModbusParaIndex != parItemModel.GetParaItemModel().ModbusParaIndex))
                        isChecked |= !CheckScalingFactor(scalingTargetParItems[i].GetParaItemModel(), (int)unitChange.GetParaItemModel().SettingVal, minChecked);
                }
                if (isChecked == true) { minChecked++; }
            }
            // If the found value equals the current exponent, nothing is written and no box is
            // rescaled.
            if (minChecked == unitChange.GetParaItemModel().SettingVal) return; //no need to update
            // Clamps the overshoot left by a failed search: with a maximum of 3, a result of 4
            // becomes 3.
            if (minChecked > unitChange.GetParaItemModel().RawMaxVal) { minChecked = (int)unitChange.GetParaItemModel().RawMaxVal; }
            unitChange.GetParaItemModel().SettingVal = minChecked;
            unitChange.GetParaItemModel().SettingVal_B = minChecked;
            // Both SettingVal and SettingVal_B hold the new exponent before each grouped box is
            // redisplayed at the new scaling.
            for (int i = 0; i < scalingTargetParItems.Count; i++)
            {
                UpdateParaSettingItemScaling(scalingTargetParItems[i]);
            }

        }

        /// <summary>
        /// Converts every box that has a unit component from its displayed value to pulses, then
        /// runs that box's own auto-scaling handler. It does nothing when no exponent components
        /// were created.
        /// </summary>
        public override void AllFuncParaAutoScaling()
        {
            if (ExponentList.Count == 0) return;
            for (int i = 0; i < ItemList.Count; i++)
            {
                if ((ItemList[i].UISetting.UnitSetting != null) && (ItemList[i].UISetting.UnitSetting.Count > 0))
                {
                    // Plain boxes convert their value directly. Acceleration-calculating boxes
                    // recompute pulses from their parameter source. Any other component type skips
                    // conversion but still gets AutoScalingHandle.
                    if (ItemList[i].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList[i].UISetting).ConvertToPulse();
                    }
                    else if (ItemList[i].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList[i].UISetting).CalAccToPulseUseParSource();
                    }

                    ItemList[i].UISetting.AutoScalingHandle();
                }
            }
            for (int i = 0; i < ItemList_2.Count; i++)
            {
                if ((ItemList_2[i].UISetting.UnitSetting != null) && (ItemList_2[i].UISetting.UnitSetting.Count > 0))
                {
                    if (ItemList_2[i].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList_2[i].UISetting).ConvertToPulse();
                    }
                    else if (ItemList_2[i].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList_2[i].UISetting).CalAccToPulseUseParSource();
                    }

                    ItemList_2[i].UISetting.AutoScalingHandle();
                }
            }
        }

        /// <summary>
        /// Re-runs the exponent search for each visible box in both lists, so each exponent group
        /// is recomputed once per visible member. Any exception is logged and ends the pass early.
        /// </summary>
        public override void UpdateScaling()
        {

            try
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    // Collapsed boxes are skipped here and are also excluded as constraints inside
                    // ParaItemAutoScaling.
                    if (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible)
                        ParaItemAutoScaling(ItemList[i].UISetting);
                }

                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting.ItemVisibilty == Visibility.Visible)
                        ParaItemAutoScaling(ItemList_2[i].UISetting);
                }
            }
            catch (Exception e)
            {
                debugMsg = "::UpdateScaling() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }
    }
}
