/*
 * Builds and refreshes the editing page for the SLP safety function of one device. It follows the
 * same pattern as the SLI page, but uses two DIO assigners: one for the SLP enable input and valid
 * output, and one for the home sensor. It adds six parameter items: angle, lower limit,
 * hysteresis, error reaction, an STO status monitor taken from the hidden monitor group, and a
 * home sensor check box. EnableFunc ties the group's IsActivate flag on the device to every item
 * and to both assigners. CheckComponentErrors combines the error flags of both assigners and of
 * the enabled items. UpdateUIComponment redraws the values, but updates DIO, exponents and the
 * modified flag only while the function is enabled.
 */
using ValvoRix;
using TREE_ITEM = ValvoRix.SAFE_GROUP_NAME;
using ValvoRix.Models;
using ASDA_Safety.ViewModels;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ASDA_Safe.ViewModels
{
    public class SLPViewModel : FunctionBaseViewModel
    {

        /// <summary>
        /// This second assigner serves the home sensor signals. It stays null until
        /// InitialUICompoment runs, so every use of it is null-checked.
        /// </summary>
        private DIOAssignViewModel DIOAssign_HomeSensor;
        public SLPViewModel(SM_Device pDev)
            : base(pDev)
        {
        }

        /// <summary>
        /// Values are redrawn whether or not the function is enabled. The DIO indices, exponent
        /// displays and IsAnyModified change only while it is enabled.
        /// </summary>
        public override void UpdateUIComponment()
        {
            //update parameter display
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            if (EnableFunc == false)
                return;

            // update DIO index display
            if (DIOAssign != null)
                DIOAssign.UpdateDIOIndex();

            // The home sensor assigner needs its own index refresh because it is a separate child
            // alongside DIOAssign.
            if (DIOAssign_HomeSensor != null)
                DIOAssign_HomeSensor.UpdateDIOIndex();

            //update unit exponent display
            if (ExponentList != null)
            {
                for (int i = 0; i < ExponentList.Count; i++)
                {
                    ExponentList[i].UpdateParaDisplay();
                }
            }

            // This check runs last, so it sees the refreshed DIO and exponent state.
            IsAnyModified = CheckAnyModified();
        }
        public override bool EnableFunc
        {
            get
            {
                // The getter always takes the device group's IsActivate, so the page cannot drift
                // from the device state.
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                // The value is stored on the device before the children are touched, so the flag
                // and the children stay in step.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP].IsActivate = _enableFunc;
                for (int i = 0; i < ParaSettingList.Count; i++)
                    ParaSettingList[i].IsEnable = _enableFunc;

                this.ParaSetting_PreviewMouseDown(null, null);

                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }

                // The home sensor assigner is enabled and disabled together with the main
                // assigner.
                if (DIOAssign_HomeSensor != null)
                {
                    DIOAssign_HomeSensor.IsDSI_Enable = _enableFunc;
                    DIOAssign_HomeSensor.IsDSO_Enable = _enableFunc;
                }

                // Turning the function off clears any shown error. Turning it on leaves HasError
                // for the next check to decide.
                if (_enableFunc == false)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }

                // Raising the change here lets bound controls reread the value. The getter then
                // returns the stored device flag.
                NotifyOfPropertyChange(() => EnableFunc);
            }
        }


        /// <summary>
        /// All sources are ORed together, so one error anywhere makes the result true. An item
        /// counts only when it has an error and is enabled: for HasError true with IsEnable false,
        /// the term is true &amp;&amp; false = false.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool bResult = false;
            try
            {
                if (DIOAssign != null)
                {
                    bResult |= DIOAssign.DIHasError;
                    bResult |= DIOAssign.DOHasError;
                }

                if (DIOAssign_HomeSensor != null)
                {
                    bResult |= DIOAssign_HomeSensor.DIHasError;
                    bResult |= DIOAssign_HomeSensor.DOHasError;
                }

                // The assigners are checked before the items, but the order does not change the OR
                // result.
                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                        bResult |= ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable;
                }

                // If an exception occurs, it is logged through GlobalVar.LogDebug and the method
                // reports no error, returning false.
                return bResult;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Returns true only when both assigners and all six items are built and wired. An
        /// exception stores its message in debugMsg and returns false, without logging it here.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                DIOAssign = new DIOAssignViewModel(dev,
                                               DSI_CODE.DSI_SLP_Enable,
                                               DSO_CODE.DSO_SLPValid
                                              );

                this.DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(this.ErrorHandle);
                this.DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(this.RefreshAllFuncStatusHandle);
                // Both assigners are activated as children and send errors and refreshes to the
                // same handlers as the parameter items.
                base.ActivateItem(DIOAssign);

                DIOAssign_HomeSensor = new DIOAssignViewModel(dev,
                                                   DSI_CODE.DSI_HomeSensor,
                                                   DSO_CODE.DSO_HOME_SENSOR
                                                  );

                this.DIOAssign_HomeSensor.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(this.ErrorHandle);
                this.DIOAssign_HomeSensor.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(this.RefreshAllFuncStatusHandle);
                base.ActivateItem(DIOAssign_HomeSensor);

                // SLP angle setting component model init
                ItemList.Clear();
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPAngleValue], true),
                });


                // The precision callback is attached to the angle's parameter model, so that model
                // can ask the device's unit scaling which precision to use.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPAngleValue].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                // The angle and lower limit boxes both wrap SLPUnitExponent, and each gets its own
                // scaling view model over that shared model.
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPUnitExponent]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                // ItemList[ItemList.Count - 1] always means the item added just before, so each
                // wiring block depends on following its own Add.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling; // convert to scaled value
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;  // convert to pulse value
                // Unit conversion in both directions and automatic scaling go through the device's
                // unit scaling and the page's ParaItemAutoScaling.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = this.ParaItemAutoScaling;

                // SLP lower limit component model init
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPLowerLimit], true),
                });

                // The lower limit is wired exactly like the angle: it has a precision callback, an
                // exponent component, pulse conversion and auto scaling.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPLowerLimit].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPUnitExponent]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling; // convert to scaled value
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;  // convert to pulse value
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = this.ParaItemAutoScaling;

                // SLP hysteresis
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPHysteresis], false),
                });

                // Hysteresis has no exponent, conversion or precision wiring, only callbacks and a
                // focus entry.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // parameter monitoring and error code control init
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPErrorReaction]),
                });

                // The error reaction item can ask the page to jump to another page. It has no
                // error callback and adds no focus entry.
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = this.JumpToPageFuncHandle;

                // This monitor reads Origin_Current_STO_Status from the hidden MONITOR group, not
                // from the SLP group, and it also receives the device.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaMonitorViewModel(dev, dev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.MONITOR]._paraModelList[(int)PARA_ID_HIDDEN.Origin_Current_STO_Status]),
                });

                // The monitor reports only refresh requests. It has no error callback and no focus
                // entry.
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                // home sensor valid control init
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaCheckBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP]._paraModelList[(int)PARA_ID_FUC.SLPHomeSensorValid],1),
                });

                // The home sensor check box reports errors and refreshes like the edit boxes, and
                // it adds a focus entry.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // init
                this._paraList.Clear();
                // _paraList is filled in ItemList order, so index i matches between the two lists,
                // and each component is activated as a child.
                for (int i = 0; i < ItemList.Count; i++)
                {
                    this._paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // This runs after both assigners and all items exist, so the setter's loops and
                // null checks reach every component with the device's stored state.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLP].IsActivate;

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() : " + ex.Message;
            }
            return false;
        }
    }
}
