using ValvoRix.Models;
using ASDA_Safe.Models;
using ASDA_Safety.ViewModels.ParaComponment;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    /// Base item, in ViewModel layer, that represent a SM_ItemModel object.
    /// <para>All SM_ItemModel in UI layer will have a corresponding ParItemBase object that present a UI control (ex. TextBox, ComboBox ...etc)
    /// among with its instance-level(ex. ModelName, ParaName, ParaMark ...etc.) properties and common functions (ex. ValidateSettingVal ...etc)</para>
    /// </summary>
    public abstract class ParaItemBase : Conductor<object>.Collection.AllActive, IDisposable
    {
        public delegate void ParItemRefreshEvent();
        public delegate void PatItemErrorEvent();

        /// <summary>
        /// With a AllActive model, can handle the selected function
        /// </summary>
        public JumpPageEvent JumpToPageFunc; 

        public PatItemErrorEvent ParItemErrorEventFunc;

        /// <summary>
        /// Update whole parameter page
        /// </summary>
        public ParItemRefreshEvent ParItemRefreshEventFunc; 

        public delegate void AutoScalingEvent(ParaItemBase parItemModel);
        public AutoScalingEvent AutoScalingEventFunc; 

        protected SM_ItemModel par;

        /// <summary>
        /// For the SM_ItemModel that represent a parameter.
        /// <para>Based on the scaling information of SM_ItemModel, this field record all possible available scaling unit </para>
        /// <para>that can be selected to display the value in the UI textbox </para>
        /// </summary>
        private BindableCollection<ParaItemBase> _unitSetting; 
        public BindableCollection<ParaItemBase> UnitSetting { get { return _unitSetting; }
            set {
                _unitSetting = value;
                NotifyOfPropertyChange(() => UnitSetting);
            }
        }  

        public abstract void UpdateParaDisplay();

        /// <summary>
        /// A method to obtain the corresponding SM_ItemModel model object 
        /// <para> This method is usually used for ParaIO module to reference/re-assign the model object and its property </para>
        /// </summary>
        /// <returns>SM_ItemModel : parameter data model</returns>
        public SM_ItemModel GetParaItemModel() { return par;}

        /// <summary>
        /// For the purpose of IO module to know if the SettingValue has been modified and its value out of sync with MCU
        /// </summary>
        public bool Is_Modified
        {
            // A hidden item never counts as modified, whatever the model's IsModified flag says,
            // so only visible entries are reported to the IO module.
            get
            { 
                bool isVisible = (this.itemVis == Visibility.Visible);
                if(!isVisible) { 
                    return false; 
                }else {
                    return par.IsModified; 
                }
            }
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ///<summary>
        ///	  Implements Dispose pattern
        ///</summary>
        ///<param name="disposing"> 
        /// <para>Tell the dispose pattern context is caller released (disposing = true)</para>
        /// <para>Or garbage collector executed (disposing = false)</para> 
        ///</param>
        protected bool disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only a flag is set here, so repeated calls do nothing further.
                disposed = true;
            }
        }

        /// <summary>
        /// Construct a parameter item viewModel for a SM_ItemModel
        /// </summary>
        /// <param name="pPar">SM_ItemModel ; The parameter data model</param>
        public ParaItemBase(SM_ItemModel pPar)
        {
            this.par = pPar;
            // Assigning through the property clears any error flag already held by the model. No
            // error event is raised here because no handler can be attached yet.
            this.HasError = false;
            // This sets the field rather than IsEnable, so the abstract UpdateParaDisplay is not
            // called while the object is being constructed.
            this._isEnable = false;
        }

        /// <summary>
        /// A field to present available selection state of this SM_ItemModel item model.
        /// </summary>
        protected bool _isEnable;
        /// <summary>
        /// For the purpose of enable/disable the display of parameter 
        /// (ex. Enable: font color = black, fill style = available; Disable: font color = gray, fill style = N/A)
        /// </summary>
        public virtual bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;               
                // The display is updated before the notifications, so bound views read the
                // refreshed state.
                UpdateParaDisplay();
                NotifyOfPropertyChange(() => IsEnable);
                NotifyOfPropertyChange(() => WordColor);
            }
        }

        public virtual void SetUnitExponentComponent(ParaUnitScalingViewModel pUnitSetting) { }

        /// <summary>
        /// A field to present if the setting value is valide (floating point range check)
        /// </summary>
        public virtual bool HasError
        {
            // A hidden item reports no error even when the model still holds an error flag, so
            // WordColor and error summaries ignore hidden entries.
            get
            {
                bool isVisible = (this.ItemVisibilty == Visibility.Visible);
                if (!isVisible)
                    { return false; }
                else { return par.IsSettingValError; }
            }
            set
            {
                // The error state lives in the shared model rather than in this item. The error
                // event fires on every assignment, even when the value is unchanged, and it runs
                // before the colour and HasError notifications.
                par.IsSettingValError = value;
                if (this.ParItemErrorEventFunc != null) { ParItemErrorEventFunc(); }
                NotifyOfPropertyChange(() => WordColor);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        /// <summary>
        /// Based on the status of value validation check, it will return the correspondant Color
        /// <para>if valide return, black ; if invalide return red </para>
        /// </summary>
        public virtual Brush WordColor   {
            get {
                // The disabled check comes first, so a disabled item shows gray even when it has
                // an error.
                if (!_isEnable) { return Brushes.Gray; }
                if (this.HasError) { return Brushes.Red; }
                return Brushes.Black;
            }
        }

        /// <summary>
        /// Get display name of the parameter of the SM_ItemModel item model.
        /// </summary>
        public string ParaName
        {
            get
            {
                // The resource key is "Str" plus the raw name, and the raw name is the fallback.
                // For example, mark "P2.40", text "Gain" and symbol "s" give "P2.40Gain (s)" when
                // enabled and "Gain (s)" when disabled.
                string localMessage = GlobalVar.LoadMessage("Str" + this.par.ParaName, this.par.ParaName);
                string showMessage = string.Empty;
                if (IsEnable) { showMessage = par.ParaMark + localMessage; }
                else { showMessage = localMessage; }
                if (this.par.Symbol != string.Empty) { showMessage += " (" + this.par.Symbol + ")"; }
                return showMessage;
            }
        }

        /// <summary>
        /// Use this setting to overwrite the default parameter mark (ex. P0.01, P2.40...) 
        /// </summary>
        private string _aliasName = string.Empty;
        public string AliasName
        {
            get {                
                // An "_Alias" resource entry, when present, overrides the value assigned through
                // the setter.
                string localMessage = GlobalVar.LoadMessage("Str" + this.par.ParaName + "_Alias", _aliasName);
                return localMessage; 
            }
            set { _aliasName = value;
                    NotifyOfPropertyChange(() => AliasName);
                }
        }

        /// <summary>
        /// This property will return a parameter name including its user-define-alias name and symbol mark.
        /// </summary>
        public string ParaAliasName {
            get {
                // Unlike ParaName, the mark is always prefixed here, whatever the enabled state.
                string showMessage = par.ParaMark + AliasName;
                if (this.par.Symbol != string.Empty) { showMessage += " (" + this.par.Symbol + ")"; }
                return showMessage;
            }
        }

        /// <summary>
        /// HasError reads the visibility, so a change of it is reported like an error change and
        /// the page counts its errors again.
        /// </summary>
        public virtual Visibility ItemVisibilty
        {
            get { return itemVis; }
            set {
                bool changed = (itemVis != value);
                itemVis = value;
                NotifyOfPropertyChange(() => ItemVisibilty);
                if (changed && this.ParItemErrorEventFunc != null) { ParItemErrorEventFunc(); }
            }
        }
        protected Visibility itemVis = Visibility.Visible;

        /// <summary>
        /// Check the setting value is different with MCU
        /// </summary>
        public bool IsMcuValueDifferent
        {
            get {
                // Reading this property has side effects. A mismatch between controller A and B
                // rewrites the tooltip and marks the model modified, so the entry is downloaded
                // again. A match leaves both the tooltip and IsModified as they were.
                bool isDiff = (par.SettingVal != par.SettingVal_B) ? true : false; 
                if (isDiff) {
                    ToolTipStr = GlobalVar.LoadMessage("msgMCUDifferent", "Parameter value out of sync detected:") +
                        "\nMCU A = " + par.SettingVal.ToString() + "\nMCU B = " + par.SettingVal_B.ToString() +
                        "\n\n" + GlobalVar.LoadMessage("msgDownloadAgain", "Please reassign the value and download parameter again.");
                    this.par.IsModified = true;
                    NotifyOfPropertyChange(() => this.Is_Modified);
                }
                return isDiff;
            }
        }

        private string _toolTipConetnt = string.Empty;
        public string ToolTipStr
        {
            get { return _toolTipConetnt; }
            set {
                _toolTipConetnt = value;
                NotifyOfPropertyChange(() => ToolTipStr);
            }
        }

        public void AutoScalingHandle() { 
            // With no handler attached this does nothing. The item passes itself so the handler
            // knows which entry to rescale.
            if(AutoScalingEventFunc != null) { this.AutoScalingEventFunc(this); }
        }
    }
}
