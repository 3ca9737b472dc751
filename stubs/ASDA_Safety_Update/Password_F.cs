// Stand-in for the password dialog of the separate firmware-update program (ASDA_Safety_Update).
// No password of that program is known and none is made up here: every entry is refused, and the
// dialog never returns DialogResult.OK, so the update window stays out of reach.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASDA_Safety_Update
{
    public class Password_F : Form
    {
        private readonly TextBox passwordBox;
        private readonly string refusedText;

        /// <summary>
        /// lang: the configurator's language name (EN, CHT, CHS, JA); any other gives English.
        /// </summary>
        public Password_F(string lang)
        {
            string prompt;
            switch (lang)
            {
                case "CHT":
                    prompt = "請輸入韌體更新密碼：";
                    refusedText = "密碼錯誤。";
                    break;
                case "CHS":
                    prompt = "请输入固件更新密码：";
                    refusedText = "密码错误。";
                    break;
                case "JA":
                    prompt = "ファームウェア更新のパスワードを入力してください：";
                    refusedText = "パスワードが正しくありません。";
                    break;
                default:
                    prompt = "Enter the firmware update password:";
                    refusedText = "The password is incorrect.";
                    break;
            }

            Text = "Firmware Update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 110);

            Label promptLabel = new Label { Text = prompt, Location = new Point(12, 12), Size = new Size(296, 20) };
            passwordBox = new TextBox { Location = new Point(12, 36), Size = new Size(296, 20), UseSystemPasswordChar = true };
            Button okButton = new Button { Text = "OK", Location = new Point(152, 72), Size = new Size(75, 25) };
            Button cancelButton = new Button { Text = "Cancel", Location = new Point(233, 72), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            okButton.Click += OkButton_Click;
            Controls.AddRange(new Control[] { promptLabel, passwordBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Any entry is refused: the dialog closes with DialogResult.Cancel.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, refusedText, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            passwordBox.Clear();
            DialogResult = DialogResult.Cancel;
        }
    }
}
