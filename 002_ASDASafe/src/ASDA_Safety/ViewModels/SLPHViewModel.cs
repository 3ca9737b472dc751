/*
 * Builds and drives the settings panel for the SLPH safety group of one device. InitialUICompoment
 * creates a home-method radio, a safe-home-position monitor, two digital I/O assigners and nine
 * parameter items, and registers them with the screen. Changing the home method shows or hides
 * dependent items and rewrites the home-sensor input and homing-complete output assignments.
 * UpdateUIComponment refreshes every component and then recomputes IsAnyModified. EnableFunc reads
 * and writes the group's activation flag on the device and pushes that state to the editable
 * components.
 */
using ASDA_Safety.Models;
using ASDA_Safety.ViewModels.ParaComponment;
using ValvoRix;
using ASDA_Safe;
using ASDA_Safe.ViewModels;
using Caliburn.Micro;
using System;
using System.Windows;

namespace ASDA_Safety.ViewModels
{
    /// <summary>
    /// Panel for the SLPH parameter group, built on the shared function-panel base that supplies
    /// ItemList, ParaSettingList, ExponentList and DIOAssign.
    /// </summary>
    public class SLPHViewModel : FunctionBaseViewModel
    {
        #region private variable
        /// <summary>
        /// Assigns the home-sensor input and homing-complete output; it is enabled, refreshed and
        /// checked for errors alongside DIOAssign.
        /// </summary>
        private DIOAssignViewModel DIOAssign_HomeSensor;
        /// <summary>
        /// Radio bound to SLPH parameter 6; its selected index decides which homing items are shown
        /// in Change_HomeMethod.
        /// </summary>
        private ParaRadioViewModel HomeMethod;
        /// <summary>
        /// Monitor of the hidden FeedbackAB safe home position. It is enabled at creation, is left
        /// alone by the EnableFunc setter and is not counted by CheckAnyModified.
        /// </summary>
        private ParaMonitorViewModel SafeHomePos;
        /// <summary>, Date:2021/12/09
        /// 顯示HomeSensor相關訊息(Signal守門員用)
        /// </summary>
        public Visibility _homeSensorVis;
        #endregion

        #region constructor
        /// <summary>
        /// Builds no components itself; they stay null until InitialUICompoment runs, which is why
        /// the other methods null-check them.
        /// </summary>
        public SLPHViewModel(ValvoRix.SM_Device pDev)
            : base(pDev)
        {
        }
        #endregion

        #region protected function
        /// <summary>
        /// UI參數初始化更新
        /// </summary>
        public override void UpdateUIComponment()
        {
            // Each component re-reads its device value before the modified flag is recomputed on
            // the last line, so the flag reflects fresh data.
            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            if (DIOAssign_HomeSensor != null)
            {
                DIOAssign_HomeSensor.UpdateDIOIndex();
            }
            if (HomeMethod != null)
            {
                HomeMethod.UpdateParaDisplay();
            }
            if (SafeHomePos != null)
            {
                SafeHomePos.UpdateParaDisplay();
            }
            if (ExponentList != null)
            {
                for (int i = 0; i < ExponentList.Count; i++)
                {
                    ExponentList[i].UpdateParaDisplay();
                }
            }
            // ParaSettingList has no null check here, unlike in CheckAnyModified, so it must exist
            // before this method runs.
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }
            IsAnyModified = CheckAnyModified();
        }

        /// <summary>
        /// ORs the modified state of both I/O assigners, the home-method radio and each
        /// ParaSettingList entry, and raises a property change on each one so bound views repaint.
        /// SafeHomePos and ExponentList are not included in the check.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            bool flag = false;
            try
            {
                if (DIOAssign != null)
                {
                    flag |= DIOAssign.Is_Modified;
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }
                if (DIOAssign_HomeSensor != null)
                {
                    flag |= DIOAssign_HomeSensor.Is_Modified;
                    DIOAssign_HomeSensor.NotifyOfPropertyChange(() => DIOAssign_HomeSensor.Is_Modified);
                }
                if (HomeMethod != null)
                {
                    flag |= HomeMethod.Is_Modified;
                    HomeMethod.NotifyOfPropertyChange(() => HomeMethod.Is_Modified);
                }
                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        flag |= ParaSettingList[i].Is_Modified;
                        // The change raised here is for ParaName, not Is_Modified.
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }

                return flag;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method falls through to return false, so a
                // failed check reads as "nothing modified".
                debugMsg = "::CheckAnyModified() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        public override bool EnableFunc
        {
            get
            {
                // Re-reads the activation flag from the device group on every get, so changes made
                // elsewhere are seen. The list index is the enum value minus one.
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                // The setter writes the flag back to the device first, then enables or disables
                // each ParaSettingList entry, both I/O assigners and the home-method radio.
                dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1].IsActivate = this._enableFunc;

                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }

