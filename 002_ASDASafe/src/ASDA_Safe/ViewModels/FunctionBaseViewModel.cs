/*
 * Serves as the shared base for function-page view models that hold one device, a parameter list,
 * an optional DIO assignment and exponent scaling items. It combines the state of all these parts.
 * The constructor stores the device and then asks the subclass to build its UI through
 * InitialUICompoment; a failure there is logged and shown to the user rather than thrown.
 * UpdateUIComponment refreshes every item display, and only when the function is enabled does it
 * also refresh DIO indices, exponent items and the modified flag. ErrorHandle folds component
 * errors into HasError, which is passed on to an owner through a delegate. The scaling methods
 * search the exponent's raw range for a factor that keeps each related parameter inside its own
 * raw range, then convert those parameters again.
 */
using ValvoRix;
using ValvoRix.Models;
using ASDA_Safe.Models;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Conductor that keeps all its child screens active; subclasses implement InitialUICompoment
    /// and fill the lists that this base checks for errors, changes and scaling.
    /// </summary>
    public abstract class FunctionBaseViewModel : Conductor<object>.Collection.AllActive, IDisposable
    {
        public delegate void SFuncErrorEvent(bool bError);
        public delegate void SFuncRefreshEvent();

        /// <summary>
        /// Owner callbacks for page jumps, error changes and refresh requests; each one is null
        /// until an owner assigns it, and every call site checks for null first.
        /// </summary>
        public RegisterJumpToNodeFunc SFuncJumpPageEventFunc;
        public SFuncErrorEvent SFuncErrorEventFunc;
        public SFuncRefreshEvent SFuncRefreshEventFunc;

        protected SM_Device dev;
        protected DIOAssignViewModel DIOAssign;

        protected bool disposed = false;

        public bool IsUpdated = false;
        /// <summary>
        /// Index into each ItemList entry's TabImgParaFocusList, so it must be a valid position in
        /// those lists whenever ParaSetting_PreviewMouseDown runs.
        /// </summary>
        public int _imgTabIndex;

        public string GetDebugMsg()
        {
            // The runtime type name comes first so that log lines show which subclass produced the
            // message.
            return this.GetType().Name + debugMsg;
        }

        //Paramter Setting
        protected string debugMsg = string.Empty;
        public Caliburn.Micro.BindableCollection<ParaItemBase> ParaSettingList
        {
            get { return _paraList; }
            set
            {
                _paraList = value;
                NotifyOfPropertyChange(() => ParaSettingList);
            }
        }

        /// <summary>
        /// The exponent list for general scaling display
        /// </summary>
        protected BindableCollection<ParaUnitScalingViewModel> ExponentList { get; set; } = new BindableCollection<ParaUnitScalingViewModel>();

        /// <summary>
        /// The parameter UI item list which was shown on the window
        /// </summary>
        public BindableCollection<ParaSettingItem> ItemList { get; set; } = new BindableCollection<ParaSettingItem>();
        /// <summary>
        /// Public backing field: assigning it directly skips the change notification that the
        /// ParaSettingList setter raises.
        /// </summary>
        public BindableCollection<ParaItemBase> _paraList = new BindableCollection<ParaItemBase>();
        //End

        public FunctionBaseViewModel(SM_Device pDev)
        {

            // InitialUICompoment runs here, before the derived class's constructor body, so
            // anything that body sets is not yet available to it.
            try
            {
                dev = pDev;
                // A false result is turned into an exception so both failure paths end in the same
                // catch, which logs and shows the error.
                if (!InitialUICompoment()) throw new Exception(GetDebugMsg());
            }
            catch (Exception ex)
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgGUIError", "An error occurred in the GUI component."),
                                           this.GetType().Name + "\n" + GlobalVar.LoadMessage("msgInitialNG", "Error occurred during initialization."), "");
                // The object is still constructed after this catch and may be only partly set up.
                debugMsg = "::FunctionBaseViewModel() :" + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
        }

        /// <summary>
        /// The finalizer path passes false, so it only marks the object disposed and leaves managed
        /// members untouched.
        /// </summary>
        ~FunctionBaseViewModel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run the finalizer after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    //call all dispose
                    this.dev = null;

                    if (ParaSettingList != null)
                    {
                        for(var i = 0; i < ParaSettingList.Count; i++)
                        {
                            // Items are disposed but stay in the list; ItemList and ExponentList
                            // are not disposed here.
                            this.ParaSettingList[i].Dispose();
                        }
                    }
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// This override does not call the base implementation, so the conductor's own deactivation
        /// steps are skipped.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
        }

        /// <summary>
        /// Builds the page's components and returns false on failure; it is called from the base
        /// constructor.
        /// </summary>
        protected abstract bool InitialUICompoment();

        public virtual bool EnableFunc
        {
            get { return _enableFunc; }
            set
            {
                _enableFunc = value;

                // ParaSettingList is used without a null check here, unlike in CheckAnyModified
                // and CheckComponentErrors.
                for(int i=0; i < ParaSettingList.Count;i++)
                {
                    this.ParaSettingList[i].IsEnable = _enableFunc;
                }

                // With a null sender no item matches, so every edit box's focus marker on the
                // current image tab is collapsed.
                ParaSetting_PreviewMouseDown(null, null); //for default font color

                if (_enableFunc == false)
                {
                    // Going through the HasError setter also calls the error delegate with false
                    // and raises its notification.
                    HasError = false;
                    NotifyOfPropertyChange(() => HasError);
                }
            }
        }
        protected bool _enableFunc = false;

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                // The owner is told the new value before bound views get the property change.
                if (SFuncErrorEventFunc != null)
                {
                    SFuncErrorEventFunc(value);
                    if (value == true) _hasError = value;
                }

                NotifyOfPropertyChange(() => HasError);
            }
        }
        protected bool _hasError = false;

        public bool IsAnyModified { get; set; } = false;

        /// <summary>
        /// Derived from EnableFunc with no change notification of its own; UpdateUIComponment
        /// raises it.
        /// </summary>
        public virtual Visibility JumpHintVis
        {
            get
            {
                if (EnableFunc == true)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public int CurrentImgTabIndex
        {
            get { return _imgTabIndex; }
            set
            {
                _imgTabIndex = value;
                NotifyOfPropertyChange(() => CurrentImgTabIndex);
            }
        }

        public virtual void ErrorHandle()
        {
            // If CheckComponentErrors catches an exception it returns false, so HasError is
            // cleared in that case.
            HasError = CheckComponentErrors();
        }

        public virtual void RefreshAllFuncStatusHandle()
        {
            if (SFuncRefreshEventFunc != null) SFuncRefreshEventFunc();
        }

        public virtual void JumpToPageFuncHandle(FUNC_ID func_id)
        {
            // Passes this page's device along with the target function id so the owner can find
            // the page.
            if (SFuncJumpPageEventFunc != null) SFuncJumpPageEventFunc(dev, func_id);
        }

        public virtual void UpdateUIComponment()
        {
            // Raised first because EnableFunc may have changed since the last refresh.
            NotifyOfPropertyChange(() => JumpHintVis);

            for (int i = 0; i < ParaSettingList.Count; i++)
            {
                this.ParaSettingList[i].UpdateParaDisplay();
            }

            // A disabled function refreshes only its parameter displays; IsAnyModified keeps its
            // previous value.
            if (!_enableFunc) return;

            if (DIOAssign != null)
            {
                DIOAssign.UpdateDIOIndex();
            }

            if (ExponentList != null)
            {
                for (int i = 0; i < ExponentList.Count; i++)
                {
                    this.ExponentList[i].UpdateParaDisplay();
                }
            }

            IsAnyModified = CheckAnyModified();
        }

        protected virtual bool CheckAnyModified()
        {
            // The flags are ORed, so one modified DIO, parameter or exponent item is enough to
            // make the page count as modified.
            bool bIsModified = false;
            try
            {
                if (DIOAssign != null)
                {
                    bIsModified |= DIOAssign.Is_Modified;
                    // The notification makes bound views read Is_Modified again so its indicator
                    // updates.
                    DIOAssign.NotifyOfPropertyChange(() => DIOAssign.Is_Modified);
                }

                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        bIsModified |= ParaSettingList[i].Is_Modified;
                        ParaSettingList[i].NotifyOfPropertyChange(() => ParaSettingList[i].ParaName);//auto update displayName for warning Icon
                    }
                }
                if (ExponentList != null)
                {
                    for (int i = 0; i < ExponentList.Count; i++)
                    {
                        bIsModified |= ExponentList[i].Is_Modified;
                    }
                }

                return bIsModified;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::CheckAnyModified() : " + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            // Reached only after an exception, which makes the page count as unmodified.
            return false;
        }

        protected virtual bool CheckComponentErrors()
        {
            // Parameter items count only while enabled, but DIO and exponent errors count whether
            // or not anything is enabled.
            bool bErrorHappened = false;
            try
            {
                if (DIOAssign != null)
                {
                    bErrorHappened |= DIOAssign.DIHasError;
                    bErrorHappened |= DIOAssign.DOHasError;
                }

                if (ParaSettingList != null)
                {
                    for (int i = 0; i < ParaSettingList.Count; i++)
                    {
                        bErrorHappened |= (ParaSettingList[i].HasError && ParaSettingList[i].IsEnable);
                    }
                }

                if (ExponentList != null)
                {
                    for (int i = 0; i < ExponentList.Count; i++)
                    {
                        bErrorHappened |= ExponentList[i].HasError;
                    }
                }

                return bErrorHappened;
            }
            catch (Exception ex)
            {
                this.debugMsg = "::CheckComponentErrors() : " + ex.Message;
                GlobalVar.LogDebug(this.GetDebugMsg());
            }
            // Reached only after an exception, which makes the page report no error.
            return false;
        }

        public virtual void ParaSetting_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only edit boxes are changed; other item types keep their focus markers.
            for (int i = 0; i < ItemList.Count; i++)
            {
                if (ItemList[i].UISetting is ParaEditBoxViewModel)
                {
                    //Focus to current edit box
                    if (sender == ItemList[i].UISetting && ItemList[i].UISetting.IsEnable == true)
                    {
                        // The clicked edit box shows its marker on the current image tab if it is
                        // enabled; every other edit box's marker for that tab is collapsed.
                        ItemList[i].TabImgParaFocusList[this._imgTabIndex] = Visibility.Visible;
                    }
                    else
                    {
                        ItemList[i].TabImgParaFocusList[this._imgTabIndex] = Visibility.Collapsed;
                    }
                }
            }
        }

        public virtual void AllFuncParaAutoScaling()
        {
            if (ExponentList.Count == 0) return;//Firmware did not support scaling

            for (int i = 0; i < ItemList.Count; i++)
            {
                // Only items with unit settings are converted to pulse before their own
                // AutoScalingHandle runs.
                if (ItemList[i].UISetting.UnitSetting != null && ItemList[i].UISetting.UnitSetting.Count > 0)
                {
                    if (ItemList[i].UISetting is ParaEditBoxViewModel)
                    {
                        (ItemList[i].UISetting as ParaEditBoxViewModel).ConvertToPulse();
                    }
                    else if (ItemList[i].UISetting is ParaEditBoxAccCalViewModel)
                    {
                        (ItemList[i].UISetting as ParaEditBoxAccCalViewModel).CalAccToPulseUseParSource();
                    }
                    ItemList[i].UISetting.AutoScalingHandle();
                }
            }
        }

        /// <summary>
        /// To adjust all related parameter scaling factor.
        /// </summary>
        protected virtual void ParaItemAutoScaling(ParaItemBase parItemModel)
        {
            // The first unit setting is cast with as; if it is some other type, refScaling is null
            // and the next call throws, which UpdateScaling catches.
            if (parItemModel.UnitSetting == null || parItemModel.UnitSetting.Count <= 0) return;
            var refScaling = parItemModel.UnitSetting[0] as ParaUnitScalingViewModel;
            var relateParaItems = new List<ParaItemBase>();
            relateParaItems.Clear();
            // Related items are visible items whose first unit setting has the same Modbus address
            // as the reference, which means they share one scaling parameter; parItemModel is
            // included if it is visible.
            for (int i = 0; i < ItemList.Count; i++)
            {
                if (ItemList[i].UISetting.UnitSetting != null && ItemList[i].UISetting.ItemVisibilty == Visibility.Visible &&
                    ItemList[i].UISetting.UnitSetting.Count > 0 && (ItemList[i].UISetting.UnitSetting[0].GetParaItemModel().ModbusAddress == refScaling.GetParaItemModel().ModbusAddress))
                {
                    relateParaItems.Add(ItemList[i].UISetting);
                }
            }

            //To check smallest scaling factor
            var tempScalingFactor = (int)refScaling.GetParaItemModel().RawMinVal;
            var bcompareOK = true;
            // The loop stops at the first candidate i where every checked item fits, and
            // tempScalingFactor counts up once for each failing candidate. Example: range 0..3,
            // current scale 0, an item value of 50000 with raw maximum 10000; i=0 fails, so temp
            // becomes 1, and i=1 gives 5000, which fits, so the result is 1. With no related items
            // the result is RawMinVal.
            for (var i = (int)refScaling.GetParaItemModel().RawMinVal; i <= (int)refScaling.GetParaItemModel().RawMaxVal && bcompareOK == true; i++)
            {
                bcompareOK = false;
                for (var j = 0; j < relateParaItems.Count; j++)
                {
                    // The checked items are parItemModel itself and related items with a different
                    // ModbusParaIndex.
                    if (relateParaItems[j] == parItemModel || relateParaItems[j].GetParaItemModel().ModbusParaIndex != parItemModel.GetParaItemModel().ModbusParaIndex)
                        bcompareOK |= !CheckScalingFactor(relateParaItems[j].GetParaItemModel(), (int)refScaling.GetParaItemModel().SettingVal, i);
                }

                if (bcompareOK)
                    tempScalingFactor++;
            }

            // If the scale is unchanged, nothing needs to be converted again.
            if (tempScalingFactor == refScaling.GetParaItemModel().SettingVal) return;

            // If every candidate failed, temp ends at RawMaxVal+1 and is clamped back to RawMaxVal
            // here.
            if (tempScalingFactor > (int)refScaling.GetParaItemModel().RawMaxVal)
                tempScalingFactor = (int)refScaling.GetParaItemModel().RawMaxVal;
            refScaling.GetParaItemModel().SettingVal = tempScalingFactor;
            refScaling.GetParaItemModel().SettingVal_B = tempScalingFactor;


            //re-scaling all relate parameter
            for (int i = 0; i < relateParaItems.Count; i++)
            {
                // Each related item is converted again using the new factor, checked, and redrawn.
                UpdateParaSettingItemScaling(relateParaItems[i]);
            }
        }

        protected bool CheckScalingFactor(SM_ItemModel paraItem, int currentScale, int scalingFactor)
        {
            try
            {
                // The value is rescaled from currentScale to scalingFactor with truncating integer
                // division; for example, 1234 at scale 2 checked against factor 3 gives
                // 1234*100/1000 = 123.
                long value = paraItem.SettingVal * (long)Math.Pow(10, currentScale) / (long)Math.Pow(10, scalingFactor);
                if (value < paraItem.RawMinVal || value > paraItem.RawMaxVal) return false;
                else return true;
            }
            catch (Exception) { }

            // Reached only after an exception, which counts as "does not fit".
            return false;
        }

        protected void UpdateParaSettingItemScaling(ParaItemBase settingItem)
        {
            try
            {
                // Each item is converted to pulse and checked again; any exception is swallowed,
                // and the item's display may then stay stale.
                if (settingItem is ParaEditBoxViewModel)
                {
                    (settingItem as ParaEditBoxViewModel).ConvertToPulse();
                    (settingItem as ParaEditBoxViewModel).CheckSettingVal();
                }
                else if (settingItem is ParaEditBoxAccCalViewModel)
                {
                    (settingItem as ParaEditBoxAccCalViewModel).CalAccToPulseUseParSource();
                    (settingItem as ParaEditBoxAccCalViewModel).CheckSettingVal();
                }
                // The display is refreshed for every item type, including types not handled above.
                settingItem.UpdateParaDisplay();
            }
            catch (Exception) { }
        }

        public virtual void UpdateScaling()
        {
            try
            {
                for (var i = 0; i < ItemList.Count; i++)
                {
                    // Hidden items are skipped here, just as they are left out of each item's
                    // related set.
                    if (ItemList[i].UISetting.ItemVisibilty == Visibility.Visible)
                    {
                        // An exception stops the pass for the remaining items and is logged.
                        ParaItemAutoScaling(ItemList[i].UISetting);
                    }
                }
            }
            catch (Exception e)
            {
                debugMsg = "::UpdateScaling() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
        }
    }
}
