/*
 * Presents the device's unit and scaling settings: three editable ratio parameters, four unit
 * combo lists, a precision choice, and the derived scaling texts. Most of the state lives on the
 * device's ParaWorker. The properties read it directly and raise change notifications after each
 * write so the bound view reads it again. Child edit boxes report errors through ErrorHandle,
 * which folds them into HasError. Changes that alter scaling apply it to all setting values and
 * then invoke the AllFuncBaseVMAutoScalingEventFunc and RefreshEventFunc callbacks, letting the
 * owner update other screens.
 */
using Caliburn.Micro;
using System;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using ValvoRix;
using ValvoRix.Models;
using ASDA_Safety.ViewModels;

namespace ASDA_Safe.ViewModels
{
    public class UnitViewModel : Conductor<object>.Collection.AllActive
    {
        /// <summary>
        /// ErrorEventFunc fires on every HasError assignment, including one that repeats the
        /// current value.
        /// </summary>
        public delegate void ErrorEvent();
        public ErrorEvent ErrorEventFunc;

        public delegate void RefreshEvent();
        /// <summary>
        /// Invoked after unit, precision, scaling and motor-type changes; a null value simply means
        /// no listener is attached.
        /// </summary>
        public RefreshEvent RefreshEventFunc;

        private bool hasError;
        private ValvoRix.SM_Device dev;
        /// <summary>
        /// Visible only when ratio entry 1, the same model the second edit box edits, is flagged
        /// IsModified and the motor is MT_R.
        /// </summary>
        public Visibility VisN2
        {
            get
            {
                return dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].IsModified && dev.MotorType == MOTOR_TYPE.MT_R
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility VisM2
        {
            get
            {
                return dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].IsModified && dev.MotorType == MOTOR_TYPE.MT_R
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Watches ratio entries 5 and 2, the two values ApplicationScalingStr combines, so a
        /// change to either one shows this marker.
        /// </summary>
        public Visibility VisM3
        {
            get
            {
                return (dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].IsModified
                        || dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[2].IsModified) && dev.MotorType == MOTOR_TYPE.MT_R
                    ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                // The listener is called before PropertyChanged is raised, so it runs ahead of any
                // binding update for this flag.
                hasError = value;

                if (ErrorEventFunc != null)
                {
                    ErrorEventFunc();
                }

                NotifyOfPropertyChange(() => this.HasError);
            }
        }

        /// <summary>
        /// The combo index is cast straight to DEC_CAL_METHOD and back, so the combo's item order
        /// must follow the enum's order.
        /// </summary>
        public int SelectedDeccCalcuMethod
        {
            get
            {
                return (int)dev.DecCalculateMethod;
            }
            set
            {
                dev.DecCalculateMethod = (DEC_CAL_METHOD)value;
                NotifyOfPropertyChange(() => this.SelectedDeccCalcuMethod);
            }
        }

        //============================ Interface Function
        public virtual void ErrorHandle()
        {
            // Wired as ParItemErrorEventFunc on every edit box, so any box reporting a change
            // recomputes the combined flag.
            this.HasError = CheckComponentErrors();
        }

        public virtual void RefreshAllFuncStatusHandle()
        {
            if (RefreshEventFunc != null)
            {
                RefreshEventFunc();
            }

            NotifyOfPropertyChange(() => this.LinearScalingStr);
        }

        public string GetDebugMsg()
        {
            // Puts the type name in front of the last captured exception context, for example
            // "UnitViewModel::CheckComponentErrors() : " followed by the exception message.
            return this.GetType().Name + debugMsg;
        }

        public string PositionUnitStr
        {
            get
            {
                // The four unit lists are filled in parallel, one entry per UnitList item in the
                // same order, so one index picks matching names across position, velocity,
                // acceleration and torque.
                return PositionUnitItems[SelectedUnitIndex].Name;
            }
        }
        public string VelocityUnitStr
        {
            get
            {
                return VelocityUnitItems[SelectedUnitIndex].Name;
            }
        }
        public string AccelerationUnitStr
        {
            get
            {
                return AccelerationUnitItems[SelectedUnitIndex].Name;
            }
        }
        public string TorqueUnitStr
        {
            get
            {
                return TorqueUnitItems[SelectedUnitIndex].Name;
            }
        }
        public BindableCollection<ComboBoxItem> PositionUnitItems
        {
            get;
            set;
        } = new BindableCollection<ComboBoxItem>();

        public BindableCollection<ComboBoxItem> VelocityUnitItems
        {
            get;
            set;
        } = new BindableCollection<ComboBoxItem>();

        public BindableCollection<ComboBoxItem> AccelerationUnitItems
        {
            get;
            set;
        } = new BindableCollection<ComboBoxItem>();

        public BindableCollection<ComboBoxItem> TorqueUnitItems
        {
            get;
            set;
        } = new BindableCollection<ComboBoxItem>();

        /// <summary>
        /// Read fresh from unitScaling on every get; many methods notify it because any scaling
        /// update can change it.
        /// </summary>
        public string LinearScalingStr
        {
            get
            {
                return dev.ParaWorker.unitScaling.LinearScaling.ToString() + " nm/pulse";
            }
        }

        public int SelectedUnitIndex
        {
            get
            {
                return dev.ParaWorker.unitSelecter.SelectedID;
            }
            set
            {
                // The new ID goes to the device first, and the tab choice below reads it back from
                // there: unit ID 2 shows image tab 1, and every other ID shows tab 0.
                dev.ParaWorker.unitSelecter.SelectedID = value;

                if (dev.ParaWorker.unitSelecter.SelectedID == 2)
                {
                    ScalingImgTabIndex = 1;
                }
                else
                {
                    ScalingImgTabIndex = 0;
                }
                // The refresh callback runs before the dependent unit strings are notified, so
                // listeners see the new ID already stored on the device.
                if (RefreshEventFunc != null)
                {
                    RefreshEventFunc();
                }
                NotifyOfPropertyChange(() => this.SelectedUnitIndex);
                NotifyOfPropertyChange(() => this.PositionUnitStr);
                NotifyOfPropertyChange(() => this.VelocityUnitStr);
                NotifyOfPropertyChange(() => this.AccelerationUnitStr);
                NotifyOfPropertyChange(() => this.TorqueUnitStr);
                NotifyOfPropertyChange(() => this.ScalingImgTabIndex);
            }
        }

        public int SelectedPrecisionIndex
        {
            get
            {
                return (int)dev.ParaWorker.unitScaling.PrecisionType;
            }
            set
            {
                // Returning early on an unchanged value keeps the ×1000 conversion below from
                // being applied twice.
                if ((int)dev.ParaWorker.unitScaling.PrecisionType == value)
                {
                    return;
                }

                // Index 0 maps to Rough, and any other value maps to Precise.
                if (value == 0)
                {
                    dev.ParaWorker.unitScaling.PrecisionType = PrecisionItem.Rough;
                }
                else
                {
                    dev.ParaWorker.unitScaling.PrecisionType = PrecisionItem.Precise;
                }

                NotifyOfPropertyChange(() => this.SelectedPrecisionIndex);

                // Entry 5 of ScaleFactorGroupList is rescaled and entry 2 is set to match the
                // mode. Example: under Rough with entry 5 = 3, switching to Precise makes entry 5
                // = 3000 and entry 2 = 1000; switching back divides by 1000, giving 3, and sets
                // entry 2 to 1.
                if (dev.ParaWorker.unitScaling.PrecisionType == PrecisionItem.Rough)
                {
                    dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal = dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal / 1000;
                    dev.ParaWorker.unitScaling.ScaleFactorGroupList[2].SettingVal = 1;
                }
                else
                {
                    dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal = dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal * 1000;
                    dev.ParaWorker.unitScaling.ScaleFactorGroupList[2].SettingVal = 1000;
                }

                NotifyOfPropertyChange(() => this.ApplicationScalingStr);

                // Runs after the factors are updated, so every setting value is recomputed with
                // the new ones before the callbacks notify other screens.
                dev.ParaWorker.ApplyScalingToAllSettingVal();

                if (AllFuncBaseVMAutoScalingEventFunc != null)
                {
                    AllFuncBaseVMAutoScalingEventFunc();
                }

                if (RefreshEventFunc != null)
                {
                    RefreshEventFunc();
                }

                NotifyOfPropertyChange(() => this.LinearScalingStr);
            }
        }

        /// <summary>
        /// Holds the three ratio edit boxes in fixed order: entries 0, 1 and 4.
        /// </summary>
        public ObservableCollection<ParaEditBoxViewModel> ItemList { get; set; } = new ObservableCollection<ParaEditBoxViewModel>();

        /// <summary>
        /// Holds the context of the last caught exception, and GetDebugMsg reads it when logging.
        /// </summary>
        private string debugMsg = string.Empty;

        public UnitViewModel(ValvoRix.SM_Device pDev)
        {
            dev = pDev;

            InitialUICompoment();

            // Assigning MotorType runs its whole setter: for a linear motor it resets the unit
            // index and the ratio boxes, then rebuilds raw units. That is why it comes after
            // InitialUICompoment has filled ItemList and the unit lists.
            MotorType = (int)dev.MotorType;

            NotifyOfPropertyChange(() => this.LinearScalingStr);
        }

        /// <summary>
        /// ORs together the HasError flag of every edit box; if any exception is thrown, it is
        /// logged and the method reports no error.
        /// </summary>
        protected bool CheckComponentErrors()
        {
            bool isErr = false;
            try
            {
                if (ItemList != null)
                {
                    for (int i = 0; i < ItemList.Count; i++)
                    {
                        isErr |= ItemList[i].HasError;
                    }
                }

                NotifyOfPropertyChange(() => this.LinearScalingStr);

                return isErr;
            }
            catch (Exception ex)
            {
                debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        private bool InitialUICompoment()
        {
            try
            {
                // Only ratio entries 0, 1 and 4 get edit boxes; entries 2 and 5 appear here only
                // through ApplicationScalingStr.
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0], false));
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1], false));
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4], false));

                for (int i = 0; i < ItemList.Count; i++)
                {
                    ItemList[i].SetParaNameVisibility(false);
                    ItemList[i].IsEnable = true;
                    ItemList[i].ParItemErrorEventFunc = this.ErrorHandle;
                    // Activating each box as a child of this conductor makes its lifecycle follow
                    // this screen.
                    this.ActivateItem(ItemList[i]);
                }

                InitialUnitComboxItems();

                NotifyOfPropertyChange(() => this.VisN2);
                NotifyOfPropertyChange(() => this.VisM2);
                NotifyOfPropertyChange(() => this.VisM3);

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUICompoment() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        public void UpdateAllScalingPara()
        {
            // A failed update only shows an info message; the refresh and the notifications below
            // still run.
            if (!dev.ParaWorker.UpdateAllScaledParaVal())
            {
                GlobalVar.LogAndShowInfo(dev.ParaWorker.GetDebugMsg());
            }

            RefreshAllFuncStatusHandle();

            NotifyOfPropertyChange(() => this.VisN2);
            NotifyOfPropertyChange(() => this.VisM2);
            NotifyOfPropertyChange(() => this.VisM3);
            NotifyOfPropertyChange(() => this.LinearScalingStr);
        }

        /// <summary>
        /// Clears and rebuilds all four lists from UnitList, and each item's ID is its position in
        /// that list.
        /// </summary>
        private bool InitialUnitComboxItems()
        {
            try
            {
                PositionUnitItems.Clear();
                VelocityUnitItems.Clear();
                AccelerationUnitItems.Clear();
                TorqueUnitItems.Clear();

                for (ushort i = 0; i < dev.ParaWorker.unitSelecter.UnitList.Count; i++)
                {
                    PositionUnitItems.Add(new ComboBoxItem { Name = dev.ParaWorker.unitSelecter.UnitList[i].Pos_Unit, ID = i });
                    VelocityUnitItems.Add(new ComboBoxItem { Name = dev.ParaWorker.unitSelecter.UnitList[i].Vel_Unit, ID = i });
                    AccelerationUnitItems.Add(new ComboBoxItem { Name = dev.ParaWorker.unitSelecter.UnitList[i].Acc_Unit, ID = i });
                    TorqueUnitItems.Add(new ComboBoxItem { Name = dev.ParaWorker.unitSelecter.UnitList[i].Trq_Unit, ID = i });
                }

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUnitComboxItems() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        public int _imgTabIndex = 0;
        /// <summary>
        /// Selects which scaling image tab the view shows; only the SelectedUnitIndex setter
        /// changes it.
        /// </summary>
        public int ScalingImgTabIndex
        {
            get
            {
                return _imgTabIndex;
            }
            set
            {
                _imgTabIndex = value;
                NotifyOfPropertyChange(() => this.ScalingImgTabIndex);
            }
        }

        /// <summary>
        /// When ratio entry 2 equals 1000, shows entry 5 divided by 1000 with three decimals, so
        /// 2500 becomes "2.500"; otherwise it shows entry 5's own SettingValStr. The empty setter
        /// lets a two-way binding write to it with no effect.
        /// </summary>
        public string ApplicationScalingStr
        {
            get
            {
                // 兼容BUG: N1.0 -> N2.0
                if (dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[2].SettingVal == 1000)
                {
                    return (dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingVal /
                        (decimal)dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[2].SettingVal).ToString("f3");
                }
                else
                {
                    return dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingValStr;
                }
            }
            set
            { }
        }

        /// <summary>
        /// Renames the existing combo entries in place instead of rebuilding them, so the lists
        /// must already hold at least UnitList.Count items; an index past the end is caught and
        /// logged, and the method returns false.
        /// </summary>
        public bool RefreshUnitComboxItems()
        {
            try
            {
                for (int i = 0; i < dev.ParaWorker.unitSelecter.UnitList.Count; i++)
                {
                    PositionUnitItems[i].Name = dev.ParaWorker.unitSelecter.UnitList[i].Pos_Unit;
                    VelocityUnitItems[i].Name = dev.ParaWorker.unitSelecter.UnitList[i].Vel_Unit;
                    AccelerationUnitItems[i].Name = dev.ParaWorker.unitSelecter.UnitList[i].Acc_Unit;
                    TorqueUnitItems[i].Name = dev.ParaWorker.unitSelecter.UnitList[i].Trq_Unit;
                }

                NotifyOfPropertyChange(() => this.SelectedUnitIndex);
                NotifyOfPropertyChange(() => this.PositionUnitStr);
                NotifyOfPropertyChange(() => this.VelocityUnitStr);
                NotifyOfPropertyChange(() => this.AccelerationUnitStr);
                NotifyOfPropertyChange(() => this.TorqueUnitStr);
                NotifyOfPropertyChange(() => this.ScalingImgTabIndex);

                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::InitialUnitComboxItems() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        /// <summary>
        /// Makes every edit box reload its displayed value, then notifies the derived properties
        /// that depend on those models.
        /// </summary>
        public virtual void UpdateUIComponment()
        {
            for (int i = 0; i < ItemList.Count; i++)
            {
                ItemList[i].UpdateParaDisplay();
            }

            NotifyOfPropertyChange(() => this.VisN2);
            NotifyOfPropertyChange(() => this.VisM2);
            NotifyOfPropertyChange(() => this.VisM3);
            NotifyOfPropertyChange(() => this.ApplicationScalingStr);
            NotifyOfPropertyChange(() => this.SelectedPrecisionIndex);
            NotifyOfPropertyChange(() => this.LinearScalingStr);
        }

        /// <summary>
        /// Opens the scaling dialog modally; any result other than ID_OK leaves everything
        /// untouched.
        /// </summary>
        public void ClickEditScaling()
        {
            ScalingSettingViewModel scalingSettingVM = new ScalingSettingViewModel(dev);
            WindowManager wm = new WindowManager();
            wm.ShowDialog(scalingSettingVM, null, null);

            if (scalingSettingVM.SelectedResult != Result_ID.ID_OK)
            {
                return;
            }

            NotifyOfPropertyChange(() => this.VisN2);
            NotifyOfPropertyChange(() => this.VisM2);
            NotifyOfPropertyChange(() => this.VisM3);
            NotifyOfPropertyChange(() => this.ApplicationScalingStr);

            // Same order as the precision setter: apply the new scaling to all values, then invoke
            // the auto-scaling callback and the refresh callback.
            dev.ParaWorker.ApplyScalingToAllSettingVal();

            if (AllFuncBaseVMAutoScalingEventFunc != null)
            {
                AllFuncBaseVMAutoScalingEventFunc();
            }

            if (RefreshEventFunc != null)
            {
                RefreshEventFunc();
            }
        }

        private int _motorType = 0;
        /// <summary>
        /// The setter runs its full side effects on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int MotorType
        {
            get
            {
                return _motorType;
            }
            set
            {
                _motorType = value;
                NotifyOfPropertyChange(() => this.MotorType);

                if (_motorType == (int)MOTOR_TYPE.MT_L)
                {
                    LinearMotorModeDisplay();
                }

                // Raw units are rebuilt after any linear-motor reset, so they reflect the forced
                // unit index.
                dev.ParaWorker.unitSelecter.UpdateRawUnit();

                RefreshAllFuncStatusHandle();

                NotifyOfPropertyChange(() => this.VisN2);
                NotifyOfPropertyChange(() => this.VisM2);
                NotifyOfPropertyChange(() => this.VisM3);
                NotifyOfPropertyChange(() => this.LinearScalingStr);
            }
        }

        /// <summary>
        /// Picks unit 0 through the property, so its setter refreshes the tabs and strings. Boxes
        /// from index 1 onward (ratio entries 1 and 4) are forced to 1 in both SettingVal and
        /// SettingVal_B, and entry 0 is left as it is.
        /// </summary>
        private void LinearMotorModeDisplay()
        {
            this.SelectedUnitIndex = 0;
            this.NotifyOfPropertyChange(() => this.SelectedUnitIndex);

            for (int i = 1; i < ItemList.Count; i++)
            {
                if (ItemList[i].GetParaItemModel().SettingVal != 1)
                {
                    ItemList[i].GetParaItemModel().SettingVal = 1;
                    ItemList[i].GetParaItemModel().SettingVal_B = 1;
                }
            }
        }

        public void ParVal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Space is blocked here; the text-input handler filters everything else.
            e.Handled = (e.Key == Key.Space);
        }

        public void ParVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts a chunk of typed text only when every character in it is a digit.
            Regex regex = new Regex("^[0-9]+$");

            if (!regex.IsMatch(e.Text))//将输入的值进行匹配
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// On any parse failure, such as null, non-digit text or a value outside the long range,
        /// returns false with outputVal left at 0.
        /// </summary>
        private bool ConvertParaStrToParaVal(string inputValStr, out long outputVal)
        {
            outputVal = 0;

            try
            {
                outputVal = long.Parse(inputValStr);

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        #region AllFuncBaseVMAutoScalingEvent

        public delegate void AllFuncBaseVMAutoScalingEvent();
        /// <summary>
        /// Invoked after scaling changes so listeners can rescale their own values; it may be null.
        /// </summary>
        public AllFuncBaseVMAutoScalingEvent AllFuncBaseVMAutoScalingEventFunc;

        #endregion
    }
}
