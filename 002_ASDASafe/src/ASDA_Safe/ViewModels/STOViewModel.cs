/*
 * View model for the STO safety function page, tied to the STO group of the device's safe
 * parameter list. It offers two radio groups (restart acknowledgement, and with or without SBC),
 * an edit box, and a DSI/DSO panel that uses the STO code for both directions. InitialUICompoment
 * creates these controls, wires them to the shared error and refresh handlers, and then applies
 * the group's activation state through EnableFunc. Choosing an acknowledgement radio calls
 * ChangePage_AckBehavior, which switches the illustration tab. UpdateUIComponment refreshes the
 * displays, the DIO indexes and the modified flag.
 */
using ValvoRix;
using System.Windows;
using Caliburn.Micro;
using ValvoRix.Models;
using System;
using System.Windows.Interop;
using System.Linq.Expressions;
using System.Windows.Controls;
using SM3_Server.ParaCenter;

namespace ASDA_Safe.ViewModels
{
    public class STOViewModel : FunctionBaseViewModel
    {
        public STOViewModel(ValvoRix.SM_Device pDev)
            : base(pDev)
        {
            // Refreshes the displays, DIO indexes and modified flag right after the base
            // constructor has run. The null check on DIOAssign covers the case where it has not
            // been created yet.
            this.UpdateUIComponment();
        }

        /// <summary>
        /// The getter has no condition, so this is always Hidden. UpdateUIComponment still raises
        /// its change notification so that bindings re-query it.
        /// </summary>
        public Visibility VisEnableHint
        {
            get
            {
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// As in the SBC page, the getter rereads IsActivate from the device group each time, and
        /// the setter writes it back before cascading it to the controls.
        /// </summary>
        public override bool EnableFunc
        {
            get
            {
                _enableFunc = dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO].IsActivate;
                return _enableFunc;
            }
            set
            {
                _enableFunc = value;
                dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO].IsActivate = _enableFunc;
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
            NotifyOfPropertyChange(() => VisEnableHint);
            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                ParaSettingList[i].UpdateParaDisplay();
            }

            // There is no early return for a disabled function here, so DIO indexes and
            // IsAnyModified are updated whether or not STO is enabled.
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
                DIOAssign = new DIOAssignViewModel(dev, DSI_CODE.STO, DSO_CODE.STO);
                // DIO panel errors and refreshes share the handlers that the parameter items use.
                DIOAssign.ErrorEventFunc = new DIOAssignViewModel.ErrorEvent(ErrorHandle);
                DIOAssign.RefreshAllFuncStatusEventFunc = new DIOAssignViewModel.RefreshAllFuncStatusEvent(RefreshAllFuncStatusHandle);
                ActivateItem(DIOAssign);

                //-----------------------------
                // Initial 
                // - parameters
                //-----------------------------
                ItemList.Clear();
                // The first radio group edits page 4 index 0 and offers automatic or manual
                // restart. Its labels are localized, with English fallbacks.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO]._paraModelList[
                        (int)SM3_Server.ParaCenter.SafeParaCenter.PAGE4_PARAM_INDEX.PARAM_INDEX_0])
                });
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).AddRadioItem(GlobalVar.LoadMessage("rdoSTO-P0_1", "automatic restart"), (long)SM3_Server.ParaCenter.SafeParaCenter.PARAM_SAFE_STO.SAFE_STO_ACK_AUTO);
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).AddRadioItem(GlobalVar.LoadMessage("rdoSTO-P0_2", "manual restart"), (long)SM3_Server.ParaCenter.SafeParaCenter.PARAM_SAFE_STO.SAFE_STO_ACK_MUNAL);
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).SetChangeItemFunc(new ParaRadioViewModel.ChangeItemFunc(this.ChangePage_AckBehavior));
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).SetSelectedRadio((int)dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO]._paraModelList[
                        (int)SM3_Server.ParaCenter.SafeParaCenter.PAGE4_PARAM_INDEX.PARAM_INDEX_0].SettingVal);
                // Before the handlers are attached, this group is given ChangePage_AckBehavior as
                // its change callback and an initial selection taken from the parameter's stored
                // SettingVal cast to int.
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);


                // The second radio group edits index 1 and chooses STO with or without SBC. Unlike
                // the first group, it gets no change callback and no initial SetSelectedRadio
                // call.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaRadioViewModel(dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO]._paraModelList[
                        (int)SM3_Server.ParaCenter.SafeParaCenter.PAGE4_PARAM_INDEX.PARAM_INDEX_1])
                });
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).AddRadioItem(GlobalVar.LoadMessage("rdoSTO-P1_1", "with SBC"), (long)SM3_Server.ParaCenter.SafeParaCenter.PARAM_SAFE_STO.SAFE_STO_SBC);
                ((ParaRadioViewModel)ItemList[ItemList.Count - 1].UISetting).AddRadioItem(GlobalVar.LoadMessage("rdoSTO-P1_2", "without SBC"), (long)SM3_Server.ParaCenter.SafeParaCenter.PARAM_SAFE_STO.SAFE_STO);
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);

                // The third item is an edit box on index 2, constructed with false as its second
                // argument.
                ItemList.Add(new ParaSettingItem
                {
                    UISetting = new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO]._paraModelList[
                        (int)SafeParaCenter.PAGE4_PARAM_INDEX.PARAM_INDEX_2], false)
                });
                ItemList[ItemList.Count - 1].UISetting.ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(ErrorHandle);
                ItemList[ItemList.Count - 1].UISetting.ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(RefreshAllFuncStatusHandle);

                // Both hidden focus-image entries go to the edit box item, the last one added. The
                // radio items get none here.
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);
                ItemList[ItemList.Count - 1].TabImgParaFocusList.Add(Visibility.Hidden);

                // _paraList is rebuilt in ItemList order, so index i names the same control in
                // both lists, and each control is activated as a child screen.
                _paraList.Clear();
                for (int i = 0; i < ItemList.Count; i++)
                {
                    _paraList.Add(ItemList[i].UISetting);
                    ActivateItem(_paraList[i]);
                }

                // The assignment goes through the setter so that the stored activation state
                // reaches the controls created above. It must therefore come after them.
                EnableFunc = dev.ParaWorker.SafeParaGroupList[(int)FuncIndexMap.STO].IsActivate;
            }
            catch (Exception actEx)
            {
                // Any failure is recorded in debugMsg and returned as false instead of
                // propagating.
                this.debugMsg = "::InitialUICompoment() : " + actEx.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Receives an int index from the acknowledgement radio control and uses it directly as
        /// CurrentImgTabIndex, so the image tabs follow the order of the radio items.
        /// </summary>
        public void ChangePage_AckBehavior(int index)
        {
            // Focus is reset before the tab index changes.
            this.ParaSetting_PreviewMouseDown(null, null);
            this.CurrentImgTabIndex = index;
        }
    }
}
