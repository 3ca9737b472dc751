/*
 * A password dialog: Password is bound text, ClickOK and ClickCancel store the result and close
 * the screen, and two preview handlers let only digits be typed, block the space key and treat
 * Return as OK.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    public class PasswordConfirmViewModel : Screen
    {
        private string _pw = string.Empty;
        private Result_ID _result;
        public Result_ID SelectedResult { get { return _result; } }
        
        public PasswordConfirmViewModel()
        {

        }

        public string Password
        {
            get { return _pw; }
            set
            {
                _pw = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        public void ClickOK()
        {
            // SelectedResult is what the caller reads after the dialog has closed.
            _result = Result_ID.ID_OK;
            base.TryClose();
        }

        public void ClickCancel()
        {
            _result = Result_ID.ID_CANCEL;
            base.TryClose();
        }
        public void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each text input must be digits only, so only digits reach the box; pasted text is
            // not checked here.
            Regex regex = new Regex("^[0-9]+$"); //regex that matches allowed text
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Space is blocked here in the key handler rather than by the digit check, and Return
        /// confirms through ClickOK, closing the dialog with ID_OK.
        /// </summary>
        public void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
            else
                e.Handled = false;

            if (e.Key == Key.Return) ClickOK();
        }
    }
   
}
