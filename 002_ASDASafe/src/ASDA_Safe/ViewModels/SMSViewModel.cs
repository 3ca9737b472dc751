/*
 * Builds and drives the settings page for the SMS parameter group of the device passed to the
 * constructor. InitialUICompoment creates a digital I/O assignment child for the S_ON input and
 * SMS output codes. It also creates three parameter editors, two edit boxes wired to the device's
 * unit scaling and one error-reaction selector, and activates each child. The EnableFunc property
 * reads and writes the group's IsActivate flag and pushes the same on/off state into every editor
 * and the I/O assignment. InitialUICompoment sets EnableFunc only after all children exist, so the
 * setter reaches them.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using ConfigSoftware.Models;
using System;
using System.Windows;


namespace ASDA_Safe.ViewModels
{
    public class SMSViewModel : FunctionBaseViewModel
    {
        #region Constructor

        public SMSViewModel(SM_Device pDev) : base(pDev)
        {
        }
        #endregion
        /// <summary>
        /// The getter re-reads IsActivate from the device group on every access, so _enableFunc
        /// follows the device even if the flag was changed elsewhere.
        /// </summary>
        public override bool EnableFunc
        {
            get { _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS].IsActivate;return _enableFunc;}
            set
            {
                _enableFunc = value;
                // Writing the property changes the device-side group flag, not only the view
                // state.
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS].IsActivate = _enableFunc;
                for (int i = 0; i < ParaSettingList.Count; i++)
                {
                    ParaSettingList[i].IsEnable = _enableFunc;
                }
                // The handler is called with a null sender and null arguments, so it must accept
                // both.
                ParaSetting_PreviewMouseDown(null, null);
                // The setter can run while DIOAssign is still unassigned, so the I/O step is
                // skipped in that case.
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                // Only switching off clears HasError and notifies the view; switching on leaves
                // any existing error state as it was.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }
        /// <summary>
        /// Initial the component in UI side
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                // Created before the parameter items so that the EnableFunc assignment at the end
                // can reach it.
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.S_ON, DSO_CODE.SMS);
                DIOAssign.ErrorEventFunc = ErrorHandle;
                DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);

                // Clearing first keeps a repeated call from appending a second set of items.
                ItemList.Clear();
                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS]._paraModelList[(int)PARAMETER_GROUP_SMS.OvsepeedThreshold], true)
                });
                // The precision callback is set on the parameter model itself, not on the edit
                // box.
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS]._paraModelList[(int)PARAMETER_GROUP_SMS.OvsepeedThreshold].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                // ItemList.Count - 1 always addresses the item added just above.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                // Each edit box gets one focus-image entry, starting collapsed.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS]._paraModelList[(int)PARAMETER_GROUP_SMS.RampdownVelocityLimit], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS]._paraModelList[(int)PARAMETER_GROUP_SMS.RampdownVelocityLimit].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // The error-reaction item gets refresh and page-jump callbacks but no error
                // handler, no focus-image entry and no unit conversion.
                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaErrorReactionViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS]._paraModelList[(int)PARAMETER_GROUP_SMS.ErrorHandle])
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].UISetting.JumpToPageFunc = JumpToPageFuncHandle;

                // _paraList is rebuilt in ItemList order, so index i in both lists refers to the
                // same editor.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }
                
                // Assigning the property runs the setter, which applies the stored enable state to
                // all freshly built children.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SMS].IsActivate;

                return true;
            }
            catch (Exception e)
            {
                // On any exception the message goes to debugMsg and false is returned, and
                // children added before the failure stay in place.
                debugMsg = "::InitialUICompoment() : " + e.Message;
            }
            return false;
        }
    }
}
