/*
 * Version dialog opened from frmMain's help menu: the tool's title and the version of its
 * assembly, with an OK button. A failure to read the version shows frmLogin's message and closes.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PortChangeTool
{
    public class frmVersionInfo : Form
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmVersionInfo()
        {
            Button btnOK = new Button();
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(110, 70);
            btnOK.Size = new Size(75, 23);
            btnOK.Text = "OK";
            this.Controls.Add(btnOK);

            this.AcceptButton = btnOK;
            this.ClientSize = new Size(293, 105);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "バージョン情報";
            this.Load += Load_frmVersionInfo;
        }

        /// <summary>
        /// ロード時の処理（バージョン情報を表示）
        /// </summary>
        private void Load_frmVersionInfo(object sender, EventArgs e)
        {
            try
            {
                Label lblVersion = new Label();
                lblVersion.AutoSize = true;
                lblVersion.Location = new Point(22, 22);
                lblVersion.Text = string.Format("{0}\r\nVersion {1}", Program.APP_TITLE, Assembly.GetExecutingAssembly().GetName().Version);
                this.Controls.Add(lblVersion);
            }
            catch
            {
                frmLogin.ShowMessage(frmLogin.MSG_VERSION_INFO_FAILED, frmLogin.MSG_TITLE, "OK", frmLogin.MSG_VERSION_INFOFAILED_icon);
                Close();
            }
        }
    }
}
