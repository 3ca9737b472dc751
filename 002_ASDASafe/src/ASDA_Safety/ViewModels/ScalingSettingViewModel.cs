/*
 * Dialog view model that edits entries 0, 1, 4 and 5 of the RATIO parameter group through four
 * ParaEditBoxViewModel children. It also shows an application scaling value, which is entry 5
 * divided by entry 2; when the precision type is not None, that value is typed in and written
 * times 1000 to ScaleFactorGroupList[5]. The constructor builds the editors, snapshots the four
 * entries, then computes the scaling text. The error, refresh and text-change callbacks of every
 * editor lead to CheckError, which makes the view re-read NoError and the scaling color. Apply,
 * once confirmed, records ID_OK and closes. Cancel, a declined confirmation, or any other close
 * puts the snapshot back.
 */
using ASDA_Safe.ViewModels;
using ValvoRix;
using ValvoRix.Models;
using System;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ASDA_Safe;


namespace ASDA_Safety.ViewModels
{
    public class ScalingSettingViewModel : Conductor<object>.Collection.AllActive
    {
        #region Member

        private string debugMsg = "";
        /// <summary>
        /// Set only by Click_ApplyScaling (ID_OK) and Click_Cancel (ID_CANCEL). A declined
        /// confirmation goes through Click_Cancel and so also ends as ID_CANCEL.
        /// </summary>
        public Result_ID SelectedResult { get { return _result; } }
        private Result_ID _result;
        private SM_Device dev;
        /// <summary>
        /// Slots follow the order that BackupSetting fills them, not the entry numbers.
        /// </summary>
        long[] Backup = new long[4];
        bool[] BackupModified = new bool[4];
        private string _applicationScalingStr = string.Empty;
        private string _appScalingToolTipStr = string.Empty;
        private bool _appScalingHasError = false;
        /// <summary>
        /// True while the scaling text box has focus. Input is still validated while typing, but
        /// the model write is held until focus is lost.
        /// </summary>
        private bool isEditing;
        public BindableCollection<ParaItemBase> ItemList { get; set; } = new BindableCollection<ParaItemBase>();

        #endregion

        #region Method

        public string GetDebugMsg()
        {
            // Prefixes the type name, giving for example
            // "ScalingSettingViewModel::InitialUICompoment() : " followed by the exception text.
            return this.GetType().Name + debugMsg;
        }

        public ScalingSettingViewModel(SM_Device pDev)
        {
            dev = pDev;
            InitialUICompoment();
            // Runs before any edit can happen, so the snapshot holds the values the dialog opened
            // with. The Boolean result of InitialUICompoment is not checked here.
            BackupSetting();

            // initial application scaling setting
            InitialApplicationScaling();
        }

        void InitialApplicationScaling()
        {
            // Decimal division, so entry 5 = 10000 and entry 2 = 4 show as "2500.000". A zero in
            // entry 2 throws DivideByZeroException out of the constructor.
            decimal DistancePerMotorTurn = ((decimal)dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingVal / (decimal)dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[2].SettingVal);
            ApplicationScalingStr = DistancePerMotorTurn.ToString("f3");
        }


