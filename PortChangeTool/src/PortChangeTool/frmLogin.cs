/*
 * Gates the port change screen behind a login. On load it stops at once if a process with the
 * checked name is running, then shows a wait dialog and reads the install and voice-data folders
 * from one uninstall registry key. It then opens the settings database and loads the t_User row
 * with ID 0 into jsonuser through a JSON round trip; every failure ends in Application.Exit.
 * BtnLogin_Click compares the typed ID and hashed password against jsonuser and passes
 * installlocation to frmMain. The JSON classes at the end describe a nested settings file with
 * server URLs, a log level and certificate entries.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using Newtonsoft.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;

namespace PortChangeTool
{
    public partial class frmLogin : Form
    {
        #region プロパティ

        // メッセージボックス
        public const String MSG_TITLE = "メッセージ";

        /// <summary>
        /// Each message has a paired _icon constant holding a keyword ShowMessage accepts: none,
        /// warning or error.
        /// </summary>
        public const String MSG_SOFT_CLOSE = "ソフトを終了しますか？";
        public const String MSG_SOFT_CLOSE_icon = "none";

        public const String MSG_SERVICE_STOP_FAILED = "サービスが停止できませんでした。";
        public const String MSG_SERVICE_STOP_FAILED_icon = "warning";

        public const String MSG_USER_ID_INPUT_ERROR = "ユーザーIDが入力されていません。";
        public const String MSG_USER_ID_INPUT_ERROR_icon = "none";

        public const String MSG_PASSWORD_INPUT_ERROR = "パスワードが入力されていません。";
        public const String MSG_PASSWORD_INPUT_ERROR_icon = "none";

        public const String MSG_LOGIN_ERROR = "ユーザーIDまたはパスワードが管理者アカウントと一致しません。";
        public const String MSG_LOGIN_ERROR_icon = "warning";

        public const String MSG_DATABASE_OPEN_ERROR = "ユーザー情報が取得できません。\r\nデータベースが削除されている可能性があります。";
        public const String MSG_DATABASE_OPEN_ERROR_icon = "error";

        public const String MSG_DESERIALIZE_FAILED = "ユーザー情報の読み込みに失敗しました。";
        public const String MSG_DESERIALIZE_FAILED_icon = "error";

        public const String MSG_OPERATOR_PROCESS_STARTING = "RS-100アプリケーションが起動しています。\r\nRS-100アプリケーションを終了してからツールを起動してください。";
        public const String MSG_OPERATOR_PROCESS_STARTING_icon = "none";

        public const String MSG_LEG_VALUE_FAILED = "フォルダパスの取得に失敗しました。\r\nインストールが正しく行われていない可能性があります。";
        public const String MSG_LEG_VALUE_FAILED_icon = "error";

        public const String MSG_LEG_FAILED = "フォルダパスの取得に失敗しました。";
        public const String MSG_LEG_FAILED_icon = "error";

        public const String MSG_CONF_FILE_NOEXIST = "{0}\r\n設定ファイルが見つかりませんでした。";
        public const String MSG_CONF_FILE_NOEXIST_icon = "error";

        public const String MSG_CONF_FILE_FAILED = "設定ファイルが見つかりませんでした。";
        public const String MSG_CONF_FILE_FAILED_icon = "error";

        public const String MSG_FILE_READ_FAILED = "設定ファイルの読み込みに失敗しました。\r\n再読込しますか？";
        public const String MSG_FILE_READ_FAILED_icon = "warning";

        public const String MSG_USED_PORT_DUPLICATION = "別のプログラムが使用しているポート番号があります。\r\n入力欄を確認して下さい。";
        public const String MSG_USED_PORT_DUPLICATION_icon = "warning";

        public const String MSG_INPUT_VALUE_DUPLICATION = "重複しているポート番号があります。\r\n入力欄を確認して下さい。";
        public const String MSG_INPUT_VALUE_DUPLICATION_icon = "warning";

        public const String MSG_FILE_ABNORMALITY_VALUE = "設定ファイルに異常な設定値があります。\r\n設定ファイルを確認してください。";
        public const String MSG_FILE_ABNORMALITY_VALUE_icon = "error";

        public const String MSG_SAVE_CONFILM = "設定を変更しますか？";
        public const String MSG_SAVE_CONFILM_icon = "none";

        public const String MSG_SAVE_COMPLETE = "変更しました。";
        public const String MSG_SAVE_COMPLETE_icon = "none";

        public const String MSG_FILE_OPEN_FAILED = "設定ファイルの変更ができません。";
        public const String MSG_FILE_OPEN_FAILED_icon = "warning";

        public const String MSG_SAVE_FAILED = "変更に失敗しました。";
        public const String MSG_SAVE_FAILED_icon = "error";

        public const String MSG_FIREWALL_FAILED = "ファイアウォールの設定変更に失敗しました。";
        public const String MSG_FIREWALL_FAILED_icon = "error";

        public const String MSG_REFRESH_USEDPORT_FAILED = "使用中ポート番号の取得に失敗しました。";
        public const String MSG_REFRESH_USEDPORT_FAILED_icon = "error";

        public const String MSG_VERSION_INFO_FAILED = "バージョン情報の取得に失敗しました。";
        public const String MSG_VERSION_INFOFAILED_icon = "error";

        public const String MSG_SOFT_EXIT = "ソフトを終了しますか？";
        public const String MSG_SOFT_EXIT_icon = "none";

        // レジストリキー
        private const String REG_KEY = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\FentebexRS-100_is1";
        private const String REG_NAME_INSTALLPATH = "InstallLocation";
        /// <summary>
        /// Value name whose data is the voice-data folder; Load looks for the settings database in
        /// its Setting subfolder.
        /// </summary>
        private const String REG_NAME_DATAPATH = "Inno Setup CodeFile: VoiceDirectory";

        // RS-100インストールフォルダのパス
        public string installlocation;

        // 音声データのパス
        public string datalocation;
        #endregion

        // RS-100共通関数
        Function func = new Function();
        SQLiteDB sqlite = new SQLiteDB();
        /// <summary>
        /// Filled by reference in SelectTableJsonList; success is judged only from its length
        /// afterwards.
        /// </summary>
        StringBuilder strData=new StringBuilder();
        /// <summary>
        /// Holds the account read during Load and is the only thing BtnLogin_Click checks against,
        /// so a login works only after Load has finished.
        /// </summary>
        JsonUser jsonuser = new JsonUser();

        // サービス関連
        ServiceControl service_VoiceConverter = new ServiceControl("VoiceConverter");
        /// <summary>
        /// Each wraps a Windows service by name; the server instance is the one
        /// FrmLogin_FormClosing calls.
        /// </summary>
        ServiceControl service_VR_RS100_Server = new ServiceControl("VR-RS100-Server");
        ServiceControl service_VR_RS100_Web = new ServiceControl("VR-RS100-Web");
        ServiceControl service_BuildLMService = new ServiceControl("BuildLMService");
        ServiceControl service_RDService = new ServiceControl("RDService");
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmLogin()
        {
            // 初期化
            this.InitializeComponent();
        }

        /// <summary>
        /// ロード時の処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void Load_frmLogin(object sender, EventArgs e)
        {
            // RS-100アプリケーションが起動している場合
            Process[] ps = System.Diagnostics.Process.GetProcessesByName("RS-100");
            // Any running process with this name stops the tool before anything is read; the
            // message asks the user to close that application first.
            if (ps.Length > 0)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_OPERATOR_PROCESS_STARTING, MSG_TITLE, "OK", "none");

                // 終了
                Application.Exit();
                // Application.Exit returns after closing the forms, so without this return Load
                // would go on to the registry and the database.
                return;
            }

            // 待機画面処理
            frmWait frmWaitWindow = new frmWait();
            // ShowDialog blocks until frmWait closes, so the registry lookups start only after the
            // wait screen is gone.
            frmWaitWindow.ShowDialog();

            // RS-100インストールフォルダのパスを取得
            this.installlocation = GetRegValue(REG_KEY, REG_NAME_INSTALLPATH);

            // NULLの場合
            if ((this.installlocation == null) || (this.installlocation.Length == 0))
            {
                // 終了
                Application.Exit();
                // GetRegValue has already shown its own message for a missing key or an empty
                // value, so this path exits without a second one.
                return;
            }

            // 音声データのパスを取得
            this.datalocation = GetRegValue(REG_KEY, REG_NAME_DATAPATH);

            // NULLの場合
            if ((this.datalocation == null) || (this.datalocation.Length == 0))
            {
                // 終了
                Application.Exit();
                return;
            }

            // DB接続
            string strFullPath = this.datalocation + @"\Setting\setting_caltevex.db";
            // Derives the database password by passing a fixed seed through GetSHA256Password, the
            // same routine that hashes the typed login password.
            string strPassword = func.GetSHA256Password(Function.DbPasswordSeed);
            // Any non-zero return counts as failure; there is no open connection to close on this
            // path.
            if (sqlite.ConnectionOpen(strFullPath, strPassword) != 0)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_DATABASE_OPEN_ERROR, MSG_TITLE, "OK", "error");

                // 終了
                Application.Exit();
                return;
            }

            // Selects only the row with ID 0 and writes its ID, UserId and UserPassword columns as
            // JSON text into strData.
            sqlite.SelectTableJsonList(ref strData, "t_User", "ID, UserId, UserPassword", "WHERE ID == 0");

            // An empty buffer means no row with ID 0, which is reported with the same message as
            // an open failure; the connection is closed before exiting.
            if (strData == null || strData.Length == 0)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_DATABASE_OPEN_ERROR, MSG_TITLE, "OK", "error");

                // 終了
                sqlite.ConnectionClose();
                Application.Exit();
                return;
            }

            // Jsonのデータを文字列に変換
            String strJsonDB = strData.ToString();

            // Deserializes into jsonuser by reference; a false return and a null result are
            // handled separately but end the same way.
            if (func.JsonConvertDeserialize<JsonUser>(strJsonDB, ref this.jsonuser) == false)
            {            
                ShowMessage(MSG_DESERIALIZE_FAILED, MSG_TITLE, "OK", "error");

                // 終了
                sqlite.ConnectionClose();
                Application.Exit();
                return;
            }

            // A true return with a null result still stops the tool, since BtnLogin_Click reads
            // jsonuser's fields.
            if (jsonuser == null)
            {
                ShowMessage(MSG_DESERIALIZE_FAILED, MSG_TITLE, "OK", "error");

                // 終了
                sqlite.ConnectionClose();
                Application.Exit();
                return;
            }

            // On success the connection is closed here, and jsonuser keeps the account in memory
            // for the login checks.
            sqlite.ConnectionClose();
        }

        /// <summary>
        /// レジストリ情報取得
        /// </summary>
        /// <param name="name">キー名</param>
        /// <returns>レジストリ値</returns>
        public string GetRegValue(string key, string name)
        {
            try
            {
                // OpenSubKey returns null when the key is absent, so reading a value then throws
                // NullReferenceException and lands in the first catch with the installation
                // message; other failures, such as denied access, reach the general catch.
                RegistryKey targetKey = Registry.LocalMachine.OpenSubKey(key);

                // The cast expects a string value; a value of another registry type throws
                // InvalidCastException and goes to the general catch.
                string path = (string)targetKey.GetValue(name);

                targetKey.Close();

                // 空欄の場合
                if ((path == null) || (path.Length == 0))
                {
                    // メッセージボックス表示（OK）
                    ShowMessage(MSG_LEG_VALUE_FAILED, MSG_TITLE, "OK", "error");
                    // Every failure shows its message here and returns null, so the caller only
                    // has to exit.
                    return null;
                }

                // 正常の場合
                return path;
            }
            catch (NullReferenceException)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_LEG_VALUE_FAILED, MSG_TITLE, "OK", "error");
                return null;
            }
            catch
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_LEG_FAILED, MSG_TITLE, "OK", "error");
                return null;
            }
    }

        /// <summary>
        /// ログインボタンを押した際の処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void BtnLogin_Click(object sender, EventArgs e)
        {
            // ユーザーIDが空白の場合
            if (string.IsNullOrEmpty(this.txtUserId.Text) == true)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_USER_ID_INPUT_ERROR, MSG_TITLE, "OK", "none");
                // Focus goes back to the empty box; each check returns, so a click shows at most
                // one message.
                this.txtUserId.Focus();
                return;
            }

            // パスワードが空白の場合
            if (string.IsNullOrEmpty(this.txtPassword.Text) == true)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_PASSWORD_INPUT_ERROR, MSG_TITLE, "OK", "none");
                this.txtPassword.Focus();
                return;
            }

            // ユーザ―IDが一致しない場合
            if (txtUserId.Text != jsonuser.userid)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_LOGIN_ERROR, MSG_TITLE, "OK", "warning");
                return;
            }

            // パスワードが一致しない場合
            // 入力されたパスワードをハッシュ値に変換
            string strInputData = func.GetSHA256Password(this.txtPassword.Text);
            // The typed password is hashed and compared to the stored userpassword by exact string
            // equality, so the stored text must be in the form GetSHA256Password produces; a wrong
            // ID and a wrong password show the same message.
            if (strInputData != jsonuser.userpassword)
            {
                // メッセージボックス表示（OK）
                ShowMessage(MSG_LOGIN_ERROR, MSG_TITLE, "OK", "warning");
                return;
            }

            // ユーザ―IDとパスワードが一致する場合
            if ((txtUserId.Text == jsonuser.userid) && strInputData == jsonuser.userpassword)
            { 
                // ログイン画面を消す
                this.Visible = false;

                // トップメニューを表示
                frmMain form1 = new frmMain(installlocation);
                // The login form is hidden rather than closed because it is the main form passed
                // to Application.Run; closing it would end the message loop and take frmMain with
                // it.
                form1.Show();
            }
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void FrmLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Application.Exit時
            if(e.CloseReason == CloseReason.ApplicationExitCall)
            {
                // 終了
                e.Cancel = false;
                // Application.Exit, called from Load and below, raises FormClosing with
                // ApplicationExitCall; letting it through here keeps those exits from prompting
                // the user.
                return;
            }
           
            // ×ボタン押下時
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // ソフトを終了しますか？
                var ret = frmLogin.ShowMessage(MSG_SOFT_CLOSE, MSG_TITLE, "YN", MSG_SOFT_CLOSE_icon);
                // Yes calls CheckService(true) on the server service and exits, which re-enters
                // this handler through the first branch; No cancels the close. Other close
                // reasons, such as Windows shutdown, skip both branches and close without a
                // prompt.
                if (ret == System.Windows.Forms.DialogResult.Yes)
                {
                    // アプリケーションサービス再起動
                    service_VR_RS100_Server.CheckService(true);

                    // 終了
                    Application.Exit();
                }                
                else
                {
                    // 終了をキャンセル
                    e.Cancel = true;
                }
            }
        }

        /// ----------------------------------------------------------------
        /// @brief    メッセージボックス表示
        /// @param    message         :内容
        /// @param    title           :タイトル
        /// @param    button          :ボタン
        /// @param    icon            :アイコン
        /// @return   処理結果
        /// ----------------------------------------------------------------
        public static System.Windows.Forms.DialogResult ShowMessage(string message, string title, string button, string icon)
        {
            // The button keyword picks MessageBoxButtons and the icon keyword picks
            // MessageBoxIcon; default shares a label with none, so an unknown icon keyword shows
            // no icon. Example: "YN" with "warning" gives Yes/No with the exclamation icon, and
            // FormClosing compares its result with Yes.
            DialogResult result;

            // OKボタンを表示する場合
            if(button == "OK")
            {
                switch(icon)
                {
                    default:
                    case "none":
                        result = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None);
                        break;

                    case "warning":
                        result = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        break;

                    case "error":
                        result = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }                       
            // Yes/Noボタンを表示する場合
            else if(button == "YN")
            {
                switch (icon)
                {
                    default:
                    case "none":
                        result = MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.None);
                        break;

                    case "warning":
                        result = MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                        break;

                    case "error":
                        result = MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        break;
                }
            }
            else
            {
                // A button keyword other than OK or YN falls back to a plain OK box, and the icon
                // keyword is ignored.
                result = MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.None);
            }

            return result;
        }

        /// <summary>
        /// ユーザー名の制限
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void Limit_Key_UserID(object sender, KeyPressEventArgs e)
        {
            // 入力可能な文字：半角英数字、.（ドット）-（ハイフン）_（アンダーバー）
            if ((e.KeyChar < '0' || '9' < e.KeyChar) && 
                (e.KeyChar < 'a' || 'z' < e.KeyChar) && 
                (e.KeyChar < 'A' || 'Z' < e.KeyChar) && 
                (e.KeyChar != '_' && e.KeyChar != '.' && e.KeyChar != '-' && e.KeyChar != 0x08))
            {

                // Marking the key handled drops it from the text box; 0x08 is backspace, kept so
                // typed characters can be deleted. Example: '@' is outside every range and not in
                // the list, so it is dropped, while 'k' passes the a–z test. ShortcutsEnabled is
                // off in the designer, so paste shortcuts are disabled and typing goes through
                // this filter.
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Maps a JSON settings object with a dotted server.urls key and nested Logging and Kestrel
    /// sections.
    /// </summary>
    internal class JsonRDappsetting
    {
        /// <summary>
        /// JsonProperty is needed here because the key contains a dot, which cannot appear in a C#
        /// property name.
        /// </summary>
        [JsonProperty("server.urls")]
        public String Serverurls { get; set; }

        [JsonProperty("Logging")]
        public ConfLogLevel Logging { get; set; }

        [JsonProperty("Kestrel")]
        public ConfCertificates Kestrel { get; set; }

    }

    /// <summary>
    /// The JSON key that reaches this class comes from the JsonProperty on the parent property.
    /// </summary>
    [JsonObject("Logging")]
    public class ConfLogLevel
    {
        [JsonProperty("LogLevel")]
        public ConfLogLevelDefault Loglevel { get; set; }
    }

    [JsonObject("LogLevel")]
    public class ConfLogLevelDefault
    {
        /// <summary>
        /// Holds Logging.LogLevel.Default as plain text.
        /// </summary>
        [JsonProperty("Default")]
        public string Default { get; set; }
    }

    [JsonObject("Kestrel")]
    public class ConfCertificates
    {
        [JsonProperty("Certificates")]
        public ConfCertificatesDefault Certificates { get; set; }
    }

    [JsonObject("Certificates")]
    public class ConfCertificatesDefault
    {
        [JsonProperty("Default")]
        public ConfCertificatesDefaultValue Default { get; set; }
    }

    [JsonObject("Default")]
    public class ConfCertificatesDefaultValue
    {
        [JsonProperty("Path")]
        public string Path { get; set; }

        /// <summary>
        /// Reads Kestrel.Certificates.Default.Password, which sits next to Path in the same object.
        /// </summary>
        [JsonProperty("Password")]
        public string PassWord { get; set; }
    }
}
