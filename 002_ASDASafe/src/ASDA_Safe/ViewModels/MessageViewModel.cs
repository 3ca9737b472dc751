/*
 * Builds a running message log in MessageStr. Each added message's first line is appended as
 * given, and its later non-empty lines are indented. The log can be cleared directly, or from a
 * mouse handler after the user confirms.
 */
using Caliburn.Micro;

namespace ASDA_Safe.ViewModels
{
    public class MessageViewModel : Screen
    {
        #region member

        private string messageStr;

        #endregion member

        ~MessageViewModel()
        {
        }

        #region Function

        public string MessageStr
        {
            get
            {
                return messageStr;
            }
            set
            {
                messageStr = value;
                NotifyOfPropertyChange(() => MessageStr);
            }
        }

        /// <summary>
        /// For "A\nB\n\nC" this appends "A\n", then the indented "B\n" and "C\n", and the empty
        /// segment is dropped. The first segment is always appended, even when it is empty.
        /// </summary>
        public void AddMessage(string message)
        {
            string[] MsgSplits;
            MsgSplits = message.Split('\n');

            if (MsgSplits == null)
                return;

            // MessageStr starts as null, and string concatenation treats null as empty, so the
            // first message appends without a leading "null".
            MessageStr = MessageStr + MsgSplits[0] + "\n";

            for (int i = 1; i < MsgSplits.Length; i++)
            {
                if (MsgSplits[i] != string.Empty)
                    MessageStr = MessageStr + "                             " + MsgSplits[i] + "\n";
            }
        }

        public void ClearMessageMouseButton(object sender, System.Windows.Input.MouseButtonEventArgs eve)
        {
            System.Windows.MessageBoxResult resultMessageBox;
            resultMessageBox = System.Windows.MessageBox.Show(GlobalVar.LoadMessage("msgClearAllMsg", "Clear all message?"), GlobalVar.LoadMessage("msgClearMsg", "Clear message?"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
            // Cancel or any other result besides OK leaves the log unchanged.
            if (resultMessageBox != System.Windows.MessageBoxResult.OK)
                return;

            ClearMessage();
        }

        public void ClearMessage()
        {
            MessageStr = "";
        }

        #endregion Function
    }
}