        /// <summary>
        /// Saves entries 1, 4, 5 and 0 of group 1, the four entries the dialog edits, with their
        /// modified marks, so that Cancel can put them back.
        /// </summary>
        void BackupSetting()
        {
            Backup[0] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].SettingVal;
            Backup[1] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].SettingVal;
            Backup[2] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingVal;
            Backup[3] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0].SettingVal;
            BackupModified[0] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].IsModified;
            BackupModified[1] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].IsModified;
            BackupModified[2] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].IsModified;
            BackupModified[3] = dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0].IsModified;
        }

        /// <summary>
        /// Writes each saved value back to both SettingVal and SettingVal_B and puts back the
        /// IsModified mark it had, so the entries no longer appear edited by the dialog.
        /// </summary>
        void RestoreSetting()
        {
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].SettingVal = Backup[0];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].SettingVal_B = Backup[0];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1].IsModified = BackupModified[0];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].SettingVal = Backup[1];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].SettingVal_B = Backup[1];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4].IsModified = BackupModified[1];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingVal = Backup[2];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].SettingVal_B = Backup[2];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5].IsModified = BackupModified[2];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0].SettingVal = Backup[3];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0].SettingVal_B = Backup[3];
            dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0].IsModified = BackupModified[3];
        }

        private bool InitialUICompoment()
        {
            try
            {
                // The order 0, 1, 4, 5 makes ItemList[3] the editor for entry 5, which NoError and
                // ApplicationScalingWordColor rely on.
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[0], false));
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[1], false));
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[4], false));
                ItemList.Add(new ParaEditBoxViewModel(dev.ParaWorker.SafeParaGroupList[(int)SAFE_GROUP_NAME.RATIO]._paraModelList[5], false));

                for (int i = 0; i < ItemList.Count; i++)
                {
                    ParaEditBoxViewModel item = ItemList[i] as ParaEditBoxViewModel;
                    item.SetParaNameVisibility(false);

                    // All three callbacks lead to CheckError, so any change in any editor
                    // refreshes the dialog's overall validity.
                    ItemList[i].ParItemErrorEventFunc = new ParaItemBase.PatItemErrorEvent(CheckError);
                    ItemList[i].ParItemRefreshEventFunc = new ParaItemBase.ParItemRefreshEvent(CheckError);
                    item.TextChangeEventFunc = new ParaEditBoxViewModel.TextChangeFunc(CheckError);
                    item.IsEnable = true;
                    // Under an AllActive conductor, every editor is activated and stays active
                    // alongside the others.
                    ActivateItem(ItemList[i]);
                }
                return true;
            }
            catch (Exception ex)
            {
                // On failure the exception is only logged, and ItemList may hold fewer than four
                // editors.
                debugMsg = "::InitialUICompoment() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }

        public void Click_ApplyScaling()
        {
            // Any answer other than OK is handled as a full cancel: the snapshot is restored and
            // the dialog closes with ID_CANCEL.
            if (System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgConfirmApplyScaling", "After applying, value of position, velocity and acceleration type parameters will be recalculated and updated."), GlobalVar.AppTitle,
                                               MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
            {
                Click_Cancel();
                return;
            }

            // ID_OK is recorded before TryClose so that OnDeactivate sees it and keeps the edits.
            _result = Result_ID.ID_OK;
            TryClose();
            return;
        }

        public void Click_Cancel()
        {
            RestoreSetting();
            _result = Result_ID.ID_CANCEL;
            TryClose();
            return;
        }

        /// <summary>
        /// A window closed without Apply counts as cancelled for the caller, so its edits are put
        /// back as Cancel does.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            // After Click_Cancel this calls RestoreSetting a second time, writing the same
            // snapshot again.
            if (close && _result != Result_ID.ID_OK) RestoreSetting();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Has no parameters, so it fits all three editor callback delegates. It only raises
        /// notifications, and the bound view recomputes the values.
        /// </summary>
        public void CheckError()
        {
            NotifyOfPropertyChange(() => NoError);
            NotifyOfPropertyChange(() => ApplicationScalingWordColor);
        }

        public int PrecisionType
        {
            get { return (int)dev.ParaWorker.unitScaling.PrecisionType; }
        }

        public bool NoError
        {
            get
            {
                bool hasErr = false;
                // With precision None, all four editors count. Otherwise the free-text scaling box
                // (AppScalingHasError) takes the place of the entry 5 editor.
                if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.None)
                {
                    hasErr |= ((ParaEditBoxViewModel)ItemList[0]).HasError;
                    hasErr |= ((ParaEditBoxViewModel)ItemList[1]).HasError;
                    hasErr |= ((ParaEditBoxViewModel)ItemList[2]).HasError;
                    hasErr |= ((ParaEditBoxViewModel)ItemList[3]).HasError;
                }
                else
                {
                    hasErr |= ((ParaEditBoxViewModel)ItemList[0]).HasError;
                    hasErr |= ((ParaEditBoxViewModel)ItemList[1]).HasError;
                    hasErr |= ((ParaEditBoxViewModel)ItemList[2]).HasError;
                    hasErr |= AppScalingHasError;
                }
                return !hasErr;
            }
        }
        public void AppScalingParVal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Space is swallowed, so a space can never reach the scaling text. Every other
            // key passes through.
            e.Handled = (e.Key == System.Windows.Input.Key.Space);
        }
        public string ApplicationScalingStr
        {
            get { return _applicationScalingStr; }
            set
            {
                _applicationScalingStr = value;
                NotifyOfPropertyChange(() => ApplicationScalingStr);
            }
        }
        public bool AppScalingHasError
        {
            get
            {
                return _appScalingHasError;
            }

            set
            {
                _appScalingHasError = value;
                NotifyOfPropertyChange(() => AppScalingHasError);
                NotifyOfPropertyChange(() => NoError);
                NotifyOfPropertyChange(() => ApplicationScalingWordColor);
            }
        }
        public string AppScalingToolTipStr
        {
            get
            {
                return _appScalingToolTipStr;
            }
            set
            {
                _appScalingToolTipStr = value;
                NotifyOfPropertyChange(() => AppScalingToolTipStr);
            }
        }

        bool ConvertScaledStrToVal(string inputValStr, out decimal outputVal)
        {
            outputVal = default(decimal);
            try
            {
                // Parses with the current culture. Any failure, such as bad format, overflow or
                // null, returns false with outputVal left at 0.
                outputVal = decimal.Parse(inputValStr);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public Brush ApplicationScalingWordColor
        {
            get
            {
                if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.None)
                {
                    // With precision None, the color follows the entry 5 editor instead of the
                    // scaling box.
                    return ItemList[3].WordColor;
                }
                else
                {
                    if (AppScalingHasError)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.Black;
                    }
                }
            }
        }


        public void AppScalingParVal_TextChanged(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // With precision None, the scaling box is not used, so its text is neither checked nor
            // written.
            if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.None)
                return;

            System.Windows.Controls.TextBox parBox = sender as System.Windows.Controls.TextBox;
            decimal parVal = default(decimal);
            // The flag is cleared first so that a previous error does not stay after valid input.
            // A range error below keeps the value out of the model.
            AppScalingHasError = false;
            if (!ConvertScaledStrToVal(parBox.Text, out parVal))
            {
                AppScalingHasError = true;
                AppScalingToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }
            // The raw limits are stored times 1000, so RawMaxVal 2000000 allows up to 2000.000.
            decimal maxVal = ((decimal)dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].RawMaxVal/(decimal)1000);
            decimal minVal = ((decimal)dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].RawMinVal/(decimal)1000);
            if (parVal > maxVal || parVal < minVal)
            {
                AppScalingHasError = true;
                AppScalingToolTipStr = GlobalVar.LoadMessage("msgRange", "Range")
                                                        + " : " + minVal.ToString("f3") + " ~ " + maxVal.ToString("f3");
                return;
            }

            // write value once editing has finished
            if (!isEditing)
            {
                // The value 2.5 is shown as "2.500" and stored as 2500 in both SettingVal and
                // SettingVal_B. The cast to long drops any digits past the third decimal place.
                ApplicationScalingStr = parVal.ToString("f3");
                NotifyOfPropertyChange(() => ApplicationScalingStr);

                // write to ScaleFactorGroupList  parVal * 1000 
                dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal = (long)(parVal * 1000);
                dev.ParaWorker.unitScaling.ScaleFactorGroupList[5].SettingVal_B =(long)(parVal * 1000);
            }
            NotifyOfPropertyChange(() => ApplicationScalingWordColor);
        }

        #endregion

        public void TextBox_OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the flag first makes the rerun below write the final text to the model. The
            // event args are passed as null because the handler does not use them.
            isEditing = false;
            AppScalingParVal_TextChanged(sender, null);
        }

        public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // From now until focus is lost, edits are validated but not written.
            isEditing = true;
        }
    }
}
