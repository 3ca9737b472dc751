/*
 * A unit calculator that turns raw pulse values typed into three rows (position, velocity and
 * acceleration) into the device's scaled user units. Each row is a TextBoxItem in ItemList, found
 * by its ScaledType index. Key and text handlers filter the input, copy the text into the row's
 * SettingVal and call the matching ConvertToUserUnit method. That method parses the text, checks
 * the range, optionally multiplies by a power of ten and asks dev.ParaWorker.unitScaling for the
 * scaled result. The outcome lands in ScaledVal, or in HasError and ToolTipStr. Unit labels are
 * read live from the device's unitSelecter.
 */
using ASDA_Safe;
using ValvoRix;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASDA_Safety.ViewModels
{
    public class UnitCalculatorViewModel : Caliburn.Micro.Conductor<object>.Collection.AllActive
    {
        private SM_Device dev;
        private int _selectedPosScaling;
        private int _selectedDecScaling;
        /// <summary>
        /// The member order defines the row indexes 0, 1 and 2 used with ItemList.ElementAt, so
        /// reordering members changes which row each handler writes to.
        /// </summary>
        enum ScaledType
        {
            POS = 0,
            VEL,
            ACC
        }


        /// <summary>
        /// Unit0 to Unit4 are "10" followed by the Unicode superscript digits 0 to 4, giving labels
        /// from 10⁰ up to 10⁴.
        /// </summary>
        public string Unit0
        {
            get { return "10" + (char)(0x2070); }
        }
        public string Unit1
        {
            get { return "10" + (char)(0x00B9); }
        }
        public string Unit2
        {
            get { return "10" + (char)(0x00B2); }
        }
        public string Unit3
        {
            get { return "10" + (char)(0x00B3); }
        }
        public string Unit4
        {
            get { return "10" + (char)(0x2074); }
        }

        /// <summary>
        /// Rows are created in the constructor, one per ScaledType member, and are never added or
        /// removed afterwards.
        /// </summary>
        public Caliburn.Micro.BindableCollection<TextBoxItem> ItemList { get; set; }
            = new Caliburn.Micro.BindableCollection<TextBoxItem>();

        /// <summary>
        /// Keeps the device for all later unit and scaling lookups, and builds the three rows
        /// before any handler can index them.
        /// </summary>
        public UnitCalculatorViewModel(SM_Device pdev)
        {
            dev = pdev;

            // Enum.GetNames yields three names here, so rows 0, 1 and 2 exist and line up with
            // POS, VEL and ACC.
            for (int i = 0; i < Enum.GetNames(typeof(ScaledType)).Count(); i++)
            {
                ItemList.Add(new TextBoxItem());
                ActivateItem(ItemList.ElementAt(i));
            }
        }

        /// <summary>
        /// Raises change notifications so bound labels read the unit names from the device again,
        /// for example after its unit selection changes.
        /// </summary>
        public void UpdateUIComponment()
        {
            NotifyOfPropertyChange(() => PosUserUnit);
            NotifyOfPropertyChange(() => VelUserUnit);
            NotifyOfPropertyChange(() => AccUserUnit);
        }

        /// <summary>
        /// Used as the power-of-ten exponent in ConvertToUserUnit_Pos, so index 2 multiplies the
        /// input by 100, the same factor Unit2 shows. The setter only notifies; the displayed
        /// result updates only when a conversion runs again.
        /// </summary>
        public int SelectedPosScaling
        {
            get { return this._selectedPosScaling; }
            set
            {
                this._selectedPosScaling = value;
                NotifyOfPropertyChange(() => SelectedPosScaling);
            }
        }
        /// <summary>
        /// Used as the exponent for the acceleration row only, in ConvertToUserUnit_Acc. Like
        /// SelectedPosScaling, changing it does not reconvert anything.
        /// </summary>
        public int SelectedDecScaling
        {
            get { return this._selectedDecScaling; }
            set
            {
                this._selectedDecScaling = value;
                NotifyOfPropertyChange(() => SelectedDecScaling);
            }
        }

        /// <summary>
        /// Not cached: every read goes to the device's unitSelecter.
        /// </summary>
        public string PosUserUnit
        {
            get { return dev.ParaWorker.unitSelecter.GetSelectedUnit(UnitType.POS); }
        }

        public string VelUserUnit
        {
            get { return dev.ParaWorker.unitSelecter.GetSelectedUnit(UnitType.VEL); }
        }

        public string AccUserUnit
        {
            get { return dev.ParaWorker.unitSelecter.GetSelectedUnit(UnitType.ACC); }
        }

        /// <summary>
        /// Space is swallowed at key level, alongside the digit filter in ParVal_PreviewTextInput.
        /// </summary>
        public void ParVal_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = e.Key == Key.Space;
        }

        public void ParVal_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern is anchored only at the start, so it tests the first character of the
            // composed text: "7" passes, while "-" or "a" is marked handled and dropped.
            Regex regex = new Regex("^[0-9]");
            if (!regex.IsMatch(e.Text)) e.Handled = true;
        }

        /// <summary>
        /// Enter re-runs the conversion on the stored SettingVal without reading the box again.
        /// </summary>
        public void PosParVal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ConvertToUserUnit_Pos();
        }

        public void VelParVal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ConvertToUserUnit_Vel();
        }

        public void AccParVal_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ConvertToUserUnit_Acc();
        }

        /// <summary>
        /// SettingVal must be written before converting, because the conversion methods read
        /// SettingVal, not the TextBox.
        /// </summary>
        public void PosParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            ItemList.ElementAt((int)ScaledType.POS).SettingVal = tb.Text;
            ConvertToUserUnit_Pos();
        }

        public void VelParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            ItemList.ElementAt((int)ScaledType.VEL).SettingVal = tb.Text;
            ConvertToUserUnit_Vel();
        }

        public void AccParVal_TextChanged(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            ItemList.ElementAt((int)ScaledType.ACC).SettingVal = tb.Text;
            ConvertToUserUnit_Acc();
        }

        /// <summary>
        /// Any exception from Int64.Parse, such as on empty, non-numeric or too-large text, is
        /// turned into false with outputVal left at 0. For example, "123" gives true and 123, while
        /// "" gives false.
        /// </summary>
        private bool ConvertParaStrToParaVal(String inputValStr, out long outputVal)
        {
            outputVal = 0;
            try
            {
                outputVal = Int64.Parse(inputValStr);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Clears the error, parses and range-checks the text, scales it by 10^SelectedPosScaling
        /// and converts it. On any error return, ScaledVal keeps its previous text and only
        /// HasError and ToolTipStr change.
        /// </summary>
        public void ConvertToUserUnit_Pos()
        {
            ItemList.ElementAt((int)ScaledType.POS).HasError = false;
            Int64 posPulse = 0;
            if (!ConvertParaStrToParaVal(ItemList.ElementAt((int)ScaledType.POS).SettingVal, out posPulse))
            {
                ItemList.ElementAt((int)ScaledType.POS).HasError = true;
                ItemList.ElementAt((int)ScaledType.POS).ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }
            // Accepts 0 to 4294967295. The check uses long, so values above the uint range are
            // caught here rather than wrapping.
            if (posPulse < 0 || posPulse > uint.MaxValue)
            {
                ItemList.ElementAt((int)ScaledType.POS).HasError = true;
                ItemList.ElementAt((int)ScaledType.POS).ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : 0 ~ " + uint.MaxValue.ToString();
                return;
            }
            // For example, 5000 with exponent 3 becomes 5,000,000. With exponents up to 4, the
            // largest allowed input times 10000 still fits in Int64.
            posPulse = posPulse * (Int64)Math.Pow(10, _selectedPosScaling);

            decimal posScaled = 0;
            // The third argument is false for position and acceleration and true for velocity.
            if (!(dev.ParaWorker.unitScaling.ConvertPulseToScaling(posPulse, out posScaled, false)))
            {
                ItemList.ElementAt((int)ScaledType.POS).HasError = true;
                ItemList.ElementAt((int)ScaledType.POS).ToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");

            }
            else
            {
                // DECIMAL_3 keeps three decimals, so 12.5 shows as "12.500". Otherwise the value
                // is floored, so 12.9 shows as "12".
                if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.DECIMAL_3) //有小數
                    ItemList.ElementAt((int)ScaledType.POS).ScaledVal = posScaled.ToString("f3");
                else
                    ItemList.ElementAt((int)ScaledType.POS).ScaledVal = Math.Floor(posScaled).ToString();
            }
        }

        /// <summary>
        /// Follows the same steps as the position conversion, but with no power-of-ten step, so the
        /// velocity input goes to ConvertPulseToScaling unchanged.
        /// </summary>
        public void ConvertToUserUnit_Vel()
        {
            ItemList.ElementAt((int)ScaledType.VEL).HasError = false;
            Int64 inputVal = 0;
            if (!ConvertParaStrToParaVal(ItemList.ElementAt((int)ScaledType.VEL).SettingVal, out inputVal))
            {
                ItemList.ElementAt((int)ScaledType.VEL).HasError = true;
                ItemList.ElementAt((int)ScaledType.VEL).ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }
            if (inputVal < 0 || inputVal > uint.MaxValue)
            {
                ItemList.ElementAt((int)ScaledType.VEL).HasError = true;
                ItemList.ElementAt((int)ScaledType.VEL).ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : 0 ~ " + uint.MaxValue.ToString();
                return;
            }

            decimal scaledVal = 0;
            if (!(dev.ParaWorker.unitScaling.ConvertPulseToScaling(inputVal, out scaledVal, true)))
            {
                ItemList.ElementAt((int)ScaledType.VEL).HasError = true;
                ItemList.ElementAt((int)ScaledType.VEL).ToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");

            }
            else
            {
                if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.DECIMAL_3) //有小數
                    ItemList.ElementAt((int)ScaledType.VEL).ScaledVal = scaledVal.ToString("f3");
                else
                    ItemList.ElementAt((int)ScaledType.VEL).ScaledVal = Math.Floor(scaledVal).ToString();
            }
        }

        /// <summary>
        /// Follows the same steps as the position conversion, with SelectedDecScaling as the
        /// exponent and false as the third argument.
        /// </summary>
        public void ConvertToUserUnit_Acc()
        {
            ItemList.ElementAt((int)ScaledType.ACC).HasError = false;
            Int64 inputVal = 0;
            if (!ConvertParaStrToParaVal(ItemList.ElementAt((int)ScaledType.ACC).SettingVal, out inputVal))
            {
                ItemList.ElementAt((int)ScaledType.ACC).HasError = true;
                ItemList.ElementAt((int)ScaledType.ACC).ToolTipStr = GlobalVar.LoadMessage("msgInvalidInput", "Invalid input.");
                return;
            }
            if (inputVal < 0 || inputVal > uint.MaxValue)
            {
                ItemList.ElementAt((int)ScaledType.ACC).HasError = true;
                ItemList.ElementAt((int)ScaledType.ACC).ToolTipStr = GlobalVar.LoadMessage("msgRange", "Range") + " : 0 ~ " + uint.MaxValue.ToString();
                return;
            }
            // For example, 250 with SelectedDecScaling 1 becomes 2500 before conversion.
            inputVal = inputVal * (Int64)Math.Pow(10, _selectedDecScaling);

            decimal scaledVal = 0;
            if (!(dev.ParaWorker.unitScaling.ConvertPulseToScaling(inputVal, out scaledVal, false)))
            {
                ItemList.ElementAt((int)ScaledType.ACC).HasError = true;
                ItemList.ElementAt((int)ScaledType.ACC).ToolTipStr = GlobalVar.LoadMessage("msgScalingError", "Out of conversion range. Please check the Scaling Factor.");

            }
            else
            {
                // Uses the same precision rule as the other rows, so all three results share the
                // device's precision setting.
                if (dev.ParaWorker.unitScaling.GetPrecisionType() == PrecisionItem.DECIMAL_3) //有小數
                    ItemList.ElementAt((int)ScaledType.ACC).ScaledVal = scaledVal.ToString("f3");
                else
                    ItemList.ElementAt((int)ScaledType.ACC).ScaledVal = Math.Floor(scaledVal).ToString();
            }
        }
    }
}
