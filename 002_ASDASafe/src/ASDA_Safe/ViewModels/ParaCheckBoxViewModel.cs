/*
 * A checkbox view model for a parameter item that maps a numeric SettingVal onto a checked state.
 * The box is checked when SettingVal equals checkedVal (default 1) and unchecked otherwise.
 * Toggling it writes checkedVal or uncheckVal (0) back, mirrors the value into SettingVal_B, marks
 * the item modified and calls an optional switch callback. Display refreshes are skipped while the
 * item is not visible.
 */
using System;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    public class ParaCheckBoxViewModel : ParaItemBase
    {
        // Input Assigned Value condition 1
        private long checkedVal = 1;

        // Input Assigned Value condition 2
        private long uncheckVal = 0;

        public delegate void SwitchFunc(Boolean iOn);

        private SwitchFunc pSwitchFunEvent = null;

        public void SetSwitchFunc(SwitchFunc func)
        {
            pSwitchFunEvent = func;
        }

        /// <summary>
        /// assignCheckedVal picks which value means checked. For example, with 4, a SettingVal of 4
        /// shows checked, 1 shows unchecked, and unchecking writes 0.
        /// </summary>
        public ParaCheckBoxViewModel(ValvoRix.Models.SM_ItemModel pPar, long assignCheckedVal = 1)
            : base(pPar)
        {
            par = pPar;
            checkedVal = assignCheckedVal;

            UpdateParaDisplay();
        }

        /// <summary>
        /// If the item is hidden, this returns early and _isChecked keeps its old value until a
        /// later call. A disabled item always shows unchecked, whatever SettingVal holds.
        /// </summary>
        public override void UpdateParaDisplay()
        {
            if(itemVis != System.Windows.Visibility.Visible)
            {
                return;
            }

            HasError = IsMcuValueDifferent;

            if (IsEnable)
            {
                if(par.SettingVal == checkedVal)
                {
                    // Writes the backing field, not IsChecked, so refreshing the display never
                    // writes to par or fires the callbacks.
                    _isChecked = true;
                }
                else
                {
                    _isChecked = false;
                }
            }
            else
            {
                _isChecked = false;
            }

            NotifyOfPropertyChange(() => ParaName);
            NotifyOfPropertyChange(() => IsChecked);
        }


        private Boolean _isChecked;

        public Boolean IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // When IsEnable is false, the field and the UI still change, but par is not
                // updated and pSwitchFunEvent is not called.
                _isChecked = value;

                if (IsEnable)
                {
                    if (value)
                    {
                        par.SettingVal = checkedVal;
                    }
                    else
                    {
                        par.SettingVal = uncheckVal;
                    }

                    par.SettingVal_B = par.SettingVal;

                    par.IsModified = true;

                    if (pSwitchFunEvent != null)
                    {
                        pSwitchFunEvent(_isChecked);
                    }
                }


                NotifyOfPropertyChange(() => IsChecked);
                NotifyOfPropertyChange(() => ParaName);

                // The refresh callback runs whether or not the item is enabled.
                if (ParItemRefreshEventFunc != null)
                {
                    ParItemRefreshEventFunc();
                }
            }
        }
    }
}
