/*
 * A Caliburn.Micro dialog screen that shows a title, a description and a single-choice list of
 * radio items, and records whether the user confirmed. SelectedResult starts as ID_CANCEL and only
 * Click_OK sets ID_OK before closing, so closing the screen any other way reads as cancel. Callers
 * fill the list with AddRadioItem, preset the choice with SetSelectedRadio and read it back with
 * GetSelectRadio. Radio clicks in the view reach the same pair through Radio_PreviewMouseDown,
 * which matches the button content to ItemName. Errors are written to GlobalVar.LogDebug and
 * reported through return values rather than thrown.
 */
using System;
using System.Windows.Input;
using Caliburn.Micro;


namespace ASDA_Safe.ViewModels
{
    public class OptionSelectViewModel : Screen
    {
        private string debugMsg = string.Empty;
        private string _optionTitle = string.Empty;
        private string _optionDescription = string.Empty;
        /// <summary>
        /// Prefixes the last stored error text with the runtime class name, giving log lines such
        /// as "OptionSelectViewModel::GetSelectRadio() : ..." for the catch blocks below.
        /// </summary>
        public string GetDebugMsg()
        {
            return GetType().Name + debugMsg;
        }
        public string OptionTitle
        {
            get 
            {
                // An empty stored title falls back to GlobalVar.AppTitle, so assigning "" restores
                // the application title.
                return _optionTitle == string.Empty ? GlobalVar.AppTitle : _optionTitle; 
            }
            set
            {
                _optionTitle = value;
                NotifyOfPropertyChange(() => OptionTitle);
            }
        }
        public string OptionDescription
        {
            get { return _optionDescription; }
            set
            {
                _optionDescription = value;
                NotifyOfPropertyChange(() => OptionDescription);
            }
        }
        private Result_ID _result;
        public Result_ID SelectedResult { get { return _result; } }
        /// <summary>
        /// Public field that also backs RadioItemList; every selection method works on it directly.
        /// </summary>
        public BindableCollection<RadioItem> _radioList = new BindableCollection<RadioItem>();

        public OptionSelectViewModel()
        {
            // Cancel is the default so that any close other than Click_OK reports ID_CANCEL.
            _result = Result_ID.ID_CANCEL;
        }

        public void Click_OK()
        {
            _result = Result_ID.ID_OK;
            base.TryClose();
        }
        
        #region radio item
        /// <summary>
        /// 取得目前選取的項目 index
        /// </summary>
        /// <returns></returns>
        public int GetSelectRadio()
        {
            // Stays -1 when the list is null, empty or has nothing checked.
            int retIndex = -1;
            try
            {
                if (_radioList != null && _radioList.Count != 0)
                {
                    // The scan does not stop at a match, so if several items are checked the last
                    // one's index is returned.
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
                debugMsg = "::GetSelectRadio() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return retIndex;
        }

        /// <summary>
        /// 設定集合內的Checked
        /// </summary>
        /// <param name="index"> = item index </param>
        /// <returns></returns>
        public bool SetSelectedRadio(int index)
        {
            try
            {
                // Only the upper bound is tested; a negative index matches no item, so every item
                // ends unchecked and true is still returned.
                if (index >= _radioList.Count)
                    throw new Exception("out of array range ");

                for (int i = 0; i < _radioList.Count; i++)
                {
                    if (i == index)
                    {
                        _radioList[i].IsChecked = true;
                    }
                    else
                    {
                        _radioList[i].IsChecked = false;
                    }
                }

                NotifyOfPropertyChange(() => RadioItemList);
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::SetSelectedRadio() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }
            return false;
        }
        /// <summary>
        /// 增加項目 指定名稱
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public bool AddRadioItem(string itemName)
        {
            try
            {
                // Every item gets the same GroupName, and index is 1-based: the first item added
                // gets Count 0 + 1 = 1.
                this._radioList.Add(new RadioItem()
                {
                    GroupName ="Group",
                    ItemName = itemName,
                    IsChecked = false,
                    index = _radioList.Count + 1
                });
                return true;
            }
            catch (Exception ex)
            {
                debugMsg = "::AddRadioItem() : " + ex.Message;
                GlobalVar.LogDebug(GetDebugMsg());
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
  
        /// <summary>
        /// Selection is found by comparing the clicked button's Content text with each ItemName;
        /// SetSelectedRadio is called only when that item is not already the checked one, and with
        /// duplicate names the last match wins.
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
                            }
                        }
                    }
                }
            }
        }
    }
}
