/*
 * Builds and runs a two-tab settings page for one safety function, where each tab pairs a safe
 * digital input/output assignment view model with a list of parameter editors bound to one
 * parameter group of the device. InitialUICompoment creates both tabs in one pass. Each editor
 * wraps a parameter model taken from the device's ParaWorker, gets this page's ErrorHandle and
 * RefreshAllFuncStatusHandle as callbacks, and is activated as a Caliburn.Micro child. The
 * UI-facing lists are filled in the same order as ItemList and ItemList_2, so an index means the
 * same item in both. The first group's IsActivate flag drives enabling for both tabs through
 * EnableFunc. Error, modified and focus state is recomputed by polling every child on demand.
 */
using Caliburn.Micro;
using ValvoRix;
using ValvoRix.Models;
using ASDA_Safe;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Media;
using ASDA_Safety.ViewModels.ParaComponment;
using System.Windows.Media;
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Page view model holding a second DIO assignment and a second parameter list beside the ones
    /// inherited from FunctionBaseViewModel.
    /// </summary>
    public class SLSViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Second-tab DIO assignment, created with input code SLS2_EN; the inherited DIOAssign
        /// serves the first tab with SLS1_EN, and both use output code SLS_R.
        /// </summary>
        private DIOAssignViewModel DIOAssign_2;
        /// <summary>
        /// Backing field for CurrentTabIndex; it is public, so writing it directly skips the focus
        /// reset and change notification that the property setter performs.
        /// </summary>
        public int _currentTabIndex;
        /// <summary>
        /// Per-tab error flags, recomputed in ErrorHandle and read by Tab1_Color and Tab2_Color;
        /// unlike HasError they do not check whether an item is enabled.
        /// </summary>
        bool tab1_error, tab2_error;

        /// <summary>
        /// Backing collection for ParaSettingList_2, filled in InitialUICompoment in ItemList_2
        /// order, so _paraList_2[i] is the same object as ItemList_2[i].UISetting.
        /// </summary>
        public BindableCollection<ParaItemBase> _paraList_2 = new BindableCollection<ParaItemBase>();
        /// <summary>
        /// Second-tab items with their callbacks and converters; the error, scaling and focus
        /// methods walk this list rather than ParaSettingList_2.
        /// </summary>
        private List<ParaSettingItem> ItemList_2 = new List<ParaSettingItem>();

        /// <summary>
        /// Nothing is built here; the DIO assignments and item lists stay empty or null until
        /// InitialUICompoment runs.
        /// </summary>
        public SLSViewModel(SM_Device pDev) : base(pDev)
        {
        }

        /// <summary>
        /// 參數設定之介面欄位陣列
        /// </summary>
        public BindableCollection<ParaItemBase> ParaSettingList_2
        {
            get { return _paraList_2; }
            // Replacing the collection raises notification for bindings but leaves ItemList_2
            // untouched, and the error, scaling and focus methods still walk ItemList_2.
            set { _paraList_2 = value; NotifyOfPropertyChange(() => ParaSettingList_2); }
        }

        /// <summary>
        /// 啟動Function
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                // Reads through to the shared SLS group object on every get, so a change to that
                // group's IsActivate made elsewhere shows up here; the SLS_2 group's flag is never
                // consulted.
                _enableFunc = dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                // Only the first group's flag is written, yet the loops below enable or disable
                // the editors of both tabs.
                dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)].IsActivate = _enableFunc;
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }
                for (int i = 0; i < ParaSettingList_2.Count; i++)
                {
                    ParaSettingList_2[i].IsEnable = _enableFunc;
                }
                // A null sender matches no item, so this hides every focus image on the current
                // tab.
                ParaSetting_PreviewMouseDown(null, null);

                // The DIO assignments are null before InitialUICompoment, so an early set still
                // updates the flag and the lists without failing here.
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

                // Turning the function off clears the page error at once; turning it on leaves
                // HasError as it was until ErrorHandle recomputes it.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        /// <summary>
        /// 目前Tab頁籤的Index
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                // Stored before the focus refresh so ParaSetting_PreviewMouseDown walks the list
                // of the newly selected tab.
                _currentTabIndex = value;
                // A null sender hides every focus image on the new tab.
                ParaSetting_PreviewMouseDown(null, null);
                NotifyOfPropertyChange(() => CurrentTabIndex);
            }
        }

        /// <summary>
        /// 檢查是否執行過修改
        /// </summary>
        /// <returns></returns>
        protected override bool CheckAnyModified()
        {
            // The result is an OR over both DIO assignments and both parameter lists, so one
            // changed editor on tab 2 with nothing changed elsewhere gives true.
            bool anyModified = false;

            try
            {
                if (DIOAssign != null)
                {
                    anyModified |= DIOAssign.Is_Modified;
                    // Since |= always evaluates its right side, every child is still visited and
                    // notified after the result has already become true.
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }
                if (DIOAssign_2 != null)
                {
                    anyModified |= DIOAssign_2.Is_Modified;
                    DIOAssign_2.NotifyOfPropertyChange(() => DIOAssign_2.Is_Modified);
                }

                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        anyModified |= ParaSettingList[i].Is_Modified;
                        // Parameter items are re-notified on ParaName, not Is_Modified, so views
                        // bound to the name re-read it after this check.
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }

                if (ParaSettingList_2 != null)
                {
                    for (int i = 0; i < ParaSettingList_2.Count; i++)
                    {
                        anyModified |= ParaSettingList_2[i].Is_Modified;
                        ParaSettingList_2[i].NotifyOfPropertyChange(() => ParaSettingList_2[i].ParaName);
                    }
                }
                return anyModified;
            }
            catch (Exception ex)
            {
                // Any exception is logged with the method name, and the page then reports itself
                // as not modified.
                debugMsg = "::CheckAnyModified() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// 檢查是否有任何Component存在紅字錯諔
        /// </summary>
        /// <returns></returns>
        protected override bool CheckComponentErrors()
        {
            bool hasError = false;

            try
            {
                // DIO errors count only when both assignments exist; if either is null, only the
                // parameter items decide the result.
                if (DIOAssign != null && DIOAssign_2 != null)
                {
                    hasError |= DIOAssign.DIHasError || DIOAssign_2.DIHasError;
                    hasError |= DIOAssign.DOHasError;
                    hasError |= DIOAssign_2.DOHasError;
                }

                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        // An item counts only if it has an error and is also enabled. For example,
                        // HasError true with IsEnable false adds nothing, so errors under a
                        // disabled function do not mark the page.
                        hasError |= (ItemList[i].UISetting.HasError & ItemList[i].UISetting.IsEnable);
                    }
                }

                if (ItemList_2 != null)
                {
                    for (int i = 0; i < ItemList_2.Count; i++)
                    {
                        hasError |= (ItemList_2[i].UISetting.HasError & ItemList_2[i].UISetting.IsEnable);
                    }
                }

                return hasError;
            }
            catch (Exception ex)
            {
                // Any exception is logged, and the page then reports no error.
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// 更新畫面燈號狀態
        /// </summary>
        public override void UpdateUIComponment()
        {
            // Parameter displays of both tabs are refreshed even while the function is disabled;
            // the DIO index update and the modified check below run only when it is enabled.
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }
            for (int i = 0; i < ParaSettingList_2.Count; i++)
            {
                ParaSettingList_2[i].UpdateParaDisplay();
            }
            // Returning early leaves IsAnyModified at whatever value it last had.
            if (!EnableFunc) return;

            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            if (DIOAssign_2 != null)
            {
                DIOAssign_2.UpdateDIOIndex();
            }

            //檢查是否為已修改狀態
            IsAnyModified = CheckAnyModified();
        }

        /// <summary>
        /// 初始化UI組件
        /// </summary>
        /// <returns></returns>
        protected override bool InitialUICompoment()
        {
            try
            {
                //初始化Servo input/Output setting
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SLS1_EN, DSO_CODE.SLS_R);
                // The first assignment hands its errors to ErrorHandle and its refresh requests to
                // RefreshAllFuncStatusHandle, the same callbacks the parameter editors receive.
                DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(this.ErrorHandle);
                DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(this.RefreshAllFuncStatusHandle);
                // Activates it as a Caliburn.Micro child, so it follows this page's activation
                // lifecycle.
                ActivateItem(DIOAssign);

                //初始化Servo input/Output setting
                DIOAssign_2 = new DIOAssignViewModel(dev, DSI_CODE.SLS2_EN, DSO_CODE.SLS_R);
                // The second assignment uses the same callbacks as the first, so errors from
                // either tab funnel into one ErrorHandle.
                DIOAssign_2.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(this.ErrorHandle);
                DIOAssign_2.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(this.RefreshAllFuncStatusHandle);
                ActivateItem(DIOAssign_2);

                // Clearing first keeps a repeated initialisation from doubling the list, and every
                // later step addresses the newest entry as Count - 1.
                ItemList.Clear();

                // The second constructor argument is true only for the speed and stop-time
                // editors, and those two are the only ones given precision and pulse/user-unit
                // converters.
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_SPEED], true) });
                // The precision delegate is set on the shared parameter model, not on the view
                // model, so the model itself asks unitScaling for its precision type.
                dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_SPEED].Get_CurrentPrecisionTypeFunc = new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                // Each first-tab edit box gets one focus-image slot, starting hidden;
                // ParaSetting_PreviewMouseDown writes the slot at _imgTabIndex.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_MODE], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_DECSPEED_CONFIRM], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TARGETSPEED], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                // The stop-time item is the only one here that also gets a FocusImg.
                ItemList.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TIME], true),
                    FocusImg = new Image()
                });
                dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_STOP_TIME].Get_CurrentPrecisionTypeFunc = new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                // The error-reaction item gets the refresh callback and the page-jump handler but
                // no error callback and no focus slot; the focus logic skips it because it is not
                // an edit box.
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)]._paraModelList[(int)SafeParaCode.SLSR_1_ERROR_REACTION]) });
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // Copies each UISetting into the inherited _paraList in ItemList order and
                // activates it, so the bound list and ItemList share indices.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                ItemList_2.Clear();

                // The second tab repeats the first against the SLS_2 group and the SLSR_2 codes,
                // with the same true/false pattern and converters; its items get no focus slot and
                // no FocusImg.
                ItemList_2.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_SPEED], true) });
                dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_SPEED].Get_CurrentPrecisionTypeFunc = new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                ItemList_2.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_MODE], false) });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                ItemList_2.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_DECSPEED_CONFIRM], false) });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                ItemList_2.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TARGETSPEED], false) });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                ItemList_2.Add(new ParaSettingItem()
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TIME], true)
                });
                dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_STOP_TIME].Get_CurrentPrecisionTypeFunc = new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList_2[ItemList_2.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                // The second error-reaction item is wired like the first, with refresh and jump
                // handlers and no error callback.
                ItemList_2.Add(new ParaSettingItem() { UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS_2)]._paraModelList[(int)SafeParaCode.SLSR_2_ERROR_REACTION]) });
                ItemList_2[ItemList_2.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList_2[ItemList_2.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // Mirrors ItemList_2 into the bound second list in the same order and activates
                // each item.
                _paraList_2.Clear();
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    _paraList_2.Add(ItemList_2[i].UISetting);
                    ActivateItem(_paraList_2[i]);
                }

                // Assigning through the setter, not the field, applies the SLS group's saved flag
                // to every editor and both DIO assignments now that they exist, and resets the
                // focus images.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[((int)ParaGroupCode.SLS)].IsActivate;
                return true;
            }
            catch (Exception ex)
            {
                // Any failure returns false, with debugMsg holding the method name and the
                // message.
                debugMsg = "::InitialUICompoment() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// 設定滑鼠焦點對應的流程圖位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void ParaSetting_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Tab 0 walks ItemList, and any other index goes to the second branch. For example,
            // clicking the enabled speed editor on tab 0 makes its slot Visible and hides all the
            // others.
            if (CurrentTabIndex == 0)
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    // Only edit boxes carry focus slots, so the error-reaction item is skipped.
                    if (ItemList[i].UISetting is ParaEditBoxViewModel)
                    {
                        // The non-short-circuit & still yields true only when the clicked editor
                        // is this item and it is enabled.
                        if ((sender == ItemList[i].UISetting) & ItemList[i].UISetting.IsEnable)
                        {
                            ItemList[i].TabImgParaFocusList[_imgTabIndex] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList[i].TabImgParaFocusList[_imgTabIndex] = Visibility.Hidden;
                        }
                    }
                }

            }
            else
            {
                // Every non-zero tab index lands here.
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting is ParaEditBoxViewModel)
                    {
                        if ((sender == ItemList_2[i].UISetting) & ItemList[i].UISetting.IsEnable)
                        {
                            ItemList[i].TabImgParaFocusList[_imgTabIndex] = Visibility.Visible;
                        }
                        else
                        {
                            ItemList[i].TabImgParaFocusList[_imgTabIndex] = Visibility.Hidden;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 檢查是否有任何Component存在紅字錯諔
        /// </summary>
        public override void ErrorHandle()
        {
            // HasError counts only enabled items, while the tab flags below ignore enablement, so
            // a tab can turn red while HasError stays false.
            HasError = CheckComponentErrors();

            tab1_error = false;
            for (int i = 0; i < ItemList.Count; i++)
            {
                tab1_error |= ItemList[i].UISetting.HasError;
            }
            // DIOAssign is read without a null check here, so this handler expects
            // InitialUICompoment to have already run.
            tab1_error |= (DIOAssign.DIHasError || DIOAssign.DOHasError);


            tab2_error = false;
            for (int i = 0; i < ItemList_2.Count; i++)
            {
                tab2_error |= ItemList_2[i].UISetting.HasError;
            }
            // The second tab's flag combines its own editors with DIOAssign_2's input and output
            // errors.
            tab2_error |= (DIOAssign_2.DIHasError || DIOAssign_2.DOHasError);

            // The colour properties have no setters, so raising these notifications is the only
            // way bindings re-read them.
            NotifyOfPropertyChange(() => Tab1_Color);
            NotifyOfPropertyChange(() => Tab2_Color);
        }

        public Brush Tab1_Color
        {
            get
            {
                // Red marks a tab with any error; otherwise its header is drawn in black.
                if (tab1_error) return Brushes.Red;
                else return Brushes.Black;
            }
        }

        public Brush Tab2_Color
        {
            get
            {
                if (tab2_error) return Brushes.Red;
                else return Brushes.Black;
            }
        }

        /// <summary>
        /// 有單位切換時，所有參數統一更新
        /// </summary>
        public override void AllFuncParaAutoScaling()
        {
            // When the inherited ExponentList is empty, no item is converted or rescaled.
            if (ExponentList.Count == 0) return;
            for (int i = 0; i < ItemList.Count; i++)
            {
                //首先判斷需不需要UnitSetting功能
                if (ItemList[i].UISetting.UnitSetting != null &&
                    ItemList[i].UISetting.UnitSetting.Count > 0)
                {
                    // For each item that has unit settings, the value is converted to pulses
                    // before AutoScalingHandle runs; items without unit settings are left
                    // untouched.
                    if (ItemList[i].UISetting is ParaEditBoxViewModel)
                    {
                        ((ParaEditBoxViewModel)ItemList[i].UISetting).ConvertToPulse();
                    }
                    else if (ItemList[i].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        ((ParaEditBoxAccCalViewModel)ItemList[i].UISetting).CalAccToPulseUseParSource();
                    }
                    // AutoScalingHandle runs for every item with unit settings, whatever its view
                    // model type.
                    ItemList[i].UISetting.AutoScalingHandle();
                }
            }
            // The second tab follows the same convert-then-scale order.
            for (int i = 0; i < ItemList_2.Count; i++)
            {
                //首先判斷需不需要UnitSetting功能
                if (ItemList_2[i].UISetting.UnitSetting != null &&
                    ItemList_2[i].UISetting.UnitSetting.Count > 0)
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
        /// 更新指定Para單位
        /// </summary>
        public override void UpdateScaling()
        {
            // One try block covers both loops, so an exception on any item stops the rescaling of
            // every item after it, on both tabs.
            try
            {
                for (int i = 0; i < ItemList.Count; i++)
                {
                    // Only visible items are rescaled; hidden ones keep their previous scaling.
                    if (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible)
                    {
                        ParaItemAutoScaling((ItemList[i].UISetting));
                    }
                }
                for (int i = 0; i < ItemList_2.Count; i++)
                {
                    if (ItemList_2[i].UISetting.ItemVisibilty == Visibility.Visible)
                    {
                        ParaItemAutoScaling((ItemList_2[i].UISetting));
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged with the method name, and the items already rescaled stay
                // as they are.
                debugMsg = "::UpdateScaling() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }
    }
}
