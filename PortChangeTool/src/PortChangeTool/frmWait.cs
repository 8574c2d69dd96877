/*
 * Wait screen that frmLogin shows modally before the tool reads anything. It stops the
 * VR-RS100-Server service, whose port settings the tool rewrites (both forms start it again with
 * CheckService(true) when the tool ends), polling ServiceControl.CheckService(false) once a second
 * and closing when the service is stopped or the retries run out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VRRS100.Logic.Sys;

namespace PortChangeTool
{
    public class frmWait : Form
    {
        // リトライ回数（サービス側の ServiceManagement と同じ回数）
        private const int RETRY_COUNT = 6;

        // 確認間隔（ミリ秒）
        private const int CHECK_INTERVAL = 1000;

        // アプリケーションサービス
        ServiceControl service_VR_RS100_Server = new ServiceControl("VR-RS100-Server");

        private Timer timer = new Timer();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmWait()
        {
            Label lblMessage = new Label();
            lblMessage.AutoSize = true;
            lblMessage.Location = new Point(22, 22);
            lblMessage.Text = "サービスを停止しています。しばらくお待ちください。";
            this.Controls.Add(lblMessage);

            this.ClientSize = new Size(320, 60);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Program.APP_TITLE;

            timer.Interval = CHECK_INTERVAL;
            timer.Tick += Tick_Timer;
            this.Shown += (sender, e) => timer.Start();
        }

        /// <summary>
        /// サービス停止の確認
        /// </summary>
        private void Tick_Timer(object sender, EventArgs e)
        {
            // 停止済みの場合
            if (service_VR_RS100_Server.CheckService(false) == true)
            {
                timer.Stop();
                Close();
                return;
            }

            // リトライ回数を超えた場合
            if (service_VR_RS100_Server.RetryCount >= RETRY_COUNT)
            {
                timer.Stop();
                frmLogin.ShowMessage(frmLogin.MSG_SERVICE_STOP_FAILED, frmLogin.MSG_TITLE, "OK", frmLogin.MSG_SERVICE_STOP_FAILED_icon);
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
