/*
 * Builds the screen model for the SBT group of safety parameters on one device, and keeps the
 * group's activation flag in step with the controls. InitialUICompoment creates a digital
 * input/output assignment and six parameter edit boxes from the group's parameter models. It
 * routes their error and refresh callbacks to the ErrorHandle and RefreshAllFuncStatusHandle
 * handlers. It then assigns EnableFunc, whose setter writes the flag to the device and carries it
 * to the edit items and the assignment.
 */
using ValvoRix;
using PARAMETER = ValvoRix.SAFE_GROUP_NAME;

using ASDA_Safe.Models;
using System;
using System.Windows;

namespace ASDA_Safe.ViewModels
{
    public class SBTViewModel : FunctionBaseViewModel
    {
        public SBTViewModel(SM_Device pDev)
            : base(pDev)
        {

        }

        /// <summary>
        /// The getter re-reads IsActivate from the device group on every call, so _enableFunc
        /// follows the device data rather than the last value set here.
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT].IsActivate = this._enableFunc;
                for (int i = 0; i < this.ParaSettingList.Count; ++i)
                    ParaSettingList[i].IsEnable = _enableFunc;
                // Both arguments are null, so the handler has to cope with a call that has no real
                // mouse event behind it.
                ParaSetting_PreviewMouseDown(null, null); // avoid stuck with button gray out
                // DIOAssign stays null until InitialUICompoment runs, so an earlier set only
                // updates the flag and the edit items.
                if (DIOAssign != null)
                {
                    DIOAssign.IsDSI_Enable = _enableFunc;
                    DIOAssign.IsDSO_Enable = _enableFunc;
                }
                // Disabling the function clears any shown error. Enabling it leaves HasError as it
                // is until errors are checked again.
                if (!_enableFunc)
                {
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }


        /// <summary>
        /// Returns true once every component is built. If any step throws, it stores the message in
        /// debugMsg and returns false, and any items added before the failure stay in ItemList.
        /// </summary>
        protected override bool InitialUICompoment()
        {
            try
            {
                this.DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.SBT, DSO_CODE.SBT);
                this.DIOAssign.ErrorEventFunc = ErrorHandle;
                this.DIOAssign.RefreshAllFuncStatusEventFunc = RefreshAllFuncStatusHandle;
                ActivateItem(DIOAssign);


                // Clearing first means that a second call rebuilds the list instead of appending a
                // second set of six items.
                this.ItemList.Clear();

                // Each of parameter models 0 to 5 gets its own edit box, built with false as the
                // second argument and with a single focus image that starts collapsed. If the
                // group holds fewer than six models, the indexer throws and the catch below
                // handles it.
                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[0], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[1], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);


                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[2], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);


                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[3], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[4], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);

                this.ItemList.Add(new ParaSettingItem { UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT]._paraModelList[5], false) });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = ErrorHandle;
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = RefreshAllFuncStatusHandle;
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Collapsed);


                // _paraList is rebuilt in ItemList order, so _paraList[i] and
                // ItemList[i].UISetting are the same view model, and each one is activated as a
                // child.
                _paraList.Clear();
                for (int i = 0; i < this.ItemList.Count; ++i)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // Going through the setter instead of the field applies the stored flag to the
                // newly built items and assignment.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)PARAMETER.SBT].IsActivate;
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() :" + ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Raises the page-jump callback with ID_SOS as the target, and does nothing when no
        /// callback is attached.
        /// </summary>
        public void JumpToPageClick()
        {
            if (SFuncJumpPageEventFunc != null)
            {
                SFuncJumpPageEventFunc(dev, FUNC_ID.ID_SOS);
            }
        }
    }
}
