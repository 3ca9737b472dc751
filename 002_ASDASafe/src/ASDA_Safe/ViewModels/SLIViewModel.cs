/*
 * Builds and refreshes the editing page for the SLI safety function of one device.
 * InitialUICompoment creates a DIO assigner for the SLI enable input and valid output. It then
 * adds four parameter items: speed limit, delay time, hysteresis and error reaction. Each item
 * calls back into the page for errors and refreshes. EnableFunc reads and writes the group's
 * IsActivate flag on the device, and its setter spreads that state to the parameter items and DIO
 * assigner. UpdateUIComponment redraws the values, but updates DIO, exponents and the modified
 * flag only while the function is enabled.
 */
using ValvoRix;
using TREE_ITEM = ValvoRix.SAFE_GROUP_NAME;
using ValvoRix.Models;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ASDA_Safe.ViewModels
{
    public class SLIViewModel : FunctionBaseViewModel
    {
        public SLIViewModel(SM_Device pDev)
            : base(pDev)
        {


        }
        public override bool EnableFunc
        {
            get
            {
                // The getter rereads the device flag on every access, so the backing field is
                // always refreshed from the device group rather than trusted on its own.
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                // The flag is written back to the device group first, so the next get returns the
                // new value.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI].IsActivate = _enableFunc;
                for (int i = 0; i < ParaSettingList.Count; i++)
                    ParaSettingList[i].IsEnable = _enableFunc;

                this.ParaSetting_PreviewMouseDown(null, null);

                // DIOAssign is null until InitialUICompoment has run, so the setter can be used
                // before the page is built.
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }

                // Disabling clears HasError and tells the view; enabling leaves HasError as it
                // was.
                if (_enableFunc == false)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        /// <summary>
        /// Returns true once every component is built and wired. Any exception is caught, its
        /// message goes into debugMsg, and the method returns false, so a half-built page is
        /// reported only through that result.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                DIOAssign = new DIOAssignViewModel(dev,
                                               DSI_CODE.DSI_SLI_Enable,
                                               DSO_CODE.DSO_SLI_valid
                                              );

                // Error and refresh callbacks from the DIO assigner go to the same handlers that
                // the parameter items use below.
                this.DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(this.ErrorHandle);
                this.DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(this.RefreshAllFuncStatusHandle);
                base.ActivateItem(DIOAssign);

                #region SLI parameter setting component model init
                // Clearing first means a repeated call rebuilds the item list instead of adding to
                // it. ExponentList is not cleared here.
                ItemList.Clear();
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLISpeedLimit], true),
                });

                // This precision callback is set on the parameter model itself, not on the view
                // model that was just created.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLISpeedLimit].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                // ItemList[ItemList.Count - 1] is always the item added just before, so each block
                // of wiring must stay right after its own Add.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                // The speed limit and delay time boxes both wrap the same SLIUnitExponent model,
                // and each one gets its own scaling view model over it.
                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIUnitExponent]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling; // convert to scaled value
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;  // convert to pulse value
                // Automatic scaling requests from this box are handled by the page's own
                // ParaItemAutoScaling.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = this.ParaItemAutoScaling;

                // SLIDelayTime
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIDelayTime], true),
                });

                // The delay time is wired like the speed limit: it has a precision callback, an
                // exponent component and pulse conversion.
                dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIDelayTime].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);

                ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIUnitExponent]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling; // convert to scaled value
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;  // convert to pulse value
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = this.ParaItemAutoScaling;

                // SLIHysteresis
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIHysteresis], false),
                });

                // Hysteresis gets error and refresh callbacks and a focus entry. It has no
                // exponent component, pulse conversion or precision callback.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(this.ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                // parameter monitoring and error code control init
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI]._paraModelList[(int)PARA_ID_FUC.SLIErrorReaction]),
                });

                // The error reaction item gets no error callback and no focus entry. It can ask
                // the page to jump to another page through JumpToPageFuncHandle.
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(this.RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = this.JumpToPageFuncHandle;

                // init
                this._paraList.Clear();
                // _paraList is rebuilt in ItemList order, so index i in both lists refers to the
                // same component, and each one is activated as a child.
                for (int i = 0; i < ItemList.Count; i++)
                {
                    this._paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }
                #endregion

                // Running the setter after every component exists pushes the device's current
                // enable state onto the items and the DIO assigner.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)TREE_ITEM.SLI].IsActivate;

                return true;

            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() : " + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Parameter values are redrawn even when the function is off. When it is off, the early
        /// return leaves IsAnyModified at its last value.
        /// </summary>
        public override void UpdateUIComponment()
        {
            this.NotifyOfPropertyChange(() => JumpHintVis);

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

            //update unit exponent display
            if (ExponentList != null)
            {
                for (int i = 0; i < ExponentList.Count; i++)
                {
                    ExponentList[i].UpdateParaDisplay();
                }
            }

            // IsAnyModified is recomputed only after the DIO and exponent displays have been
            // brought up to date.
            IsAnyModified = CheckAnyModified();

        }
    }
}
