#region

using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

using ValvoRix;

using Caliburn.Micro;

#endregion

namespace ASDA_Safe.ViewModels
{
    /// <summary>
    ///     This class is ViewModel to call LogIn dialog
    /// </summary>
    public class LogInViewModel : Screen
    {
        #region Member variables

        /// <summary>
        /// local device
        /// </summary>
        private ValvoRix.SM_Device dev;

        /// <summary> Device debug code </summary>
        private string debugMsg = string.Empty;

        /// <summary> Password </summary>
        private string _pw = string.Empty;

        /// <summary> Is control enable or disable </summary>
        private bool _levelEditable = true;

        /// <summary> view model result </summary>
        private Result_ID _result;

        /// <summary> Remain login password count </summary>
        private uint remainCount;

        /// <summary> Show to user </summary>
        private string _hint;

        /// <summary> Security level </summary>
        private ComboBoxItem _selectedLevel;

        #endregion

        /// <summary>
        ///		Get view model result
        /// </summary>
        public Result_ID SelectedResult
        {
            get
            {
                return _result;
            }
        }
        /// <summary>
        ///     Security level items
        /// </summary>
        public BindableCollection<ComboBoxItem> LevelItems { get; set; }

        /// <summary>
        ///     Get debug message
        /// </summary>
        /// <returns> Debug message </returns>
        public string GetDebugMsg()
        {
            // The type name is prefixed so log lines show which view model wrote them.
            return GetType().Name + debugMsg;
        }

        /// <summary>
        ///     Gets or sets what to show to user
        /// </summary>
        public string Hint
        {
            get
            {
                return _hint;
            }

            set
            {
                _hint = value;
                NotifyOfPropertyChange(() => Hint);
            }
        }

        /// <summary>
        ///     Gets or sets select security level item
        /// </summary>
        public ComboBoxItem SelectedLevel
        {
            get
            {
                return _selectedLevel;
            }

            set
            {
                _selectedLevel = value;
                NotifyOfPropertyChange(() => SelectedLevel);
            }
        }

        /// <summary>
        ///     Gets or sets password
        /// </summary>
        public string Password
        {
            get
            {
                return _pw;
            }

            set
            {
                _pw = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        /// <summary>
        ///     This is constructorof this ViewModel
        /// </summary>
        /// <param name="pDevice"> target device 
        ///             to login</param>
        public LogInViewModel(ref SM_Device pDevice)
        {
            // Initial combo box 
            InitialComboBox();
            dev = pDevice;
            // Each dialog instance allows three wrong passwords. Opening a new dialog starts the
            // count again.
            remainCount = 3;
            Hint = string.Empty;

            // Set to read only user level
            SelectedLevel = LevelItems[0];
        }


        /// <summary>
        ///     Initial combo box about user level item
        /// </summary>
        private void InitialComboBox()
        {
            LevelItems = new BindableCollection<ComboBoxItem>();
            LevelItems.Add(new ComboBoxItem { Name = "1", ID = 0 });
            LevelItems.Add(new ComboBoxItem { Name = "2", ID = 1 });
            LevelItems.Add(new ComboBoxItem { Name = "3", ID = 2 });
        }

        /// <summary>
        ///     Gets or sets a value indicating whether security level combo box editable
        /// </summary>
        public bool EnableSelectLevel
        {
            get
            {
                return _levelEditable;
            }

            set
            {
                _levelEditable = value;
                NotifyOfPropertyChange(() => EnableSelectLevel);
            }
        }

        /// <summary>
        ///     Set and Lock level
        /// </summary>
        /// <param name="level"> level to lock </param>
        /// <returns> True on success </returns>
        public bool SetSpecifyLevel(int level)
        {
            try
            {
                // Level must between 1 and max level
                if (level > LevelItems.Count)
                {
                    throw new Exception("Assign invalid level.");
                }

                // level is one-based, so level 3 selects LevelItems[2]. A level above the item
                // count is rejected, logged, and returns false.
                SelectedLevel = LevelItems[level - 1];
                return true;
            }
            catch (Exception e)
            {
                debugMsg = "::SetSpecifyLevel() : " + e.Message;
                GlobalVar.LogDebug(GetDebugMsg());
            }

            return false;
        }

        /// <summary>
        ///     Click OK button. if check password ok, then try close dialog.
        /// </summary>
        public void ClickOK()
        {
            // when pass password
            if (CheckPassword())
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgLoginOK", "Login OK"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                // ID is zero-based but the device authority level is one-based, so item "3" (ID 2)
                // logs in as level 3.
                dev.authorityLevel = (UInt16)(SelectedLevel.ID + 1);
                _result = Result_ID.ID_OK;
                TryClose();
            }
            else if (remainCount == 0) // Password authentication fail 3 times
            {
                // This runs only when the password check fails and no attempts remain. A
                // device-level login failure leaves remainCount above zero and the dialog stays
                // open.
                MessageBox.Show(GlobalVar.LoadMessage("msgLoginNG", "Login failed.") + "\n" + GlobalVar.LoadMessage("msgDisconnect", "Disconnected."), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                // Disconnect happens before the dialog closes, so the caller receives ID_CANCEL
                // with the device already offline.
                dev.Comm.DisConnect();
                ClickCancel();
            }
        }

        /// <summary>
        ///     Check password Equal or not.
        /// </summary>
        /// <returns> Result </returns>
        private bool CheckPassword()
        {
            // Check logn fail or success
            Boolean autEqual;
            // A false return means the login exchange itself failed, not a wrong password. That
            // path shows the device error and does not use up an attempt.
            if (!dev.Login(_pw, SelectedLevel.ID + 1, out autEqual))
            {
                GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgLoginNG", "Login failed."), ErrorMsgHandle.GetDevErrMessage(dev), string.Empty);
                GlobalVar.LogDebug(dev.GetDebugMsg());
                return false;
            }

            // check password
            if (!autEqual)
            {
                // Only a wrong password uses up an attempt. After three wrong tries remainCount
                // reaches 0, and ClickOK then disconnects. The attempt that reaches 0 is the only
                // one that triggers the disconnect, so the counter never wraps below zero here.
                remainCount--;
                MessageBox.Show(GlobalVar.LoadMessage("msgPasswordError", "Password error"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                // After the first wrong try the hint reads "Remain 2 time", using the localized
                // pieces.
                Hint = GlobalVar.LoadMessage("msgRemain", "Remain") + " " + remainCount.ToString() + " " + GlobalVar.LoadMessage("msgTime", "time");
                return false;
            }

            return true;
        }

        /// <summary>
        ///		event about Click forget password
        /// </summary>
        public void ForgetPassword_Click()
        {
            // show reset dialog
            WindowManager windMgr = new WindowManager();
            FactoryResetViewModel model = new FactoryResetViewModel(dev);
            windMgr.ShowDialog(model, null, null);

            // The login dialog closes whatever happens in the reset dialog. _result is not set on
            // this path, so it keeps its default value.
            TryClose();
        }

        /// <summary>
        ///     Click function to Cancel button
        /// </summary>
        public void ClickCancel()
        {
            // Both the Cancel button and the disconnect path report ID_CANCEL to the caller.
            _result = Result_ID.ID_CANCEL;
            TryClose();
        }

        /// <summary>
        ///     Filter key stroke event to allow only numbers in Password textbox.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event hanlder argument</param>
        public void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]+$");

            // The match is made on each composed text chunk. Input that is not all digits is dropped
            // before it reaches the textbox.
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        ///     Filter key stroke event to disallow space in Password textbox.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">key event handler argument</param>
        public void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // No space key
            e.Handled = (e.Key == Key.Space);
        }
    }
}
