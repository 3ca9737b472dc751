/*
 * Edits an acceleration/deceleration parameter together with two helper fields, a jump time and a
 * jump speed, and keeps them consistent through acc = speed × 1000 / time. The owner supplies a
 * delegate that converts the result from user units to pulses, and the pulses are then divided by
 * 10 raised to an optional exponent held by a ParaUnitScalingViewModel child. Typing in the time
 * or speed box validates the text. When the box is not being edited, the value is written to the
 * SM_ParaModel, ParaVal is recomputed and the owner's change and refresh delegates fire.
 * CalPulseToSpeed runs the reverse path, from the stored pulse value back to a speed. Error state
 * is split between three local flags and the model's IsSettingValError, and HasError combines
 * them.
 */
using System;
using System.Windows.Media;
using ValvoRix.Models;
using ValvoRix;
using ASDA_Safe.Models;
using ASDA_Safe.ViewModels;
using ASDA_Safe;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;

namespace ASDA_Safety.ViewModels.ParaComponment
{
    /// <summary>
    /// Holds the parameter model in par, which must be an SM_ParaModel for the time and speed
    /// handlers, since they cast it to call its update events.
    /// </summary>
    public class ParaEditBoxAccCalViewModel : ParaItemBase
    {
        #region Parameters

        /// <summary>
        /// Jump time is accepted from 1 upward, which keeps the divisor in the acc formula non-zero
        /// whenever the time check has passed.
        /// </summary>
        private long TimeMin = 1;
        private long TimeMax = 4294967295; //2^32-1
        /// <summary>
        /// Speed bounds are compared against a decimal, so a fractional speed such as 12.5 passes
        /// while -0.1 is a range error.
        /// </summary>
        private long SpeedMin = 0;
        private long SpeedMax = 4294967295; //2^32-1 
        /// <summary>
        /// Message keys for the time and speed labels, passed to GlobalVar.LoadMessage along with a
        /// default built from par.ParaName; they are set through AssignTimeDisplayKey and
        /// AssignSpeedDisplayKey.
        /// </summary>
        private string _timeParaNamekey = string.Empty;
        private string _speedParaNamekey = string.Empty;
        
        public string TimeParaName { get { return GlobalVar.LoadMessage(_timeParaNamekey, "Jump time of " + par.ParaName); } }
        public string SpeedParaName { get { return GlobalVar.LoadMessage(_speedParaNamekey, "Jump speed of " + par.ParaName); } }
        /// <summary>
        /// Asks the owner for the unit text of UnitType.Position; it stays empty until
        /// UnitChangeEventFunc is assigned.
        /// </summary>
        public string SpeedUserUnit { get { return (UnitChangeEventFunc != null) ? UnitChangeEventFunc(UnitType.Position) : string.Empty; } }

        /// <summary>
        /// Raw text of the time box, parsed as a whole number (hex allowed when par.IsHex) each
        /// time it is checked or used.
        /// </summary>
        private string _timeStr = "0";
        public string TimeValStr
        {
            get {return _timeStr; }
            set
            {
                _timeStr = value;
                NotifyOfPropertyChange(() => TimeValStr);
            }
        }

        /// <summary>
        /// Raw text of the speed box, parsed as a decimal, unlike the time text.
        /// </summary>
        private string _speedStr = "0";
        public string SpeedValStr
        {
            get { return _speedStr; }
            set
            {
                _speedStr = value;
                NotifyOfPropertyChange(() => SpeedValStr);
            }
        }

