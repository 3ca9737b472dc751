/*
 * A dialog view model for editing a project's name and optional password. The constructor copies
 * both values from the given SM_Project_Worker, and the dialog works on those copies. The values
 * are written back only when ClickOK runs and, if a password is enabled, Password equals Confirm.
 * ClickOK and ClickCancel both record SelectedResult before TryClose, so the caller can read the
 * outcome after the dialog closes. Keyboard preview handlers limit typing: the name accepts word
 * characters, the password accepts digits, and the Space key is swallowed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using ValvoRix;

namespace ASDA_Safe.ViewModels
{
    public class NewProjectViewModel : Conductor<Object>.Collection.OneActive
    {
        private SM_Project_Worker sourcePrj;
        private Result_ID _result;

        private Boolean _hasPassword;
        public Boolean isNewProject;

        public Result_ID SelectedResult { get { return _result; } }

        /// <summary>
        /// The setter also notifies PasswordColor, because that brush is computed from _hasPassword
        /// and would otherwise not refresh.
        /// </summary>
        public Boolean HasPassword { get { return _hasPassword; } set { _hasPassword = value; NotifyOfPropertyChange(() => HasPassword); NotifyOfPropertyChange(() => PasswordColor); } }
        public SolidColorBrush PasswordColor
        {
            get
            {
                if (_hasPassword)
                {
                    return Brushes.Black;
                }
                else
                {
                    return Brushes.Gray;
                }
            }
        }
        /// <summary>
        /// Title text depends on isNewProject, so it must be set before the view first reads this
        /// property. Each branch passes a message key and a default English text.
        /// </summary>
        public String tbxNewProject
        {
            get
            {
                if (isNewProject)
                {
                    return GlobalVar.LoadMessage("tbxNewProject", "New Project");
                }
                else
                {
                    return GlobalVar.LoadMessage("menuProjectMenu", "Project");
                }
            }
        }
        #region Setting NewName Value
        private string _newName;
        public string NewProjectName
        {
            get
            {
                return _newName;
            }
            set
            {
                _newName = value;
                NotifyOfPropertyChange(() => NewProjectName);
            }
        }
        private string _pw;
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

        private string _confirm;
        public string Confirm
        {
            get
            {
                return _confirm;
            }
            set
            {
                _confirm = value;
                NotifyOfPropertyChange(() => Confirm);
            }
        }

        private string _pwResult;
        public string Result
        {
            get
            {
                return _pwResult;
            }
            set
            {
                _pwResult = value;
                NotifyOfPropertyChange(() => Result);
            }
        }

        #endregion

        /// <summary>
        /// Password and Confirm both start from the stored password, so they match if the user
        /// edits neither. ClickOK then accepts without extra input. _newName is set directly,
        /// before any view is bound, so it raises no notification.
        /// </summary>
        public NewProjectViewModel(SM_Project_Worker pPrj, Boolean isNewProject = false)
        {
            sourcePrj = pPrj;
            _newName = sourcePrj.ProjectName;
            this.isNewProject = isNewProject;

            this.HasPassword = sourcePrj.hasPassword;
            this.Password = sourcePrj.projectPassword;
            this.Confirm = sourcePrj.projectPassword;

            _pwResult = "";
        }

        /// <summary>
        /// Uses plain string equality, so two null values also count as a match. Only the mismatch
        /// branch writes Result; a message from an earlier failure stays shown.
        /// </summary>
        private Boolean CheckPassword()
        {
            if (_pw != _confirm)
            {
                Result = GlobalVar.LoadMessage("msgPasswordError", "Password error.");
                return false;
            }
            return true;
        }

        /// Worker methods
        public void ClickOK()
        {
            // The match check runs only when a password is enabled. Otherwise the password is
            // cleared below, so Confirm does not matter.
            if (HasPassword)
            {
                if (!CheckPassword())
                {
                    return;
                }
            }

            // The name is not checked here, so an empty string is written as is.
            sourcePrj.ProjectName = _newName;
            if (HasPassword)
            {
                sourcePrj.projectPassword = _pw;
            }
            else
            {
                // Turning the password off stores an empty string rather than keeping the old
                // password.
                sourcePrj.projectPassword = string.Empty;
            }
            // The result is set before TryClose, so SelectedResult is already valid when the
            // closing caller reads it.
            _result = Result_ID.ID_OK;
            TryClose();
        }
        public void ClickCancel()
        {
            _result = Result_ID.ID_CANCEL;
            TryClose();
        }

        public void ProjectName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed characters. For example, "a" or "_" matches \w and
            // passes, while "-" fails and is blocked by setting Handled.
            Regex regex = new Regex("^\\w+$");
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        public void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits pass. For example, "7" is accepted and "x" is rejected.
            Regex regex = new Regex("^[0-9]+$");
            if (!regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        public void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This assigns false for every other key, so only Space is suppressed.
            e.Handled = e.Key == Key.Space;
        }
    }
}
