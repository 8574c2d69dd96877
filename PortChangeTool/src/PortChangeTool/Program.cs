/*
 * Starts the tool as a single instance. A named mutex is opened or created, and if another process
 * already owns it the tool refuses to start. Otherwise the login form becomes the main form of the
 * message loop.
 */
using System;
using System.Windows.Forms;
using System.Threading;


namespace PortChangeTool
{
    static class Program
    {
        #region プロパティ

        // アプリケーションタイトル
        public const String APP_TITLE = "RS-100 ポート番号変更ツール";

        // ミューテックス名
        public const String APP_MUTEX = "VR_RS100_PortChangeTool";

        // ミューテックス
        static Mutex _mutex = null;
        #endregion

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // The mutex is created without initial ownership; ownership is taken by WaitOne
                // below.
                _mutex = new Mutex(false, APP_MUTEX);
            }
            catch (UnauthorizedAccessException e)
            {
                // Thrown when the named mutex exists but this process may not open it, which the
                // message ties to another user running the tool.
                MessageBox.Show(string.Format("{0}\n別のユーザーで実行されている可能性があります。", e.Message), APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, APP_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A zero timeout tests without waiting. Ownership stays with this process through the
            // static field until it ends, which keeps second launches out.
            if (!_mutex.WaitOne(0, false)) // 別プロセスが実行中の場合
            {
                MessageBox.Show("2重起動はできません。", APP_TITLE, MessageBoxButtons.OK);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmLogin());
        }
    }
}
