/*
 * Builds the screen model for the SDI group of safety parameters on one device. It uses two
 * digital input/output assignments, one for the OFF codes and one for the OFF-reset codes, and
 * three edit boxes for speed, position and delay time. The speed and position boxes convert
 * between pulses and user units through the device's unitScaling, and only speed gets an exponent
 * selector and auto-scaling. The enable setter, the display refresh and the error check each
 * handle both assignments, and each one skips an assignment that is still null before
 * initialisation.
 */
using ValvoRix;
using PARAMETER = ValvoRix.SAFE_GROUP_NAME;

using ASDA_Safe.Models;

using System;
using System.Windows;
using ASDA_Safety.ViewModels.ParaComponment;

namespace ASDA_Safe.ViewModels
{
    public class SDIViewModel : FunctionBaseViewModel
    {
        /// <summary>
        /// Holds the OFF-reset input/output pair. It is null until InitialUICompoment runs.
        /// </summary>
        private DIOAssignViewModel DIOAssign_2;


        public SDIViewModel(SM_Device pDev)
            : base(pDev)
        {

        }

        public override bool EnableFunc
        {
            get
            {
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI].IsActivate = this._enableFunc;
                for (int i = 0; i < ParaSettingList.Count; ++i)
                    ParaSettingList[i].IsEnable = _enableFunc;
                ParaSetting_PreviewMouseDown(null, null); // avoid stuck with button gray out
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
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
                // Raising the change here as well lets bound controls follow a set made in code,
                // such as the one at the end of InitialUICompoment.
                NotifyOfPropertyChange(() => EnableFunc);
            }
        }

        /// <summary>
        /// Every edit item refreshes its display even while the function is off. Assignment indexes
        /// and IsAnyModified are recomputed only while it is on, so when it is off IsAnyModified
        /// keeps its last value.
        /// </summary>
        public override void UpdateUIComponment()
        {
            for (int i = 0; i < ParaSettingList.Count; ++i)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            if (!EnableFunc)
                return;

            if (DIOAssign != null)
                this.DIOAssign.UpdateDIOIndex();
            if (DIOAssign_2 != null)
                this.DIOAssign_2.UpdateDIOIndex();
            this.IsAnyModified = CheckAnyModified();
        }

        /// <summary>
        /// ORs every error source together. Assignment errors count whether or not the function is
        /// enabled, while an edit box error counts only if that box is enabled. For example, a DI
        /// error on DIOAssign_2 with all boxes clean gives true.
        /// </summary>
        protected override bool CheckComponentErrors()
        {
            bool isError = false;
            try
            {
            if (this.DIOAssign != null)
            {
                isError |= DIOAssign.DIHasError;
                isError |= DIOAssign.DOHasError;
            }
            if (this.DIOAssign_2 != null)
            {
                isError |= DIOAssign_2.DIHasError;
                isError |= DIOAssign_2.DOHasError;
            }
            if (this.ItemList != null)
            {
                for (int i = 0; i < this.ItemList.Count; ++i)
                {
                    isError |= (ItemList[i].UISetting.HasError && ItemList[i].UISetting.IsEnable);
                }
            }
            return isError;
            }
            catch (Exception ex)
            {
                // If anything throws, the message is logged and the method falls through to false,
                // so a failed check reports no error.
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        protected override bool InitialUICompoment()
        {
            try
            {
                // The first pair uses the OFF input code and its diagnostic output code, and the
                // second pair below uses the OFF-reset codes. Both pairs share the same error and
                // refresh handlers.
                this.DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SDI_OFF, DSO_CODE.SDI_OFF_DIAGNOSTIC);
                this.DIOAssign.ErrorEventFunc = ErrorHandle;
                this.DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);
                this.DIOAssign_2 = new DIOAssignViewModel(dev, DSI_CODE.SDI_OFF_RESET, DSO_CODE.SDI_OFF_RESET_DIAGNOSTIC);
                this.DIOAssign_2.ErrorEventFunc = ErrorHandle;
                this.DIOAssign_2.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign_2);

                this.ItemList.Clear();

                #region Speed
                // The speed box is built with true as the second argument. Its model asks
                // unitScaling for the current precision type.
                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[0], true) });
                this.dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[0].Get_CurrentPrecisionTypeFunc = this.dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                // --- Add UnitScaling ComboBox for Velocity
                this.ExponentList.Add(new ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[3]));
                // Attaches the exponent selector just added, which is built from parameter model
                // 3, to the speed edit box.
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);

                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = this.dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = this.dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                // Only the speed item is given the auto-scaling callback.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = this.ParaItemAutoScaling;
                #endregion

                #region Position
                // Position uses the same precision lookup and pulse/user-unit conversions as
                // speed, but has no exponent selector and no auto-scaling.
                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[1], true) });
                this.dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[1].Get_CurrentPrecisionTypeFunc = this.dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = this.dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = this.dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                #endregion

                #region Delay Time
                // Delay time is a plain edit box built with false and has no unit conversion.
                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI]._paraModelList[2], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                #endregion
                
                // _paraList[i] matches ItemList[i].UISetting, and each one is activated as a child
                // screen.
                _paraList.Clear();
                for (int i = 0; i < this.ItemList.Count; ++i)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // The setter pushes the stored flag to the three edit items and to both
                // assignments that were just created.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SDI].IsActivate;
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