        /// <summary>
        /// Each of the three flag setters also raises HasError, whose getter ORs these flags with
        /// the model's flag.
        /// </summary>
        private bool _hasSettingValError;
        public bool HasSettingValError
        {
            get { return _hasSettingValError; }
            set
            {
                _hasSettingValError = value;
                NotifyOfPropertyChange(() => HasSettingValError);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        private bool _hasTimeValError;
        public bool HasTimeValError
        {
            get { return _hasTimeValError; }
            set
            {
                _hasTimeValError = value;
                NotifyOfPropertyChange(() => HasTimeValError);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        private bool _hasSpeedValError;
        public bool HasSpeedValError
        {
            get { return _hasSpeedValError; }
            set
            {
                _hasSpeedValError = value;
                NotifyOfPropertyChange(() => HasSpeedValError);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        private string _timeValTip = string.Empty;
        public string TimeValToolTipStr
        {
            get { return _timeValTip; }
            set
            {
                _timeValTip = value;
                NotifyOfPropertyChange(() => TimeValToolTipStr);
            }
        }

        private string _speedValTip = string.Empty;
        public string SpeedValToolTipStr
        {
            get { return _speedValTip; }
            set
            {
                _speedValTip = value;
                NotifyOfPropertyChange(() => SpeedValToolTipStr);
            }
        }

        private string _paraVal;
        /// <summary>
        /// Chooses between the inline name and the long name on the left; ParaNameDisplay forces it
        /// false once a fixed name width is set.
        /// </summary>
        private bool useLongParaName;
        private bool _isParaReadOnly;

        #endregion

        #region Delegate

        public delegate void TextChangeFunc();
        /// <summary>
        /// Main Event for triggering changes of jump time / jump speed / acc/dec 
        /// </summary>
        public TextChangeFunc TextChangeEventFunc;
        /// <summary>
        /// Returns the unit label for a unit type.
        /// </summary>
        public delegate string UnitChangeFunc(UnitType type);
        public UnitChangeFunc UnitChangeEventFunc;
        /// <summary>
        /// Converts a pulse count to a user-unit value; isVel selects the kind of unit, and a false
        /// return makes CalPulseToSpeed stop without changing the speed.
        /// </summary>
        public delegate bool ConvertPulseToUserUnitFunc(in long pulseVal, out decimal scaledVal, bool isVel);
        /// <summary>
        /// Main Event for triggering changes of "SpeedValStr"
        /// </summary>
        public ConvertPulseToUserUnitFunc ConvertPulseToUserUnitEvent;
        /// <summary>
        /// Inverse conversion; a false return is reported on the speed box as a scaling error.
        /// </summary>
        public delegate bool ConvertUserUnittoPulseFunc(in decimal scaledVal, out long pulseVal, bool isVel);
        /// <summary>
        /// Main Event for triggering changes of Acc/Dec value
        /// </summary>
        public ConvertUserUnittoPulseFunc ConvertUserUnittoPulseEvent;

        #endregion

        // Parameter Constuctor

        #region Constructors

        public bool isParaNameShowed = true;
        /// <summary>
        /// Layout settings for the view; the widths have getters only and change only through the
        /// Set methods.
        /// </summary>
        private bool isParaUnitShowed = true;
        private bool isParaValShowed = true;
        private int paraNameWidth = 220;
        private bool autoParaWidth = true;
        private int paraUnitWidth = 100;
        private int _editBoxWidth = 80;

        /// <summary>
        /// A read-only model makes the IsParaReadOnly assignment a no-op, since the getter returns
        /// true regardless. UnitSetting starts empty, and SetUnitExponentComponent fills it.
        /// </summary>
        public ParaEditBoxAccCalViewModel(SM_ItemModel pPar) : base(pPar)
        {
            par = pPar;
            IsParaReadOnly = par.IsReadOnly;
            UnitSetting = new BindableCollection<ParaItemBase>();
            UpdateParaDisplay();
        }

        /// <summary>
        /// Labels pick up a new key only when TimeParaName or SpeedParaName is re-raised, which
        /// UpdateParaDisplay does.
        /// </summary>
        public void AssignTimeDisplayKey(string key) { _timeParaNamekey = key; }
        public void AssignSpeedDisplayKey(string key) { _speedParaNamekey = key; }

        /// <summary>
        /// Reloads both boxes from the model's formatted strings without re-running the range
        /// checks; CalAccToPulseUseParSource does both.
        /// </summary>
        public void RefreshParaDisplay()
        {
            SpeedValStr = par.JumpSpeedStr;
            TimeValStr = par.JumpTimeStr;
            NotifyOfPropertyChange(() => SpeedValStr);
            NotifyOfPropertyChange(() => TimeValStr);
        }

        #endregion

        #region Method
        /// <summary>
        /// Update the status of parameter. Then notify UI to update ...
        /// </summary>
        public override void UpdateParaDisplay() //comes from "UpdateParaDisplay()" of ParaItemBase.cs
        {
            // While hidden, nothing is refreshed, and HasError also reads false.
            if (ItemVisibilty != Visibility.Visible) return;
            // While the time or speed box has focus, the display is left alone so the user's text
            // is not overwritten.
            if (isEditing == true) return;

            // ParaVal is reloaded from the model before checking, so CheckSettingVal parses the
            // model's formatted value.
            ParaVal = par.SettingValStr;
            ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.RawMinStr + " ~ " + par.RawMaxStr;

            // Disabled items keep their previous flags, since the checks and the TextChanged
            // handlers are where those flags are reset.
            if (IsEnable == true)
            {
                CheckSettingVal();
                CheckTimeVal();
                CheckSpeedVal();
            }

            // A value that differs from the MCU marks the item as erroneous, on top of any range
            // errors. The model flag is set afresh, so a corrected time or speed error does not
            // stay.
            HasError = IsMcuValueDifferent;

            if (UnitSetting != null)
            {
                // Each child is refreshed first so its HasError is current. The assignment goes
                // through the HasError setter, which stores into par.IsSettingValError, so reading
                // that flag on the next pass accumulates an OR. For example, with no MCU
                // difference and an error in the first child, the flag stays true after later
                // children.
                for (int i = 0; i < UnitSetting.Count; i++)
                {
                    UnitSetting[i].UpdateParaDisplay();
                    HasError = par.IsSettingValError | UnitSetting[i].HasError;
                }
            }

            // Reapplies the name layout and re-raises the bound labels, including HasError and
            // WordColor.
            ParaNameDisplay();
            NotifyOfPropertyChange(() => ParaName);
            NotifyOfPropertyChange(() => ParaUnit);
            NotifyOfPropertyChange(() => TimeParaName);
            NotifyOfPropertyChange(() => SpeedParaName);
            NotifyOfPropertyChange(() => SpeedUserUnit);
            NotifyOfPropertyChange(() => HasError);
            NotifyOfPropertyChange(() => WordColor);
        }

        /// <summary>
        /// Parses speed text as a decimal: "12.5" gives 12.5, while "abc", null or any other parse
        /// failure gives false with 0 out.
        /// </summary>
        private bool ConvertScaledStrToVal(string inputValStr, out decimal outputVal)
        {
            outputVal = 0;

            try
            {
                outputVal = decimal.Parse(inputValStr);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        #endregion [Method] UpdateParaDisplay


        #region [Property] UI Binding

        public string ParaUnit
        {
            get { return par.RawUnit; }
        }

        /// <summary>
        /// Text shown in the acc box; UpdateParaDisplay and the Cal methods set it through this
        /// setter, while ParaVal_TextChanged writes the backing field directly without
        /// notification.
        /// </summary>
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

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the inline name's layout space while the long name is
        /// shown instead.
        /// </summary>
        public Visibility ParaNameVis
        {
            get
            {
                if (!isParaNameShowed) return Visibility.Collapsed; //ParameterName in Edit box
                if (!useLongParaName) return Visibility.Visible;    //left side for some of name
                return Visibility.Hidden;                           //invisible for some of name
            }
        }

        public Visibility LongParaNameVis
        {
            get //all ParaName on leftside 
            {
                if (!isParaNameShowed) return Visibility.Collapsed;
                if (useLongParaName) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility ParaUnitVis
        {
            get
            {
                if (isParaUnitShowed) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility ParaValVis
        {
            get
            {
                if (isParaValShowed) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only ParaNameVis is re-raised; LongParaNameVis reads the same flag but is announced on
        /// the next ParaNameDisplay.
        /// </summary>
        public void SetParaNameVisibility(bool vis) {
            isParaNameShowed = vis;
            NotifyOfPropertyChange(() => ParaNameVis);
        }

        public void SetParaUnitVisibility(bool vis) {
            isParaUnitShowed = vis;
            NotifyOfPropertyChange(() => ParaUnitVis);
        }

        public void SetParaValVisibility(bool vis) {
            isParaValShowed = vis;
            NotifyOfPropertyChange(() => ParaValVis);
        }

        public int ParaNameWidth { get { return paraNameWidth; } }

        /// <summary>
        /// A fixed width switches off auto width, which forces the inline name layout.
        /// ParaNameWidth itself is not re-raised, so set it before the view binds.
        /// </summary>
        public void SetParaNameWidth (int width) {
            autoParaWidth = false;
            paraNameWidth = width;
            ParaNameDisplay();
        }

        private void ParaNameDisplay()
        {
            if (autoParaWidth == false) useLongParaName = false;
            NotifyOfPropertyChange(() => LongParaNameVis);
            NotifyOfPropertyChange(() => ParaNameVis);
        }

        public int ParaUnitWidth { get { return paraUnitWidth; } }

        /// <summary>
        /// No notification is raised, so the width should be set before the view reads
        /// ParaUnitWidth; SetEditBoxWidth works the same way.
        /// </summary>
        public void SetParaUnitWidth(int width)
        {
            paraUnitWidth = width;
        }

        /// <summary>
        /// A read-only model always wins: the getter returns true and the setter is ignored;
        /// otherwise the local flag decides.
        /// </summary>
        public bool IsParaReadOnly
        {
            get
            {
                if (par.IsReadOnly == false) return _isParaReadOnly;
                else return par.IsReadOnly;
            }
            set
            {
                if (par.IsReadOnly == false) _isParaReadOnly = value;
            }
        }

        /// <summary>
        /// Gray marks a read-only item, following IsParaReadOnly.
        /// </summary>
        public System.Windows.Media.Brush ForegroundColor
        {
            get
            {
                if (IsParaReadOnly == false) return System.Windows.Media.Brushes.Black;
                else return System.Windows.Media.Brushes.Gray;
            }
        }
        /// <summary>
        /// Depends only on the collection existing, not on it holding a scaling item.
        /// </summary>
        public Visibility ScalingVis
        {
            get
            {
                if (UnitSetting != null) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        public int EditBoxWidth { get { return _editBoxWidth; } }

        public void SetEditBoxWidth(int width)
        {
            _editBoxWidth = width;
        }

        #endregion [Property] UI Binding

        #region Event Handler

        /// <summary>
        /// Resets the flag, then parses the ParaVal text only for its format; the range test uses
        /// par.SettingVal, not the parsed number. Errors are shown through ToolTipStr, and any
        /// exception is swallowed, leaving the flag as last set.
        /// </summary>
        public void CheckSettingVal()
        {
            try
            {
                HasSettingValError = false;

                long ParaVal = 0;

                if (ConvertParaStrToParaVal(this.ParaVal, out ParaVal) == false)
                {
                    HasSettingValError = true;
                    ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                if (par.SettingVal > par.RawMaxVal || par.SettingVal < par.RawMinVal)
                {
                    HasSettingValError = true;

                    ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.RawMinStr + " ~ " + par.RawMaxStr;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Time must be a whole number from 1 to TimeMax: "0" gives the range tip, while "1.5" or
        /// "abc" gives the invalid-input tip. Tips go to TimeValToolTipStr, and the shared
        /// ToolTipStr is left untouched.
        /// </summary>
        public void CheckTimeVal()
        {
            try
            {
                HasTimeValError = false;

                long iTimeVal = 0;

                if (ConvertParaStrToParaVal(TimeValStr, out iTimeVal) == false)
                {
                    HasTimeValError = true;
                    TimeValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                if (iTimeVal < TimeMin || iTimeVal > TimeMax)
                {
                    HasTimeValError = true;

                    TimeValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + TimeMin.ToString() + " ~ " + TimeMax.ToString();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Speed passes from 0 to SpeedMax as a decimal; "-1" fails the range, and a non-number
        /// gives the invalid-input tip.
        /// </summary>
        public void CheckSpeedVal()
        {
            try
            {
                HasSpeedValError = false;

                decimal iSpeedVal = 0;

                if (ConvertScaledStrToVal(SpeedValStr, out iSpeedVal) == false)
                {
                    HasSpeedValError = true;
                    SpeedValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                if (iSpeedVal < SpeedMin || iSpeedVal > SpeedMax)
                {
                    HasSpeedValError = true;

                    SpeedValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + SpeedMin.ToString() + " ~ " + SpeedMax.ToString();
                }

            }
            catch (Exception)
            {
            }
        }

        #endregion [Event Handler]

        #region TextBox / ComboBox Event Handler

        /// <summary>
        /// Space is swallowed before it reaches the box; Enter asks the owner to refresh.
        /// </summary>
        public void ParVal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = (e.Key == Key.Space) ? true : false;
            if (e.Key == Key.Enter) if (ParItemRefreshEventFunc != null) ParItemRefreshEventFunc();
        }
#pragma warning disable
        public void ParVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Handles the acc box. When enabled, it clears HasError (and so the model flag) and the
        /// setting flag, then parses the text. Only a parse failure returns early, so an
        /// out-of-range number is still written to both SettingVal and SettingVal_B, with the range
        /// tip shown.
        /// </summary>
        public void ParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TextBox txt = sender as TextBox;

            if (IsEnable == true)
            {
                long ParaVal = 0;

                HasError = false;
                HasSettingValError = false;

                if (ConvertParaStrToParaVal(txt.Text, out ParaVal) == false)
                {
                    HasSettingValError = true;
                    ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                if (ParaVal > par.RawMaxVal || ParaVal < par.RawMinVal)
                {
                    HasSettingValError = true;

                    ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.RawMinStr + " ~ " + par.RawMaxStr;
                }

                par.SettingVal = ParaVal;
                par.SettingVal_B = ParaVal;
                // Only a focused box marks the parameter modified, so text set from code does not
                // count as a user change.
                if (txt.IsFocused) par.IsModified = true;

                // Assigned to the field rather than ParaVal, so no change notification is raised
                // for the box being typed in.
                _paraVal = par.SettingValStr; //restore number with hexadecimal as "string".


                NotifyOfPropertyChange(() => ParaName);
                NotifyOfPropertyChange(() => WordColor);
                NotifyOfPropertyChange(() => Is_Modified);
            }
            

            // The change delegate runs even when the item is disabled; hex parameters skip the
            // refresh.
            if (TextChangeEventFunc != null) TextChangeEventFunc();
            if (par.IsHex == true) return;
            if (ParItemRefreshEventFunc != null) ParItemRefreshEventFunc();
        }
#pragma warning restore

        /// <summary>
        /// Validation runs on every change, but a valid time is committed only when isEditing is
        /// false, as in the call from TimeParVal_OnLostFocus. On commit, the model value is echoed
        /// back in its formatted form, the model's time event runs, and the acc value is recomputed
        /// before the owner is told. A parse or range error returns before any of this, leaving the
        /// model and ParaVal as they were.
        /// </summary>
        public void TimeParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            // sender must be a TextBox; e is never read, so the focus handlers pass null.
            TextBox txt = sender as TextBox;

            HasTimeValError = false;

            long timeVal = 0;

            if (ConvertParaStrToParaVal(txt.Text, out timeVal) == false)
            {
                HasTimeValError = true;
                TimeValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            if (timeVal < TimeMin || timeVal > TimeMax)
            {
                HasTimeValError = true;
                TimeValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + TimeMin.ToString() + " ~ " + TimeMax.ToString();
                return;
            }

            if (isEditing == true) return;
            par.JumpTime = timeVal;
            TimeValStr = par.JumpTimeStr;
            ((SM_ParaModel)par).UpdateJumoTimeEvent();
            CalAccToPulseUseGUI();

            if (TextChangeEventFunc != null) TextChangeEventFunc(); //link to model
            // Hex parameters stop after the change delegate, skipping the refresh and
            // AutoScalingHandle.
            if (par.IsHex == true) return;
            if (ParItemRefreshEventFunc != null) ParItemRefreshEventFunc();
            AutoScalingHandle();
        }

        /// <summary>
        /// Same flow as TimeParVal_TextChanged, applied to the speed box with decimal parsing and
        /// the speed bounds. The committed value goes to the model's JumpSpeed, and the model's
        /// speed event runs before the acc value is recomputed.
        /// </summary>
        public void SpeedParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TextBox txt = sender as TextBox;

            HasSpeedValError = false;

            decimal speedVal = 0;

            if (ConvertScaledStrToVal(txt.Text, out speedVal) == false)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            if (speedVal < SpeedMin || speedVal > SpeedMax)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + SpeedMin.ToString() + " ~ " + SpeedMax.ToString();
                return;
            }

            if (isEditing == true) return;
            par.JumpSpeed = speedVal;
            SpeedValStr = par.JumpSpeedStr;
            ((SM_ParaModel)par).UpdateJumpSpeedEvent();
            CalAccToPulseUseGUI();

            if (TextChangeEventFunc != null) TextChangeEventFunc();
            if (par.IsHex == true) return;
            if (ParItemRefreshEventFunc != null) ParItemRefreshEventFunc();
            AutoScalingHandle();
        }

        /// <summary>
        /// Enter in the acc box recomputes ParaVal from the current time and speed text, replacing
        /// the typed acc value when the calculation succeeds.
        /// </summary>
        public void AccParVal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) CalAccToPulseUseGUI();
        }

        #endregion TextBox / ComboBox Event Handler


        #region Function 與 GUI交換且轉換顯示方式

        /// <summary>
        /// Computes acc from the text in the time and speed boxes; existing time or speed errors,
        /// or a missing converter, end it silently. The scaled acc is speed × 1000 / time in
        /// decimal, so speed 3000 over time 100 gives 30000. The converter turns that into pulses,
        /// and a failure is shown on the speed box. Only ParaVal is set; par.SettingVal is not
        /// written here.
        /// </summary>
        public void CalAccToPulseUseGUI() //由時間轉換成加速度數值(將時間、速度數字鍵入的值轉換成acc/dec)
        {
            if (HasSpeedValError | HasTimeValError) return;
            if (ConvertUserUnittoPulseEvent == null) return; 

            long TimeNum = 0;
            decimal AccScaledVal = 0;
            decimal SpeedNum = 0;

            if (ConvertParaStrToParaVal(TimeValStr, out TimeNum) == false)
            {
                HasTimeValError = true;
                TimeValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            if (ConvertScaledStrToVal(SpeedValStr, out SpeedNum) == false)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            AccScaledVal = SpeedNum * 1000 / TimeNum;

            // The flag passed as isVel is true exactly when par.UnitType is Position.
            bool isVelunit = (par.UnitType == UnitType.Position) ? true : false; //check if the input unit is velocity unit 

            long AccPulse;
            if (ConvertUserUnittoPulseEvent(in AccScaledVal, out AccPulse, isVelunit) == false)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");
                return;
            }

            // UnitSetting[0] is the exponent item added by SetUnitExponentComponent. Pulses are
            // divided by 10 to its SettingVal with long division, so 12345 at exponent 2 becomes
            // 123.
            if (UnitSetting.Count > 0)
                AccPulse = AccPulse / (int)Math.Pow(10, UnitSetting[0].GetParaItemModel().SettingVal);

            ParaVal = AccPulse.ToString(); //set parameter value
        }

        /// <summary>
        /// Same computation as CalAccToPulseUseGUI, but it first loads time and speed from the
        /// model and runs CheckTimeVal and CheckSpeedVal, so flags and tips reflect the model
        /// values before the error test.
        /// </summary>
        public void CalAccToPulseUseParSource()
        {
            SpeedValStr = par.JumpSpeedStr;
            TimeValStr = par.JumpTimeStr;
            CheckTimeVal();
            CheckSpeedVal();

            if (HasSpeedValError | HasTimeValError) return;
            if (ConvertUserUnittoPulseEvent == null) return;


            long TimeNum = 0;
            decimal AccScaledVal = 0;
            decimal SpeedNum = 0;

            if (ConvertParaStrToParaVal(TimeValStr, out TimeNum) == false)
            {
                HasTimeValError = true;
                TimeValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            if (ConvertScaledStrToVal(SpeedValStr, out SpeedNum) == false)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }

            AccScaledVal = SpeedNum * 1000 / TimeNum;

            bool isVelunit = (par.UnitType == UnitType.Position) ? true : false; //check if the input unit is velocity unit 
            long AccPulse;
            if (ConvertUserUnittoPulseEvent(in AccScaledVal, out AccPulse, isVelunit) == false)
            {
                HasSpeedValError = true;
                SpeedValToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");
                return;
            }

            if (UnitSetting.Count > 0)
                AccPulse = AccPulse / (int)Math.Pow(10, UnitSetting[0].GetParaItemModel().SettingVal);

            ParaVal = AccPulse.ToString(); //set parameter value
        }

        /// <summary>
        /// Reverses the acc calculation: it reloads the time text from the model, converts
        /// par.SettingVal from pulses to user units, multiplies by 10 to the scaling exponent and
        /// sets JumpSpeed = acc × time / 1000. For example, acc 30 at exponent 2 gives 3000, and
        /// with time 100 the speed is 300. A converter failure returns without touching the speed
        /// or any flag.
        /// </summary>
        public void CalPulseToSpeed() //由加速度數值轉換成速度
        {
            if (ConvertPulseToUserUnitEvent == null) return;

            long TimeNum = 0;

            TimeValStr = par.JumpTimeStr;
            if (ConvertParaStrToParaVal(TimeValStr, out TimeNum) == false)
            {
                HasTimeValError = true;
                TimeValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }
            long PulseNum = par.SettingVal;

            decimal scaledNum;
            
            bool isVelunit = (par.UnitType == UnitType.Position) ? true : false; //check if the input unit is velocity unit
            if (ConvertPulseToUserUnitEvent(in PulseNum, out scaledNum, isVelunit)==false) return; //transfer acc/dec value->scaledNum (translate to a meaningful unit)

            if (UnitSetting.Count > 0)
                scaledNum = scaledNum * (int)Math.Pow(10, UnitSetting[0].GetParaItemModel().SettingVal); //acc/dec unit include scaling (specific for acc/dec values so there's only only one scaling in this scenario)
            
           
            par.JumpSpeed = (scaledNum * TimeNum) / 1000;
            SpeedValStr = par.JumpSpeedStr;

            NotifyOfPropertyChange(() => SpeedValStr);
            NotifyOfPropertyChange(() => TimeValStr);
        }

        /// <summary>
        /// Parses a whole number. For hex parameters, text containing "0x" is read as hex from just
        /// after the first "0x", so "0x1F" gives 31 and "ab0x10" gives 16. Otherwise plain
        /// Int64.Parse is used, so "0x1F" on a non-hex parameter fails. Overflow, null or bad text
        /// yields false with 0 out.
        /// </summary>
        private bool ConvertParaStrToParaVal(string inputValStr, out long outputVal)
        {
            outputVal = 0;

            try
            {
                if (par.IsHex == true && inputValStr.IndexOf("0x") != -1)
                    outputVal = Int64.Parse(inputValStr.Substring(inputValStr.IndexOf("0x") + 2), System.Globalization.NumberStyles.HexNumber);
                else
                    outputVal = Int64.Parse(inputValStr);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
        #endregion

        #region Function / ParaSetting / ParaItemCombo

        /// <summary>
        /// Replaces any earlier scaling child with the given one, which shares this item's refresh
        /// delegate and is disabled; setting IsEnable makes the child refresh its own display.
        /// </summary>
        public override void SetUnitExponentComponent(ParaUnitScalingViewModel pUnitSetting)
        {
            UnitSetting.Clear();

            UnitSetting.Add(pUnitSetting);

            UnitSetting[0].ParItemRefreshEventFunc = this.ParItemRefreshEventFunc;
            UnitSetting[0].IsEnable = false;

            ActivateItem(UnitSetting);
        }

        #endregion

        #region Public Property

        /// <summary>
        /// Hidden items never report an error. The setter writes only the model flag and tells the
        /// owner through ParItemErrorEventFunc; the three local flags are unchanged, so setting
        /// false does not clear them.
        /// </summary>
        public override bool HasError
        {
            get
            {
                if (ItemVisibilty != Visibility.Visible) return false;

                return par.IsSettingValError || HasSettingValError || HasSpeedValError || HasTimeValError;
            }
            set
            {
                par.IsSettingValError = value;
                if (ParItemErrorEventFunc != null) ParItemErrorEventFunc();

                NotifyOfPropertyChange(() => WordColor);
                NotifyOfPropertyChange(() => HasError);
            }
        }
#pragma warning disable
        public override Visibility ItemVisibilty
        {
            get { return itemVis; }
            set
            {
                // Becoming visible refreshes the display, because UpdateParaDisplay returns early
                // while the item is hidden. A change is reported like an error change, as in
                // ParaItemBase.
                bool changed = (itemVis != value);
                if (itemVis != Visibility.Visible && value == Visibility.Visible)
                {
                    // itemVis is set before refreshing, because UpdateParaDisplay returns at once
                    // unless ItemVisibilty is already Visible.
                    itemVis = value;
                    UpdateParaDisplay();
                    // Also reloads the time and speed boxes from the model.
                    RefreshParaDisplay();
                }
                itemVis = value;
                NotifyOfPropertyChange(() => ItemVisibilty);
                if (changed && ParItemErrorEventFunc != null) ParItemErrorEventFunc();
            }
        }

        /// <summary>
        /// True while the time or speed box has focus; it defers commits in the two TextChanged
        /// handlers and blocks UpdateParaDisplay.
        /// </summary>
        private bool isEditing = false;
        public void TimeParVal_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Cleared first, otherwise the re-run handler would return before committing the time.
            isEditing = false;
            TimeParVal_TextChanged(sender, null);
        }

        public void TimeParVal_GotFocus(object sender, RoutedEventArgs e)
        {
            isEditing = true;
        }

        public void SpeedParVal_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Cleared first for the same reason, so the speed is committed when the speed box
            // loses focus.
            isEditing = false;
            SpeedParVal_TextChanged(sender, null);
        }

        public void SpeedParVal_GotFocus(object sender, RoutedEventArgs e)
        {
            isEditing = true;
        }
#pragma warning restore
        #endregion Public Property
    }
}
