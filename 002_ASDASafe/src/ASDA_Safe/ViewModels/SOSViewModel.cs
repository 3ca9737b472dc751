/*
 * Builds and refreshes the settings page for the SOS parameter group. InitialUICompoment creates a
 * digital I/O assignment child for the SOS input and output codes and three edit boxes: a velocity
 * threshold with no unit conversion, a position threshold with a user-unit exponent editor and
 * auto-scaling, and a stable duration with unit conversion. EnableFunc mirrors the SOS group's
 * IsActivate flag onto the editors and the I/O assignment. When the STO or SS1_F group is active,
 * the output assignment and the second and third settings stay enabled even with SOS switched off.
 * UpdateUIComponment applies the same rule each time it refreshes the displays.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using ConfigSoftware.Models;
using System;
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    public class SOSViewModel : FunctionBaseViewModel
    {
        #region Constructor

        public SOSViewModel(SM_Device pDev) : base(pDev)
        {
        }
        #endregion

        public override bool EnableFunc
        {
            // The getter reads the device flag each time, so it can differ from the cached
            // _enableFunc until the getter or setter runs.
            get { _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS].IsActivate; return _enableFunc; }
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS].IsActivate = _enableFunc;
                // All settings first take the new state, and the STO/SS1_F rule below may then
                // override some of them.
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
                // For example, with SOS off and STO on, every setting and both I/O directions are
                // first disabled. Then the output and entries 1 and 2 are switched back on, while
                // entry 0 and the input stay disabled.
                if (dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.STO].IsActivate || dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SS1_F].IsActivate)
                {
                    DIOAssign.IsDSO_Enable = true;
                    ParaSettingList[1].IsEnable = true;
                    ParaSettingList[2].IsEnable = true;
                }
                // Only switching off clears HasError and notifies the view.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }

            }
        }

        /// <summary>
        /// Refreshes every parameter display and reapplies the STO/SS1_F enable rule. It then
        /// updates the I/O indexes and the modified flag, except in the branch that returns early.
        /// </summary>
        public override void UpdateUIComponment()
        {
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            // When STO or SS1_F is active, the I/O indexes and IsAnyModified are refreshed even if
            // SOS itself is disabled.
            if (dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.STO].IsActivate || dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SS1_F].IsActivate)
            {
                DIOAssign.IsDSO_Enable = true;
                ParaSettingList[1].IsEnable = true;
                ParaSettingList[2].IsEnable = true;

                if (DIOAssign != null)
                    DIOAssign.UpdateDIOIndex();
                IsAnyModified = CheckAnyModified();
            }
            else
            {
                // This uses the cached _enableFunc, which holds the value from the most recent get
                // or set.
                DIOAssign.IsDSO_Enable = _enableFunc;
                ParaSettingList[1].IsEnable = _enableFunc;
                ParaSettingList[2].IsEnable = _enableFunc;

                // This re-reads the device flag through the getter. If SOS is off, the method
                // returns here without refreshing the I/O indexes, and IsAnyModified keeps its
                // previous value.
                if (!EnableFunc)
                    return;
                if (DIOAssign != null)
                    DIOAssign.UpdateDIOIndex();
                IsAnyModified = CheckAnyModified();
            }
        }
        /// <summary>
        /// Initial the component in UI side
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SOS, DSO_CODE.SOS);
                DIOAssign.ErrorEventFunc = ErrorHandle;
                DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);

                // Clearing first keeps a repeated call from appending a second set of items.
                ItemList.Clear();
                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_Velocity_Threshold], false)
                });
                // The velocity threshold item gets no precision callback and no pulse/user-unit
                // conversion, unlike the other two.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_Position_Threshold], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_Position_Threshold].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;

                // The exponent editor is stored in ExponentList and then attached to the position
                // threshold edit box just added.
                ExponentList.Add(new ASDA_Safety.ViewModels.ParaComponment.ParaUnitScalingViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_UserPosition_Exp]));
                ItemList[ItemList.Count - 1].UISetting.SetUnitExponentComponent(ExponentList[ExponentList.Count - 1]);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;
                // Only the position threshold item gets an auto-scaling handler.
                ItemList[ItemList.Count - 1].UISetting.AutoScalingEventFunc = ParaItemAutoScaling;

                ItemList.Add(new ParaSettingItem {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_Stable_Duration], true)
                });
                dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS]._paraModelList[(int)PARAMETER_GROUP_SOS.SOS_Stable_Duration].Get_CurrentPrecisionTypeFunc = dev.ParaWorker.unitScaling.GetPrecisionType;
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                // All three edit boxes end up with one collapsed focus-image entry each.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertPulseToUserUnitEvent = dev.ParaWorker.unitScaling.ConvertPulseToScaling;
                (ItemList[ItemList.Count - 1].UISetting as ParaEditBoxViewModel).ConvertUserUnittoPulseEvent = dev.ParaWorker.unitScaling.ConvertScaledToPulse;

                // _paraList follows ItemList order, so index i in both lists refers to the same
                // editor.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting); 
                    ActivateItem(_paraList[i]);
                }
                
                // Assigning the property runs the setter, including the STO/SS1_F rule, now that
                // DIOAssign and all three items exist.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAGROUP.SOS].IsActivate;

                return true;
            }
            catch (Exception e)
            {
                // On any exception the message goes to debugMsg and false is returned, and
                // children created before the failure are left activated.
                debugMsg = "::InitialUICompoment() : " + e.Message;
            }
            return false;
        }
    }
}