                ParaSetting_PreviewMouseDown(null, null);
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                if (DIOAssign_HomeSensor != null)
                {
                    DIOAssign_HomeSensor.IsDSI_Enable = _enableFunc;
                    DIOAssign_HomeSensor.IsDSO_Enable = _enableFunc;
                }
                if (HomeMethod != null)
                {
                    HomeMethod.IsEnable = _enableFunc;
                }
                // When the function is turned off, any pending error is cleared so a disabled
                // group never shows an error state.
                if (!_enableFunc)
                {
                    this.HasError = false;
                    NotifyOfPropertyChange(() => this.HasError);
                }

                NotifyOfPropertyChange(() => EnableFunc);
            }
        }

        /// <summary>
        /// Combines DI and DO errors from both assigners with every ItemList entry that both has an
        /// error and is enabled. Errors on disabled items are ignored, and an exception is logged
        /// and returns false.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool flag = false;
            try
            {
                if (DIOAssign != null)
                {
                    flag |= DIOAssign.DIHasError;
                    flag |= DIOAssign.DOHasError;
                }
                if (DIOAssign_HomeSensor != null)
                {
                    flag |= DIOAssign_HomeSensor.DIHasError;
                    flag |= DIOAssign_HomeSensor.DOHasError;
                }
                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        flag |= ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable;
                    }
                }

                return flag;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }
        #endregion

        #region public function
        /// <summary>
        /// 根據各參數特性對應相關初始化(Step 1~6)
        /// </summary>
        /// <returns></returns>
        protected override bool InitialUICompoment()
        {
            try
            {
                // The radio order matters: index 0 is "Use Homesensor" and index 1 is "Current
                // Position", matching the two branches of Change_HomeMethod. The stored SettingVal
                // is cast to int to select the initial item.
                HomeMethod = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[6]);
                HomeMethod.AddRadioItem("Use Homesensor");
                HomeMethod.AddRadioItem("Current Position");
                HomeMethod.SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[6].SettingVal);
                // Change_HomeMethod indexes ItemList[5], [7] and [8], so it depends on the
                // nine-item list built below existing whenever the callback fires.
                HomeMethod.SetChangeItemFunc(Change_HomeMethod);
                HomeMethod.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                this.ActivateItem(HomeMethod);

                // SafeHomePosition and FeedbackAB are also enum values minus one when used as list
                // indices.
                SafeHomePos = new ParaMonitorViewModel(dev, dev.ParaWorker.HiddenParaGroupList[(int)HiddenParaGroupType.FeedbackAB - 1]._paraModelList[(int)FeedbackABParaType.SafeHomePosition - 1]);
                SafeHomePos.IsEnable = true;
                SafeHomePos.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                this.ActivateItem(SafeHomePos);

                #region panel訊號配置
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SLPH, DSO_CODE.SLPH);
                DIOAssign.ErrorEventFunc = ErrorHandle;
                DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                this.ActivateItem(DIOAssign);

                DIOAssign_HomeSensor = new DIOAssignViewModel(dev, DSI_CODE.HomeSensor, DSO_CODE.HomingComplete);
                DIOAssign_HomeSensor.ErrorEventFunc = ErrorHandle;
                DIOAssign_HomeSensor.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                this.ActivateItem(DIOAssign_HomeSensor);
                #endregion

                #region para

                // Clearing ItemList before the build keeps the item indices used by
                // Change_HomeMethod fixed at 0 to 8.
                ItemList.Clear();
                // Item 0 edits SLPH parameter 0. Its precision comes from the device unit scaling,
                // and values pass through the pulse/user-unit converters set below.
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[0], true) });
                dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[0].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                // The exponent control for item 0 binds SLPH parameter 4.
                this.ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[4]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(this.ExponentList[this.ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[1], true) });
                dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[1].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                // Item 1 binds the same parameter 4 exponent, but this copy is disabled, so only
                // item 0's exponent can be edited.
                this.ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[4]));
                this.ExponentList[this.ExponentList.Count - 1].IsEnable = false;
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(this.ExponentList[this.ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[2], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                // Item 3, the error-reaction item, gets a page-jump handler but no error handler
                // and no TabImgParaFocusList entry.
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[3]) });
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // Item 4 monitors the hidden homing error status. Its exponent comes from the
                // RATIO group's parameter 9, which is indexed without the minus-one used for the
                // other enums.
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaMonitorViewModel(dev, dev.ParaWorker.HiddenParaGroupList[(int)HiddenParaGroupType.FeedbackAB - 1]._paraModelList[(int)FeedbackABParaType.HomingErrorStatus - 1]) });
                this.ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[9]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(this.ExponentList[this.ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                // Item 5 is a checkbox on SLPH parameter 5. It is shown only when the home method
                // is "Use Homesensor".
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaCheckBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[5], 1) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                // Items 6, 7 and 8 edit SLPH parameters 8, 7 and 9 in that order. Items 7 and 8
                // (parameters 7 and 9) are shown only for "Current Position".
                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[8], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[7], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                ItemList.Add(new ParaSettingItem() { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1]._paraModelList[9], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);


                // _paraList mirrors ItemList in the same order, so index i refers to the same
                // component in both lists.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    this.ActivateItem(_paraList[i]);
                }
                #endregion

                // Assigning the property runs the setter, which pushes the device's activation
                // state to every component created above. It must come after they all exist.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)SafeParaGroupType.SLPH - 1].IsActivate;

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() : " + ex.Message;
                // Unlike the other methods, this failure is recorded in debugMsg but not logged,
                // and false is returned.
                return false;
            }
        }

        /// <summary>
        /// Index 0 selects the home sensor. Example: with an SLPH input assigned, if DSI function
        /// slot 4 reads HomeSensor and DSO slot 6 reads None, neither slot holds a foreign
        /// function, so the else branch writes HomeSensor and HomingComplete into them.
        /// </summary>
        public void Change_HomeMethod(int index)
        {
            if (index == 0)
            {
                HomeSensorVis = Visibility.Visible;
                // ItemList[5] is the parameter 5 checkbox, while [7] and [8] are the parameter 7
                // and parameter 9 edit boxes.
                ItemList[5].UISetting.ItemVisibilty = Visibility.Visible;
                ItemList[7].UISetting.ItemVisibilty = Visibility.Collapsed;
                ItemList[8].UISetting.ItemVisibilty = Visibility.Collapsed;
                DIOAssign.AutoSetHomeSeosor = true;

                // A DIAssignment_idx of 0 means no SLPH input is selected; in that case the I/O
                // slots are left untouched.
                if (DIOAssign.DIAssignment_idx != 0)
                {
                    DSI_CODE _selDSIFuncIdx;
                    bool isAllwaysOn_sel;
                    dev.DIOWorker.Get_DSIFunction(4, out _selDSIFuncIdx, PAR_SURCE_TYPE.SM, out isAllwaysOn_sel);
                    DSO_CODE _selDSOFuncIdx;
                    bool isAllwaysOn2_sel;
                    dev.DIOWorker.Get_DSOFunction(6, out _selDSOFuncIdx, PAR_SURCE_TYPE.SM, out isAllwaysOn2_sel);

                    // Because && binds tighter than ||, this is true when either slot holds some
                    // function other than None or the homing one.
                    if (_selDSIFuncIdx != DSI_CODE.None && _selDSIFuncIdx != DSI_CODE.HomeSensor ||
                        _selDSOFuncIdx != DSO_CODE.None && _selDSOFuncIdx != DSO_CODE.HomingComplete)
                    {
                        // When a slot is taken by another function, the current SLPH input is
                        // cleared and re-applied through ChangeDSI using its combo-box ID, instead
                        // of overwriting the other function.
                        int id = DIOAssign.DSIComboBoxItems[DIOAssign.DIAssignment_idx].ID;
                        DIOAssign.ClearSelectItem();
                        DIOAssign.ChangeDSI(ref id);
                    }
                    else
                    {
                        dev.DIOWorker.Set_DSIFunction(4, DSI_CODE.HomeSensor);
                        dev.DIOWorker.Set_DSOFunction(6, DSO_CODE.HomingComplete);
                    }
                }
            }
            else
            {
                HomeSensorVis = Visibility.Collapsed;
                ItemList[5].UISetting.ItemVisibilty = Visibility.Collapsed;
                ItemList[7].UISetting.ItemVisibilty = Visibility.Visible;
                ItemList[8].UISetting.ItemVisibilty = Visibility.Visible;
                // Switching to "Current Position" turns off automatic home-sensor assignment and,
                // when an SLPH input is assigned, releases the HomeSensor and HomingComplete
                // functions from the I/O worker.
                DIOAssign.AutoSetHomeSeosor = false;
                if (DIOAssign.DIAssignment_idx != 0)
                {
                    dev.DIOWorker.ClearSelectedDSIFunc(DSI_CODE.HomeSensor);
                    dev.DIOWorker.ClearSelectedDSOFunc(DSO_CODE.HomingComplete);
                }
            }
        }

        /// <summary>
        /// The setter raises a change notification. Writing the public field _homeSensorVis
        /// directly skips that notification.
        /// </summary>
        public Visibility HomeSensorVis
        {
            set
            {
                _homeSensorVis = value;
                NotifyOfPropertyChange(() => HomeSensorVis);
            }
            get
            {
                return _homeSensorVis;
            }
        }
        #endregion
    }
}
