/*
 * Loads the port settings of several services from five files, shows them in seven text boxes, and
 * writes edited values back. On load, on reload and after saving, Get_SettingData fills the static
 * holders, Set_SettingData extracts each port into its box, and Check_SettingData locks boxes
 * whose value could not be read. Refresh_used_portnumber and Do_PortCheck then flag ports that a
 * TCP or UDP listener already holds. TextBoxs and PictureBoxs are parallel arrays, so index i
 * links a box to its warning icon. Saving checks for flagged, locked and duplicate values, deletes
 * a firewall rule, then writes each file through a temporary copy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json;

using VRRS100.Logic.Sys;
using JsonRS100config = VRRS100.Json.JsonConfig;

namespace PortChangeTool
{
    public partial class frmMain : Form
    {
        // 定数定義
        private const int PORTNUM_MIN_VALUE = 1024;
        /// <summary>
        /// Valid ports run from 1024 to 65535 inclusive. Check_PortNumValue clamps typed values
        /// into this range, and Get_PortNumber rejects file values outside it.
        /// </summary>
        private const int PORTNUM_MAX_VALUE = 65535;
        /// <summary>
        /// A port read from a file must have 4 or 5 trailing digits; for example a value ending in
        /// :80/ has 2 digits and is read as 0.
        /// </summary>
        private const int PORTNUM_MIN_DIGIT = 4;
        private const int PORTNUM_MAX_DIGIT = 5;

        /// <summary>
        /// The reset button puts these values into the boxes; they reach the files only when the
        /// user saves.
        /// </summary>
        private const string RUBYDICTATION_DEFAULT_PORT = "8302";
        private const string RUBYDICTATIONMODEL_DEFAULT_PORT = "5000";
        private const string VOICECONVERTER_DEFAULT_PORT = "8080";
        private const string APIWVP_DEFAULT_PORT = "8081";
        private const string APICTI_DEFAULT_PORT = "8082";
        private const string WEBSOCKET_DEFAULT_PORT = "8083";
        private const string OPERATORSOFT_DEFAULT_PORT = "8085";

        // 設定ファイルのパス
        static private string rs100configfilepath;
        /// <summary>
        /// The .env file is read as lines into envsetting rather than as Json, so lines other than
        /// the four port keys are written back unchanged.
        /// </summary>
        static private string rs100envfilepath;
        static private string rs100portfilepath;
        /// <summary>
        /// These two paths are fixed and do not depend on the install location passed to the
        /// constructor.
        /// </summary>
        private const string PATH_RD_SETTING = @"C:\Program Files\GalmeRel\RubyDictationForWindows\appsettings.json";
        private const string PATH_BUILDLM_SETTING = @"C:\Program Files\GalmeRel\BuildLMService\appsettings.json";

        // 設定ファイルJson格納領域
        static private JsonRS100config rs100configdata = new JsonRS100config();
        /// <summary>
        /// These holders are static, so every frmMain instance shares them. Read_JsonData replaces
        /// each one through its ref parameter, and BtnSave edits their port fields before writing
        /// them.
        /// </summary>
        static private JsonRS100port rs100portdata = new JsonRS100port();
        static private JsonRDappsetting RDappsetting = new JsonRDappsetting();
        /// <summary>
        /// The BuildLM settings use the same JsonRDappsetting type; BtnSave changes only Serverurls
        /// on it.
        /// </summary>
        static private JsonRDappsetting BuildLMappsetting = new JsonRDappsetting();

        // 設定ファイルのテキスト格納領域
        static private List<string> envsetting = new List<string>();

        // 使用中ポート番号格納領域
        static IPGlobalProperties ipGlobalProperties;
        /// <summary>
        /// Refresh_used_portnumber fills these, and they stay null until it first succeeds.
        /// Check_UsedPortNumber then catches the resulting exception and reports the port as free.
        /// </summary>
        static IPEndPoint[] tcpConnInfoArray;
        static IPEndPoint[] udpConnInfoArray;

        // コントロールグループ
        static private TextBox[] TextBoxs;
        static private PictureBox[] PictureBoxs;

        // サービス設定
        VRRS100.Logic.Sys.ServiceControl service_VoiceConverter = new VRRS100.Logic.Sys.ServiceControl("VoiceConverter");
        /// <summary>
        /// CheckService(true) is called on this service just before the program exits, both from
        /// the closing handler and from a declined retry in Get_SettingData.
        /// </summary>
        VRRS100.Logic.Sys.ServiceControl service_VR_RS100_Server = new VRRS100.Logic.Sys.ServiceControl("VR-RS100-Server");
        VRRS100.Logic.Sys.ServiceControl service_VR_RS100_Web = new VRRS100.Logic.Sys.ServiceControl("VR-RS100-Web");
        VRRS100.Logic.Sys.ServiceControl service_BuildLMService = new VRRS100.Logic.Sys.ServiceControl("BuildLMService");
        VRRS100.Logic.Sys.ServiceControl service_RDService = new VRRS100.Logic.Sys.ServiceControl("RDService");

        // メイン画面生成
        public frmMain(string installlocation)
        {
            // This creates the designer controls. The arrays below refer to them, so this call has
            // to come first.
            InitializeComponent();

            // 各コントロールをグループ化
            TextBoxs = new TextBox[] {
                txtOperatorSoft,
                txtVoiceConverter,
                txtWebSocket,
                txtAPIWVP,
                txtRubyDictation,
                txtRubyDictationModel,
                txtAPICTI
            };

            // This array uses the same order as TextBoxs, because Do_PortCheck and
            // Change_PicBoxStatus use one index for both; index 1, for example, pairs
            // txtVoiceConverter with picVoiceConverter. Reordering one array without the other
            // moves warnings to the wrong row.
            PictureBoxs = new PictureBox[] {
                picOperatorSoft,
                picVoiceConverter,
                picWebSocket,
                picAPIWVP,
                picRubyDictation,
                picRubyDictationModel,
                picAPICTI
            };

            // 設定ファイルのパスを設定
            rs100configfilepath = installlocation + @"VR_RS100.config";
            // installlocation is joined without a separator, so it must end with one; for example
            // C:\App\ gives C:\App\port.config.
            rs100portfilepath = installlocation + @"port.config";
            rs100envfilepath = installlocation + @".env";
        }

        // メイン画面起動時
        private void Load_frmMain(object sender, EventArgs e)
        {
            // 設定ファイルを取得
            Get_SettingData();

            // ポート番号欄に設定ファイルの値を設定
            Set_SettingData();

            // ポート欄の入力制限を制御
            Check_SettingData();

            // 使用中ポート番号を取得
            Refresh_used_portnumber();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーとして表示
            Do_PortCheck();
        }

        // メニューバー > バージョン情報（ソフトバージョン表示フォーム表示）
        private void ToolSMI_VersionInfo_Click(object sender, EventArgs e)
        {
            // The version dialog is modal. Dispose runs after it closes because ShowDialog does
            // not dispose the form.
            var frm = new frmVersionInfo();
            frm.ShowDialog();
            frm.Dispose();
        }

        // 「初期値」ボタン（各ポートの初期値をフォームに設定）
        private void BtnReset_Click(object sender, EventArgs e)
        {
            // 異常値確認
            foreach (TextBox textboxs in TextBoxs)
            {
                // A read-only 0 marks a box whose file value Get_PortNumber could not read. The
                // reset is refused while any such box exists, and this loop covers all seven
                // boxes, including the hidden txtAPICTI.
                if(textboxs.Text == "0" && textboxs.ReadOnly == true)
                {
                    frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                         "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                    return;
                }
            }

            // 各ポートの初期値をフォームに設定
            txtRubyDictation.Text = RUBYDICTATION_DEFAULT_PORT;
            txtRubyDictationModel.Text = RUBYDICTATIONMODEL_DEFAULT_PORT;
            txtVoiceConverter.Text = VOICECONVERTER_DEFAULT_PORT;
            txtAPIWVP.Text = APIWVP_DEFAULT_PORT;
            txtAPICTI.Text = APICTI_DEFAULT_PORT;
            txtWebSocket.Text = WEBSOCKET_DEFAULT_PORT;
            txtOperatorSoft.Text = OPERATORSOFT_DEFAULT_PORT;

            // 使用中ポート番号を取得
            Refresh_used_portnumber();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーとして表示
            Do_PortCheck();
        }

        // 「再読込」ボタン（各設定ファイルを再度読み込み）
        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            // 設定ファイルを取得
            Get_SettingData();

            // ポート番号欄に設定ファイルの値を設定
            Set_SettingData();

            // ポート欄の入力制限を制御
            Check_SettingData();

            // 使用中ポート番号を取得
            Refresh_used_portnumber();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーを表示
            Do_PortCheck();
        }

        // 「変更」ボタン（設定ファイルを書き換え）
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // メッセージ表示状態の確認
            if (Change_MessageStatus() == true)
            {
                // A warning already on screen stops the save before the listener list is
                // refreshed. The user must change the flagged box, whose Leave handler runs the
                // check again.
                frmLogin.ShowMessage("別のプログラムが使用しているポート番号があります。\r\n" +
                                     "入力欄を確認して下さい。", "メッセージ", "OK", "warning");
                return;
            }

            // 使用中ポート番号を取得
            Refresh_used_portnumber();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーを表示
            Do_PortCheck();

            // メッセージ表示状態の確認
            if (Change_MessageStatus() == true)
            {
                // This check runs again with fresh listener data, since a port may have been taken
                // after the last check.
                frmLogin.ShowMessage("別のプログラムが使用しているポート番号があります。\r\n" +
                                     "入力欄を確認して下さい。", "メッセージ", "OK", "warning");
                return;
            }

            // 重複、異常値確認
            for (int i = 0; i < TextBoxs.Length - 1; i++)
            {
                // Both loops stop at Length - 1, so the last box, txtAPICTI (hidden in the
                // designer), is checked neither for the locked 0 nor for duplicates.
                if(TextBoxs[i].Text == "0" && TextBoxs[i].ReadOnly == true)
                {
                    frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                         "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                    return;
                }

                for (int j = i + 1; j < TextBoxs.Length - 1; j++)
                {
                    // Texts are compared as strings. Leave_Textbox first normalises values such as
                    // 08080 to 8080, so equal ports normally have equal text; for example
                    // txtWebSocket 8083 and txtAPIWVP 8083 stop the save here.
                    if(TextBoxs[i].Text == TextBoxs[j].Text)
                    {
                        frmLogin.ShowMessage("重複しているポート番号があります。\r\n" +
                                             "入力欄を確認して下さい。", "メッセージ", "OK", "warning");
                        return;
                    }
                }
            }

            // 実行確認
            if (frmLogin.ShowMessage("設定を変更しますか？", "メッセージ", "YN", "none") == DialogResult.No)
            {
                // Answering No leaves the files and the firewall untouched.
                return;
            }

            // 設定ファイルへの書き込み確認
            if (Check_WriteableFile(rs100configfilepath) == false)
            {
                // Each target file is opened for writing before anything is changed, so a missing
                // or locked file stops the save with no file modified.
                frmLogin.ShowMessage("設定ファイルの変更ができません。", "メッセージ", "OK", "warning");
                return;
            }

            if (Check_WriteableFile(rs100portfilepath) == false)
            {
                frmLogin.ShowMessage("設定ファイルの変更ができません。", "メッセージ", "OK", "warning");
                return;
            }

            if (Check_WriteableFile(PATH_RD_SETTING) == false)
            {
                frmLogin.ShowMessage("設定ファイルの変更ができません。", "メッセージ", "OK", "warning");
                return;
            }

            if (Check_WriteableFile(PATH_BUILDLM_SETTING) == false)
            {
                frmLogin.ShowMessage("設定ファイルの変更ができません。", "メッセージ", "OK", "warning");
                return;
            }

            if (Check_WriteableFile(rs100envfilepath) == false)
            {
                frmLogin.ShowMessage("設定ファイルの変更ができません。", "メッセージ", "OK", "warning");
                return;
            }

            // .envファイルの値を確認
            if (Check_envdata("AUDIO_PORT", envsetting) == false)
            {
                // Each of the four keys must appear in some .env line. This guarantees that
                // Serch_envdata below finds an index inside envsetting.
                frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                     "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                return;
            }

            if (Check_envdata("API_PORT", envsetting) == false)
            {
                frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                     "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                return;
            }

            if (Check_envdata("WEBSOCKET_PORT", envsetting) == false)
            {
                frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                     "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                return;
            }

            if (Check_envdata("LISTEN_PORT", envsetting) == false)
            {
                frmLogin.ShowMessage("設定ファイルに異常な設定値があります。\r\n" +
                                     "設定ファイルを確認してください。", "メッセージ", "OK", "error");
                return;
            }

            // 設定ファイルの値を格納領域に書き込み
            rs100configdata.NetWork.UrlRubyDictation = @"ws://localhost:" + txtRubyDictation.Text + "/";
            RDappsetting.Serverurls = @"http://0.0.0.0:" + txtRubyDictation.Text;
            rs100configdata.NetWork.UrlRubyDictationModel = @"http://localhost:" + txtRubyDictationModel.Text + "/";
            BuildLMappsetting.Serverurls = @"http://0.0.0.0:" + txtRubyDictationModel.Text;
            rs100configdata.NetWork.PortVoiceConverter = Convert.ToInt64(txtVoiceConverter.Text);
            // Serch_envdata returns the first line containing the key, and that whole line is
            // replaced, so any other text on it is dropped. AUDIO_PORT gets the number after
            // Convert.ToInt64; the other keys get the box text as it is.
            envsetting[Serch_envdata("AUDIO_PORT", envsetting)] = "AUDIO_PORT=" + Convert.ToInt64(txtVoiceConverter.Text);
            rs100configdata.NetWork.UrlApiWVP = @"http://127.0.0.1:" + txtAPIWVP.Text + "/";
            envsetting[Serch_envdata("API_PORT", envsetting)] = "API_PORT=" + txtAPIWVP.Text;
            // The API CTI port is stored only in the config file, in the + host form; no .env key
            // carries it.
            rs100configdata.NetWork.UrlApiCTI = @"http://+:" + txtAPICTI.Text + "/";
            rs100configdata.NetWork.UrlWebSocket = @"ws://localhost:" + txtWebSocket.Text + "/";
            envsetting[Serch_envdata("WEBSOCKET_PORT", envsetting)] = "WEBSOCKET_PORT=" + txtWebSocket.Text;
            // port.config keeps the port as a string, unlike PortVoiceConverter, which is stored
            // as a number.
            rs100portdata.Port = txtOperatorSoft.Text;
            envsetting[Serch_envdata("LISTEN_PORT", envsetting)] = "LISTEN_PORT=" + txtOperatorSoft.Text;

            // ファイアウォール情報初期化
            ProcessStartInfo CMDProcess = new ProcessStartInfo();
            // cmd is started through the ComSpec variable with /c, so the shell closes once netsh
            // finishes.
            CMDProcess.FileName = Environment.GetEnvironmentVariable("ComSpec");      //% ComSpec % 環境変数：システムでCMDを実行するためのコマンド
            CMDProcess.Verb = "RunAs";                                                //管理者として実行を意味する「runas」            
            CMDProcess.CreateNoWindow = true;                                         //コマンドプロンプト画面を表示しない
            CMDProcess.UseShellExecute = false;                                       //[Allow activation]メッセージボックスの非表示（ Win8で管理者で実行できるように→通常[False]、[全てのユーザー]のために[true]）
            try
            {
                // This deletes the inbound TCP firewall rule named VR-RS100-Server, and
                // WaitForExit holds the UI thread until netsh ends. The exit code is not read, so
                // a missing rule does not stop the save; only a failure to start the process
                // reaches the catch.
                CMDProcess.Arguments = "/c netsh advfirewall firewall delete rule name=VR-RS100-Server protocol=TCP dir=in"; //各行をコマンドプロンプトで実行する引数
                Process process = Process.Start(CMDProcess);
                process.WaitForExit();
                process.Close();
            }
            catch
            {
                frmLogin.ShowMessage("ファイアウォールの設定変更に失敗しました。", "メッセージ", "OK", "error");
                return;
            }

            // 格納領域のデータを設定ファイルに書き込み
            if (Write_JsonData<JsonRS100config>(rs100configfilepath, true, rs100configdata) == false)
            {
                return;
            }

            if (Write_JsonData<JsonRS100port>(rs100portfilepath, false, rs100portdata) == false)
            {
                return;
            }

            if (Write_JsonData<JsonRDappsetting>(PATH_RD_SETTING, false, RDappsetting) == false)
            {
                return;
            }

            if (Write_JsonData<JsonRDappsetting>(PATH_BUILDLM_SETTING, false, BuildLMappsetting) == false)
            {
                return;
            }

            // The .env lines go back in their read order. After this the files are read again, so
            // the boxes show what was actually stored; the port check below reuses the listener
            // data taken earlier in this method.
            if (Write_TextData(rs100envfilepath, false, envsetting) == false)
            {
                return;
            }

            // 設定ファイルを取得
            Get_SettingData();

            // ポート番号欄に設定ファイルの値を設定
            Set_SettingData();

            // ポート欄の入力制限を制御
            Check_SettingData();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーを表示
            Do_PortCheck();

            // 終了
            frmLogin.ShowMessage("変更しました。", "メッセージ", "OK", "none");
        }

        // Json形式のデータをテキストファイルに書き込み（Bomの有無を指定）
        private bool Write_JsonData<T>(string filepath, bool bom, T data) where T : class
        {
            // Function serializes here and, in Read_JsonData, deserializes. A null or empty result
            // counts as a failure.
            Function Func = new Function();

            // Jsoファイル生成のために格納領域のテキストをJson配列へ変換
            string jsondata = Func.JsonConvertSerialize(data, false);
            if (jsondata == null || jsondata.Length == 0)
            {
                frmLogin.ShowMessage("変更に失敗しました。", "メッセージ", "OK", "error");
                return false;
            }

            // 設定ファイルへ書き込み
            string outputfilepath = filepath + ".copy";
            // The data first goes to a sibling file with a .copy suffix, which is created or
            // overwritten, and the target is replaced only after the full text is written. new
            // UTF8Encoding(bom) writes a byte order mark only when bom is true.
            using (StreamWriter writer = new StreamWriter(outputfilepath, false, new UTF8Encoding(bom)))
            {
                try
                {
                    writer.Write(jsondata);
                    writer.Close();
                }
                catch
                {
                    frmLogin.ShowMessage("変更に失敗しました。", "メッセージ", "OK", "error");
                    return false;
                }
            }

            try
            {
                // File.Copy with overwrite true replaces the content of the target, and the .copy
                // file is then deleted. If the copy fails, the .copy file stays on disk.
                File.Copy(outputfilepath, filepath, true);
                File.Delete(outputfilepath);
                return true;
            }
            catch
            {
                frmLogin.ShowMessage("変更に失敗しました。", "メッセージ", "OK", "error");
                return false;
            }
        }

        // テキスト形式のをテキストファイルに書き込み（Bomの有無を指定）
        private bool Write_TextData(string filepath, bool bom, List<string> list)
        {
            // 設定ファイルへ書き込み
            string outputfilepath = filepath + ".copy";
            // This uses the same scheme as Write_JsonData: the lines go to a .copy file, which
            // then replaces the target.
            using (StreamWriter writer = new StreamWriter(outputfilepath, false, new UTF8Encoding(bom)))
            {
                try
                {
                    foreach (var read in list)
                    {
                        writer.WriteLine(read);
                    }
                    writer.Close();
                }
                catch
                {
                    frmLogin.ShowMessage("変更に失敗しました。", "メッセージ", "OK", "error");
                    return false;
                }
            }

            try
            {
                File.Copy(outputfilepath, filepath, true);
                File.Delete(outputfilepath);
                return true;
            }
            catch
            {
                frmLogin.ShowMessage("変更に失敗しました。", "メッセージ", "OK", "error");
                return false;
            }
        }

        // 「終了」ボタン（ポート番号変更フォームを閉じる）
        private void BtnExit_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, where the exit prompt is shown.
            Close();
        }

        // ポート番号変更フォーム終了時
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closing by the user asks for confirmation. Yes ends the whole application after
            // the service check, and No cancels the close and keeps the form open; other close
            // reasons skip the prompt.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (frmLogin.ShowMessage("ソフトを終了しますか？", "メッセージ", "YN", "none") == DialogResult.Yes)
                {
                    service_VR_RS100_Server.CheckService(true);
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        // TextBoxからフォーカスが外れた際（Leave時）
        private void Leave_Textbox(object sender, EventArgs e)
        {
            // 未入力時のTextBoxはポート番号の下限値を設定
            if (((TextBox)sender).Text == "")
            {
                ((TextBox)sender).Text = Convert.ToString(PORTNUM_MIN_VALUE);
            }

            // 設定ファイルに異常な値が設定されている場合は、値を変更しない
            if (!(((TextBox)sender).Text == "0" && ((TextBox)sender).ReadOnly == true))
            {
                // 入力された値の確認
                ((TextBox)sender).Text = Check_PortNumValue(((TextBox)sender).Text);
            }

            // 使用中ポート番号を取得
            Refresh_used_portnumber();

            // 使用中ポート番号と入力されたポート番号を比較し、一致した場合はエラーを表示
            Do_PortCheck();
        }

        // TextBoxに入力可能な文字を制御（ポート番号入力欄用)
        private void Limit_key_numOnly(object sender, KeyPressEventArgs e)
        {
            // 数字のみ入力可能
            if (e.KeyChar < '0' || e.KeyChar > '9')
            {
                // バックスペースを許可
                if (e.KeyChar != '\b')
                {
                    // Setting Handled discards the key, so only digits and backspace reach the
                    // box. With ShortcutsEnabled off in the designer, paste shortcuts cannot
                    // insert other text either.
                    e.Handled = true;
                }
            }
        }
        
        // コントロールグループ[PictureBoxs]のVisibleを使用状況に合わせて変更する
        private void Do_PortCheck() {
            // This covers indices 0 to 5. picAPICTI at index 6 is never updated here and keeps its
            // designer state, which is hidden.
            for (int i = 0; i < TextBoxs.Length - 1; i++)
            {
                Change_PicBoxStatus(i, Check_UsedPortNumber(TextBoxs[i].Text));
            }
            // The return value is ignored here; the call only updates lblMessage and picMessage.
            Change_MessageStatus();
        }

        // 該当番号のPictureBoxのVisibleを変更する
        private void Change_PicBoxStatus(int i, Boolean flag)
        {
            // true時にエラー表示
            if (flag == true) {
                PictureBoxs[i].Visible = true;
            }

            // false時にエラー取消
            if (flag == false){
                PictureBoxs[i].Visible = false;
            }
        }

        //[lblMessage], [picMessage]のVisibleを変更する
        private Boolean Change_MessageStatus()
        {
            bool flag = false;
            // This scans all seven icons. One visible icon is enough to show the shared message
            // and return true, which BtnSave uses to block saving.
            for (int i = 0; i < PictureBoxs.Length; i++)
            {
                if (PictureBoxs[i].Visible == true)
                {
                    flag = true;
                    break;
                }
            }

            // エラー取消
            if (flag == false)
            {
                lblMessage.Visible = false;
                picMessage.Visible = false;
                return false;
            }

            // エラー表示
            lblMessage.Visible = true;
            picMessage.Visible = true;
            return true;
        }

        // 入力されたポート番号の値を1024～65535の間で制限する
        private string Check_PortNumValue(string portnumber)
        {
            try
            {
                int AlterPortNum;
                // 数値に変換
                int.TryParse(portnumber, out AlterPortNum);
                // TryParse leaves 0 on failure, so unparsable text becomes 1024. Examples: 80
                // gives 1024, 99999 gives 65535, and 08080 gives 8080, which also drops leading
                // zeros.
                if (AlterPortNum < PORTNUM_MIN_VALUE)
                {
                    return Convert.ToString(PORTNUM_MIN_VALUE);
                }
                else if (AlterPortNum > PORTNUM_MAX_VALUE)
                {
                    return Convert.ToString(PORTNUM_MAX_VALUE);
                }
                else
                {
                    return Convert.ToString(AlterPortNum);
                }
            }
            catch
            {
                return Convert.ToString(0);
            }
        }

        // ポート番号が使用中か確認
        private bool Check_UsedPortNumber(string portnumber)
        {
            // Convert.ToInt32 throws on text such as a blank box, and a null listener array throws
            // in foreach. Both land in the catch and count as not in use.
            try
            {
                // 変換
                int NewPortNum = Convert.ToInt32(portnumber);

                // TCP使用中のポートがないかを検索
                foreach (IPEndPoint i in tcpConnInfoArray)
                {
                    // Only the port is compared, so a listener on any local address, IPv4 or IPv6,
                    // marks the number as taken.
                    if (i.Port == NewPortNum)
                    {
                        return true;
                    }
                }

                // UDP使用中のポートがないかを検索
                foreach (IPEndPoint i in udpConnInfoArray)
                {
                    if (i.Port == NewPortNum)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        // .envファイルから、指定の文字がある行を検索
        private int Serch_envdata(string str, List<string> list)
        {
            // This returns the index of the first line that contains str, or list.Count when none
            // does, so callers must check with Check_envdata first. Contains matches anywhere in
            // the line, so a comment or another key holding the text also counts.
            int i = 0;
            for (; i < list.Count; i++)
            {
                if (list[i].Contains(str))
                {
                    break;
                }
            }

            return i;
        }

        // .envファイルから、指定の文字の確認
        private bool Check_envdata(string str, List<string> list)
        {
            // This uses the same substring match as Serch_envdata, reduced to found or not found.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Contains(str))
                {
                    return true;
                }
            }

            return false;
        }

        // 設定ファイルを読み込み、格納領域に格納する
        private void Get_SettingData()
        {
            // The whole read of all five files repeats until every one succeeds or the user
            // declines a retry. The first failure skips the remaining files in that round.
            while (true)
            {
                // エラー無しのフラグ
                bool flag = true;

                // config確認
                if (flag == true)
                {
                    // The null test also rejects a read that reports success but leaves the holder
                    // null.
                    if (Read_JsonData(rs100configfilepath, ref rs100configdata) == false || rs100configdata == null)
                    {
                        flag = false;
                    }
                }

                // port確認
                if (flag == true)
                {
                    if (Read_JsonData(rs100portfilepath, ref rs100portdata) == false || rs100portdata == null)
                    {
                        flag = false;
                    }
                }

                // RubyDictation appsetting確認
                if (flag == true)
                {
                    if (Read_JsonData(PATH_RD_SETTING, ref RDappsetting) == false || RDappsetting == null)
                    {
                        flag = false;
                    }
                }

                // BuildLM appsetting確認
                if (flag == true)
                {
                    if (Read_JsonData(PATH_BUILDLM_SETTING, ref BuildLMappsetting) == false || BuildLMappsetting == null)
                    {
                        flag = false;
                    }
                }

                // .envファイル確認
                if (flag == true)
                {
                    // Read_TextData also returns false for an empty .env file. That triggers the
                    // retry prompt without a message of its own.
                    if (Read_TextData(rs100envfilepath, ref envsetting) == false || envsetting == null)
                    {
                        flag = false;
                    }
                }

                // エラー判定
                if (flag == false)
                {
                    // エラー時の出力+リトライの確認
                    if (frmLogin.ShowMessage("設定ファイルの読み込みに失敗しました。\r\n再読込しますか？", "メッセージ", "YN", "warning") != DialogResult.Yes)
                    {
                        // Declining ends the process at once through Environment.Exit, after
                        // CheckService(true) on the server service, so the return after it is
                        // never reached.
                        service_VR_RS100_Server.CheckService(true);
                        Environment.Exit(0);
                        return;
                    }
                    continue;
                }
                break;
            }
        }

        // 格納領域の内容をポート番号入力欄に設定する
        private void Set_SettingData()
        {
            // Each value passes through Get_PortNumber, so any unreadable entry shows as 0 and is
            // locked by Check_SettingData.
            txtRubyDictation.Text = Get_PortNumber(rs100configdata.NetWork.UrlRubyDictation);
            txtRubyDictationModel.Text = Get_PortNumber(rs100configdata.NetWork.UrlRubyDictationModel);
            // PortVoiceConverter is numeric, so its string has no prefix; for example 8080 gives
            // 8080, while 80 has too few digits and gives 0.
            txtVoiceConverter.Text = Get_PortNumber(rs100configdata.NetWork.PortVoiceConverter.ToString());
            txtAPIWVP.Text = Get_PortNumber(rs100configdata.NetWork.UrlApiWVP);
            txtAPICTI.Text = Get_PortNumber(rs100configdata.NetWork.UrlApiCTI);
            txtWebSocket.Text = Get_PortNumber(rs100configdata.NetWork.UrlWebSocket);
            txtOperatorSoft.Text = Get_PortNumber(rs100portdata.Port);
        }

        // 格納領域を元に、入力欄のポート番号を属性を切り替える
        private void Check_SettingData()
        {
            // This runs over all seven boxes, including the hidden txtAPICTI. ReadOnly together
            // with the text 0 is the marker that BtnReset, BtnSave and Leave_Textbox test for.
            for (int i = 0; i < TextBoxs.Length; i++)
            {
                if(TextBoxs[i].Text == "0")
                {
                    TextBoxs[i].ReadOnly = true;
                }
                else
                {
                    TextBoxs[i].ReadOnly = false;
                }
            }
        }

        // 設定ファイルのポート番号を取得する
        private string Get_PortNumber(string settingdata)
        {
            // Null or empty input gives 0, the value that marks a box as unreadable.
            if (settingdata == null || settingdata.Length == 0)
            {
                return Convert.ToString(0);
            }

            // 最後に「/」が付いています場合は削除
            if (settingdata.EndsWith("/"))
            {
                // Only one trailing slash is stripped, so a value ending in two slashes still ends
                // in a non-digit and gives 0.
                settingdata = settingdata.Remove(settingdata.Length - 1);
            }

            // 設定値の右端から数値である文字数をカウント
            int i = 0;
            for (int j = settingdata.Length - 1; j >= 0; j--)
            {
                if (settingdata[j] < '0' || settingdata[j] > '9')
                {
                    break;
                }
                i++;
            }

            // 数値の部分の文字数が4文字未満の場合は0を返す
            if (i < PORTNUM_MIN_DIGIT)
            {
                return Convert.ToString(0);
            }

            // 数値の部分の文字数が5文字を超える場合は0を返す
            if (i > PORTNUM_MAX_DIGIT)
            {
                return Convert.ToString(0);
            }

            // 最右端から(文字数)分の文字を切り出す
            settingdata = settingdata.Substring(settingdata.Length - i);

            // 切り出された値がポート番号でない場合は0を返す
            if (Convert.ToInt32(settingdata) < PORTNUM_MIN_VALUE || Convert.ToInt32(settingdata) > PORTNUM_MAX_VALUE)
            {
                // A value such as 01000 passes the digit count but is below 1024, so it gives 0.
                return Convert.ToString(0);
            }

            // 切り出された値の先頭の「0」を除去
            int tmp;
            int.TryParse(settingdata, out tmp);
            // Parsing and printing drops leading zeros, so 01024 becomes 1024.
            return Convert.ToString(tmp);
        }
        
        // 設定ファイルを読み込み、T型のデータに格納する
        public bool Read_JsonData<T>(string filepath, ref T data) where T : class
        {
            // The whole file is read as UTF-8 and passed to Function.JsonConvertDeserialize, which
            // fills data through its ref parameter. That call's bool result is returned.
            try
            {
                string readjsondata;
                // Jsonファイル読み込み
                using (StreamReader reader = new StreamReader(filepath, Encoding.UTF8))
                {
                    readjsondata = reader.ReadToEnd();
                    reader.Close();
                }

                Function Func = new Function();
                // Jsonの中身をT型のデータに格納する
                if (Func.JsonConvertDeserialize(readjsondata, ref data) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (FileNotFoundException e)
            {
                // A missing file reports the path taken from the exception, while any other error,
                // such as a denied read, shows the general message. Both return false, after which
                // Get_SettingData offers a retry.
                frmLogin.ShowMessage(string.Format("{0}\r\n設定ファイルが見つかりませんでした。", e.FileName), "メッセージ", "OK", "error");
                return false;
            }
            catch
            {
                frmLogin.ShowMessage("設定ファイルが見つかりませんでした。", "メッセージ", "OK", "error");
                return false;
            }
        }

        // 設定ファイルを読み込み、Listに格納する
        public bool Read_TextData(string filepath, ref List<string> list)
        {
            try
            {
                // The list is cleared first, so after a failed read it holds only the lines read
                // before the failure.
                list.Clear();
                // テキストファイルを読み込み
                using (StreamReader sr = new StreamReader(filepath, Encoding.UTF8))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {

                        // リストにデータ格納
                        list.Add(line);
                    }
                    sr.Close();

                    // An empty file counts as a failure, because the four port keys cannot be in
                    // it.
                    if (list.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (FileNotFoundException e)
            {
                frmLogin.ShowMessage(string.Format("{0}\r\n設定ファイルが見つかりませんでした。", e.FileName), "メッセージ", "OK", "error");
                return false;
            }
            catch
            {
                frmLogin.ShowMessage("設定ファイルが見つかりませんでした。", "メッセージ", "OK", "error");
                return false;
            }
        }

        // ファイルの書き込み権限の有無の確認
        public bool Check_WriteableFile(string filepath)
        {
            try
            {
                // The existing file is opened for writing and closed at once. FileMode.Open
                // neither creates nor truncates it, so the content is unchanged; a missing file, a
                // lock or denied access gives false.
                using (File.Open(filepath, FileMode.Open, FileAccess.Write)) {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        // 使用中のポート番号の取得
        private void Refresh_used_portnumber() {
            // A failed query leaves both arrays as they were, so later checks use the previous
            // listener lists, or null before the first success.
            try
            {
                // 使用中のポートを取得
                ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                // Only listening endpoints are taken, not established connections, so a port
                // counts as used only when some process listens on it.
                tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();
                udpConnInfoArray = ipGlobalProperties.GetActiveUdpListeners();
            }
            catch
            {
                frmLogin.ShowMessage("使用中ポート番号の取得に失敗しました。", "メッセージ", "OK", "error");
            }
        }
    }
}
