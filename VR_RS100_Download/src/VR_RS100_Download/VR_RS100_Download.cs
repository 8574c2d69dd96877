/*
 * Runs as a hidden background form that supervises the call-download worker. It locates its files,
 * opens the shared memory block, loads the config and settings files, and prepares the download
 * info file. If cooperation is on, it starts a Logic.Download worker. Four 1-second timers then
 * drive the rest: one bumps the run counter in shared memory, one watches for setting changes and
 * restarts the worker, one exits or restarts the process on request, and one keeps the PC and
 * display awake while a download is in progress. Startup or restart failures raise an alarm code
 * through shared memory and leave the process idling instead of exiting.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Data.SqlTypes;
using System.IO;
using NLog.LayoutRenderers.Wrappers;

namespace VR_RS100_Download
{
    /// <summary>
    /// 機能: VR-RS100 Download
    /// 作成: 2019.09.01
    /// </summary>
    public partial class VR_RS100_Download : Form
    {
        private const string PATH_APP_X64 = @"x64\";
        /// <summary>
        /// Read from the parent of the executable's own folder, not from the executable's folder;
        /// see the path derivation in the load handler.
        /// </summary>
        private const string FILE_CONFIG = @"VR_RS100.config";
        /// <summary>
        /// Together with FILE_SETTING this gives the settings path VoicePath\Setting\setting.json,
        /// where VoicePath comes from the config file.
        /// </summary>
        private const string PATH_SETTING = @"Setting";
        private const string FILE_SETTING = @"setting.json";
        /// <summary>
        /// Combined as VoicePath\temp\download\download.json; this file persists the last
        /// completion date, cooperation usage and device type between runs.
        /// </summary>
        public const string PATH_DOWNLOAD = @"temp\download";
        public const string FILE_DOWNLOAD_JSON = @"download.json";

        /// <summary>
        /// These values are compared with the settings' cooperation Usage. The two cloud values, 2
        /// and 3, also select a cloud EndPoint entry through Usage - 2, giving index 0 and 1.
        /// </summary>
        public const int CALTEVEX_COOPERATION_NONE = 0;
        public const int CALTEVEX_COOPERATION_BUSINESS_PHONE = 1;
        public const int CALTEVEX_COOPERATION_COWORKSTORAGE = 2;
        public const int CALTEVEX_COOPERATION_OMAKASESTORAGE = 3;

        /// <summary>
        /// Stored in the download info file; this form only ever writes MAIN_DEVICE_TYPE_NONE, when
        /// it creates or resets that file.
        /// </summary>
        public const int MAIN_DEVICE_TYPE_NONE = 0;
        public const int MAIN_DEVICE_TYPE_SM = 1;
        public const int MAIN_DEVICE_TYPE_SM_TLS13 = 2;
        public const int MAIN_DEVICE_TYPE_L = 3;

        // (XML参照)機器警報種別: 0x60000000(VRP_RCINFO_P_ALARM)
        public const int ALARM_CODE_CONNECTION_ERROR_BUSINESS_PHONE = 0x60000000;     // ビジネスホン連携: 外部接続装置障がいMSG送出要求 要因0 (VRRS100_EVENT_COOPERATION_ERROR_CONNECTION_BUSINESSPHONE = 0x60000000)
        public const int ALARM_CODE_CONNECTION_RESTORED_BUSINESS_PHONE = 0x60000001; // ビジネスホン連携: 外部接続装置復活MSG送出要求 要因0 (VRRS100_EVENT_COOPERATION_RESTORED_CONNECTION_BUSINESSPHONE = 0x60000001)
        public const int ALARM_CODE_CONNECTION_ERROR_CLOUD = 0x60000002;              // クラウド連携: 外部接続装置障がいMSG送出要求 要因0 (VRRS100_EVENT_COOPERATION_ERROR_CONNECTION_CLOUD = 0x60000002)
        public const int ALARM_CODE_CONNECTION_RESTORED_CLOUD = 0x60000003;           // クラウド連携: 外部接続装置復活MSG送出要求 要因0 (VRRS100_EVENT_COOPERATION_RESTORED_CONNECTION_CLOUD = 0x60000003)
        public const int ALARM_CODE_FAILED_FILE_DOWNLOAD = 0x60000004;                // 音声取得: 情報入手失敗によるMSG送出要求 要因1 (VRRS100_EVENT_DOWNLOAD_FAILED_FILE_DOWNLOAD = 0x60000004)
        public const int ALARM_CODE_STOP_MODULE = 0x60000005;                         // 音声取得: モジュール停止発生通知 (VRRS100_VENT_FAILURE_MODULE = 0x60000005)
        public const int ALARM_CODE_STOP_TASK = 0x60000006;                           // 音声取得: Task停止発生通知 (VRRS100_VENT_FAILURE_TASK = 0x60000006)
        public const int ALARM_CODE_ERROR_DATABASE = 0x60000007;                      // 音声取得: DBアクセスエラー発生 (VRRS100_EVENT_DATABSE_ERROR = 0x60000007)

        /// <summary>
        /// Set only after the shared memory opens successfully, and reset to null once it is
        /// disposed. The run-counter tick, the exit tick and ApplicationSuspended all return early
        /// when it is null.
        /// </summary>
        public static VRRS100.Logic.Server.MemoryMap _memoryMap = null;               // 共有メモリオブジェクト
        /// <summary>
        /// Holds the executable's directory with its trailing backslash removed; the config file
        /// path is derived from its parent.
        /// </summary>
        public static string _pathApp_x64 = "";                                       // アプリパス(x64)
        private static string _fileConfig = "";                                       // コンフィグファイル
        private static Info.InfoConfig _infoConfig = null;                            // コンフィグファイル情報
        private static string _fileSetting = "";                                      // 登録値ファイル
        /// <summary>
        /// Baseline for change detection: timerChangeSetting_Tick compares a fresh read of the
        /// settings file against this object and replaces it only when a watched field differs.
        /// </summary>
        private static Info.InfoSetting _infoSetting = null;                          // 登録値ファイル情報
        /// <summary>
        /// At most one worker exists at a time. The old one is disposed before StartDownload
        /// creates the next, and it stays null while cooperation is off.
        /// </summary>
        private static Logic.Download _Download = null;                               // ダウンロードオブジェクト
        /// <summary>
        /// Passed into every Logic.Download.StartDownload call. This form writes it to disk only
        /// when the file is missing or cooperation is off.
        /// </summary>
        private Info.InfoDownload _infoDownload;                                      // ダウンロード情報ファイル情報
        private string _fileDownloadInfo = "";                                        // ダウンロード情報ファイル
        private Sys.Function _func;                                                   // 共通関数

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VR_RS100_Download()
        {
            // The logger is initialised here, before Load runs, because every failure path in Load
            // writes to the log.
            InitializeComponent();

            // Used only by ApplicationSuspended to send alarm codes through the shared memory.
            _func = new Sys.Function();

            // ログ初期化処理
            VRRS100.Logic.Sys.Log.InitLogger();

            // 電源モード変更の監視
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// ★ フォームロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VR_RS100_Download_Load(object sender, EventArgs e)
        {
            // Minimising, leaving the taskbar and hiding keeps the form invisible, but its window
            // handle still exists, so timers and WndProc keep running.
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            this.Hide();

            string pathApp;                                                             // アプリパス
            try
            {
                // BaseDirectory normally ends with a backslash, so the first Remove drops just
                // that backslash and the second drops the last folder. For example, C:\App\x64\
                // becomes C:\App\x64 and then C:\App. If there is no backslash, LastIndexOf gives
                // -1, Remove throws, and the catch below handles it.
                string sHexInstDir = System.AppDomain.CurrentDomain.BaseDirectory;
                int i = sHexInstDir.LastIndexOf(Path.DirectorySeparatorChar);
                _pathApp_x64 = sHexInstDir.Remove(i);
                i = _pathApp_x64.LastIndexOf(Path.DirectorySeparatorChar);
                pathApp = _pathApp_x64.Remove(i);
            }
            catch
            {
                VRRS100.Logic.Sys.Log.WriteLog("実行ファイルパスの取得に失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                return;
            }

            // モジュール起動ログ
            System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // A failure to write the version line is ignored so that logging problems never stop
            // startup.
            try
            {
                VRRS100.Logic.Sys.Log.WriteLog(string.Format("モジュール起動: Ver.{0}", ver), VRRS100.Logic.Sys.Log.TypeNLog.Info);
            }
            catch
            {
            }

            // 共有メモリのオープン
            _memoryMap = new VRRS100.Logic.Server.MemoryMap();
            // Nothing before this point can raise an alarm, because ApplicationSuspended returns
            // at once while _memoryMap is null. The same holds when opening fails here, since
            // _memoryMap is cleared before the call.
            if (_memoryMap.OpenMemoryMapFile() == false)
            {
                VRRS100.Logic.Sys.Log.WriteLog("共有メモリのオープンに失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                _memoryMap.Dispose();
                _memoryMap = null;
                ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                return;
            }

            // モジュール終了確認
            if (_memoryMap.CheckShutdownRQ())
            {
                // If shutdown is already requested, the form closes before any config is read or
                // any timer is started.
                if (_memoryMap != null)
                {
                    _memoryMap.Dispose();
                    _memoryMap = null;
                }
                VRRS100.Logic.Sys.Log.WriteLog("モジュール終了（終了リクエスト中）", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                Close();
                return;
            }

            // コンフィグファイル読み込み
            try
            {
                // The config file sits in the parent of the executable's folder, for example
                // C:\App\VR_RS100.config for an executable in C:\App\x64.
                _fileConfig = string.Format(@"{0}\{1}", pathApp, FILE_CONFIG);
                _infoConfig = new Info.InfoConfig(_fileConfig);
                if (_infoConfig.Result == false)
                {
                    VRRS100.Logic.Sys.Log.WriteLog("環境設定ファイルの読み込みに失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                    ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                    return;
                }
            }
            catch (Exception ex)
            {
                VRRS100.Logic.Sys.Log.WriteLog(string.Format("環境設定ファイルの読み込みに失敗しました。{0}", ex.Message), VRRS100.Logic.Sys.Log.TypeNLog.Error);
                ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                return;
            }

            // 登録値ファイル読み込み
            try
            {
                // This path depends on the config having loaded, because VoicePath comes from
                // _infoConfig.
                _fileSetting = string.Format(@"{0}\{1}\{2}", _infoConfig.Data.VoicePath, PATH_SETTING, FILE_SETTING);
                _infoSetting = new Info.InfoSetting(_fileSetting);
                if (_infoSetting.Result == false)
                {
                    VRRS100.Logic.Sys.Log.WriteLog("登録値ファイルの読み込みに失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                    ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                    return;
                }
            }
            catch (Exception ex)
            {
                VRRS100.Logic.Sys.Log.WriteLog(string.Format("登録値ファイルの読み込みに失敗しました。{0}", ex.Message), VRRS100.Logic.Sys.Log.TypeNLog.Error);
                ApplicationSuspended(ALARM_CODE_STOP_MODULE);
                return;
            }

            // システム画面
            setFormControl();

            // ダウンロード情報ファイル
            try
            {
                // The object is created before any file access, so the catch below can still fill
                // in its fields when reading or writing throws.
                _infoDownload = new Info.InfoDownload();
                _fileDownloadInfo = string.Format(@"{0}\{1}\{2}", _infoConfig.Data.VoicePath, PATH_DOWNLOAD, FILE_DOWNLOAD_JSON);
                if (File.Exists(_fileDownloadInfo) == false)
                {
                    // ファイルが存在しない場合は、現在の情報を書き込む
                    _infoDownload.Data.DownloadCompleteDate = "";
                    // A newly created file records the current cooperation Usage, an empty
                    // completion date and no device type. An existing file is read as it is.
                    _infoDownload.Data.CooperationUsage = _infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage;
                    _infoDownload.Data.MainDeviceType = MAIN_DEVICE_TYPE_NONE;
                    if (_infoDownload.SetJsonDownload(_fileDownloadInfo, _infoDownload.Data) == false)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("ダウンロード情報ファイルの作成に失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                    }
                }
                else
                {
                    // 情報の取得
                    if (_infoDownload.GetJsonDownload(_fileDownloadInfo) == false)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("ダウンロード情報ファイルの読み込みに失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the defaults are only set in memory; nothing is written to
                // disk here.
                _infoDownload.Data.DownloadCompleteDate = "";
                _infoDownload.Data.CooperationUsage = _infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage;
                _infoDownload.Data.MainDeviceType = MAIN_DEVICE_TYPE_NONE;
                VRRS100.Logic.Sys.Log.WriteLog(string.Format("ダウンロード情報ファイルの作成または読み込みに失敗しました。{0}", ex.Message), VRRS100.Logic.Sys.Log.TypeNLog.Warn);
            }

            // 連携ONの場合のみ動作
            if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != CALTEVEX_COOPERATION_NONE)
            {
                // ダウンロード処理開始
                if (StartDownload(false) == false)
                {
                    // A worker that fails to start raises STOP_TASK. The form then stays alive
                    // with only the run-counter and exit timers running; settings changes are not
                    // watched.
                    ApplicationSuspended(ALARM_CODE_STOP_TASK);
                    return;
                }

                // スリープを抑制
                timerSuppressSleep.Start();
            }
            else
            {
                // ダウンロード情報ファイルへの書き込み
                _infoDownload.Data.DownloadCompleteDate = "";
                // While cooperation is off, the file is always rewritten with Usage 0 and an empty
                // completion date, even if it was just read successfully.
                _infoDownload.Data.CooperationUsage = CALTEVEX_COOPERATION_NONE;
                _infoDownload.Data.MainDeviceType = MAIN_DEVICE_TYPE_NONE;
                if (_infoDownload.SetJsonDownload(_fileDownloadInfo, _infoDownload.Data) == false)
                {
                    VRRS100.Logic.Sys.Log.WriteLog("ダウンロード情報ファイルの更新に失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                }
            }

            // These three timers are started only when every startup step succeeded. Failure paths
            // instead start the run-counter and exit timers through ApplicationSuspended.
            timerRunCounter.Start();
            timerChangeSetting.Start();
            timerAppExit.Start();
        }

        /// ★ フォームクロージングイベント
        private void VR_RS100_Download_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The worker is disposed before the shared memory so it can still use the memory
            // during its own teardown. In the early-close path from Load both fields are already
            // null.
            if (_Download != null)
            {
                _Download.Dispose();
                _Download = null;
            }

            if (_memoryMap != null)
            {
                _memoryMap.Dispose();
                _memoryMap = null;
            }

            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// ダウンロード開始
        /// </summary>
        /// <param name="clearDownloadInfo">ダウンロード情報を初期化して 新規ダウンロードを行うかどうか</param>
        /// <returns></returns>
        private bool StartDownload(bool clearDownloadInfo)
        {
            // ダウンロードのインスタンスの作成
            _Download = new Logic.Download();
            if (_Download == null)
            {
                VRRS100.Logic.Sys.Log.WriteLog("ダウンロードオブジェクトの作成に失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                return false;
            }

            // スタート処理
            if (_Download.StartDownload(_infoSetting, _infoConfig, _infoDownload, clearDownloadInfo) == false)
            {
                // _Download stays assigned even when its start fails, so the exit timer and the
                // next settings change still dispose it.
                VRRS100.Logic.Sys.Log.WriteLog("ダウンロード処理を開始できませんでした。", VRRS100.Logic.Sys.Log.TypeNLog.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// アプリケーション昏睡処理
        /// </summary>
        /// <param name="code">機器警報通知コード</param>
        private void ApplicationSuspended(uint code)
        {
            // The process does not exit here. It keeps ticking the run counter and polling for a
            // shutdown request, and reports the code through the shared memory.
            if (_memoryMap == null) { return; }

            // 走行カウンタのカウントアップ発生を契機に再起動
            if (!timerRunCounter.Enabled)
            {
                // Starting is guarded by Enabled so that a failure after the timers are already
                // running does not restart their intervals.
                timerRunCounter.Start();
            }

            // モジュール終了を検知し次第 終了
            if (!timerAppExit.Enabled)
            {
                timerAppExit.Start();
            }

            // 連携先への情報通知判定
            _func.AlarmNotifications(_memoryMap, code);
        }

        /// <summary>
        /// 走行カウンタ タイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerRunCounter_Tick(object sender, EventArgs e)
        {
            // Called once per second while the timer runs; the counter value itself is managed
            // inside MemoryMap.
            if (_memoryMap == null) { return; }
            _memoryMap.IncrementRunCounter();
        }

        /// <summary>
        /// アプリケーション終了タイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerAppExit_Tick(object sender, EventArgs e)
        {
            // Checks once a second for a shutdown request from shared memory or a restart request
            // from the worker. If both are set, shutdown wins and the process closes rather than
            // restarting.
            bool shutdownRq = false;
            bool appRestart = false;

            try
            {
                // Returning here skips the Start at the end, but the timer was never stopped, so
                // it keeps ticking.
                if (_memoryMap == null) { return; }
                timerAppExit.Stop();

                // モジュール終了確認
                shutdownRq = _memoryMap.CheckShutdownRQ();
                // A worker's restart request is honoured only while a worker exists. With
                // _Download null, only a shutdown request can end the process.
                if (_Download != null && _Download.AppRestart)
                {
                    appRestart = true;
                }

                // モジュール終了
                if (shutdownRq || appRestart)
                {
                    // タイマー停止
                    timerChangeSetting.Stop();
                    // The other timers are stopped first so that no tick touches the worker or the
                    // shared memory while they are being disposed. The worker is disposed before
                    // the shared memory.
                    timerSuppressSleep.Stop();

                    // Downloadオブジェクト破棄
                    if (_Download != null)
                    {
                        _Download.Dispose();
                        _Download = null;
                    }

                    // 走行カウンタタイマー停止
                    timerRunCounter.Stop();

                    // 後処理
                    if (_memoryMap != null)
                    {
                        // Because _memoryMap becomes null here, the run-counter and exit ticks
                        // become no-ops even if a tick is still queued.
                        _memoryMap.Dispose();
                        _memoryMap = null;
                    }

                    // モジュール終了
                    if (shutdownRq)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("モジュール終了", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                        Close();
                    }
                    else
                    {
                        // Application.Restart launches a fresh process, which repeats the whole
                        // Load sequence with newly read files.
                        System.Windows.Forms.Application.Restart();
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                VRRS100.Logic.Sys.Log.WriteLog("timerAppExit_Tick: " + ex.Message, VRRS100.Logic.Sys.Log.TypeNLog.Warn);
            }

            // Reached when no exit was requested or when an exception was logged; the timer
            // resumes polling.
            timerAppExit.Start();
        }

        /// <summary>
        /// 登録値 変更チェックタイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerChangeSetting_Tick(object sender, EventArgs e)
        {
            // chg means a watched setting changed, so the worker must be restarted. chgDl
            // additionally asks the new worker to clear its download info and start a fresh
            // download.
            bool chg = false;
            bool chgDl = false;
            // The timer stays stopped while this handler runs, so a slow reload or worker restart
            // cannot overlap the next tick.
            timerChangeSetting.Stop();

            // 登録値ファイル変更確認
            if (_memoryMap.CheckUpdateSettingCounter())
            {
                VRRS100.Logic.Sys.Log.WriteLog("登録値取得: 音声取得", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                // A failed read leaves the current settings and worker untouched.
                Info.InfoSetting info = new Info.InfoSetting(_fileSetting);
                if (info.Result)
                {
                    // 連携変更
                    if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != info.Data.SystemSettings.Network.NTTcooperation.Usage)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("登録値変更: 連携", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                        // The checks form an else-if chain, so only the first matching difference
                        // is logged. A change of Usage, start date or extension number always
                        // forces a fresh download.
                        chg = true;
                        chgDl = true;
                    }
                    // 取得対象開始日変更
                    else if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.StartDate != info.Data.SystemSettings.Network.NTTcooperation.StartDate)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("登録値変更: 取得対象開始日", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                        chg = true;
                        chgDl = true;
                    }
                    // 内線番号変更
                    else if (_infoSetting.Data.SystemSettings.Network.ExtensionNumber != info.Data.SystemSettings.Network.ExtensionNumber)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("登録値変更: 内線番号", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                        chg = true;
                        chgDl = true;
                    }
                    // ビジネスホン連携時のパラメータ変更チェック
                    else if ((_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == info.Data.SystemSettings.Network.NTTcooperation.Usage) &&
                        (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == CALTEVEX_COOPERATION_BUSINESS_PHONE))
                    {
                        // When Usage is unchanged and is business phone, the chain stops at this
                        // branch even if nothing differs, so the cloud branch below is only
                        // evaluated for other nonzero Usage values.
                        if ((_infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress != info.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Port != info.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Port) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.UserName != info.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.UserName) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Password != info.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Password))
                        {
                            VRRS100.Logic.Sys.Log.WriteLog("登録値変更: ビジネスホン", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                            chg = true;
                            // Only a change of IP address clears the download info. Changes of
                            // port, user name or password restart the worker and keep its
                            // progress.
                            if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress != info.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress)
                            {
                                chgDl = true;
                            }
                        }
                    }
                    // クラウド連携時のパラメータ変更チェック
                    else if ((_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == info.Data.SystemSettings.Network.NTTcooperation.Usage) &&
                        (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != CALTEVEX_COOPERATION_NONE))
                    {
                        // Cloud Usage values map to EndPoint indices: Usage 2 gives index 0 and
                        // Usage 3 gives index 1. The same index is used on both the old and new
                        // settings because Usage is equal here.
                        int index = (int)_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage - 2;
                        if ((_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Name != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Name) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].AuthenticationApi != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].AuthenticationApi) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].FileforceApi != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].FileforceApi) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].ClientId != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].ClientId) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].OemId != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].OemId) ||
                            (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Path != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Path))
                        {
                            VRRS100.Logic.Sys.Log.WriteLog("登録値変更: クラウド", VRRS100.Logic.Sys.Log.TypeNLog.Info);
                            chg = true;
                            // Among the cloud fields, only a changed Path clears the download
                            // info; the other fields just restart the worker.
                            if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Path != info.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Path)
                            {
                                chgDl = true;
                            }
                        }
                    }

                    // 変更あり
                    if (chg)
                    {
                        VRRS100.Logic.Sys.Log.WriteLog("登録値更新: 音声取得", VRRS100.Logic.Sys.Log.TypeNLog.Info);

                        // This tests the old Usage, before _infoSetting is replaced, so a running
                        // worker is stopped whenever cooperation was previously on.
                        if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != CALTEVEX_COOPERATION_NONE)
                        {
                            // スリープを抑制停止
                            timerSuppressSleep.Stop();

                            // ダウンロード停止処理
                            if (_Download != null)
                            {
                                // リフレッシュトークンの失効フラグをON
                                _Download._revokeRefreshToken = true;

                                // The revoke flag is set before Dispose so the worker's teardown
                                // can act on it.
                                _Download.Dispose();
                                _Download = null;
                            }
                        }

                        // 登録値バッファ更新
                        _infoSetting = info;

                        // システム画面
                        setFormControl();

                        // モジュール終了確認
                        if (_memoryMap.CheckShutdownRQ())
                        {
                            // On a pending shutdown no new worker is started, and this timer is
                            // not restarted; the exit timer completes the shutdown.
                            return;
                        }

                        // This now tests the new Usage. chgDl decides whether the new worker
                        // starts with cleared download info.
                        if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != CALTEVEX_COOPERATION_NONE)
                        {
                            // ダウンロード処理開始
                            if (StartDownload(chgDl) == false)
                            {
                                // As at startup, a failed start leaves this timer stopped and
                                // moves the process into the suspended state.
                                ApplicationSuspended(ALARM_CODE_STOP_TASK);
                                return;
                            }

                            // スリープを抑制
                            timerSuppressSleep.Start();
                        }
                        else
                        {
                            // ダウンロード情報ファイルへの書き込み
                            _infoDownload.Data.DownloadCompleteDate = "";
                            // Turning cooperation off resets the download info file the same way
                            // as a startup with cooperation off.
                            _infoDownload.Data.CooperationUsage = CALTEVEX_COOPERATION_NONE;
                            _infoDownload.Data.MainDeviceType = MAIN_DEVICE_TYPE_NONE;
                            if (_infoDownload.SetJsonDownload(_fileDownloadInfo, _infoDownload.Data) == false)
                            {
                                VRRS100.Logic.Sys.Log.WriteLog("ダウンロード情報ファイルの更新に失敗しました。", VRRS100.Logic.Sys.Log.TypeNLog.Warn);
                            }
                        }
                    }
                }
            }

            // Reached when nothing changed, the read failed, or the worker restarted successfully.
            timerChangeSetting.Start();
        }

        /// <summary>
        /// システム画面
        /// </summary>
        private void setFormControl()
        {
            // Fills the read-only display from _infoSetting. Controls are shown only for fields
            // that apply to the current Usage, and hidden ones are cleared. Any exception, such as
            // a short start date, is swallowed, leaving the remaining controls as they were.
            try
            {
                // 内線番号
                textBoxExtensionNumber.Text = _infoSetting.Data.SystemSettings.Network.ExtensionNumber;

                // 内線名
                textBoxExtensionName.Text = _infoSetting.Data.SystemSettings.Network.ExtensionName;

                // Usage 0 hides every cooperation field and shows a fixed "no cooperation" text.
                if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == CALTEVEX_COOPERATION_NONE)
                {
                    textBoxCooperation.Text = "連携しない";

                    labelStartDate.Visible = false;
                    textBoxStartDate.Visible = false;
                    textBoxStartDate.Text = "";

                    labelIpAddress.Visible = false;
                    textBoxIpAddress.Visible = false;
                    textBoxIpAddress.Text = "";

                    labelPort.Visible = false;
                    textBoxPort.Visible = false;
                    textBoxPort.Text = "";

                    labelUserName.Visible = false;
                    textBoxUserName.Visible = false;
                    textBoxUserName.Text = "";

                    labelPath.Visible = false;
                    textBoxPath.Visible = false;
                    textBoxPath.Text = "";
                }
                else
                {
                    // 取得対象開始日
                    string temp = string.Format("{0}", _infoSetting.Data.SystemSettings.Network.NTTcooperation.StartDate);
                    // StartDate is treated as an eight-character yyyymmdd value, so 12345678
                    // displays as 1234/56/78. A shorter value makes Substring throw into the
                    // catch.
                    textBoxStartDate.Text = string.Format("{0}/{1}/{2}", temp.Substring(0, 4), temp.Substring(4, 2), temp.Substring(6, 2));
                    textBoxStartDate.Visible = true;
                    labelStartDate.Visible = true;

                    // Business phone shows IP address, port and user name; the password is never
                    // displayed.
                    if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == CALTEVEX_COOPERATION_BUSINESS_PHONE)
                    {
                        // 連携
                        textBoxCooperation.Text = "ビジネスホン";

                        // IPアドレス
                        textBoxIpAddress.Text = _infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress;
                        textBoxIpAddress.Visible = true;
                        labelIpAddress.Visible = true;

                        // ポート番号
                        textBoxPort.Text = string.Format("{0}", _infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Port);
                        textBoxPort.Visible = true;
                        labelPort.Visible = true;

                        // ユーザー名
                        textBoxUserName.Text = _infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.UserName;
                        textBoxUserName.Visible = true;
                        labelUserName.Visible = true;

                        // フォルダ
                        labelPath.Visible = false;
                        // The folder controls share the IP address row's position in the designer,
                        // so only one of the two pairs is ever visible.
                        textBoxPath.Visible = false;
                        textBoxPath.Text = "";
                    }
                    else
                    {
                        // 連携
                        int index = (int)_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage - 2;
                        // Any nonzero Usage other than business phone is treated as cloud here,
                        // and its display name comes from the matching EndPoint entry.
                        textBoxCooperation.Text = _infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Name;

                        // フォルダ
                        textBoxPath.Text = _infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[index].Path;
                        textBoxPath.Visible = true;
                        labelPath.Visible = true;

                        // IPアドレス
                        labelIpAddress.Visible = false;
                        textBoxIpAddress.Visible = false;
                        textBoxIpAddress.Text = "";

                        // ポート番号
                        labelPort.Visible = false;
                        textBoxPort.Visible = false;
                        textBoxPort.Text = "";

                        // ユーザー名
                        labelUserName.Visible = false;
                        textBoxUserName.Visible = false;
                        textBoxUserName.Text = "";
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// スリープ抑止 タイマー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerSuppressSleep_Tick(object sender, EventArgs e)
        {
            // Keep-awake actions run only while cooperation is on and the worker reports an active
            // download.
            if (_infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == CALTEVEX_COOPERATION_NONE) { return; }

            // 音声取得処理中場合のみ
            if (_Download.Downloading)
            {
                // スリープが発生しないよう1秒毎にスレッドの状態を更新
                VRRS100.NativeMethods.SetThreadExecutionState(VRRS100.NativeMethods.ExecutionState.DisplayRequired);

                /////////////////////////////////////////
                // [SendInput] スクリーンセーバー対応変更　2021.11.11 Start
                /////////////////////////////////////////
                VRRS100.NativeMethods.Input[] input = new VRRS100.NativeMethods.Input[1];
                // A relative mouse move of zero distance resets the idle timer without moving the
                // pointer; the return value of SendInput is not checked.
                input[0].mi.dx = 0;
                input[0].mi.dy = 0;

                /////////////////////////////////
                // [MOUSEEVENTF_MOVE]
                // 00000001h  マウス移動を伝える。
                // 参照: https://docs.microsoft.com/ja-jp/windows/win32/api/winuser/ns-winuser-mouseinput
                ////////////////////////////////
                input[0].mi.dwFlags = 0x00000001;

                // 戻り値: 送出された要素の数。この関数が UIPI によってブロックされた場合は 0。
                VRRS100.NativeMethods.SendInput(1, input, Marshal.SizeOf(input[0]));
                /////////////////////////////////////////
                // [SendInput] スクリーンセーバー対応変更　2021.11.11 End
                /////////////////////////////////////////
            }
        }

        /// <summary>
        /// ウインドウプロシージャ
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // 最新スタンバイ時の電源状態の変化を監視する
            if (isModernStandby() && m.Msg == VRRS100.NativeMethods.WM_POWERBROADCAST)
            {
                // isModernStandby is evaluated for every message, before the message type is
                // tested. Every display-state case breaks without action, and the message always
                // reaches base.WndProc.
                switch (m.WParam.ToInt32())
                {
                    case VRRS100.NativeMethods.PBT_POWERSETTINGCHANGE:
                        VRRS100.NativeMethods.POWERBROADCAST_SETTING data = (VRRS100.NativeMethods.POWERBROADCAST_SETTING)Marshal.PtrToStructure(m.LParam, typeof(VRRS100.NativeMethods.POWERBROADCAST_SETTING));

                        // ディスプレイの状態が変化したとき
                        if (data.PowerSetting == VRRS100.NativeMethods.GUID_CONSOLE_DISPLAY_STATE)
                        {
                            switch (data.Data)
                            {
                                // ディスプレイ オフ
                                case 0: break;

                                // ディスプレイ オン
                                case 1: break;

                                // ディスプレイ 減光
                                case 2: break;
                            }
                        }
                        break;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// 最新スタンバイ判定
        /// </summary>
        /// <returns></returns>
        private static bool isModernStandby()
        {
            // A nonzero status from CallNtPowerInformation is treated as "not modern standby";
            // otherwise the AoAc capability flag decides.
            VRRS100.NativeMethods.SYSTEM_POWER_CAPABILITIES capabilities;
            if (VRRS100.NativeMethods.CallNtPowerInformation(VRRS100.NativeMethods.POWER_INFORMATION_LEVEL.SystemPowerCapabilities, IntPtr.Zero, 0, out capabilities, Marshal.SizeOf(typeof(VRRS100.NativeMethods.SYSTEM_POWER_CAPABILITIES))) != 0)
            {
                return false;
            }
            if (!capabilities.AoAc) { return false; }
            return true;
        }

        /// <summary>
        /// スリープ機能遷移抑止
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Each power mode is recognised but none triggers any action.
            switch (e.Mode)
            {
                // スリープから復帰した
                case Microsoft.Win32.PowerModes.Resume:
                    break;

                // 電源 or AC 電力 or AC 接続状態が変化した
                case Microsoft.Win32.PowerModes.StatusChange:
                    break;

                // スリープ「開始」する
                case Microsoft.Win32.PowerModes.Suspend:
                    break;
            }
        }
    }
}
