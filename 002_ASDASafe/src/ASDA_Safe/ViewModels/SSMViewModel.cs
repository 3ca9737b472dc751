/*
 * Page for the SSM safety function. InitialUICompoment builds its components: a DIO assignment
 * view, plus edit boxes for the SSM velocity limit and position limit, both bound to the SSM entry
 * of the device's safety parameter group list. It routes their error and refresh callbacks to this
 * page's handlers. Setting EnableFunc writes the enable flag back to that group and pushes it to
 * every component. UpdateUIComponment refreshes the displays and recomputes IsAnyModified through
 * CheckAnyModified.
 */
using System;
using ValvoRix;
using System.Windows.Threading;
using Caliburn.Micro;
using System.Windows;
using ASDA_Safety.ViewModels.ParaComponment;
using ValvoRix.Models;

namespace ASDA_Safe.ViewModels
{
    public class SSMViewModel : FunctionBaseViewModel
    {
        #region Initialization

        /// <summary>
        /// Only passes the device to the base class; the components are created later, in
        /// InitialUICompoment.
        /// </summary>
        public SSMViewModel(SM_Device pDev)
            : base(pDev)
        { }

        #endregion

        #region FunctionBaseViewModel

        /// <summary>
        /// Update Func UI Componment.
        /// </summary>
        public override void UpdateUIComponment()
        {
            NotifyOfPropertyChange(() => JumpHintVis);

            // Parameter displays refresh even when the function is off, but the early return below
            // then skips the DIO index, the exponent items and the modified check.
            for (int i = 0; i < ParaSettingList.Count; ++i)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            if (!_enableFunc)
            {
                return;
            }

            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }

            if (ExponentList != null)
            {
                for (int i = 0; i < ExponentList.Count; ++i)
                {
                    ExponentList[i].UpdateParaDisplay();
                }
            }

            // Recomputed only while enabled, so while the function is off IsAnyModified keeps the
            // last value it was given.
            IsAnyModified = CheckAnyModified();
        }

        /// <summary>
        /// Check if any value is modified.
        /// </summary>
        protected override bool CheckAnyModified()
        {
            // The flags are ORed, so one modified component makes the result true; null or empty
            // lists add nothing, and with none present the result is false.
            bool isModified = false;
            try
            {
                if (DIOAssign != null)
                {
                    isModified = isModified | DIOAssign.Is_Modified;
                    // Besides reading the flag, this re-raises change notices (Is_Modified here,
                    // ParaName on each setting below), so bindings refresh as a side effect of the
                    // check.
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }

                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; ++i)
                    {
                        isModified |= ParaSettingList[i].Is_Modified;
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);
                    }
                }

                if (ExponentList != null)
                {
                    for (int i = 0; i < ExponentList.Count; ++i)
                    {
                        isModified |= ExponentList[i].Is_Modified;
                    }
                }
                
                return isModified;
            }
            catch (Exception Ex)
            {
                // On an exception the message is logged and the method falls through to return
                // false, which reads as "nothing modified".
                debugMsg = "::CheckAnyModified() : " + Ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        /// <summary>
        /// Enable Function status
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                // The getter re-reads IsActivate from the SSM group on every access and caches it
                // in _enableFunc, which UpdateUIComponment then tests.
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                // Written through to the SSM group first, so a later read of the getter returns
                // this value.
                dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM].IsActivate = _enableFunc;

                for (int i = 0; i < ParaSettingList.Count; ++i)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }

                ParaSetting_PreviewMouseDown(null, null);
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }

                // Disabling also clears HasError and notifies the view; enabling leaves the error
                // state as it was.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        /// <summary>
        /// Initial each UI component on Func
        /// </summary>
        /// <returns></returns>
        protected override bool InitialUICompoment()
        {
            try
            {
                // Uses the SSM input code DSI_SSM_INP1 and the output code DSO_SSM1; its error and
                // refresh events go to the same handlers as the parameter items.
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.DSI_SSM_INP1, DSO_CODE.DSO_SSM1);
                DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(ErrorHandle);
                DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(RefreshAllFuncStatusHandle);
                ActivateItem(DIOAssign);

                // Cleared first, so a second run rebuilds the list instead of appending
                // duplicates.
                ItemList.Clear();
                // The edit box for the velocity limit. The model asks unitScaling for its
                // precision type, and the box converts between pulses and user units through
                // unitScaling in both directions.
                ItemList.Add(new ParaSettingItem() { 
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM]._paraModelList[(byte)Para_Item.SSM_VelocityLimit], true) });

                dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM]._paraModelList[(byte)Para_Item.SSM_VelocityLimit].Get_CurrentPrecisionTypeFunc =
                    new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                // Each item gets one Collapsed entry in its focus-image list.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                // The position limit is wired exactly like the velocity limit.
                ItemList.Add(new ParaSettingItem() { 
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM]._paraModelList[(byte)Para_Item.SSM_PositionLimit], true) });

                dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM]._paraModelList[(byte)Para_Item.SSM_PositionLimit].Get_CurrentPrecisionTypeFunc =
                    new SM_ParaModel.Get_CurrentPrecisionType(dev.ParaWorker.unitScaling.GetPrecisionType);
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertPulseToUserUnitEvent = new ParaEditBoxViewModel.ConvertPulseToUserUnitFunc(dev.ParaWorker.unitScaling.ConvertPulseToScaling);
                ((ParaEditBoxViewModel)ItemList[ItemList.Count - 1].UISetting).ConvertUserUnittoPulseEvent = new ParaEditBoxViewModel.ConvertUserUnittoPulseFunc(dev.ParaWorker.unitScaling.ConvertScaledToPulse);

                // Rebuilt in ItemList order, so index i of _paraList matches ItemList[i]; each
                // entry is activated as a child of this conductor.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; ++i)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // Assigning through the setter applies the stored activation state to the items
                // and the DIO view at load time.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(byte)SAFE_GROUP_NAME.SSM].IsActivate;
                
                return true;
            }
            catch (Exception Ex)
            {
                // The failure only records the message in debugMsg and returns false.
                debugMsg = "::InitialUICompoment() : " + Ex.Message;
            }
            return false;
        }

        #endregion
    }
}
