/*
 * Bindable holder for one text field: its setting text, scaled text, tooltip and error flag. Each
 * setter raises a change notification. HasError also refreshes WordColor, which is red while in
 * error and black otherwise.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.Windows.Media;


namespace ASDA_Safety.ViewModels
{
    public class TextBoxItem : Conductor<object>.Collection.AllActive
    {
        private string _settingVal = string.Empty;
        private string _scaledVal = string.Empty;
        private string _toolTipStr = string.Empty;
        /// <summary>
        /// Writing this public field directly skips the notifications that the HasError setter
        /// raises, so a bound WordColor is not updated.
        /// </summary>
        public bool _isError = false;
  
        public string SettingVal
        {
            get { return _settingVal; }
            set
            {
                _settingVal = value;
                NotifyOfPropertyChange(() => SettingVal);
            }
        }

        public string ScaledVal
        {
            get
            {
                return _scaledVal;
            }

            set
            {
                _scaledVal = value;
                NotifyOfPropertyChange(() => ScaledVal);
            }
        }

        public string ToolTipStr
        {
            get
            {
                return _toolTipStr;
            }

            set
            {
                _toolTipStr = value;
                NotifyOfPropertyChange(() => ToolTipStr);
            }
        }

        public bool HasError
        {
            get
            {
                return _isError;
            }

            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => HasError);
                NotifyOfPropertyChange(() => WordColor);
            }
        }

        public Brush WordColor
        {
            get
            {
                if (_isError)
                {
                    return Brushes.Red;
                }
                else
                {
                    return Brushes.Black;
                }
            }
        }
    }
}
