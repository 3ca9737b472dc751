/*
 * Collects three passwords, each typed twice, checks them, and writes them to the device, then
 * closes the screen with an OK or cancel result. CheckPassword sets an OK or NG text for each row
 * and returns false if any row fails. ClickDownload runs that check first and only writes when all
 * three rows pass. The caller reads SelectedResult after the screen closes to learn which button
 * ended it, and the input handlers keep the password boxes to digits only.
 */
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

using Caliburn.Micro;
using ValvoRix;

namespace ASDA_Safe.ViewModels
{
    public class PasswordSettingViewModel : Screen
    {
        /// <summary>
        /// Keeps the enum's default value until a click handler assigns it, so a screen closed by
        /// any other route reports that default.
        /// </summary>
        private Result_ID _result;
        public Result_ID SelectedResult
        {
            get { return _result; }
        }
        private ValvoRix.SM_Device dev;

        private string _pw1;
        private string _pw2;
        private string _pw3;
        private string _check1;
        private string _check2;
        private string _check3;
        private string _result1;
        private string _result2;
        private string _result3;
        public string Password1
        {
            get { return _pw1; }
            set
            {
                _pw1 = value;
                NotifyOfPropertyChange(() => this.Password1);
            }
        }
        public string Password2
        {
            get { return _pw2; }
            set
            {
                _pw2 = value;
                NotifyOfPropertyChange(() => this.Password2);
            }
        }
        public string Password3
        {
            get { return _pw3; }
            set
            {
                _pw3 = value;
                NotifyOfPropertyChange(() => this.Password3);
            }
        }
        public string Check1
        {
            get { return _check1; }
            set
            {
                _check1 = value;
                NotifyOfPropertyChange(() => this.Check1);
            }
        }
        public string Check2
        {
            get { return _check2; }
            set
            {
                _check2 = value;
                NotifyOfPropertyChange(() => this.Check2);
            }
        }
        public string Check3
        {
            get { return _check3; }
            set
            {
                _check3 = value;
                NotifyOfPropertyChange(() => this.Check3);
            }
        }
        public string Result1
        {
            get { return _result1; }
            set
            {
                _result1 = value;
                NotifyOfPropertyChange(() => this.Result1);
            }
        }
        public string Result2
        {
            get { return _result2; }
            set
            {
                _result2 = value;
                NotifyOfPropertyChange(() => this.Result2);
            }
        }
        public string Result3
        {
            get { return _result3; }
            set
            {
                _result3 = value;
                NotifyOfPropertyChange(() => this.Result3);
            }
        }

        /// <summary>
        /// All nine strings start empty rather than null, so CheckPassword can read Length without
        /// a null check; with no input typed, every row fails the minimum-length test.
        /// </summary>
        public PasswordSettingViewModel(SM_Device pDev)
        {
            this.dev = pDev;

            Password1 = "";
            Password2 = "";
            Password3 = "";
            Check1 = "";
            Check2 = "";
            Check3 = "";
            Result1 = "";
            Result2 = "";
            Result3 = "";
        }
        /// <summary>
        /// Each row must equal its check entry and be 1 to 8 characters long; rows 2 and 3 must
        /// also differ from the rows above them. All three rows are evaluated even after one fails,
        /// so every Result text is refreshed. Example: "1234"/"1234", "1234"/"1234", "99"/"98"
        /// gives OK, NG (same as row 1), NG (check mismatch).
        /// </summary>
        public bool CheckPassword()
        {
            bool ret = true;

            if (Password1 != Check1 || Password1.Length < 1 || Password1.Length > 8)
            {
                Result1 = "NG";
                ret = false;
            }
            else
            {
                Result1 = "OK";
            }

            if (Password2 != Check2 || Password2.Length < 1 || Password2 == Password1 || Password2.Length > 8)
            {
                Result2 = "NG";
                ret = false;
            }
            else
            {
                Result2 = "OK";
            }

            if (Password3 != Check3 || Password3.Length < 1 || Password3 == Password1 || Password3 == Password2 || Password3.Length > 8)
            {
                Result3 = "NG";
                ret = false;
            }
            else
            {
                Result3 = "OK";
            }

            return ret;
        }

        /// <summary>
        /// The screen closes only after a successful write. A failed check leaves the NG marks on
        /// screen, and a failed write logs the device error and shows it; in both cases the dialog
        /// stays open for another try.
        /// </summary>
        public void ClickDownload()
        {
            if (!CheckPassword())
            {
                return;
            }

            // Array order decides which password goes into which slot of WritePassword.
            string[] _pwArray = new string[3];
            _pwArray[0] = this.Password1;
            _pwArray[1] = this.Password2;
            _pwArray[2] = this.Password3;
            if (!dev.WritePassword(_pwArray))
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgDownloadPasswordFail", "Download passwords failed"), ErrorMsgHandle.GetDevErrMessage(dev), "");
                GlobalVar.LogDebug(dev.GetDebugMsg());
                return;
            }

            System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgDownloadPasswordOK", "Download passwords OK"),
                GlobalVar.AppTitle, MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

            // The result is stored before TryClose, so a caller that reads SelectedResult once the
            // dialog returns sees ID_OK.
            this._result = Result_ID.ID_OK;
            this.TryClose();
        }

        public void ClickCancel()
        {
            this._result = Result_ID.ID_CANCEL;
            this.TryClose();
        }
        public void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A chunk passes only if it is all digits. Spaces are
            // blocked separately in the key handler, since a space does not always come through as
            // text input.
            Regex regex = new Regex("^[0-9]+$");//设置只能输入数字
            if (!regex.IsMatch(e.Text))//将输入的值进行匹配
            {
                // Marking the event handled drops the rejected text before it reaches the box.
                e.Handled = true;
            }
        }
        public void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Space key is swallowed; every other key passes through to the box.
            e.Handled = (e.Key == Key.Space);
        }
    }
}
