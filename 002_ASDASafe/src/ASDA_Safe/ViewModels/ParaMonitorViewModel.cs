/*
 * Two ParaItemBase view models for one drive parameter each. ParaMonitorViewModel shows a live
 * reading: turning IsAutoRefresh on checks that the device is online, reads the unit-scaling item
 * once through UpdateExponent, then starts a BackgroundWorker that rereads the parameter's group
 * image every 300 ms and publishes par.RawValStr as ParaVal until it is cancelled or a read fails.
 * The group comes from AppGroupIndex through GlobalDefine.GetGroupType; safe-hidden and FSoE
 * groups are indexed into their lists after subtracting 61 and 20. ParaRadioViewModel shows a
 * parameter as radio items, each holding a drive value in itemVal. Selecting an item writes that
 * value into SettingVal and SettingVal_B, and UpdateParaDisplay maps SettingVal back to the
 * checked item.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ASDA_Safe.ViewModels;
using ASDA_Safety.ViewModels.ParaComponment;
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    class ParaMonitorViewModel : ParaItemBase
    {
        /// <summary>
        /// Device whose ParaWorker performs every read and whose OnlineMode gates polling.
        /// </summary>
        private SM_Device dev;
        private BackgroundWorker ParaValMonitor;
        /// <summary>
        /// Read by the UI-side IsAutoRefresh and by the worker's completion handler, which uses it
        /// to decide whether to restart the loop.
        /// </summary>
        private bool enablePolling = false;
        /// <summary>
        /// Milliseconds slept between reads in ParaValMonitor_DoWork.
        /// </summary>
        private const int refreshTime = 300;
        private string _paraVal;
        
        public ParaMonitorViewModel(SM_Device pDev, SM_ItemModel pPar)
            : base(pPar)
        {
            this.dev = pDev;
            this.par = pPar;
            this.UpdateParaDisplay();

            enablePolling = false;
            ParaValMonitor = new BackgroundWorker
            {
                WorkerReportsProgress = false, WorkerSupportsCancellation = true
            };
            ParaValMonitor.DoWork += ParaValMonitor_DoWork;
            // When a loop ends through cancellation but polling has already been switched back on
            // and the object is not disposed, the worker is started again, so a quick off/on
            // toggle still leaves one loop running.
            ParaValMonitor.RunWorkerCompleted += (s, e) => { if (e.Cancelled && enablePolling && !disposed) ParaValMonitor.RunWorkerAsync(); };
        }

        /// <summary>
        /// Runs only once; setting disposed also stops the completion handler from restarting the
        /// worker after this cancel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.ParaValMonitor.CancelAsync();
                this.ParaValMonitor.Dispose();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread and exits only through cancellation, which is checked before
        /// each read, so a cancel takes effect after at most one read and one 300 ms sleep. A
        /// failed read inside ShowMonitorValue switches IsAutoRefresh off, which requests
        /// cancellation, so the next pass returns.
        /// </summary>
        public void ParaValMonitor_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (ParaValMonitor.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                ShowMonitorValue();
                Thread.Sleep(refreshTime);
            }
        }

        //讀取模式
        public void ShowMonitorValue()
        {
            try
            {
                // The group type picks which ParaWorker list and read method to use; each read
                // refreshes the group image that par's raw values come from.
                GROUP_TYPE type = GlobalDefine.GetGroupType(par.AppGroupIndex);
                if (type == GROUP_TYPE.SAFE_PARA)
                {
                    if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.SafeParaGroupList[par.AppGroupIndex]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else if (type == GROUP_TYPE.SAFE_HIDDEN)
                {
                    // Hidden groups are looked up at AppGroupIndex - 61, so AppGroupIndex 61 reads
                    // element 0 of HiddenParaGroupList.
                    if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[par.AppGroupIndex - 61]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else if (type == GROUP_TYPE.FSOE)
                {
                    // FSoE objects are looked up at AppGroupIndex - 20 and read with
                    // ReadFSoEGroupImage instead of ReadParaGroupImage.
                    if (!dev.ParaWorker.ReadFSoEGroupImage(dev.ParaWorker.FSoEobjList[par.AppGroupIndex - 20]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else
                {
                    throw new Exception("Invalid Group = " + par.AppGroupIndex);
                }
                // The displayed text is taken from par.RawValStr only after the group read has
                // succeeded.
                ParaVal = par.RawValStr;
                NotifyOfPropertyChange(() => ParaVal);
            }
            catch (Exception ex)
            {
                // Any failure, whether a failed read or an unknown group, shows a read error with
                // the device error text, logs the exception and stops polling.
                GlobalVar.LogAndPopupError(
                    GlobalVar.LoadMessage("msgReadNG", "Read failed."),
                    ErrorMsgHandle.GetDevErrMessage(dev), "");
                GlobalVar.LogDebug(GetType().Name + "::ShowMonitorValue() : " + ex.Message);
                // Assigning the property rather than the field also cancels the worker and
                // re-enables the unit item.
                IsAutoRefresh = false;
            }
        }

        /// <summary>
        /// Reads the group of the first unit-scaling item once and copies its raw values into
        /// SettingVal and SettingVal_B, clearing IsModified, so that item displays the value just
        /// read from the drive. Returns without reading when no unit item is attached, and on
        /// failure it reports, logs and stops polling like ShowMonitorValue.
        /// </summary>
        public void UpdateExponent()
        {
            if (this.UnitSetting == null || this.UnitSetting.Count == 0)
                return;

            try
            {
                GROUP_TYPE type = GlobalDefine.GetGroupType(UnitSetting[0].GetParaItemModel().AppGroupIndex);
                if (type == GROUP_TYPE.SAFE_PARA)
                {
                    if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.SafeParaGroupList[UnitSetting[0].GetParaItemModel().AppGroupIndex]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else if (type == GROUP_TYPE.SAFE_HIDDEN)
                {
                    if (!dev.ParaWorker.ReadParaGroupImage(dev.ParaWorker.HiddenParaGroupList[UnitSetting[0].GetParaItemModel().AppGroupIndex - 61]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else if (type == GROUP_TYPE.FSOE)
                {
                    if (!dev.ParaWorker.ReadFSoEGroupImage(dev.ParaWorker.FSoEobjList[UnitSetting[0].GetParaItemModel().AppGroupIndex - 20]))
                    {
                        throw new Exception(dev.ParaWorker.GetDebugMsg());
                    }
                }
                else
                {
                    throw new Exception("Invalid Group = " + UnitSetting[0].GetParaItemModel().AppGroupIndex);
                }
                // Copying both RawVal and RawVal_B into the setting fields and then clearing
                // IsModified leaves the unit item with no pending change.
                UnitSetting[0].GetParaItemModel().SettingVal = UnitSetting[0].GetParaItemModel().RawVal;
                UnitSetting[0].GetParaItemModel().SettingVal_B = UnitSetting[0].GetParaItemModel().RawVal_B;
                UnitSetting[0].GetParaItemModel().IsModified = false;

                UnitSetting[0].UpdateParaDisplay();
            }
            catch (Exception ex)
            {
                GlobalVar.LogAndPopupError(
                    GlobalVar.LoadMessage("msgReadNG", "Read failed."),
                    ErrorMsgHandle.GetDevErrMessage(dev), "");
                GlobalVar.LogDebug(this.GetType().Name + "::RefreshExponent() : " + ex.Message);
                IsAutoRefresh = false;
            }
        }
        #region override function

        /// <summary>
        /// Keeps exactly one unit item: any earlier one is dropped with the old collection, and the
        /// new one is added, disabled and activated through base.ActivateItem.
        /// </summary>
        public override void SetUnitExponentComponent(ParaUnitScalingViewModel pUnitSetting)
        {
          //增加指數處理，先清空之前內容
            UnitSetting = new BindableCollection<ParaItemBase>();
            UnitSetting.Clear();

            UnitSetting.Add(pUnitSetting);
            // Starts disabled; it is enabled when polling is switched off.
            UnitSetting[0].IsEnable = false;
            base.ActivateItem(UnitSetting);
        }

        /// <summary>
        /// Sets HasError from IsMcuValueDifferent and raises change notices for the name, enable
        /// state and color; ParaVal is updated only by polling.
        /// </summary>
        public override void UpdateParaDisplay()
        {
            this.HasError = IsMcuValueDifferent;
            NotifyOfPropertyChange(() => ParaName);
            NotifyOfPropertyChange(() => IsEnable);
            NotifyOfPropertyChange(() => WordColor);
        }
        #endregion

        public bool IsAutoRefresh
        {
            get { return enablePolling; }
            set
            {
                SwitchAutoRefreshStatus(value);
                NotifyOfPropertyChange(() => IsAutoRefresh);
            }
        }

        /// <summary>
        /// Switching on goes offline check, unit read, unit item disabled, worker start; switching
        /// off re-enables the unit item, clears the flag and requests cancellation.
        /// </summary>
        private void SwitchAutoRefreshStatus(bool enable)
        {
            if (enable)
            {
                // Offline, a message is shown and the flag stays false, so the worker is never
                // started.
                if (!dev.OnlineMode)
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgOnlineRequest", "Please go online."),
                          GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    enablePolling = false;
                    return;
                }
                // Refreshes the unit before the value polling starts, so value and unit come from
                // the same drive state; a failed read turns polling off again.
                enablePolling = true;
                // UpdateExponent clears enablePolling on a failed read, which is why the flag is
                // checked again straight after it.
                UpdateExponent();
                if (!enablePolling)
                    return;

                if (this.UnitSetting != null)
                    UnitSetting[0].IsEnable = false;

                // A worker still busy, when polling is turned back on before the previous loop
                // has seen its cancellation, is started again by RunWorkerCompleted.
                if (!ParaValMonitor.IsBusy)
                    ParaValMonitor.RunWorkerAsync();

            }
            else
            {
                if (this.UnitSetting != null)
                    UnitSetting[0].IsEnable = true;

                enablePolling = false;
                // CancelAsync only requests a stop; the loop leaves at its next cancellation
                // check.
                ParaValMonitor.CancelAsync();
            }
        }
        
        public string ParaUnit
        {
            get
            {
                return par.RawUnit;
            }
        }

        public string ParaVal
        {
            get
            {
                return _paraVal;
            }
            set
            {
                _paraVal = value;
                NotifyOfPropertyChange(() => ParaVal);
            }
        }

        public Visibility UnitVis
        {
            get
            {
                // The unit text "N/A" hides the unit; Hidden keeps its layout space, unlike
                // Collapsed.
                if (par.RawUnit == "N/A")
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Black when enabled, gray when disabled.
        /// </summary>
        public override Brush WordColor
        {
            get{
                if (IsEnable)
                    return Brushes.Black;
                else
                    return Brushes.Gray;
            }
        }
    }

    /// <summary>
    /// Shows one parameter as a group of radio items whose itemVal values are the drive values the
    /// parameter can take.
    /// </summary>
    public class ParaRadioViewModel : ParaItemBase
    {
        /// <summary>
        /// Called with the selected item index from SetSelectedRadio and from UpdateParaDisplay
        /// whenever a matching item is found.
        /// </summary>
        private ChangeItemFunc pChangeItemFunEvent;
        public void SetChangeItemFunc(ChangeItemFunc func){ pChangeItemFunEvent = func; }
        public delegate void ChangeItemFunc(int index);

        public BindableCollection<RadioItem> _radioList = new BindableCollection<RadioItem>();

        public ParaRadioViewModel(SM_ItemModel pPar)
            : base(pPar)
        {
            this.par = pPar;
            this.UpdateParaDisplay();
        }
        
        /// <summary>
        /// A read-only parameter is never enabled: the getter and the setter both force false
        /// whenever par.IsReadOnly is true.
        /// </summary>
        public override bool IsEnable
        {
            get
            {
                return (!par.IsReadOnly) && _isEnable;
            }
            set
            {
                if (!par.IsReadOnly)
                    this._isEnable = value;
                else
                    _isEnable = false;

                // Each item takes this view model's WordColor after the new enable state has been
                // stored.
                for(int i = 0 ; i < _radioList.Count; i++)
                {
                    _radioList[i].WordColor = this.WordColor;
                }
                UpdateParaDisplay();

                NotifyOfPropertyChange(() => IsEnable);
                NotifyOfPropertyChange(() => WordColor);
            }
        }
        #region radio item
        /// <summary>
        /// 取得要顯示的自定義參數，從驅動器所決定的Item value -> app item index
        /// </summary>
        /// <returns></returns>
        public int GetSelectRadio()
        {
            // Stays -1 when the list is null, empty or has nothing checked; with several checked
            // items the last index is returned.
            int retIndex = -1;
            try
            {
                if(_radioList != null && _radioList.Count != 0)
                {
                    for (int i = 0; i < _radioList.Count; i++)
                    {
                        if (_radioList[i].IsChecked == true)
                        {
                            retIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalVar.LogDebug(this.GetType().Name + "::GetSelectRadio() : " + ex.Message);
            }
            return retIndex;
        }
        
        /// <summary>
        /// 設定集合內的Checked，從app的index -> 驅動器所決定的Item value
        /// </summary>
        /// <param name="index"> = item index + case list index  </param>
        /// <returns></returns>
        public bool SetSelectedRadio(int index)
        {
            try
            {
                // Only the upper bound is tested; a negative index checks no item, leaves
                // SettingVal unchanged, still invokes the callback with that index and returns
                // true.
                if (index >= _radioList.Count)
                    throw new Exception("out of array range ");

                for (int i = 0; i < _radioList.Count; i++)
                {
                    if (i == index)
                    {
                        _radioList[i].IsChecked = true;
                        // 反饋正確的設定值
                        par.SettingVal = _radioList[i].itemVal;
                        par.SettingVal_B = _radioList[i].itemVal;
                    }
                    else
                    {
                        _radioList[i].IsChecked = false;
                    }
                }
                // The callback runs after all items have been updated, so it sees the final
                // checked state.
                if (pChangeItemFunEvent != null)
                    pChangeItemFunEvent(index);

                NotifyOfPropertyChange(() => RadioItemList);
                return true;
            }
            catch (Exception ex)
            {
                GlobalVar.LogDebug(this.GetType().Name + "::SetSelectedRadio() : " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// 增加項目 指定名稱。預設的Value為設定值的集合順序，因為沒輸入
        /// </summary>
        /// <param name="defaultItemName"></param>
        /// <returns></returns>
        public bool AddRadioItem(string defaultItemName,Int64 ItemValue)
        {
            try
            {
                this._radioList.Add(new RadioItem()
                {
                    GroupName = par.ParaName,
                    ItemName = defaultItemName,
                    IsChecked = false,
                    index = _radioList.Count + 1,
                    itemVal = ItemValue
                });
                return true;
            }
            catch (Exception ex)
            {
                GlobalVar.LogDebug(this.GetType().Name + "::AddRadioItem1() : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// With no value given, itemVal is the position before the add: the third item added gets
        /// itemVal 2 and index 3.
        /// </summary>
        public bool AddRadioItem(string defaultItemName)
        {
            try
            {
                this._radioList.Add(new RadioItem()
                {
                    GroupName = par.ParaName,
                    ItemName = defaultItemName,
                    IsChecked = false,
                    index = _radioList.Count + 1,
                    itemVal = _radioList.Count   //Default item val = the current index of the collection.
                });
                return true;
            }
            catch (Exception ex)
            {
                GlobalVar.LogDebug(this.GetType().Name + "::AddRadioItem2() : " + ex.Message);
            }
            return false;
        }
        #endregion

        public BindableCollection<RadioItem> RadioItemList
        {
            get
            {
                return _radioList;
            }
            set
            {
                _radioList = value;
                NotifyOfPropertyChange(() => RadioItemList);
            }
        }
        #region override function
        /// <summary>
        /// Maps par.SettingVal back to the list: every item is unchecked, then each item whose
        /// itemVal equals SettingVal is checked and reported to the callback. If no item matches,
        /// none stays checked; an empty list returns after HasError is set.
        /// </summary>
        public override void UpdateParaDisplay()
        {
            this.HasError = this.IsMcuValueDifferent;

            if (_radioList.Count == 0)
                return;

            // refresh IsChecked under radio button
            for (ushort i = 0; i < RadioItemList.Count; i++)
            {
                RadioItemList[i].IsChecked = false;
            }

            for (ushort i = 0; i < RadioItemList.Count; i++)
            {
                if (par.SettingVal == RadioItemList[i].itemVal)
                {
                    RadioItemList[i].IsChecked = true; // 與要顯示的格項v值做比對得選項
                    if (pChangeItemFunEvent != null)
                        pChangeItemFunEvent((int)i);
                }
            }

            NotifyOfPropertyChange(() => ParaName);
            // Refresh makes the collection raise a reset, so bound controls redraw the changed
            // IsChecked values.
            this.RadioItemList.Refresh();
            NotifyOfPropertyChange(() => RadioItemList);
        }
        #endregion

        /// <summary>
        /// Works like the option dialog's handler, but a real change also marks the parameter as
        /// modified, refreshes its name display and invokes ParItemRefreshEventFunc if one is set.
        /// </summary>
        public void Radio_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is System.Windows.Controls.RadioButton)
            {
                System.Windows.Controls.RadioButton btn = e.Source as System.Windows.Controls.RadioButton;
                if (btn != null)
                {
                    for (int i = 0; i < _radioList.Count; i++)
                    {
                        if (_radioList[i].ItemName == btn.Content.ToString())
                        {
                            if (GetSelectRadio() != i)
                            {
                                SetSelectedRadio(i);
                                par.IsModified = true;
                                NotifyOfPropertyChange(() => ParaName);
                                if (ParItemRefreshEventFunc != null)
                                    ParItemRefreshEventFunc();
                            }
                        }
                    }
                }
            }
        }
    }
}
