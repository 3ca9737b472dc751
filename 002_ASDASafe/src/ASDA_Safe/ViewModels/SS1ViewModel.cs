/*
 * Builds and drives the SS1 settings page: three radio selectors (monitoring type, stop mode, SBC
 * use), a brake delay box taken from the SBC group, a digital I/O assignment panel, and two
 * parallel lists of parameter editors, one per monitoring type. InitialUICompoment creates every
 * component against the device's parameter models and wires error, refresh and auto-scaling
 * callbacks. It ends by assigning EnableFunc, which pushes the group's activation state to all of
 * them. Radio changes feed monitorIndex and the SBC selection, and these two values together pick
 * one of four chart images and which focus slot to mark. Auto-scaling searches the smallest
 * exponent value that every visible editor sharing that exponent register accepts, writes it to
 * the model, and rescales those editors.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using System.Windows;
using ASDA_Safety;
using ASDA_Safety.ViewModels;
using ValvoRix;
using ASDA_Safety.ViewModels.ParaComponment;
using ASDA_Safety.Models;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Page model for the SS1 group; most state is kept in the device's parameter models reached
    /// through dev.ParaWorker, and this class only creates views over them and keeps their
    /// visibility and enable flags consistent.
    /// </summary>
    public class SS1ViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Selector over SS1 parameter 7; its selection index becomes monitorIndex through
        /// ChangePage_MonitorType and decides which of the two editor lists is active.
        /// </summary>
        ParaRadioViewModel TypeSetting;
        /// <summary>
        /// Selector over the group's common stop-mode parameter; changes go to ChangeDeceleration,
        /// which shows or hides the deceleration editors by fixed list position.
        /// </summary>
        ParaRadioViewModel StopSetting;
        /// <summary>
        /// Selector over SS1 parameter 9; selection 0 is the first item added, and only in that
        /// case is the brake delay box shown and enabled.
        /// </summary>
        ParaRadioViewModel ActiveSBC;
        /// <summary>
        /// Editor over parameter 0 of the SBC group rather than the SS1 group, so edits here change
        /// a model that another group also owns.
        /// </summary>
        ParaEditBoxViewModel BarkeTimeDelay;
        #region UI Binding

        /// <summary>
        /// Second-tab counterpart of the base ItemList; each entry pairs an editor with two
        /// focus-marker slots, and ChangeDeceleration relies on the exact positions
        /// InitialUICompoment gives them.
        /// </summary>
        public BindableCollection<ParaSettingItem> ItemList_2 { get; set; } = new BindableCollection<ParaSettingItem>();
        /// <summary>
        /// Starts collapsed; BarkeTime_PreviewMouseDown is the only place that makes it Visible,
        /// and every pass through ParaSetting_PreviewMouseDown collapses it again.
        /// </summary>
        private Visibility _barkeTimeFocus = Visibility.Collapsed;
        public Visibility BarkeTimeFocus
        {
            get => _barkeTimeFocus;
            set
            {
                _barkeTimeFocus = value;
                NotifyOfPropertyChange(() => BarkeTimeFocus);
            }
        }
        /// <summary>
        /// Backing field for CurrentTabIndex; assigning the field directly skips the focus refresh
        /// and change notification that the property setter performs.
        /// </summary>
        public int _currentTabIndex;
        /// <summary>
        /// Holds the same editor objects as ItemList_2, in the same order, so the view can bind to
        /// the editors alone.
        /// </summary>
        public BindableCollection<ParaItemBase> _paraList_2 = new BindableCollection<ParaItemBase>();

        #endregion

        /// <summary>
        /// The base constructor runs first, so dev is set before UpdateUIComponment runs; the null
        /// checks in UpdateUIComponment let it run even when InitialUICompoment has not yet created
        /// the selectors.
        /// </summary>
        public SS1ViewModel(SM_Device pDev) : base(pDev)
        {
            UpdateUIComponment();
        }

        /// <summary>
        /// Always Hidden on this page, whatever the device state.
        /// </summary>
        public Visibility VisEnableHint
        {
            get
            {
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification; adding or removing items
        /// relies on the collection's own notifications.
        /// </summary>
        public BindableCollection<ParaItemBase> ParaSettingList_2
        {
            get => _paraList_2;
            set
            {
                _paraList_2 = value;
                NotifyOfPropertyChange(() => ParaSettingList_2);
            }
        }

        /// <summary>
        /// The getter rereads IsActivate from the device's SS1 group on each access, so the cached
        /// _enableFunc is only a mirror and a change made elsewhere in the group shows up on the
        /// next read.
        /// </summary>
        public override bool EnableFunc
        {
            // Reading the value also overwrites the cached field with the device state.
            get
            {
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1].IsActivate;
                return _enableFunc;
            }
            // Writes the flag back to the device group, then makes every editor, the I/O panel and
            // the selectors follow it, then recomputes the focus markers and, when switching off,
            // clears the page error.
            set
            {
                _enableFunc = value;
                // Stored on the device first, so the getter already returns the new value while
                // the components below are still being updated.
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1].IsActivate = _enableFunc;

                // Every editor on both tabs follows the flag, hidden ones included, so switching
                // tabs later needs no extra enable step.
                for (int i = 0; i < ParaSettingList.Count; i++)
                {

                    ParaSettingList[i].IsEnable = _enableFunc;
                }
                for (int i = 0; i < ParaSettingList_2.Count; i++)
                {

                    ParaSettingList_2[i].IsEnable = _enableFunc;
                }
                // Both the input side and the output side of the I/O assignment follow the same
                // flag.
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;

                }
                if (StopSetting != null)
                {
                    StopSetting.IsEnable = _enableFunc;
                }
                if (TypeSetting != null)
                {
                    TypeSetting.IsEnable = _enableFunc;
                }
                if (ActiveSBC != null)
                {
                    ActiveSBC.IsEnable = _enableFunc;
                }
                // ActiveSBC is dereferenced without its own check here; InitialUICompoment creates
                // ActiveSBC before BarkeTimeDelay, so a non-null BarkeTimeDelay means ActiveSBC
                // exists too.
                if (BarkeTimeDelay != null)
                {
                    // With SBC selection 0 the delay box is shown and follows the page flag; with
                    // any other selection it is collapsed and kept disabled even when the function
                    // is on.
                    if (ActiveSBC.GetSelectRadio() == 0)
                    {
                        BarkeTimeDelay.ItemVisibilty = Visibility.Visible;
                        BarkeTimeDelay.IsEnable = _enableFunc;
                    }
                    else
                    {
                        BarkeTimeDelay.ItemVisibilty = Visibility.Collapsed;
                        BarkeTimeDelay.IsEnable = false;
                    }
                }
                //Tab 顯示選取
                ParaSetting_PreviewMouseDown(null, null);

                //當功能被關閉，組件Error不再觸發
                if (_enableFunc == false)
                {
                    // Cleared directly and announced, because disabled editors no longer count in
                    // CheckComponentErrors and an error raised earlier would otherwise stay shown.
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }

            }
        }

        /// <summary>
        /// Always Collapsed on this page.
        /// </summary>
        public override Visibility JumpHintVis
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Redraws every component from its model after the device values may have changed, then
        /// recomputes the page's modified flag from the refreshed components.
        /// </summary>
        public override void UpdateUIComponment()
        {
            // Both hint properties return constants, but the notifications still make the view
            // read them.
            NotifyOfPropertyChange(() => VisEnableHint);
            NotifyOfPropertyChange(() => JumpHintVis);

            if (ActiveSBC != null)
            {
                ActiveSBC.UpdateParaDisplay();
            }
            if (StopSetting != null)
            {
                StopSetting.UpdateParaDisplay();
            }
            if (TypeSetting != null)
            {
                TypeSetting.UpdateParaDisplay();
            }
            if (BarkeTimeDelay != null)
            {
                BarkeTimeDelay.UpdateParaDisplay();
            }

            // ParaSettingList and ParaSettingList_2 hold the same objects as ItemList and
            // ItemList_2, so this refreshes every editor on both tabs once.
            for (int i = 0; i < ParaSettingList.Count; i++)
            {

                ParaSettingList[i].UpdateParaDisplay();
            }
            for (int i = 0; i < ParaSettingList_2.Count; i++)
            {

                ParaSettingList_2[i].UpdateParaDisplay();
            }
            // Recomputes which DIO index the panel shows for the SS1 input and output codes.
            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            // Runs last so that the modified check sees values that have just been redisplayed.
            IsAnyModified = CheckAnyModified();
        }


        /// <summary>
        /// Changing the tab recomputes the focus markers for the new list pair and redisplays both
        /// lists, so values edited on the other tab appear current.
        /// </summary>
        public int CurrentTabIndex
        {
            get => _currentTabIndex;
            set
            {
                // Stored before the focus refresh; ParaSetting_PreviewMouseDown reads
                // monitorIndex, not this field, to pick the list.
                _currentTabIndex = value;

                //Tab 顯示選取
                ParaSetting_PreviewMouseDown(null, null);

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
        /// ORs Is_Modified over the I/O panel, both editor lists, the exponent editors and the four
        /// standalone components, and raises a ParaName change on each one checked (exponent
        /// editors excepted) so bindings on that property re-read.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            bool HasChange = false;

            try
            {
                // The I/O panel is asked to re-announce Is_Modified whether or not it changed.
                if (DIOAssign != null)
                {
                    HasChange |= DIOAssign.Is_Modified;
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }

                if (ParaSettingList != null)
                {

                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        HasChange |= ParaSettingList[i].Is_Modified;
                        // The lambda only names the member for the notification, so capturing the
                        // loop variable i does no harm here.
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }
                if (ParaSettingList_2 != null)
                {

                    for (int i = 0; i < ParaSettingList_2.Count; i++)
                    {
                        HasChange |= ParaSettingList_2[i].Is_Modified;
                        ParaSettingList_2[i].NotifyOfPropertyChange(() => ParaSettingList_2[i].ParaName);
                    }
                }

                // Exponent editors add to the result but get no notification.
                if (ExponentList != null)
                {
                    for (int i = 0; i < ExponentList.Count; i++)
                    {
                        HasChange |= ExponentList[i].Is_Modified;
                    }
                }
                {
                    // This block has no null checks; if any of the four components does not exist
                    // yet, the resulting exception is caught below and the method returns false.
                    HasChange |= TypeSetting.Is_Modified;
                    TypeSetting.NotifyOfPropertyChange(() => TypeSetting.ParaName);
                    HasChange |= StopSetting.Is_Modified;
                    StopSetting.NotifyOfPropertyChange(() => StopSetting.ParaName);
                    HasChange |= ActiveSBC.Is_Modified;
                    ActiveSBC.NotifyOfPropertyChange(() => ActiveSBC.ParaName);
                    HasChange |= BarkeTimeDelay.Is_Modified;
                    BarkeTimeDelay.NotifyOfPropertyChange(() => BarkeTimeDelay.ParaName);
                }

                return HasChange;
            }
            catch (Exception e)
            {
                // Any exception makes the page report "not modified" and only leaves a debug log
                // entry.
                debugMsg = "::CheckAnyModified() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// An editor error counts only while that editor is enabled, so disabling the function or
        /// collapsing an option hides its pending errors; I/O errors count whether enabled or not.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool err = false;

            try
            {
                if (DIOAssign != null)
                {
                    err |= DIOAssign.DIHasError;
                    err |= DIOAssign.DOHasError;
                }
                // Only the two editor lists are checked here; the radio selectors and the brake
                // delay box are not part of this result.
                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        err |= (ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable);
                    }
                }
                if (ItemList_2 != null)
                {
                    for (int i = 0; i < ItemList_2.Count; i++)
                    {
                        err |= (ItemList_2[i].UISetting.HasError && ItemList_2[i].UISetting.IsEnable);
                    }
                }

                return err;
            }
            catch (Exception e)
            {
                debugMsg = "::CheckComponentErrors() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            // Reached only after an exception, which the method turns into "no errors".
            return false;
        }

        /// <summary>
        /// Creates every component against the device's SS1 parameter models and wires its
        /// callbacks, fills both lists in a fixed order that ChangeDeceleration depends on, then
        /// applies the activation state; returns false if any step throws.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                //垂直頁面切換
                TypeSetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[7]);
                // Radio index 0 selects the time-monitoring layout and index 1 the deceleration
                // layout; ChangePage_MonitorType copies that index into monitorIndex.
                TypeSetting.AddRadioItem("SS1 with Time Monitoring");
                TypeSetting.AddRadioItem("SS1 with Deceleration");
                // The stored parameter value is used as the radio index, so SettingVal 1 selects
                // the second item.
                TypeSetting.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[7].SettingVal);
                // Only later selection changes go through ChangePage_MonitorType; this initial
                // selection does not set monitorIndex, which keeps its default of 0.
                TypeSetting.SetChangeItemFunc(ChangePage_MonitorType);
                TypeSetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ActivateItem(TypeSetting);

                //垂直頁面切換
                StopSetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[(int)SAFETY_COMMON_PARA.COMMON_StopMode]);
                StopSetting.AddRadioItem("Stop by Drive");
                StopSetting.AddRadioItem("Stop by Controller");
                StopSetting.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[(int)SAFETY_COMMON_PARA.COMMON_StopMode].SettingVal);
                StopSetting.SetChangeItemFunc(ChangeDeceleration);
                StopSetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ActivateItem(StopSetting);

                // Items are added with explicit raw values, STO_SWITCH.ENABLE for the first and 0
                // for the second, while ChangePage_ActiveSBC and GetSelectRadio work with the item
                // position instead.
                ActiveSBC = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[9]);
                ActiveSBC.AddRadioItem(GlobalVar.LoadMessage("StrSS1-P9_1", "with SBC"), (long)STO_SWITCH.ENABLE);
                ActiveSBC.AddRadioItem(GlobalVar.LoadMessage("StrSS1-P9_2", "without SBC"), 0L);
                ActiveSBC.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ActiveSBC.SetChangeItemFunc(ChangePage_ActiveSBC);
                ActivateItem(ActiveSBC);


                //Barke Time 特殊顯示
                BarkeTimeFocus = Visibility.Collapsed;
                // The second argument is false here, as for the other editors that get no unit
                // conversion delegates.
                BarkeTimeDelay = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SBC]._paraModelList[0], false);
                BarkeTimeDelay.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                BarkeTimeDelay.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ActivateItem(BarkeTimeDelay);


                //Digital Input & Output Setting Settings Area
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SS1, DSO_CODE.dSSO);
                DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(ErrorHandle);
                DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(RefreshAllFuncStatusHandle);
                ActivateItem(DIOAssign);

                //************************ Parameter BindableCollection Setting *************************
                ItemList.Clear();
                //SS1 Decelelration to SBC10
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0], false)
                });
                // Every editor reports errors to ErrorHandle and refresh requests to
                // RefreshAllFuncStatusHandle, which lets one edit re-evaluate the whole page.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                // Two slots per item: slot 0 marks focus when the second SBC selection is chosen
                // and slot 1 when the first is, matching ParaSetting_PreviewMouseDown.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                //SS1 Time Monitoring to SBC10
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[1], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                //SS1 Acceleration to SBC10
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[2], true)
                });
                // The precision lookup is installed on the shared model itself, so each editor
                // built over SS1 parameter 2 reads the same precision type.
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[2].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                //SS1 Deceleration to SBC10          
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                // From support level 2 on, each unit-aware editor gets its own exponent editor
                // over SS1 parameter 10; all these exponent editors wrap the same model, so one
                // value is shared by all of them.
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                // An edit on this item starts ParaItemAutoScaling with this editor as the trigger.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                //SS1 Acc/Dec Time Limit to SBC10
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3])
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDec");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDec");
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList[ItemList.Count - 1].UISetting).CalPulseToSpeed();
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                //SS1 Zero speed to First SBC10
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[4], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                {
                    // The same editor objects are added to ParaSettingList in ItemList order and
                    // activated through the conductor, so index i in both lists refers to one
                    // editor.
                    ParaSettingList.Clear();
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        ParaSettingList.Add(ItemList[i].UISetting);
                        ActivateItem(ParaSettingList[i]);
                    }
                }

                //************************************ PageList 2 *********************************************
                ItemList_2.Clear();
                //SS1 Decelelration to SBC20
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[0], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                //SS1 Time Monitoring to SBC20
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[1], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                //SS1 Acceleration to SBC20
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[2], true)
                });
                // Repeats the assignment made for the first tab on the same shared model, so the
                // second write changes nothing.
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[2].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;


                //SS1 Deceleration to SBC20               
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                //SS1 Acc/Dec Time Limit to SBC20
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[3])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDec");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDec");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).CalPulseToSpeed();
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;


                //SS1 Zero speed to First SBC20
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[4], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);


                //SS1 Torque to First SBC10
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[6], false)
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                //SS1 Torque Decrease Gradient to First SBC10
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[5], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[5].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                //SS1 Torque Decrease Time Limit to First SBC10
                ItemList_2.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxAccCalViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[5])
                });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                if (dev.SupportFunctionList[(int)SAFETY_FUNCTION.SS1] >= 2)
                {
                    ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1]._paraModelList[10]));
                    ItemList_2[ItemList_2.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                }
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList_2[ItemList_2.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignTimeDisplayKey("StrJumpTimeDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).AssignSpeedDisplayKey("StrJumpSpeedDecLimit");
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).UnitChangeEventFunc = dev.ParaWorker.unitSelecter.GetSelectedUnit;
                ((ParaEditBoxAccCalViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).CalPulseToSpeed();
                ItemList_2[ItemList_2.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                {

                    // Mirrors ItemList_2 into ParaSettingList_2 in the same order, as was done for
                    // the first tab.
                    ParaSettingList_2.Clear();
                    for (int i = 0; i < ItemList_2.Count; i++)
                    {
                        ParaSettingList_2.Add(ItemList_2[i].UISetting);
                        ActivateItem(ParaSettingList_2[i]);

                    }
                }

                // Runs the EnableFunc setter last, after every component exists, so that all of
                // them get the group's activation state and the brake delay box gets its
                // SBC-dependent visibility.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.SS1].IsActivate;
                return true;
            }
            catch (Exception e)
            {
                // The message is stored but not logged here, unlike in the other handlers; the
                // false return tells the caller that setup failed.
                debugMsg = "::InitialUICompoment() : " + e.Message;
            }


            return false;
        }

        /// <summary>
        /// Handles a monitoring-type change: the index becomes monitorIndex before CurrentTabIndex
        /// is set, because the tab setter recomputes focus markers from monitorIndex.
        /// </summary>
        public void ChangePage_MonitorType(int index)
        {
            // Saved for ChangeTimeChart_viaSetting and ParaSetting_PreviewMouseDown, which pick
            // the chart image and the editor list from it.
            monitorIndex = index;
            CurrentTabIndex = index;//垂直切換
            ChangeTimeChart_viaSetting();
        }

        /// <summary>
        /// Handles an SBC selection change: selection 0 shows and enables the brake delay box, any
        /// other collapses and disables it, then clears the brake focus and picks a new chart
        /// image.
        /// </summary>
        public void ChangePage_ActiveSBC(int index)
        {

            if (index == 0)
            {
                BarkeTimeDelay.ItemVisibilty = Visibility.Visible;
                // Enabled unconditionally here, unlike the EnableFunc setter, which uses the page
                // flag in this case.
                BarkeTimeDelay.IsEnable = true;

            }
            else
            {
                BarkeTimeDelay.ItemVisibilty = Visibility.Collapsed;
                BarkeTimeDelay.IsEnable = false;
            }
            BarkeTimeFocus = Visibility.Collapsed;
            ChangeTimeChart_viaSetting();
        }
        /// <summary>
        /// Set only by ChangePage_MonitorType; it stays 0 until the first monitoring-type change.
        /// </summary>
        private int monitorIndex;

        /// <summary>
        /// Maps the two selections to one of four chart images: monitor 0 with SBC selection 1
        /// gives 0, monitor 0 with 0 gives 1, monitor 1 with 1 gives 2, monitor 1 with 0 gives 3;
        /// for example time monitoring with the first SBC item selected gives image 1.
        /// </summary>
        public void ChangeTimeChart_viaSetting()
        {
            if (monitorIndex == 0 && ActiveSBC.GetSelectRadio() == 1)
            {
                CurrentImgTabIndex = 0;
                return;
            }
            if (monitorIndex == 0 && ActiveSBC.GetSelectRadio() == 0)
            {
                CurrentImgTabIndex = 1;
                return;
            }
            if (monitorIndex == 1 && ActiveSBC.GetSelectRadio() == 1)
            {
                CurrentImgTabIndex = 2;
                return;
            }
            // If either value is outside 0 and 1, no case matches and the current image is left as
            // it is.
            if (monitorIndex == 1 && ActiveSBC.GetSelectRadio() == 0)
            {
                CurrentImgTabIndex = 3;
                return;
            }
        }

        /// <summary>
        /// Picks the chart image the same way as ChangeTimeChart_viaSetting, then marks focus only
        /// on the editor that raised the event, in the active list and in the slot for the SBC
        /// selection; a null sender clears every marker in that slot.
        /// </summary>
        public override void ParaSetting_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (monitorIndex == 0 && ActiveSBC.GetSelectRadio() == 1)
            {
                CurrentImgTabIndex = 0;
                // monitorIndex 0 uses the first-tab list; the other list's markers are left
                // unchanged.
                for (int i = 0; i < ItemList.Count; i++)
                {
                    if (ItemList[i].UISetting is ParaEditBoxViewModel || ItemList[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        // A disabled editor never gets a marker, even when it raised the event.
                        if (sender == ItemList[i].UISetting && ItemList[i].UISetting.IsEnable == true)
                        {
                            // Slot 0 goes with SBC selection 1 and slot 1 with selection 0, in
                            // both lists.
                            ItemList[i].TabImgParaFocusList[0] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList[i].TabImgParaFocusList[0] = Visibility.Hidden;
                        }
                    }
                }
            }
            else if (monitorIndex == 0 && ActiveSBC.GetSelectRadio() == 0)
            {
                CurrentImgTabIndex = 1;
                for (int i = 0; i < ItemList.Count; i++)
                {
                    if (ItemList[i].UISetting is ParaEditBoxViewModel || ItemList[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        if (sender == ItemList[i].UISetting && ItemList[i].UISetting.IsEnable == true)
                        {
                            ItemList[i].TabImgParaFocusList[1] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList[i].TabImgParaFocusList[1] = Visibility.Hidden;
                        }
                    }
                }
            }
            else if (monitorIndex == 1 && ActiveSBC.GetSelectRadio() == 1)
            {
                CurrentImgTabIndex = 2;
                // monitorIndex 1 works on the second-tab list with the same slot rules.
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting is ParaEditBoxViewModel || ItemList_2[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        if (sender == ItemList_2[i].UISetting && ItemList_2[i].UISetting.IsEnable == true)
                        {
                            ItemList_2[i].TabImgParaFocusList[0] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList_2[i].TabImgParaFocusList[0] = Visibility.Hidden;
                        }
                    }
                }
            }
            else if (monitorIndex == 1 && ActiveSBC.GetSelectRadio() == 0)
            {
                CurrentImgTabIndex = 3;
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting is ParaEditBoxViewModel || ItemList_2[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        if (sender == ItemList_2[i].UISetting && ItemList_2[i].UISetting.IsEnable == true)
                        {
                            ItemList_2[i].TabImgParaFocusList[1] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList_2[i].TabImgParaFocusList[1] = Visibility.Hidden;
                        }
                    }
                }
            }

            // Any click on a parameter editor takes the highlight away from the brake delay box.
            BarkeTimeFocus = Visibility.Collapsed;
        }

        /// <summary>
        /// The call with a null sender clears every editor marker and collapses the brake focus, so
        /// the brake focus must be made visible after it, as done here.
        /// </summary>
        public void BarkeTime_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ParaSetting_PreviewMouseDown(null, null);
            BarkeTimeFocus = Visibility.Visible;
        }
        /// <summary>
        /// Shows or hides the deceleration editors by fixed list positions set in
        /// InitialUICompoment: 3 is the deceleration value, 4 its time form, and in the second list
        /// 7 is the torque gradient and 8 its time form.
        /// </summary>
        public void ChangeDeceleration(int index)
        {
            // Stop-mode selection 0 is the first item added to StopSetting.
            if (index == 0)
            {

                // The device's deceleration calculation method decides whether the value form or
                // the time form is shown; in deceleration-speed mode positions 3 and 7 are visible
                // and 4 and 8 collapsed.
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.deceleration_speed_mode)
                {
                    ItemList[3].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//Dec
                    ItemList_2[3].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//Dec

                    ItemList[4].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//ACC/DecT                  
                    ItemList_2[4].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//Tdec                   
                    ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//DecT

                }
                else
                {
                    ItemList[3].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//Dec

                    ItemList_2[3].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//Dec


                    ItemList[4].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//ACC/DecT

                    ItemList_2[4].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//Tdec
                    ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//DecT

                }


            }
            else
            {
                ItemList[3].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//dec
                ItemList[4].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//ACC/DecT

                ItemList_2[3].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                ItemList_2[4].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                if (dev.DecCalculateMethod == DEC_CAL_METHOD.deceleration_speed_mode)
                {
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//Tdec
                    ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;//DecT
                }
                else
                {
                    ItemList_2[7].UISetting.ItemVisibilty = System.Windows.Visibility.Collapsed;
                    ItemList_2[8].UISetting.ItemVisibilty = System.Windows.Visibility.Visible;//DecT
                }
            }
        }

        /// <summary>
        /// For the exponent editor attached to the triggered item, finds the smallest exponent
        /// value from RawMinVal upward that CheckScalingFactor accepts for every affected item,
        /// writes it to the shared model and rescales those items; items without an exponent editor
        /// return at once.
        /// </summary>
        protected override void ParaItemAutoScaling(ParaItemBase parItemModel)
        {
            if ((parItemModel.UnitSetting == null) || (parItemModel.UnitSetting.Count <= 0))
            {
                return;
            }
            ParaUnitScalingViewModel ExChangeParItemModel;
            // Only the first unit setting is used, and it is expected to be a
            // ParaUnitScalingViewModel.
            ExChangeParItemModel = (ParaUnitScalingViewModel)parItemModel.UnitSetting[0];
            List<ParaItemBase> ExChangeParItemList = new List<ParaItemBase>();
            ExChangeParItemList.Clear();

            // Collects the visible editors, on both tabs, whose exponent editor points at the same
            // register, matched by ModbusAddress; hidden alternative forms do not constrain the
            // result.
            for (int i = 0; i < ItemList.Count; i++)
            {
                //轉換值都是pulse， 當轉換比例也相同，就不用AutoScale要寫反而鎖死
                if ((ItemList[i].UISetting.UnitSetting != null) && (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible) && (ItemList[i].UISetting.UnitSetting.Count > 0) && (ItemList[i].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == ExChangeParItemModel.GetParaItemModel().ModbusAddress))
                {
                    ExChangeParItemList.Add(ItemList[i].UISetting);
                }
            }

            for (int i = 0; i < ItemList_2.Count; i++)
            {
                //轉換值都是pulse， 當轉換比例也相同，就不用AutoScale要寫反而鎖死
                if ((ItemList_2[i].UISetting.UnitSetting != null) && (ItemList_2[i].UISetting.ItemVisibilty == Visibility.Visible) && (ItemList_2[i].UISetting.UnitSetting.Count > 0) && (ItemList_2[i].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == ExChangeParItemModel.GetParaItemModel().ModbusAddress))
                {
                    ExChangeParItemList.Add(ItemList_2[i].UISetting);
                }
            }

            //設定值由小往大測試合法可設定數值，以第一個合法數值為最終的設定值
            int SetValue, i2;
            bool HasInvalidPara;
            // The scan starts at the register's raw minimum, so the smallest acceptable exponent
            // wins even when the current one would also pass.
            SetValue = (int)ExChangeParItemModel.GetParaItemModel().RawMinVal;
            HasInvalidPara = true;
            while (SetValue <= (int)ExChangeParItemModel.GetParaItemModel().RawMaxVal && HasInvalidPara)
            {
                HasInvalidPara = false;
                for (i2 = 0; i2 < ExChangeParItemList.Count; i2++)
                {
                    //把當前設定值和所有列表中值有差的當參數都試過
                    if (ExChangeParItemList[i2] == parItemModel || ExChangeParItemList[i2].GetParaItemModel().ModbusParaIndex != parItemModel.GetParaItemModel().ModbusParaIndex)
                    {
                        HasInvalidPara |= !CheckScalingFactor(ExChangeParItemList[i2].GetParaItemModel(), (int)ExChangeParItemModel.GetParaItemModel().SettingVal, SetValue);
                    }
                }


                // Example: RawMinVal 0 and RawMaxVal 3, candidate 0 fails and 1 passes, so the
                // loop stops with SetValue 1; if no candidate passes, SetValue ends at 4.
                if (HasInvalidPara == true)
                {
                    //目前數值檢查參數不合法，還有下個數值可檢查
                    SetValue++;
                }
            }

            // When the chosen value equals the stored one, nothing is written and no item is
            // rescaled.
            if (SetValue == ExChangeParItemModel.GetParaItemModel().SettingVal)
            {//沒有改變
                return;
            }
            else
            {//更改數值

                // If every candidate failed, SetValue is one past RawMaxVal and is clamped to
                // RawMaxVal here, so the largest exponent is written anyway.
                if (SetValue > (int)ExChangeParItemModel.GetParaItemModel().RawMaxVal)
                {
                    SetValue = (int)ExChangeParItemModel.GetParaItemModel().RawMaxVal;
                }

                // Both SettingVal and SettingVal_B get the new exponent.
                ExChangeParItemModel.GetParaItemModel().SettingVal = (long)SetValue;
                ExChangeParItemModel.GetParaItemModel().SettingVal_B = (long)SetValue;

                //實際在物理暫存器做更動
                for (i2 = 0; i2 < ExChangeParItemList.Count; i2++)
                {
                    // Each collected editor, the trigger included, is rescaled to the new
                    // exponent.
                    UpdateParaSettingItemScaling(ExChangeParItemList[i2]);
                }
            }
        }
        /// <summary>
        /// Applies auto-scaling to every unit-aware editor on both tabs, hidden ones included; each
        /// one is first brought back to pulses and then scaled by its own handler.
        /// </summary>
        public override void AllFuncParaAutoScaling()
        {//使用current轉換，先統一轉換單位，再統一去判斷
            // With no exponent editors, which happens when support level is below 2, there is
            // nothing to scale.
            if (ExponentList.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ItemList.Count; i++)
            {
                //一般參數先轉換單位
                if ((ItemList[i].UISetting.UnitSetting != null) && (ItemList[i].UISetting.UnitSetting.Count > 0))
                {
                    // The two editor kinds convert back to pulses in different ways, the time-form
                    // editor recalculating from its source parameter.
                    if (ItemList[i].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList[i].UISetting).ConvertToPulse();
                    }
                    else if (ItemList[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList[i].UISetting).CalAccToPulseUseParSource();
                    }

                    //一般參數做Auto Scale
                    ItemList[i].UISetting.AutoScalingHandle();
                }
            }
            for (int i = 0; i < ItemList_2.Count; i++)
            {

                //一般參數先轉換單位
                if ((ItemList_2[i].UISetting.UnitSetting != null) && (ItemList_2[i].UISetting.UnitSetting.Count > 0))
                {
                    if (ItemList_2[i].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList_2[i].UISetting).ConvertToPulse();
                    }
                    else if (ItemList_2[i].UISetting is ASDA_Safety.ViewModels.ParaComponment.ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList_2[i].UISetting).CalAccToPulseUseParSource();
                    }

                    //一般參數做Auto Scale
                    ItemList_2[i].UISetting.AutoScalingHandle();
                }
            }
        }
        /// <summary>
        /// Reruns ParaItemAutoScaling for each visible editor on both tabs in list order, so a
        /// later item can change an exponent that an earlier item already set; any exception stops
        /// the pass and is only logged.
        /// </summary>
        public override void UpdateScaling()
        {
            try
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    // Collapsed editors are skipped, matching the visibility filter inside
                    // ParaItemAutoScaling.
                    if (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible)
                    {
                       
                        ParaItemAutoScaling(ItemList[i].UISetting);


                    }

                }
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting.ItemVisibilty == Visibility.Visible)
                    {                      
                        ParaItemAutoScaling(ItemList_2[i].UISetting);                       
                    }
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
