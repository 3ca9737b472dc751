/*
 * Offers a power-of-ten exponent, labelled 10⁰ to 10⁴, whose value is stored in the model's
 * SettingVal. ParaEditBoxAccCalViewModel divides its acc pulses by, and multiplies its scaled
 * speed by, 10 to this exponent. A new selection writes SettingVal and SettingVal_B, then fires
 * the refresh and item-change delegates.
 */
using System;
using ValvoRix.Models;
using ValvoRix;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASDA_Safety.ViewModels.ParaComponment
{
    public class ParaUnitScalingViewModel: ASDA_Safe.ViewModels.ParaItemBase
    {

        #region String
        public string Unit0 { get { return "10⁰"; } }
        public string Unit1 { get { return "10¹"; } }
        public string Unit2 { get { return "10²"; } }
        public string Unit3 { get { return "10³"; } }
        public string Unit4 { get { return "10⁴"; } }
        #endregion


        public delegate void ItemChangeEvent();
        public ItemChangeEvent ItemChangeEventFunc;

        public int SelectedScaling 
        {
            get { return (int)par.SettingVal; } 
            set
            {
                // Negative values and the current value are ignored, so reselecting the same entry
                // fires no delegate.
                if (value < 0 || par.SettingVal == value) return;

                par.SettingVal = value;
                par.SettingVal_B = par.SettingVal;
                NotifyOfPropertyChange(() => SelectedScaling);
                NotifyOfPropertyChange(() => Is_Modified);

                //refresh parameter display
                if (ParItemRefreshEventFunc != null) ParItemRefreshEventFunc();
                if (ItemChangeEventFunc != null) ItemChangeEventFunc();

            }
        }

            

        public ParaUnitScalingViewModel(SM_ItemModel pPar):base(pPar)
        {
            par = pPar;
            UpdateParaDisplay();
        }

        public void SelectedItemChanged(object sender, TextCompositionEventArgs e)
        {
            // Only a focused combo box marks the model modified, so changes made from code do not.
            if ((sender as ComboBox).IsFocused) par.IsModified = true;
        }

        public override bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                _isEnable = value;
                UpdateParaDisplay();

                NotifyOfPropertyChange(() => IsEnable);
                NotifyOfPropertyChange(() => WordColor);
            }
        }

        public override void UpdateParaDisplay()
        {
            if (itemVis != Visibility.Visible) return;

            // HasError here follows only the MCU difference; the bound properties are then
            // re-raised.
            HasError = IsMcuValueDifferent;

            NotifyOfPropertyChange(() => SelectedScaling);
            NotifyOfPropertyChange(() => WordColor);
            NotifyOfPropertyChange(() => Is_Modified);
            NotifyOfPropertyChange(() => IsEnable); //check if the scaling context is editable
        }
    }
}
