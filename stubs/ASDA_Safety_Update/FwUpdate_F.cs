// Stand-in for the main window of the separate firmware-update program (ASDA_Safety_Update). The
// program itself is not part of this configurator; this window only shows the target address it
// is given. (It cannot be reached: Password_F refuses every password.)
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASDA_Safety_Update
{
    public class FwUpdate_F : Form
    {
        private readonly TextBox ipAddressBox;

        /// <summary>
        /// isRD: engineering build of the configurator; lang: its language name (EN, CHT, CHS, JA).
        /// </summary>
        public FwUpdate_F(bool isRD, string lang)
        {
            string ipText;
            switch (lang)
            {
                case "CHT":
                    ipText = "目標 IP 位址：";
                    break;
                case "CHS":
                    ipText = "目标 IP 地址：";
                    break;
                case "JA":
                    ipText = "対象の IP アドレス：";
                    break;
                default:
                    ipText = "Target IP address:";
                    break;
            }

            Text = "Firmware Update" + (isRD ? " (engineering)" : "");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            ClientSize = new Size(320, 110);

            Label ipLabel = new Label { Text = ipText, Location = new Point(12, 12), Size = new Size(296, 20) };
            ipAddressBox = new TextBox { Location = new Point(12, 36), Size = new Size(296, 20) };
            Button closeButton = new Button { Text = "Close", Location = new Point(233, 72), Size = new Size(75, 25) };
            closeButton.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { ipLabel, ipAddressBox, closeButton });
            CancelButton = closeButton;
        }

        /// <summary>
        /// The address of the drive to update (the configurator's IP setting).
        /// </summary>
        public void SetIPAddress(string ip)
        {
            ipAddressBox.Text = ip ?? "";
        }
    }
}
