/*
 * Backs one parameter row that edits a model item as raw text and, when enabled, also as a scaled
 * user-unit value. UpdateParaDisplay copies strings, range tool tips and error flags from the
 * model and any attached unit-exponent entry, then raises change notifications. It does nothing
 * while the row is hidden or while isEditing is set. The text-changed handlers go the other way:
 * they parse and range-check the typed text, write SettingVal or ScaledVal back, mark the model
 * modified on focused edits and call the owner's callbacks. While isEditing is set, scaled text is
 * only validated and is stored on focus loss. ConvertToPulse then derives the raw value through an
 * owner-supplied converter, shifted by the unit entry's exponent.
 */
using ValvoRix;
using ValvoRix.Models;
using ASDA_Safety_Update;
using Caliburn.Micro;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ASDA_Safe.ViewModels
{
    public class ParaEditBoxViewModel : ParaItemBase
    {
        #region Is ParaName Visable ?

        /// <summary>
        /// Each show flag collapses its part of the row when false; the Set...Visibility methods
        /// change them and announce the matching visibility property.
        /// </summary>
        public bool isParaNameShowed = true;
        private bool isParaUnitShowed = true;
        private bool isParaValShowed = true;
        /// <summary>
        /// Default widths in effect until a Set...Width call replaces them; setting the name width
        /// also turns autoParaWidth off.
        /// </summary>
        private int paraNameWidth = 220;
        private bool autoParaWidth = true;
        private int paraUnitWidth = 100;
        private int _editBoxWidth = 80;
        private string _paraVal;
        /// <summary>
        /// When true the wrapping name layout replaces the single-line one; ParaNameDisplay forces
        /// it false once automatic width is off.
        /// </summary>
        private bool useLongParaName;

        #endregion
        /// <summary>
        /// UnitSetting is created empty before the first UpdateParaDisplay, which iterates it;
        /// passing displayScaledVal true also makes the row read-only through IsParaReadOnly.
        /// </summary>
        public ParaEditBoxViewModel(SM_ItemModel pPar, bool displayScaledVal = false) : base(pPar)
        {
            par = pPar;
            IsParaReadOnly = par.IsReadOnly;
            displayScaledValue = displayScaledVal;
            UnitSetting = new BindableCollection<ParaItemBase>();
            UpdateParaDisplay();
        }

        /// <summary>
        /// 更新參數截面
        /// </summary>
        public override void UpdateParaDisplay()
        {
            // A hidden row is not refreshed, so its strings and flags stay as they were until a
            // later refresh while visible.
            if (itemVis != Visibility.Visible)
                return;
            if (isEditing)//guard for edit texbox refresh
                return;

            // Display strings are replaced only after both guards pass, so a refresh never
            // overwrites text the user is typing.
            _paraVal = par.SettingValStr;
            _scaledValStr = par.ScaledValStr;
            ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.RawMinStr + " ~ " + par.RawMaxStr;
            ScaledValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.ScaledMinStr + " ~ " + par.ScaledMaxStr;

            // Parse and range checks run only on enabled rows; a disabled row keeps its previous
            // HasSettingValError and HasScaledValError.
            if (IsEnable)
            {
                CheckSettingVal();
                if (displayScaledValue)
                    CheckScaledVal();
            }

            // The model's error flag is set afresh from the MCU comparison on every refresh; the
            // getter adds the range errors of both boxes.
            HasError = IsMcuValueDifferent;

            //若有附帶UnitSetting，則一併更新
            if (UnitSetting != null)
            {
                // HasError's setter stores into par.IsSettingValError, so each pass ORs in the
                // next entry: with the MCU flag false and entries reporting false then true, the
                // flag ends true.
                for (int i = 0; i < UnitSetting.Count; i++)
                {
                    UnitSetting[i].UpdateParaDisplay();
                    HasError = par.IsSettingValError | UnitSetting[i].HasError;
                }
            }

            // Re-evaluates the name layout before ParaName and the other display properties are
            // announced.
            ParaNameDisplay();

            //update information for UI display.
            NotifyOfPropertyChange(() => ParaName);
            NotifyOfPropertyChange(() => ParaUnit);
            NotifyOfPropertyChange(() => UserUnit);
            NotifyOfPropertyChange(() => SaclingValVis);
            NotifyOfPropertyChange(() => WordColor);

            // ScaledParaVal must before ParaVal
            NotifyOfPropertyChange(() => ScaledParaVal);
            NotifyOfPropertyChange(() => ParaVal);
            NotifyOfPropertyChange(() => HasError);
            NotifyOfPropertyChange(() => WordColor);
        }

        /// <summary>
        /// 參數單位
        /// </summary>
        public string ParaUnit
        {
            get { return par.RawUnit; }
        }

        /// <summary>
        /// For table and truth table content
        /// </summary>
        public string ParaVal
        {
            get
            {
                return _paraVal;
            }
            // Only the display string changes here; the model's SettingVal is written by
            // ParVal_TextChanged.
            set
            {
                _paraVal = value;
                NotifyOfPropertyChange(() => ParaVal);
            }
        }
        /// <summary>
        /// 參數名稱一般可視化
        /// </summary>
        public Visibility ParaNameVis
        {
            get
            {
                // Hidden rather than Collapsed when the long name is used, so the single-line name
                // keeps its layout space while LongParaNameVis shows the wrapped form.
                if (isParaNameShowed == false) return Visibility.Collapsed;
                return useLongParaName ? Visibility.Hidden : Visibility.Visible;
            }
        }
        /// <summary>
        /// 參數名稱換行適應可視化
        /// </summary>
        public Visibility LongParaNameVis
        {
            get
            {
                if (isParaNameShowed == false) return Visibility.Collapsed;
                return useLongParaName ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 參數訊號選單可視化
        /// </summary>
        public Visibility ParaUnitVis
        {
            get
            {
                if (isParaUnitShowed == false) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// 參數值可視化
        /// </summary>
        public Visibility ParaValVis
        {
            get
            {
                if (isParaValShowed == false) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Only ParaNameVis is announced; LongParaNameVis reads the same flag and is re-announced
        /// by ParaNameDisplay.
        /// </summary>
        public void SetParaNameVisibility(bool vis)
        {
            isParaNameShowed = vis;
            NotifyOfPropertyChange(() => ParaNameVis);
        }
        public void SetParaUnitVisibility(bool vis)
        {
            isParaUnitShowed = vis;
            NotifyOfPropertyChange(() => ParaUnitVis);
        }
        public void SetParaValVisibility(bool vis)
        {
            isParaValShowed = vis;
            NotifyOfPropertyChange(() => ParaValVis);
        }

        public int ParaNameWidth
        {
            get { return paraNameWidth; }
        }

        /// <summary>
        /// An explicit width turns automatic sizing off, and nothing in this class turns it back
        /// on; that in turn pins the name to its single-line layout.
        /// </summary>
        public void SetParaNameWidth(int width)
        {
            autoParaWidth = false;// disable auto para width;
            paraNameWidth = width;
            ParaNameDisplay();
        }

        private void ParaNameDisplay()
        {
            if (autoParaWidth == false) //不啟用自動換行功能
                useLongParaName = false;
            NotifyOfPropertyChange(() => LongParaNameVis);
            NotifyOfPropertyChange(() => ParaNameVis);
        }

        public int ParaUnitWidth
        {
            get { return paraUnitWidth; }
        }

        /// <summary>
        /// The width is stored without a change notification, so a bound view sees it only when it
        /// reads the property again; SetEditBoxWidth behaves the same way.
        /// </summary>
        public void SetParaUnitWidth(int width)
        {
            paraUnitWidth = width;
        }

        #region 選單

        private bool _isParaReadOnly = false;
        /// <summary>
        /// Read-only is forced in scaled display mode and whenever the model is read-only; only
        /// otherwise does the stored flag decide.
        /// </summary>
        public bool IsParaReadOnly
        {
            get
            {
                if (displayScaledValue)
                    return true;
                if (par.IsReadOnly)
                    return par.IsReadOnly;
                return _isParaReadOnly;
            }
            // Ignored while the model is read-only, so the stored flag cannot override it.
            set
            {
                if (par.IsReadOnly)
                    return;
                _isParaReadOnly = value;
            }
        }

        public Brush ForegroundColor
        {
            get
            {
                if (IsParaReadOnly)
                    return Brushes.Gray;
                else
                    return Brushes.Black;
            }
        }

        public delegate void TextChangeFunc();
        /// <summary>
        /// Called after each text-changed pass of either box unless that pass ends early on a parse
        /// error or, for the scaled box, on the editing guard.
        /// </summary>
        public TextChangeFunc TextChangeEventFunc;

        #region TruthTable
        /// <summary>
        /// Visible whenever the collection exists, even while it holds no unit entry.
        /// </summary>
        public Visibility ScalingVis
        {
            get
            {
                if (UnitSetting == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        #endregion

        #region  單位前綴功能

        public int EditBoxWidth
        {
            get { return _editBoxWidth; }
        }

        public void SetEditBoxWidth(int width)
        {
            _editBoxWidth = width;
        }

        /// <summary>
        /// Resets the flag first, so a passing check clears an earlier error; a parse failure wins
        /// over the range test, and any exception is swallowed with the flag as set so far.
        /// </summary>
        public void CheckSettingVal()
        {
            try
            {
                HasSettingValError = false;
                long outputVal = 0;
                if (!ConvertParaStrToVal(ParaVal, out outputVal))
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
        /// Resets HasScaledValError first, so a passing check clears an earlier error; exceptions
        /// are swallowed.
        /// </summary>
        public void CheckScaledVal()
        {
            try
            {
                HasScaledValError = false;
                decimal outputScaledVal = 0;
                if (!ConvertScaledStrToVal(ScaledParaVal, out outputScaledVal))
                {
                    HasScaledValError = true;
                    ScaledValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                // The range test uses the parsed text, which par.ScaledVal does not hold yet while
                // the box is being edited.
                if (outputScaledVal > par.ScaledMaxVal || outputScaledVal < par.ScaledMinVal)
                {
                    HasScaledValError = true;
                    ScaledValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.ScaledMinStr + " ~ " + par.ScaledMaxStr;
                }
            }
            catch (Exception)
            {
            }
        }

        public void ParVal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed so it never reaches the box; Return asks the owner to refresh.
            e.Handled = (e.Key == Key.Space);
            if (e.Key == Key.Return)
                if (ParItemRefreshEventFunc != null)
                    ParItemRefreshEventFunc();
        }

        public void ParVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// 輸入時觸發 : 內部資料庫 -> AQ_SetProductPage.settingValue_Edited
        /// 輸入時觸發 : UI -> ParVal_TextChanged 
        /// </summary>
        public void ParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            // The sender is expected to be the TextBox, and its current text, not ParaVal, is
            // parsed.
            var textBox = sender as TextBox;// 輸入值
            if (IsEnable)
            {
                // 原值
                long outputVal = 0;
                HasSettingValError = false;
                // A parse failure returns before the model, the callbacks or the refresh are
                // touched.
                if (!ConvertParaStrToVal(textBox.Text, out outputVal))
                {
                    HasSettingValError = true;
                    ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                // An out-of-range value is flagged but still written to the model below: 150
                // against a maximum of 100 is stored and the range tool tip is shown.
                if (outputVal > par.RawMaxVal || outputVal < par.RawMinVal)
                {
                    HasSettingValError = true;
                    ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.RawMinStr + " ~ " + par.RawMaxStr;
                }

                par.SettingVal = outputVal;
                // SettingVal and SettingVal_B are kept equal after a user edit, so the model's
                // MCU difference error is cleared with it.
                par.SettingVal_B = outputVal;
                // Writes false to par.IsSettingValError and fires the error callback; the getter
                // still reports the range flag set above.
                HasError = false;

                // An edit to a read-only parameter never marks it as modified, and neither does a
                // programmatic change of the text, which happens while the box is not focused.
                if (!par.IsReadOnly && textBox.IsFocused)
                    par.IsModified = true;

                // Re-read from the model so the box shows the model's formatting of the stored
                // value.
                _paraVal = par.SettingValStr;
                NotifyOfPropertyChange(() => ParaName);
                NotifyOfPropertyChange(() => WordColor);
            }

            if (TextChangeEventFunc != null)
                TextChangeEventFunc();

            // 非十六進制
            if (!par.IsHex)
                if (ParItemRefreshEventFunc != null)
                    ParItemRefreshEventFunc();
        }


        /// <summary>
        /// 輸入時觸發 : UI -> ScaledParVal_TextChanged 
        /// </summary>
        public void ScaledParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            // Also called from TextBox_OnLostFocus with a null event argument, which this handler
            // never reads.
            var textBox = sender as TextBox;// 輸入值
            if (IsEnable)
            {
                decimal outputScaledVal = 0;
                HasScaledValError = false;
                if (!ConvertScaledStrToVal(textBox.Text, out outputScaledVal))
                {
                    HasScaledValError = true;
                    ScaledValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                    return;
                }

                if (outputScaledVal > par.ScaledMaxVal || outputScaledVal < par.ScaledMinVal)
                {
                    HasScaledValError = true;
                    ScaledValToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : " + par.ScaledMinStr + " ~ " + par.ScaledMaxStr;
                }

                // While editing, text is only validated; TextBox_OnLostFocus clears isEditing and
                // calls back in to store it. This return also skips the callbacks and
                // AutoScalingHandle.
                if (isEditing)
                    return; // 此時 第21碼小數要變隨時變化


                // The model is written before ScaledValStr is read back, so the box shows the
                // model's formatting.
                par.ScaledVal = outputScaledVal;
                if (textBox.IsFocused)
                    par.IsModified = true;

                // Angular-acceleration parameters are treated as SM_ParaModel and told to update
                // their acceleration value.
                if (par.UnitType == UnitType.ACC)  // 角加速度
                    (par as SM_ParaModel).UpdateAccValueEvent();

                _scaledValStr = par.ScaledValStr;
                NotifyOfPropertyChange(() => ScaledParaVal);
                NotifyOfPropertyChange(() => WordColor);

                // Derives the raw value from the new scaled value so ParaVal follows it.
                ConvertToPulse();
            }

            if (TextChangeEventFunc != null)
                TextChangeEventFunc();
            if (!par.IsHex)
                if (ParItemRefreshEventFunc != null)
                    ParItemRefreshEventFunc();
            // Runs on every call that gets past the editing guard, including when the row is
            // disabled.
            AutoScalingHandle();
        }

        public void ParVal_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public void ScaledParVal_KeyDown(object sender, KeyEventArgs e)
        {
            // Return converts only in scaled display mode.
            if (!displayScaledValue)
                return;
            if (e.Key == Key.Return)
                ConvertToPulse();
        }

        #region calculation conversion

        //雙精度捨棄小數點
        public bool IsIntegerFloor(double f)
        {
            // True when f has no fractional part: 3.0 gives true, 3.5 false, NaN false.
            return (f == Math.Floor(f));
        }

        private bool ConvertScaledStrToVal(string inputValStr, out decimal outputVal)
        {
            outputVal = 0;
            try
            {
                // Uses the current culture's number format; null, empty, malformed or out-of-range
                // text all end in false with outputVal 0.
                outputVal = decimal.Parse(inputValStr);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        private bool ConvertParaStrToVal(string inputValStr, out long outputVal)
        {
            // Overflow or any other parse exception returns false with outputVal left 0.
            outputVal = 0;
            try
            {
                // In hex mode the text after the first "0x" is parsed as hex, so "0x1F" gives 31;
                // the prefix match is case-sensitive, and text without it is read as decimal, so
                // "1F" fails while "10" gives 10.
                if (par.IsHex)
                {
                    if (inputValStr.IndexOf("0x") != -1)
                        outputVal = long.Parse(inputValStr.Substring(inputValStr.IndexOf("0x") + 2), NumberStyles.HexNumber);
                    else
                        outputVal = long.Parse(inputValStr);
                }
                else
                    outputVal = long.Parse(inputValStr);
                return true;
            }
            catch (Exception)//not a number
            {

            }
            return false;
        }

        #endregion
        #endregion

        #region UnitExponentScaling Setting

        private bool _hasScaledValError = false;
        private bool _hasSettingValError = false;

        /// <summary>
        /// Replaces any earlier unit entry; the entry gets the refresh callback as it is now, so a
        /// later reassignment of ParItemRefreshEventFunc does not reach it, and it is set disabled.
        /// </summary>
        public override void SetUnitExponentComponent(ASDA_Safety.ViewModels.ParaComponment.ParaUnitScalingViewModel pUnitSetting)
        {
            UnitSetting.Clear();
            UnitSetting.Add(pUnitSetting);
            UnitSetting[0].ParItemRefreshEventFunc = ParItemRefreshEventFunc;
            UnitSetting[0].IsEnable = false;
            ActivateItem(UnitSetting);

        }

        /// <summary>
        /// Owner-supplied converters between pulses and user units; isVel selects velocity scaling,
        /// and a false return means the value could not be converted.
        /// </summary>
        public delegate bool ConvertPulseToUserUnitFunc(in long pulseVal, out decimal scaledVal, bool isVel);
        public ConvertPulseToUserUnitFunc ConvertPulseToUserUnitEvent;

        public delegate bool ConvertUserUnittoPulseFunc(in decimal scaledVal, out long pulseVal, bool isVel);
        public ConvertUserUnittoPulseFunc ConvertUserUnittoPulseEvent;
        public string UserUnit => par.UserUnit;
        public Visibility SaclingValVis
        {
            get
            {
                if (displayScaledValue)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A row that is not visible never reports an error; otherwise the model flag and both
        /// range flags are ORed.
        /// </summary>
        public override bool HasError
        {
            get
            {
                if (ItemVisibilty != Visibility.Visible) return false;
                return (par.IsSettingValError || HasScaledValError || HasSettingValError);
            }
            // The value goes to the model flag only; the two range flags keep their values.
            set
            {
                par.IsSettingValError = value;
                if (ParItemErrorEventFunc != null)
                    ParItemErrorEventFunc();
                NotifyOfPropertyChange(() => HasError);
                NotifyOfPropertyChange(() => WordColor);
            }
        }

        public int ScalingValWidth { get { return 0; } }

        #region scaled value

        private bool displayScaledValue = false;
        /// <summary>
        /// Starts as "0" so the scaled box has text even if the constructor's refresh returns
        /// early.
        /// </summary>
        private string _scaledValStr = "0";

        public string ScaledParaVal
        {
            get
            {
                return _scaledValStr;
            }
            set
            {
                _scaledValStr = value;
                NotifyOfPropertyChange(() => ScaledParaVal);
            }
        }

        /// <summary>
        /// HasError is announced too, because the getter ORs this flag in; HasSettingValError does
        /// the same.
        /// </summary>
        public bool HasScaledValError
        {
            get { return _hasScaledValError; }
            set
            {
                _hasScaledValError = value;
                NotifyOfPropertyChange(() => HasScaledValError);
                NotifyOfPropertyChange(() => HasError);
            }
        }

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


        #endregion

        #endregion

        private string _scaledValTip = string.Empty;
        public string ScaledValToolTipStr
        {
            get
            {
                return _scaledValTip;
            }
            set
            {
                _scaledValTip = value;
                NotifyOfPropertyChange(() => ScaledValToolTipStr);
            }
        }

        /// <summary>
        /// Validates the scaled text first and stops on an error; it also stops when
        /// ConvertPulseToUserUnitEvent is unset.
        /// </summary>
        public void ConvertToPulse()
        {
            CheckScaledVal();
            if (HasScaledValError)
                return;
            if (ConvertPulseToUserUnitEvent == null)
                return;
            decimal outputScaledVal = 0;
            // 值標準化
            if (!ConvertScaledStrToVal(ScaledParaVal, out outputScaledVal))
            {
                HasScaledValError = true;
                ScaledValToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }


            long outputVal;
            bool isVel = false;

            if (par.UnitType == UnitType.VEL)
                isVel = true;
            // A false return is reported as a scaling error and ParaVal is left unchanged.
            if (!ConvertUserUnittoPulseEvent(outputScaledVal, out outputVal, isVel))
            {
                HasScaledValError = true;
                ScaledValToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");
                return;
            }

            // With a unit entry, the pulse count is divided by ten to the power of the entry's
            // SettingVal in integer division: 12345 with an exponent of 2 becomes 123.
            if (UnitSetting.Count > 0) // 出現出現小數點
                outputVal /= (int)Math.Pow(10, UnitSetting[0].GetParaItemModel().SettingVal);

            // The result is shown through ParaVal, whose setter does not write the model.
            ParaVal = outputVal.ToString();
        }
        #endregion

        /// <summary>
        /// 取得值輸入和Scaled的編輯狀態
        /// </summary>
        private bool isEditing = false;


        /// <summary>
        /// isEditing is cleared before the scaled handler runs, so the pending scaled text is
        /// stored now.
        /// </summary>
        public void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            isEditing = false;
            ScaledParVal_TextChanged(sender, null);// force convert odd decimal scale val
        }

        /// <summary>
        /// While set, UpdateParaDisplay returns early and scaled edits are validated but not
        /// stored.
        /// </summary>
        public void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            isEditing = true;
        }
    }
}
