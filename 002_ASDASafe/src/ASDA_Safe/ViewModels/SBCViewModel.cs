/*
 * View model for the SBC safety function page, which binds one checkbox parameter and a DSI/DSO
 * assignment panel to the SBC_Settings group of the device's safe parameter list.
 * InitialUICompoment builds the DIO panel and the parameter item, wires both to the shared error
 * and refresh handlers, and then pushes the group's stored activation state through EnableFunc.
 * UpdateUIComponment then refreshes the displays and recomputes the modified flag from the device
 * state.
 */
using ValvoRix;
using System.Windows;
using Caliburn.Micro;
using ValvoRix.Models;
using System;
using System.Windows.Interop;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace ASDA_Safe.ViewModels
{
    public class SBCViewModel : FunctionBaseViewModel
    {
        public SBCViewModel(ValvoRix.SM_Device pDev):base(pDev)
        {
        }

        /// <summary>
        /// The device group's IsActivate flag is the source of truth: the getter rereads it on
        /// every access, so _enableFunc only mirrors the last value read or written.
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.SBC_Settings].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.SBC_Settings].IsActivate = _enableFunc;
                // After writing the flag back to the device group, the setter pushes it to every
                // parameter control and to both the DSI and DSO enable states.
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }
                // Called with null sender and null event args.
                ParaSetting_PreviewMouseDown(null, null);
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                // Disabling clears any pending error and notifies the view. Enabling leaves
                // HasError unchanged.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }

        public override void UpdateUIComponment()
        {
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            // Displays refresh even while disabled, but DIO indexes and IsAnyModified are
            // recomputed only when the function is active. Otherwise IsAnyModified keeps its
            // previous value.
            if (EnableFunc == false)
            {
                return;
            }
            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }
            IsAnyModified = CheckAnyModified();
        }

        protected override bool InitialUICompoment()
        {
            try
            {
                //-----------------------------
                // Initial 
                // - DIO assignment (DSI / DSO)
                //-----------------------------
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SB_RESET, DSO_CODE.NULL);
                // DIO panel errors and status refreshes go to the same handlers that the parameter
                // items use.
                DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(ErrorHandle);
                DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(RefreshAllFuncStatusHandle);
                ActivateItem(DIOAssign);

                //-----------------------------
                // Initial 
                // - parameters
                //-----------------------------
                ItemList.Clear();
                // ItemList is cleared first so that running the initialisation again does not
                // duplicate items. The single item is a checkbox on parameter index 1 of the
                // group, constructed with the SBC enable constant.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaCheckBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.SBC_Settings]._paraModelList[
                        (int)SM3_Server.ParaCenter.SafeParaCenter.PAGE12_PARAM_INDEX.PARAM_INDEX_1]
                        , (long)SM3_Server.ParaCenter.SafeParaCenter.PARAM_SBC_DEDICATE.PARAM_INDEX_SBC_ENABLE)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);
                // One hidden focus-image entry is added for this item.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                // _paraList is rebuilt in ItemList order, so index i names the same control in
                // both lists, and each control is activated as a child screen.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // The assignment goes through the setter, not the field, so the stored activation
                // state reaches the controls created above. It must therefore run after they
                // exist.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.SBC_Settings].IsActivate;
            }
            catch (Exception actEx)
            {
                // Any failure here is recorded in debugMsg and returned as false instead of
                // propagating.
                this.debugMsg = "::InitialUICompoment() :" + actEx.Message;
                return false;
            }
            return true;
        }

    }
}
