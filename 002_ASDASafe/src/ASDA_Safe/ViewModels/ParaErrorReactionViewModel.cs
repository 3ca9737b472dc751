/*
 * Shows a parameter as a two-way choice between STO and SS1, each tied to one fixed setting value.
 * UpdateParaDisplay maps the model's SettingVal to the combo index. The SelectedIndex setter maps
 * the index back and marks the model modified only when the value differs from SettingVal_B.
 * JumpToPageClick opens the page for the chosen function through the owner's callback.
 */
using ValvoRix.Models;
using ASDA_Safe;
using ASDA_Safe.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ASDA_Safe.ViewModels
{
    public class ParaErrorReactionViewModel : ParaItemBase
    {
        /// <summary>
        /// Matched exactly against par.SettingVal; any other value leaves the selection unchanged.
        /// </summary>
        private const long StoSettingVal = 1715470337L;
        private const long Ss1SettingVal = 1716519169L;

        public ParaErrorReactionViewModel(SM_ItemModel pPar) : base(pPar)
        {
            par = pPar;
            UpdateParaDisplay();
        }

        /// <summary>
        /// 更新參數截面
        /// </summary>
        public override void UpdateParaDisplay()
        {
            HasError = IsMcuValueDifferent;
            // A SettingVal matching neither constant keeps the previous index, which starts at 0,
            // the STO entry.
            if (par.SettingVal == StoSettingVal)
                _selectedIndex = (int)ActionIndex.ID_STO;
            else if (par.SettingVal == Ss1SettingVal)
                _selectedIndex = (int)ActionIndex.ID_SS1;

            NotifyOfPropertyChange(() => ParaName);
            NotifyOfPropertyChange(() => SelectedIndex);
            NotifyOfPropertyChange(() => HintStr);
            NotifyOfPropertyChange(() => ComboBoxVis);
        }

        /// <summary>
        /// 反應型態
        /// </summary>
        private enum ActionIndex
        {
            ID_STO = 0,
            ID_SS1 = 1
        }

        #region 選單

        private int _selectedIndex;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                // Only an enabled row writes the model; a disabled one still moves the selection,
                // raises the notifications and requests a refresh.
                if (IsEnable)
                {
                    if (value == (int)ActionIndex.ID_STO)
                        par.SettingVal = StoSettingVal;
                    else if (value == (int)ActionIndex.ID_SS1)
                        par.SettingVal = Ss1SettingVal;
                    // SettingVal_B is synced and the model marked modified only on a real change,
                    // so reselecting the current entry leaves IsModified as it was.
                    if (par.SettingVal != par.SettingVal_B)
                    {
                        par.SettingVal_B = par.SettingVal;
                        par.IsModified = true;
                    }
                }
                NotifyOfPropertyChange(() => SelectedIndex);
                NotifyOfPropertyChange(() => ParaName);
                NotifyOfPropertyChange(() => HintStr);
                NotifyOfPropertyChange(() => ComboBoxVis);
                if (ParItemRefreshEventFunc != null)
                    ParItemRefreshEventFunc();
            }
        }
        public string HintStr
        {
            get
            {
                // Any index other than STO's shows SS1.
                if (SelectedIndex == (int)ActionIndex.ID_STO)
                    return "STO";
                else
                    return "SS1";
            }
        }

        public Visibility ComboBoxVis
        {
            get
            {
                // Hidden rather than Collapsed, so a disabled row keeps its layout space.
                if (IsEnable)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        /// <summary>
        /// 跳轉目標頁面
        /// </summary>
        public void JumpToPageClick()
        {
            // Nothing happens without a JumpToPageFunc or for an index outside the two entries.
            if (SelectedIndex == (int)ActionIndex.ID_STO)
            {
                if (JumpToPageFunc != null)
                    JumpToPageFunc(FUNC_ID.ID_STO);
            }
            else if (SelectedIndex == (int)ActionIndex.ID_SS1)
            {
                if (JumpToPageFunc != null)
                    JumpToPageFunc(FUNC_ID.ID_SS1);
            }
        }

        public void SelectedItemChanged(object sender, TextCompositionEventArgs e)
        {
            ComboBox cm = sender as ComboBox;
            // Only a focused combo box marks the model modified, so selections made in code do
            // not.
            if (cm.IsFocused)
                par.IsModified = true;
        }
        #endregion

        private int paraNameWidth = 220;
        public int ParaNameWidth
        {
            get { return paraNameWidth; }
        }

        public void SetParaNameWidth(int width)
        {
            paraNameWidth = width;
            NotifyOfPropertyChange(() => ParaNameWidth);

        }
    }
}
