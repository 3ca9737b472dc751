/*
 * Runs a password-protected parameter reset on the device and reports whether it finished.
 * ClickReset asks for confirmation, rereads the serial number, checks Password against a value
 * derived from it, and then calls ParameterReset. After the reset, MonitorResetProcess polls the
 * alarm history. If that read succeeds, an alarm raw value decides between the success and failure
 * messages. SelectedResult lets the caller tell an attempted reset (ID_OK) from a cancel.
 */
using ValvoRix;
using ValvoRix.Models;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
namespace ASDA_Safe.ViewModels
{
    public class FactoryResetViewModel : Screen
    {
        #region Fields
        private SM_Device pDev;
        private string debugMsg = string.Empty;

        /// <summary>
        /// Set by MonitorResetProcess; true only when an alarm history read succeeded within the
        /// retry window.
        /// </summary>
        private bool IsResetCompleted;
        #endregion

        #region Properties

        // Private variable declaration area.
        private string _pw;
        /// <summary>
        /// Starts as ID_CANCEL and stays so on every early return; only a reset that got past
        /// ParameterReset sets ID_OK, whatever the later outcome.
        /// </summary>
        private Result_ID _result;

        public string Password
        {
            get { return _pw; }
            set 
            { 
                _pw = value;
                NotifyOfPropertyChange(() => Password);
            }
        }

        public Result_ID SelectedResult
        {
            get { return _result; }
        }

        #endregion

        #region Constructors
        public FactoryResetViewModel(SM_Device dev)
        {
            this.pDev = dev;
            _result = Result_ID.ID_CANCEL;
        }

        #endregion

        #region PublicMethods

        public string GetDebugMsg()
        {
            return this.GetType().Name + debugMsg;
        }

        #endregion

        #region PrivateMethod

        /// <summary>
        /// The expected password is the configured prefix followed by the last four characters of
        /// the serial number, or the whole serial if it is shorter; a serial "AB123456" gives the
        /// suffix "3456". A missing prefix always fails.
        /// </summary>
        private bool CheckPassword()
        {
            string pw;
            string prefix = GlobalVar.GetConfigurationValue("ResetPasswordPrefix");

            string SN = (pDev.SerialNumber);
            int n = SN.Length < 4 ? SN.Length : 4;
            pw = prefix + SN.Substring(SN.Length - n, n);

            if (prefix == null || Password != pw)
            {
                MessageBox.Show(GlobalVar.LoadMessage("msgPasswordError", "Password error"), GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        #endregion


        #region event
        public void ClickReset()
        {
            if (MessageBox.Show(GlobalVar.LoadMessage("msgResetInfo", "All the parameters will be restored to default.") + "\n"
                + GlobalVar.LoadMessage("msgResetConfirm", "Are you sure to reset?"), GlobalVar.LoadMessage("menuFactoryReset", "Parameter Reset"), MessageBoxButton.OKCancel, MessageBoxImage.Question)
                == MessageBoxResult.OK)
            {
                //Check serial number 
                if (!pDev.ReadSerialNumberAndModelName())
                {
                    // CheckPassword compares against the serial number read here, so a failed read
                    // ends the reset before the password is checked.
                    GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgParaResetNG", "Error occurred when parameter reset."),
                                GlobalVar.LoadMessage("msgReadDeviceInfoFailed.", "Read device information from Safety Function Extension module failed.") + "\n" + ErrorMsgHandle.GetDevErrMessage(pDev), "");

                    debugMsg = "::ClickReset() : " + pDev.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    return;
                }

                //Check Password
                if (!CheckPassword())
                    return;

                //Do parameter reset
                if (!pDev.ParameterReset())
                {
                    // A refusal with SERVO_ON_DISABLE_ACTION and exception code 98 gets the
                    // servo-on message; any other failure shows the generic device error.
                    if(pDev.ParaWorker.packageHandler.MCU_A_Error == SAFETY_DATA_ERROR.SERVO_ON_DISABLE_ACTION && pDev.ParaWorker.packageHandler.MCU_A_ExceptionCode==98)
                        GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgParaResetNG", "Error occurred when parameter reset."),
                                GlobalVar.LoadMessage("msgServoOnNotAvailable", "This function is not available when Servo On."), "");
                    else
                        GlobalVar.LogAndPopupError(GlobalVar.LoadMessage("msgParaResetNG", "Error occurred when parameter reset."),
                                    ErrorMsgHandle.GetDevErrMessage(pDev), "");

                    debugMsg = "::ClickReset() : " + pDev.GetDebugMsg();
                    GlobalVar.LogDebug(GetDebugMsg());
                    return;
                }

                // The wait cursor is set and later restored through queued dispatcher calls placed
                // around the synchronous monitor run.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                });
                // Invoke waits for MonitorResetProcess to finish, so IsResetCompleted below holds
                // its result.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MonitorResetProcess();
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                });
                if (IsResetCompleted)
                {
                    // Success is reported only when the first ALARM hidden-group parameter's raw
                    // value equals 0x5C10; every path asks for a power cycle.
                    if (pDev.ParaWorker.HiddenParaGroupList[(int)HIDE_GROUP_NAME.ALARM]._paraModelList[0].RawVal == 0x5C10)
                    {
                        MessageBox.Show(GlobalVar.LoadMessage("msgParaResetOK","Parameter reset complete.")+"\n"+
                                        GlobalVar.LoadMessage("msgRePowerOnMsg", "Please re-power on the Servo!"), 
                                        GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(GlobalVar.LoadMessage("msgParaResetNG", "Parameter reset failed.") + "\n"+
                                        GlobalVar.LoadMessage("msgRePowerOnMsg", "Please re-power on the Servo!"), 
                                        GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show(GlobalVar.LoadMessage("msgParaResetNG", "Parameter reset failed.") + "\n"+
                                    GlobalVar.LoadMessage("msgRePowerOnMsg", "Please re-power on the Servo!"), 
                                    GlobalVar.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                _result = Result_ID.ID_OK;
                TryClose();

            }
            else
                ClickCancel();

        }//end ClickReset

        /// <summary>
        /// Waits 2 s, then tries up to 10 alarm-history reads 500 ms apart; the worst case is about
        /// 2 + 10 × 0.5 = 7 s plus read time, all blocking the calling thread.
        /// </summary>
        public void MonitorResetProcess()
        {
            IsResetCompleted = false;
            Thread.Sleep(2000);
            for (int i = 0; i < 10; i++)
            {
                if (!pDev.ReadAlarmHistory())
                {
                    Thread.Sleep(500);
                    continue;
                }

                IsResetCompleted = true;
                break;
            }
        }

        public void ClickCancel()
        {
            _result = Result_ID.ID_CANCEL;
            TryClose();
        }

        public void PasswordBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that is not all digits, so only numbers reach the password
            // box.
            Regex r = new Regex("^[0-9]+$");
            if (!r.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        public void TextBox_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            // Swallows the Space key; every other key passes through.
            e.Handled = e.Key == Key.Space;
            
        }

        #endregion

    }
}
