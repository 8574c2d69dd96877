/*
 * Runs as a Windows service whose work is driven by two one-shot timers that re-arm themselves,
 * not by a blocking loop. OnStart only reports status, sets up logging and arms the main timer
 * (first tick after 5 s) and the sub timer (first tick after 10 s). OnTimedEvent then walks a
 * state machine held in the static MainStatus. Initialize loads config, prepares and checks the
 * databases, loads settings and starts the task manager, API server and service manager.
 * CheckInitialize waits until all of them report started, then starts the file server and language
 * models. Start and CreateModel run health checks and periodic cleanup. Public static request
 * methods let other code switch the state machine into data wipe, model creation or exit, while
 * the sub timer on its own checks the auto-save destination and moves finished transcripts there.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using VRRS100.Info;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Server;
using VRRS100.Logic.Database;
using VRRS100.Logic.Network;
using VRRS100.Logic.Transcribe;

namespace VRRS100
{
    /// <summary>
    /// Hosts the service; the Windows service controller calls OnStart, OnStop, OnShutdown and
    /// OnSessionChange, and all later work runs on the two timer threads.
    /// </summary>
    public partial class VR_RS100 : ServiceBase
    {
        /// <summary>
        /// Main state-machine timer; AutoReset is false and OnTimedEvent re-enables it as its last
        /// step, so one tick must finish before the next is scheduled and the interval can be
        /// changed between ticks.
        /// </summary>
        private System.Timers.Timer? _timer;
        /// <summary>
        /// Timer for the automatic text saving checks; it is also one-shot and re-armed at the end
        /// of OnTimedEventSub, so a slow copy pushes back the next check instead of running
        /// alongside it.
        /// </summary>
        private System.Timers.Timer? _timerSub;
        private Function _func;
        private TaskManagement? _task;
        private RESTfulAPIServer? _apiServer;
        private ServiceManagement? _service;
        private Notification _notificationData;
        private Share _shareDrive;
        /// <summary>
        /// Count of main ticks, advanced through _func.IncrementCounter at the start of every tick;
        /// the Start and CreateModel states use it with modulo to run work only every 10th, 50th or
        /// 60th tick.
        /// </summary>
        private ulong _counter;
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// Interval in milliseconds used while in Start or CreateModel, and also passed to the
        /// health checks and the file server as the time elapsed per tick.
        /// </summary>
        private const int MAIN_TIMER_INTERVAL = 500;                                // メインタイマインターバル
        /// <summary>
        /// Interval in milliseconds used in every state other than Start and CreateModel;
        /// WriteWavData and DataInit also reuse it as a sleep length, and DataInit as a file count
        /// between pauses.
        /// </summary>
        private const int MAIN_TIMER_INTERVAL_MAINTENANCE = 100;                    // メインタイマインターバルメンテナンス
        /// <summary>
        /// Delay before the first main tick after OnStart.
        /// </summary>
        private const int MAIN_TIMER_INTERVAL_START = 5000;                         // メインタイマインターバルスタート
        private const int SUB_TIMER_INTERVAL = 10000;                               // サブタイマインターバル
        /// <summary>
        /// Wait hint in milliseconds sent to the service controller while starting or stopping.
        /// </summary>
        private const int MAIN_SERVICE_PENDING_TIME = 125000;                       // メインサービス保留時間
        /// <summary>
        /// Minimum free space, 10485760 bytes (10 MiB), that an auto-save destination must have to
        /// stay in use.
        /// </summary>
        private const long AUTO_SAVE_TEXT_LIMIT_CAPACITY = 10485760;                // 自動テキスト保存容量制限
        private const long AUTO_SAVE_TEXT_WAV_LIMIT_CAPACITY = 1073741824;
        /// <summary>
        /// Temp auto-save files whose last write is more than this many days old are deleted by
        /// TextSavingDir.
        /// </summary>
        private const int AUTO_SAVE_TEXT_TEMP_KEEP_DAY = 20;                        // 自動テキスト保存一時ファイル保存

        private const string SETTINGS_JSON_FILE_INIT = "settings_init.json";        // 登録値JSONファイル(初期値)
        private const string SETTINGS_JSON_FILE_OUTPUT = "settings_output.json";    // 登録値JSONファイル(出力)
        private const string SETTINGS_JSON_FILE_INPUT = "settings_input.json";      // 登録値JSONファイル(入力)

        /// <summary>
        /// Event IDs written together with the matching message below by WriteEventLog.
        /// </summary>
        private const int EVEMT_LOG_CODE_INIT_ERROR_CONFIG = 1001;                  // 初期エラーコード config
        private const int EVEMT_LOG_CODE_INIT_ERROR_DB_SETTING_COPY = 1002;         // 初期エラーコード config db copy
        private const int EVEMT_LOG_CODE_INIT_ERROR_DB_INDEX_COPY = 1003;           // 初期エラーコード index db copy
        private const int EVEMT_LOG_CODE_INIT_ERROR_GET_SETTING = 1005;             // 初期エラーコード setting
        private const int EVEMT_LOG_CODE_INIT_ERROR_MAP_CREATE = 1006;              // 初期エラーコード map create
        private const int EVEMT_LOG_CODE_INIT_ERROR_MAP_WRITE = 1007;               // 初期エラーコード map write
        private const int EVEMT_LOG_CODE_INIT_ERROR_TASK_START = 1009;              // 初期エラーコード task start
        private const int EVEMT_LOG_CODE_INIT_ERROR_API_SERVER_START = 1010;        // 初期エラーコード api server
        private const int EVEMT_LOG_CODE_INIT_ERROR_DB_VERSION_UP = 1012;           // 初期エラーコード database version up
        private const int EVEMT_LOG_CODE_INIT_ERROR_EXCEPTION = 1099;               // 初期エラーコード 例外

        private const string EVEMT_LOG_INIT_ERROR_CONFIG = "RS-100を起動することができません。configファイル情報の取得に失敗しました。";           // 初期ログ情報 config設定エラー
        private const string EVEMT_LOG_INIT_ERROR_DB_SETTING_COPY = "RS-100を起動することができません。設定データベースファイルをコピーできません。";      // 初期ログ情報 設定DBファイルをコピーできません
        private const string EVEMT_LOG_INIT_ERROR_DB_INDEX_COPY = "RS-100を起動することができません。インデックスデータベースファイルをコピーできません。"; // 初期ログ情報 インデックスDBファイルをコピーできません
        private const string EVEMT_LOG_INIT_ERROR_GET_SETTING = "RS-100を起動することができません。登録値の取得に失敗しました。";                    // 初期ログ情報 設定取得エラー
        private const string EVEMT_LOG_INIT_ERROR_MAP_CREATE = "RS-100を起動することができません。メモリマップを作成できません。";                      // 初期ログ情報 メモリマップの作成ができません
        private const string EVEMT_LOG_INIT_ERROR_MAP_WRITE = "メモリマップを更新できません。";                                                         // 初期ログ情報 メモリマップに書き込めません
        private const string EVEMT_LOG_INIT_ERROR_TASK_START = "RS-100を起動することができません。タスクを開始することができません。";                   // 初期ログ情報 タスク開始エラー
        private const string EVEMT_LOG_INIT_ERROR_API_SERVER_START = "RS-100を起動することができません。APIサーバが起動できません。";                  // 初期ログ情報 APIサーバ起動失敗
        private const string EVEMT_LOG_INIT_ERROR_DB_VERSION_UP = "データベースをバージョンアップすることができません。";                            // 初期ログ情報 バージョンアップ失敗
        /// <summary>
        /// The {0} placeholder is filled with the exception message when OnStart fails.
        /// </summary>
        private const string EVEMT_LOG_INIT_ERROR_EXCEPTION = "RS-100を起動することができません。不明なエラーです。{0}";                               // 初期ログ情報 予期しないエラー

        /// <summary>
        /// Stays null until InitProcess runs; the Initialize state runs InitProcess only while this
        /// is null, so returning to Initialize after a data wipe restarts the components without
        /// reading config or settings again.
        /// </summary>
        public static InfoConfig? ConfigData = null;                                // コンフィグデータ
        /// <summary>
        /// Filled by GetAllSettings during InitProcess; the auto-save methods read it with the
        /// null-forgiving operator, so they need InitProcess to have run first.
        /// </summary>
        public static InfoSetting? SettingData = null;                              // 登録値データ
        public static InfoVersion? VersionData = null;                              // バージョン情報データ
        /// <summary>
        /// Holds the memory map that InitProcess creates and writes the voice path into.
        /// </summary>
        public static VoiceConverter? VoiceConverterObj = null;                     // VoiceConverterオブジェクト

        /// <summary>
        /// Language model manager shared by the main tick and the static CreateModelRequest, which
        /// is why it is static.
        /// </summary>
        public static RubyDictationModel _rdModel = new RubyDictationModel();       // Rubyモデルデータ
        /// <summary>
        /// True only while the local auto-save destination passed its last check in
        /// CheckLocalDrive; TextSavingDir copies to the local path only while this is set.
        /// </summary>
        public static bool _localDriveState = false;                                // ローカルドライブステータス
        /// <summary>
        /// True only while the network share is connected and passed its last free-space check in
        /// CheckShareDrive; it gates copying to the network path.
        /// </summary>
        public static bool _shareDriveConnected = false;                            // ネットワークドライブステータス
        /// <summary>
        /// Set to true by OnStop and OnShutdown.
        /// </summary>
        public static bool _shutdown = false;                                       // OSシャットダウンステータス

        /// <summary>
        /// Created in the constructor; the null! initializer only satisfies nullable analysis until
        /// then.
        /// </summary>
        public static FileServer _fileServer = null!;                               // ファイルサーバ

        /// <summary>
        /// States of the main tick. Values 1 and 2 are startup, 10 and 11 are normal running, 20 is
        /// the data wipe and 30 ends the process.
        /// </summary>
        public enum TypeMainStatus : long
        {
            Stop = 0,
            Initialize = 1,
            CheckInitialize = 2,
            Start = 10,
            CreateModel = 11,
            DataInit = 20,
            DatabaseNone = 30,
        }

        /// <summary>
        /// The setter is private, so code outside this class changes the state only through
        /// DataInitRequest, CreateModelRequest and DatabaseNoneRequest.
        /// </summary>
        public static TypeMainStatus MainStatus
        {
            get; private set;
        } = TypeMainStatus.Stop;

        /// <summary>
        /// InitializeComponent runs first so the service name and the shutdown and session
        /// capabilities are set before the service controller uses this object; no timer exists
        /// until OnStart.
        /// </summary>
        public VR_RS100()
        {
            InitializeComponent();

            _fileServer = new FileServer();

            _timer = null;
            _timerSub = null;
            _func = new Function();
            _task = null;
            _apiServer = null;
            _service = null;
            _notificationData = new Notification();
            _shareDrive = new Share();
            _counter = 0;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Asks the service controller for extra start time, and the native status call
                // below sends the same wait hint.
                RequestAdditionalTime(MAIN_SERVICE_PENDING_TIME);

                NativeMethods.ServiceStatus serviceStatus;
                serviceStatus = new NativeMethods.ServiceStatus();
                serviceStatus.dwCurrentState = NativeMethods.ServiceState.SERVICE_START_PENDING;
                serviceStatus.dwWaitHint = MAIN_SERVICE_PENDING_TIME;
                NativeMethods.SetServiceStatus(ServiceHandle, ref serviceStatus);

                // The logger must be ready before the timers fire, because every later step logs
                // through Log.WriteLog.
                Log.InitLogger();

                MainStatus = TypeMainStatus.Initialize;
                // The first tick comes 5 s after start with MainStatus already at Initialize, so
                // all heavy setup runs on the timer thread and not inside OnStart.
                _timer = new System.Timers.Timer();
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent!);
                _timer.Interval = MAIN_TIMER_INTERVAL_START;
                _timer.AutoReset = false;
                _timer.Enabled = true;

                _timerSub = new System.Timers.Timer();
                _timerSub.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEventSub!);
                _timerSub.Interval = SUB_TIMER_INTERVAL;
                _timerSub.AutoReset = false;
                _timerSub.Enabled = true;

                // Running is reported as soon as the timers are armed; at this point startup has
                // not yet succeeded, and a later failure ends the process from the timer thread.
                serviceStatus.dwCurrentState = NativeMethods.ServiceState.SERVICE_RUNNING;
                NativeMethods.SetServiceStatus(ServiceHandle, ref serviceStatus);
            }
            catch (Exception e)
            {
                WriteEventLog(string.Format(EVEMT_LOG_INIT_ERROR_EXCEPTION, e.Message), EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_EXCEPTION);
                // Any exception while arming the timers ends the process with exit code -1 after
                // logging.
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Stops the components in a fixed order (service manager, both API listeners, worker
        /// tasks, file server), then disconnects the share, writes the stop notification and
        /// reports Stopped.
        /// </summary>
        protected override void OnStop()
        {
            NativeMethods.ServiceStatus serviceStatus;
            serviceStatus = new NativeMethods.ServiceStatus();
            serviceStatus.dwCurrentState = NativeMethods.ServiceState.SERVICE_STOP_PENDING;
            serviceStatus.dwWaitHint = MAIN_SERVICE_PENDING_TIME;
            NativeMethods.SetServiceStatus(ServiceHandle, ref serviceStatus);

            _shutdown = true;
            // If OnStart never created both timers, no component can exist yet, so the method
            // returns here.
            if (_timer == null || _timerSub == null)
            {
                return;
            }
            // Both timers are disabled first so that no new tick starts or re-arms components
            // while they are being stopped.
            _timer.Enabled = false;
            _timerSub.Enabled = false;
            if (_service != null)
            {
                _service!.ServiceStopRequest();
            }
            if (_apiServer != null)
            {
                _apiServer!.StopServer();
                _apiServer!.StopServerCti();
            }
            if (_task != null)
            {
                _task!.StopTask();
            }
            if (_fileServer != null)
            {
                _fileServer!.FinishDLProcess();
                _fileServer!.Dispose();
            }
            _shareDrive.DisConnect();
            // The stop notification is written after every component has been asked to stop.
            _notificationData.WriteNotification(Notification.TypeNotificationCode.MainServiceStop);

            Log.WriteLog(@"RS-100 終了。", Log.TypeNLog.Info);

            serviceStatus.dwCurrentState = NativeMethods.ServiceState.SERVICE_STOPPED;
            NativeMethods.SetServiceStatus(ServiceHandle, ref serviceStatus);
        }

        /// <summary>
        /// Runs the normal stop sequence when Windows shuts down, then ends the process with exit
        /// code 0.
        /// </summary>
        protected override void OnShutdown()
        {
            _shutdown = true;
            Log.WriteLog(@"Windowsシャットダウン。", Log.TypeNLog.Info);
            this.OnStop();
            Environment.Exit(0);
        }

        /// <summary>
        /// Session change events only get logged with their reason; every case in the switch leaves
        /// state unchanged, and a failure is logged as a warning.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                SessionChangeReason reason = changeDescription.Reason;
                Log.WriteLog(@"セッション通知取得。" + reason.ToString(), Log.TypeNLog.Info);
                switch (reason)
                {
                    case SessionChangeReason.ConsoleConnect:
                        break;
                    case SessionChangeReason.ConsoleDisconnect:
                        break;
                    case SessionChangeReason.RemoteConnect:
                        break;
                    case SessionChangeReason.RemoteDisconnect:
                        break;
                    case SessionChangeReason.SessionLogon:
                        break;
                    case SessionChangeReason.SessionLogoff:
                        break;
                    case SessionChangeReason.SessionLock:
                        break;
                    case SessionChangeReason.SessionUnlock:
                        break;
                    case SessionChangeReason.SessionRemoteControl:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"セッション通知取得失敗。{0}", e.Message), Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// Runs once on the first Initialize tick. Each fatal step writes its event log entry and
        /// returns false, and the caller then ends the process. Steps after the memory map only
        /// notify or log on failure, and the outcome of InitLanguageModel does not stop startup.
        /// </summary>
        private bool InitProcess(string dbPassword)
        {
            // ConfigData
            ConfigData = new InfoConfig();
            // ConfigResult tells whether InfoConfig could read its config file; without it none of
            // the paths below can be built.
            if (!ConfigData.ConfigResult)
            {
                Log.WriteLog(@"configファイル情報取得失敗。", Log.TypeNLog.Error);
                WriteEventLog(EVEMT_LOG_INIT_ERROR_CONFIG, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_CONFIG);
                return false;
            }

            string file;

            // DB Copy Setting
            file = string.Format(@"{0}\{1}\{2}", ConfigData.Data.VoicePath, @"Setting", @"setting_caltevex.db");
            // Each database lives under {VoicePath}\Setting or {VoicePath}\VoiceToc, and a master
            // copy from the startup folder is made only when the file is missing, so an existing
            // database is never overwritten here.
            if (!_func.FileExists(file))
            {
                if (!MasterDatabaseCopy(file, @"setting_caltevex.db"))
                {
                    WriteEventLog(EVEMT_LOG_INIT_ERROR_DB_SETTING_COPY, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_DB_SETTING_COPY);
                    return false;
                }
            }

            // DB Copy Voice Index
            file = string.Format(@"{0}\{1}\{2}", ConfigData.Data.VoicePath, @"VoiceToc", @"index_caltevex.db");
            if (!_func.FileExists(file))
            {
                if (!MasterDatabaseCopy(file, @"index_caltevex.db"))
                {
                    WriteEventLog(EVEMT_LOG_INIT_ERROR_DB_INDEX_COPY, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_DB_INDEX_COPY);
                    return false;
                }
            }

            // DB VersionUp
            if (!DatabaseVersionUp(@"setting_caltevex.db", dbPassword))
            {
                WriteEventLog(EVEMT_LOG_INIT_ERROR_DB_VERSION_UP, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_DB_VERSION_UP);
                return false;
            }
            if (!DatabaseVersionUp(@"index_caltevex.db", dbPassword))
            {
                WriteEventLog(EVEMT_LOG_INIT_ERROR_DB_VERSION_UP, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_DB_VERSION_UP);
                return false;
            }

            // RubyModel
            InitLanguageModel(dbPassword);

            // Setting
            SettingData = new InfoSetting();
            if (!GetAllSettings(dbPassword))
            {
                WriteEventLog(EVEMT_LOG_INIT_ERROR_GET_SETTING, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_GET_SETTING);
                return false;
            }

            // VoiceConverter Mmap
            VoiceConverterObj = new VoiceConverter();
            // The memory map has to be created before the voice path can be written into it;
            // either failure stops startup with its own event code.
            if (VoiceConverterObj.CreateMemoryMapFile())
            {
                if (!VoiceConverterObj.WriteVoicePath(ConfigData.Data.VoicePath))
                {
                    WriteEventLog(EVEMT_LOG_INIT_ERROR_MAP_WRITE, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_MAP_WRITE);
                    return false;
                }
            }
            else
            {
                WriteEventLog(EVEMT_LOG_INIT_ERROR_MAP_CREATE, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_MAP_CREATE);
                return false;
            }

            // Version Info
            GetVersionInfo(dbPassword, true);

            // Notification Init
            _notificationData.InitNotification(dbPassword);

            // Temp Dir Data Delete
            string path;
            // Clears files left in {VoicePath}\temp from a previous run; failure only raises a
            // notification and a warning.
            path = string.Format(@"{0}\{1}", ConfigData.Data.VoicePath, @"temp");
            if (!_func.DeleteDirectoryInFile(path))
            {
                _notificationData.WriteNotification(Notification.TypeNotificationCode.MainTempClearFailed);
                Log.WriteLog(@"一時ファイル削除失敗。", Log.TypeNLog.Warn);
            }

            // Temp SubDir Data Delete
            path = string.Format(@"{0}\{1}\{2}", ConfigData.Data.VoicePath, @"temp", @"autoSaving");
            // Removes the empty per-folder directories under temp\autoSaving that earlier
            // transcript moves left behind.
            if (!_func.DeleteDirectoryEmpty(path))
            {
                _notificationData.WriteNotification(Notification.TypeNotificationCode.MainTempClearFailed);
                Log.WriteLog(@"一時フォルダ削除失敗。", Log.TypeNLog.Warn);
            }

            // Lang Model Temp Delete
            if (!_rdModel.DeleteModelCreateing())
            {
                _notificationData.WriteNotification(Notification.TypeNotificationCode.MainTempClearFailed);
            }

            // File Watch Start
            if (_fileServer.CreateFileWatcher() == false)
            {
                _notificationData.WriteNotification(Notification.TypeNotificationCode.MainFileServerEventFailed);
            }

            return true;
        }

        /// <summary>
        /// Copies dbFile from the startup folder to dest; returns false when the source is missing,
        /// when CopyFile reports failure or on any exception, and logs each case.
        /// </summary>
        private bool MasterDatabaseCopy(string dest, string dbFile)
        {
            string src;
            bool ret;

            try
            {
                src = string.Format(@"{0}\{1}", _func.GetStartupPath(), dbFile);
                if (File.Exists(src))
                {
                    ret = _func.CopyFile(src, dest);
                    if (ret)
                    {
                        Log.WriteLog(string.Format(@"マスタファイルコピー。{0}", src), Log.TypeNLog.Info);
                    }
                }
                else
                {
                    ret = false;
                    Log.WriteLog(string.Format(@"マスタファイルコピー失敗。ファイルなし。{0}", src), Log.TypeNLog.Error);
                }
            }
            catch (Exception e)
            {
                ret = false;
                Log.WriteLog(string.Format(@"マスタファイルコピー失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// Opens the named database with the password, reads its stored version and closes it
        /// before judging the result. It succeeds only when a version was read and no error code
        /// came back; a failed open leaves version null and yields the "version unknown" error.
        /// </summary>
        private bool DatabaseVersionUp(string name, string dbPassword)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;
            string? version = null;

            try
            {
                ret = sqlite.ConnectionOpen(name, dbPassword);
                if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    ret = sqlite.SelectVersion(name, ref version);
                }

                sqlite.ConnectionClose();
                if (version == null)
                {
                    Log.WriteLog(@"データベースバージョンアップ失敗。バージョン不明。", Log.TypeNLog.Error);
                    return false;
                }
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    Log.WriteLog(string.Format(@"データベースバージョンアップ失敗。{0}", ret), Log.TypeNLog.Error);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"データベースバージョンアップ失敗。{0}", e.Message), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies one upgrade script only when nowVersion equals oldVersion, so steps can be
        /// called in sequence and each one skips unless the database is at its start version. The
        /// script runs in one transaction, rolled back at the first failing statement. After commit
        /// the version is re-read into nowVersion and must equal newVersion, or the step reports
        /// ErrorException.
        /// </summary>
        private SQLiteDB.TypeSqliteErrorCode DatabaseVersionUpExec(SQLiteDB sqlite, string name, string oldVersion, string newVersion, string path, ref string? nowVersion)
        {
            int index = 0, size = 0;
            string? sql;
            string[] sqls;
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;

            // Not at this step's starting version: returns Success and leaves nowVersion
            // unchanged, so the step counts as skipped.
            if (oldVersion != nowVersion)
            {
                return ret;
            }
            try
            {
                sql = sqlite.LoadSqlFile(path);
                if (sql != null)
                {
                    ret = sqlite.BeginTransaction();
                    // The script is cut at every ';'. For example, "\r\nUPDATE a;\r\nUPDATE
                    // b;\r\n" gives "\r\nUPDATE a", "\r\nUPDATE b" and "\r\n", which become
                    // "UPDATE a", "UPDATE b" and an empty string that is skipped.
                    sqls = sql.Split(';');
                    for (int j = 0; j < sqls.Length; j++)
                    {
                        index = 0;
                        size = sqls[j].Length;
                        // Counts only leading CR and LF characters; the loop stops at the first
                        // other character.
                        for (int i = 0; i < size; i++)
                        {
                            if ((sqls[j][i] == '\r') ||
                                (sqls[j][i] == '\n'))
                            {
                                index++;
                            }
                            else { break; }
                        }
                        if (index > 0)
                        {
                            sqls[j] = sqls[j].Substring(index, size - index);
                        }
                        if (sqls[j].Length == 0)
                        {
                            continue;
                        }

                        if ((ret = sqlite.ExecuteCommand(sqls[j])) != SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            break;
                        }
                    }
                    if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        sqlite.CommitTransaction();
                        // nowVersion is passed by ref, so the caller sees the version the database
                        // holds after the upgrade.
                        ret = sqlite.SelectVersion(name, ref nowVersion);

                        // 新しいバージョンチェック
                        if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            if (newVersion == nowVersion)
                            {
                                Log.WriteLog(string.Format(@"データベースバージョンアップ。ファイル名：{0} ({1} → {2})", name, oldVersion, newVersion), Log.TypeNLog.Info);
                            }
                            else
                            {
                                Log.WriteLog(@"データベースバージョンアップ失敗。バージョン不一致。", Log.TypeNLog.Error);
                                ret = SQLiteDB.TypeSqliteErrorCode.ErrorException;
                            }
                        }
                        else
                        {
                            // When the version cannot be read back, ret keeps that read error code
                            // and is returned as the result.
                            Log.WriteLog(@"データベースバージョンアップ失敗。バージョン取得失敗。", Log.TypeNLog.Error);
                        }
                    }
                    else
                    {
                        sqlite.RollbackTransaction();
                    }
                }
                else
                {
                    Log.WriteLog(@"データベースバージョンアップ失敗。バージョンアップスクリプトを読み込み失敗。", Log.TypeNLog.Error);
                    ret = SQLiteDB.TypeSqliteErrorCode.ErrorException;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"データベースバージョンアップ失敗。{0}", e.Message), Log.TypeNLog.Error);
                ret = SQLiteDB.TypeSqliteErrorCode.ErrorException;
            }

            return ret;
        }

        /// <summary>
        /// Gives the model manager the database password, reads the model data from the database
        /// and copies the base model as configured; it returns false at the first step that fails.
        /// </summary>
        private bool InitLanguageModel(string dbPassword)
        {
            _rdModel.DatabasePassword = dbPassword;
            if (!_rdModel.GetDatabaseModel())
            {
                return false;
            }
            if (!_rdModel.SettingCopyBaseModel())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The init dump is written before the database is opened, so it holds whatever SettingData
        /// contained after construction. When InputData is set, settings_input.json is imported
        /// into the database in a transaction, and a failed import is rolled back without stopping
        /// startup. All settings are then read back from the database, and the output dump reflects
        /// what was actually loaded. Only a failed open or read returns false.
        /// </summary>
        private bool GetAllSettings(string dbPassword)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode ret = SQLiteDB.TypeSqliteErrorCode.Success;
            string path;

            try
            {
                path = _func.GetStartupPath();
                if (ConfigData!.Data.Settings.OutputInit)
                {
                    //JSON書き込み
                    SettingData!.SetJsonFile((path + @"\"+ @"settings_init.json"));
                }
                ret = sqlite.ConnectionOpen(@"setting_caltevex.db", dbPassword);
                if ((ret == SQLiteDB.TypeSqliteErrorCode.Success) && (ConfigData!.Data.Settings.InputData))
                {
                    // Json設定が有効
                    if (SettingData!.GetJsonFile(path + @"\" + @"settings_input.json") == InfoSetting.TypeSettingErrorCode.Success)
                    {
                        if (sqlite.BeginTransaction() == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            if (SettingData!.SetAllSettings(sqlite, false) == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                sqlite.CommitTransaction();
                            }
                            else
                            {
                                sqlite.RollbackTransaction();
                            }
                        }
                    }
                }
                // ret still holds the result of ConnectionOpen here, because the import path above
                // never assigns it, so an import failure does not block the read.
                if (ret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    ret = SettingData!.GetAllSettings(sqlite);
                }
                sqlite.ConnectionClose();
                if (ret != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    Log.WriteLog(string.Format(@"登録値取得失敗。{0}", ret), Log.TypeNLog.Error);
                    return false;
                }
                if (ConfigData!.Data.Settings.OutputData)
                {
                    //JSON書き込み
                    SettingData!.SetJsonFile((path + @"\" + @"settings_output.json"));
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"登録値取得失敗。{0}", e.Message), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static so other code can refresh version data; VersionData is always replaced. The file
        /// {startup}\log\Version.txt is written only when output is true and Data is non-null. A
        /// null Data still returns true; only an exception returns false.
        /// </summary>
        public static bool GetVersionInfo(string dbPassword, bool output)
        {
            Function func = new Function();
            
            try
            {
                VersionData = new InfoVersion(dbPassword);
                if (VersionData.Data != null)
                {
                    if (output)
                    {
                        string fileName;

                        fileName = string.Format(@"{0}\{1}\{2}", func.GetStartupPath(), @"log", @"Version.txt");
                        VersionData.SetJsonFile(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"バージョン情報取得失敗。{0}", e.Message), Log.TypeNLog.Warn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 自動テキスト保存 ローカルドライブ処理
        /// </summary>
        private void CheckLocalDrive()
        {
            // Runs every sub tick. While the local destination is marked valid, it is dropped when
            // the saving method changes or on a failed or low free-space check. While not valid,
            // it is re-checked whenever the method is Local, and passing writes both recovery
            // notifications. For example, 8388608 bytes free is below 10485760, so the capacity
            // notification is written and the check repeats every 10 s until space is freed.
            try
            {
                if (_localDriveState)
                {
                    // 保存先===ローカルドライブ
                    if (SettingData!.AutomaticTextSavingMethod != InfoSetting.TypeAutomaticTextSaving.Local)
                    {
                        _localDriveState = false;
                    }
                    else
                    {
                        // The free-space reading itself decides validity; a false return means the
                        // path could not be queried.
                        _localDriveState = _func.GetDiskFreeSpace(SettingData!.AutomaticTextSavingLocalPath, out long capacity);
                        if (!_localDriveState)
                        {
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailedLocalDrive);
                            _localDriveState = false;
                        }
                        else if (capacity < AUTO_SAVE_TEXT_LIMIT_CAPACITY)
                        {
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeLocalDriveCapacityFailed);
                            _localDriveState = false;
                        }
                    }
                }
                else
                {
                    // 保存先===ローカルドライブ
                    if (SettingData!.AutomaticTextSavingMethod == InfoSetting.TypeAutomaticTextSaving.Local)
                    {
                        _localDriveState = _func.GetDiskFreeSpace(SettingData!.AutomaticTextSavingLocalPath, out long capacity);
                        if (!_localDriveState)
                        {
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailedLocalDrive);
                        }
                        else
                        {
                            if (capacity < AUTO_SAVE_TEXT_LIMIT_CAPACITY)
                            {
                                _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeLocalDriveCapacityFailed);
                                _localDriveState = false;
                            }
                            else
                            {
                                _notificationData.RepairNotification(Notification.TypeNotificationCode.TranscribeSuccessLocalDrive, Notification.TypeNotificationCode.TranscribeFailedLocalDrive);
                                _notificationData.RepairNotification(Notification.TypeNotificationCode.TranscribeLocalDriveCapacityClear, Notification.TypeNotificationCode.TranscribeLocalDriveCapacityFailed);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"自動テキスト保存。ローカルドライブ処理失敗。{0}", e.Message), Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// 自動テキスト保存 ネットワークドライブ処理
        /// </summary>
        private void CheckShareDrive()
        {
            try
            {
                // A live connection is dropped when the method is no longer Network or when
                // CheckSettingChange reports a change to the path, user or password. A later sub
                // tick then reconnects through the else branch with the current settings.
                if (_shareDriveConnected)
                {
                    if ((SettingData!.AutomaticTextSavingMethod != InfoSetting.TypeAutomaticTextSaving.Network) ||
                        _shareDrive.CheckSettingChange(SettingData!.AutomaticTextSavingNetworkPath, SettingData!.AutomaticTextSavingNetworkUserName, SettingData!.AutomaticTextSavingNetworkPassword))
                    {
                        _shareDrive.DisConnect();
                        _shareDriveConnected = false;
                    }
                    else
                    {
                        // Only freeBytesAvailable is compared with the limit; the other two
                        // outputs are not used.
                        _shareDriveConnected = _shareDrive.GetDiskFreeSpace(out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
                        if (!_shareDriveConnected)
                        {
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeDisconnectShareDrive);
                            _shareDrive.DisConnect();
                            _shareDriveConnected = false;
                        }
                        else
                        {
                            // The signed limit is cast to ulong to match the free-space value; the
                            // share is disconnected when it has less than 10 MiB available.
                            if (freeBytesAvailable < (ulong)AUTO_SAVE_TEXT_LIMIT_CAPACITY)
                            {
                                _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeShareDriveCapacityFailed);
                                _shareDrive.DisConnect();
                                _shareDriveConnected = false;
                            }
                        }
                    }
                }
                else
                {
                    // 保存先===ネットワークドライブ
                    if (SettingData!.AutomaticTextSavingMethod == InfoSetting.TypeAutomaticTextSaving.Network)
                    {
                        // Connects with the stored network credentials; recovery notifications are
                        // written only after both the connection and the free-space check succeed.
                        _shareDriveConnected = _shareDrive.Connect(SettingData!.AutomaticTextSavingNetworkPath, SettingData!.AutomaticTextSavingNetworkUserName, SettingData!.AutomaticTextSavingNetworkPassword);
                        if (_shareDriveConnected)
                        {
                            _shareDriveConnected = _shareDrive.GetDiskFreeSpace(out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
                            if (!_shareDriveConnected)
                            {
                                _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeDisconnectShareDrive);
                                _shareDrive.DisConnect();
                                _shareDriveConnected = false;
                            }
                            else
                            {
                                if (freeBytesAvailable < (ulong)AUTO_SAVE_TEXT_LIMIT_CAPACITY)
                                {
                                    _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeShareDriveCapacityFailed);
                                    _shareDrive.DisConnect();
                                    _shareDriveConnected = false;
                                }
                                else
                                {
                                    _notificationData.RepairNotification(Notification.TypeNotificationCode.TranscribeConnectShareDrive, Notification.TypeNotificationCode.TranscribeDisconnectShareDrive);
                                    _notificationData.RepairNotification(Notification.TypeNotificationCode.TranscribeShareDriveCapacityClear, Notification.TypeNotificationCode.TranscribeShareDriveCapacityFailed);
                                }
                            }
                        }
                        else
                        {
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeDisconnectShareDrive);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"自動テキスト保存。ネットワークドライブ処理失敗。{0}", e.Message), Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// 自動テキスト保存 一時ファイルコピー処理
        /// </summary>
        private void TextSavingDir()
        {
            // Moves finished transcripts from {VoicePath}\temp\autoSaving\<folder> to the
            // destination chosen from the saving method and its validity flag. With no valid
            // destination, dir is null and only the age-based cleanup runs. For example, folder
            // "A" with call1.txt and call1.org appends the .org data row to {dest}\CSV_FILES_A.txt
            // and ends with the transcript at {dest}\A\call1.txt.
            string tempDir = string.Format(@"{0}\{1}\{2}", ConfigData!.Data.VoicePath, @"temp", @"autoSaving");
            string? dir;

            if ((SettingData!.AutomaticTextSavingMethod == InfoSetting.TypeAutomaticTextSaving.Local) && _localDriveState)
            {
                // 保存先===ローカルドライブ
                dir = SettingData!.AutomaticTextSavingLocalPath;
            }
            else if ((SettingData!.AutomaticTextSavingMethod == InfoSetting.TypeAutomaticTextSaving.Network) && _shareDriveConnected)
            {
                // 保存先===ネットワークドライブ
                dir = SettingData!.AutomaticTextSavingNetworkPath;
            }
            else
            {
                dir = null;
            }
            try
            {
                if (Directory.Exists(tempDir))
                {
                    // Adding 1 skips the backslash after tempDir, so the substring below is just
                    // the subfolder name.
                    int startIndexDir = tempDir.Length + 1;
                    string subDir;
                    string[] subDirs;
                    string name, ext;
                    string[] files;
                    FileInfo info;
                    Function func = new Function();

                    subDirs = Directory.GetDirectories(tempDir);
                    for (int i = 0; i < subDirs.Length; i++)
                    {
                        subDir = subDirs[i].Substring(startIndexDir, subDirs[i].Length - startIndexDir);
                        files = Directory.GetFiles(subDirs[i]);
                        for (int j = 0; j < files.Length; j++)
                        {
                            ext = Path.GetExtension(files[j]);
                            name = Path.GetFileName(files[j]);
                            // File name without its extension, used to build the .tmp name at the
                            // destination.
                            name = name.Substring(0, name.Length - ext.Length);
                            // Files with any other extension are ignored entirely, including by
                            // the age-based deletion below.
                            if ((ext == @".txt") ||
                                (ext == @".tmp") ||
                                (ext == @".org"))
                            {
                                if (dir != null)
                                {
                                    if (ext == @".txt")
                                    {
                                        // 1 txt init
                                        string saveDir = string.Format(@"{0}\{1}", dir, subDir);
                                        if (!Directory.Exists(saveDir))
                                        {
                                            Directory.CreateDirectory(saveDir);
                                        }
                                        // The CSV row from the matching .org file is written
                                        // first; if that fails, the .txt stays in temp and is
                                        // tried again on the next sub tick.
                                        if (WriteSaveData(func, string.Format(@"{0}\CSV_FILES_{1}.txt", dir, subDir), Path.ChangeExtension(files[j], @".org")))
                                        {
                                            // 2 txt move
                                            string src = files[j];
                                            string dst = string.Format(@"{0}\{1}\{2}.tmp", dir, subDir, name);
                                            // A stale .tmp at the destination is removed first so
                                            // the copy below can create it.
                                            if (func.FileExists(dst))
                                            {
                                                func.DeleteFile(dst, false, true);
                                            }
                                            // The transcript goes first to a .tmp name and is
                                            // renamed to .txt only after the copy, so a .txt at
                                            // the destination always holds a complete copy; the
                                            // source is deleted before the rename.
                                            if (func.CopyFile(src, dst))
                                            {
                                                // 既存ファイルがある場合はファイル移動失敗するが、ファイル名を変えるか、再生成する機能がないので
                                                // 新しい機能を追加する
                                                func.DeleteFile(src, false, true);
                                                src = dst;
                                                dst = Path.ChangeExtension(dst, @".txt");
                                                // An existing .txt with the same name at the
                                                // destination is replaced.
                                                if (func.FileExists(dst))
                                                {
                                                    func.DeleteFile(dst, false, true);
                                                }
                                                if (func.RenameFile(src, dst))
                                                {
                                                    Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイルコピー。{0}", dst), Log.TypeNLog.Info);
                                                }
                                                else
                                                {
                                                    Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイルリネーム失敗。{0}", src), Log.TypeNLog.Warn);
                                                }
                                            }
                                            else
                                            {
                                                Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイルコピー失敗。{0}", src), Log.TypeNLog.Warn);
                                            }
                                        }
                                    }
                                }
                                // Any .txt, .tmp or .org still in temp after the move, such as one
                                // that could not be delivered, is deleted once its last write is
                                // more than 20 days old. At 21 days TotalDays is 21, which is
                                // above 20, so the file goes; at exactly 20.0 days it stays.
                                if (File.Exists(files[j]))
                                {
                                    info = new FileInfo(files[j]);
                                    if (((DateTime.Now - info.LastWriteTime).TotalDays) > AUTO_SAVE_TEXT_TEMP_KEEP_DAY)
                                    {
                                        if (!func.DeleteFile(files[j], false, true))
                                        {
                                            Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイル削除失敗。{0}", files[j]), Log.TypeNLog.Warn);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイル操作失敗。{0}", e.Message), Log.TypeNLog.Warn);
            }
        }

        /// <summary>
        /// Takes the second line of dataFile (the first is a header) and hands that single line to
        /// TranscribeProc.WriteSaveData for the file at path. A missing dataFile counts as success,
        /// and a file holding only a header writes nothing but still counts as success. dataFile is
        /// deleted whenever the result is true.
        /// </summary>
        public bool WriteSaveData(Function func, string path, string dataFile)
        {
            bool ret = true;
            string? txt = null;

            try
            {
                if (!File.Exists(dataFile))
                {
                    return ret;
                }
                using (var reader = new StreamReader(dataFile, Encoding.UTF8))
                {
                    if (reader.ReadLine() != null) // HEADER
                    {
                        txt = reader.ReadLine(); // DATA
                    }
                }
                if (txt != null)
                {
                    TranscribeProc transProc = new TranscribeProc();

                    ret = transProc.WriteSaveData(path, txt, Encoding.UTF8);
                }
                if (ret)
                {
                    func.DeleteFile(dataFile, false, true);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"音声認識処理失敗。自動テキスト保存失敗。通話データ書き込み失敗。{0}", e.Message), Log.TypeNLog.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Copies {VoicePath}\Voice\&lt;current_dir&gt;\&lt;current_file&gt;.wav to
        /// root\&lt;current_dir&gt;\&lt;current_file&gt;.wav through a .tmp file that is renamed
        /// when complete. An existing destination or a missing source returns true as if the copy
        /// were done. The result is false only when a stale .tmp cannot be deleted, the rename
        /// fails or an exception occurs.
        /// </summary>
        public bool WriteWavData(Function func, string root, string current_dir, string current_file)
        {
            bool ret = true;

            try
            {
                string? src, tmp, dst;
                string dir;
                int capacity = 0;
                byte[] dat = new byte[32768]; // 32k
                int length;

                src = string.Format(@"{0}\{1}\{2}\{3}.wav", ConfigData!.Data.VoicePath, @"Voice", current_dir, current_file);
                tmp = string.Format(@"{0}\{1}\{2}.tmp", root, current_dir, current_file);
                dst = string.Format(@"{0}\{1}\{2}.wav", root, current_dir, current_file);
                if (func.FileExists(dst))
                {
                    Log.WriteLog(string.Format(@"自動テキスト保存。既にファイルが存在。{0}", dst), Log.TypeNLog.Info);
                    return ret;
                }
                if (!func.FileExists(src))
                {
                    Log.WriteLog(string.Format(@"自動テキスト保存。ファイルなし。{0}", dst), Log.TypeNLog.Warn);
                    return ret;
                }
                // A leftover .tmp must be removed because the destination stream below opens with
                // FileMode.CreateNew, which fails if the file exists.
                if (func.FileExists(tmp))
                {
                    ret = func.DeleteFile(tmp, false, true);
                }
                if (ret)
                {
                    dir = string.Format(@"{0}\{1}", root, current_dir);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    using (FileStream stream_src = new FileStream(src, FileMode.Open, FileAccess.Read))
                    {
                        stream_src.Seek(0, SeekOrigin.Begin);
                        using (FileStream stream_dst = new FileStream(tmp, FileMode.CreateNew, FileAccess.ReadWrite))
                        {
                            using (BinaryWriter writer_dst = new BinaryWriter(stream_dst))
                            {
                                while ((length = stream_src.Read(dat, 0, dat.Length)) > 0)
                                {
                                    writer_dst.Write(dat, 0, length);
                                    writer_dst.Flush();
                                    capacity += length;
                                    // Pauses 100 ms after roughly every 10,000,000 bytes; with
                                    // 32768-byte chunks, 305 chunks give 9,994,240 bytes and 306
                                    // give 10,027,008, so the first pause comes after the 306th
                                    // chunk.
                                    if (capacity >= 10000000)
                                    {
                                        capacity = 0;
                                        Thread.Sleep(MAIN_TIMER_INTERVAL_MAINTENANCE);
                                    }
                                }
                            }
                        }
                    }
                    // The assignment stores the rename result in ret, so a failed rename makes the
                    // whole call return false.
                    if (ret = func.RenameFile(tmp, dst))
                    {
                        Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイルコピー。{0}", dst), Log.TypeNLog.Info);
                    }
                    else
                    {
                        Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイルリネーム失敗。{0}", tmp), Log.TypeNLog.Warn);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format(@"音声認識処理失敗。自動テキスト保存失敗。録音データ書き込み失敗。{0}", e.Message), Log.TypeNLog.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// One step of the main state machine per tick. Each state either does its work and stays,
        /// moves to the next state, or ends the process with exit code -1. The interval for the
        /// next tick is chosen from the state left behind, and the timer is re-armed last.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            _counter = _func.IncrementCounter(_counter);
            switch (MainStatus)
            {
                case TypeMainStatus.Initialize:
                    {
                        // 初期
                        string password = _func.GetSHA256Password(Function.DbPasswordSeed);
                        // ConfigData is null only on the first pass; after a data wipe this state
                        // restarts the components without running InitProcess again.
                        if (ConfigData == null)
                        {
                            // init
                            if (!InitProcess(password))
                            {
                                MainStatus = TypeMainStatus.Stop;
                                Environment.Exit(-1);
                            }
                        }
                        // TaskManagement
                        _task = new TaskManagement(password);
                        // StartTask only begins startup; the started state is polled in
                        // CheckInitialize, and a false return here ends the process.
                        if (!_task.StartTask())
                        {
                            WriteEventLog(EVEMT_LOG_INIT_ERROR_TASK_START, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_TASK_START);
                            MainStatus = TypeMainStatus.Stop;
                            Environment.Exit(-1);
                        }

                        // APIServer
                        _apiServer = new RESTfulAPIServer(password);
                        if (!_apiServer.StartServer())
                        {
                            WriteEventLog(EVEMT_LOG_INIT_ERROR_API_SERVER_START, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_API_SERVER_START);
                            MainStatus = TypeMainStatus.Stop;
                            Environment.Exit(-1);
                        }
                        _apiServer.StartServerCti();

                        // Service Proc
                        _service = new ServiceManagement();
                        // Asks the service manager to restart its processes; completion is polled
                        // in CheckInitialize through CheckServiceRequestComplete.
                        _service.ServiceReStartRequest();
                        Log.WriteLog(string.Format(@"RS-100 イニシャル終了。バージョン：{0}", VersionData!.GetItemVersion("RS-100")), Log.TypeNLog.Info);

                        // Leaving Initialize for CheckInitialize switches the interval to 100 ms
                        // below, so the startup checks poll quickly.
                        MainStatus = TypeMainStatus.CheckInitialize; // RS-100の起動待ち
                    }
                    break;
                case TypeMainStatus.CheckInitialize:
                    {
                        // The current interval is passed as the time elapsed since the last check,
                        // which is how the task manager and API server reach their Timeout status.
                        _task!.CheckTaskStart((int)_timer!.Interval);
                        _apiServer!.CheckConnectStartStatus((int)_timer!.Interval);
                        _service!.CheckServiceRequestComplete();
                        // All four conditions must hold in the same tick; until then the state
                        // repeats. Only a task or API server timeout is fatal here, and the
                        // service manager has no timeout branch.
                        if ((_task!.TaskStatus == TaskManagement.TypeTaskStatus.Start) &&
                            (_apiServer!.ApiServerStatus == RESTfulAPIServer.TypeAPIServerStatus.Start) &&
                            (_service!.ServiceRequest == ServiceManagement.TypeServiceRequest.Complete) &&
                            _service!.CheckRubyDictationComplete())
                        {
                            TestStart();
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.MainServiceStart);

                            // ruby model select
                            try
                            {
                                _rdModel.GetSettingModel(out long _, out string model);
                                // A model from the settings is used only if it is installed;
                                // otherwise UseModel is set to null.
                                if (_rdModel.CheckInstallModel(model))
                                {
                                    TaskTranscribe.UseModel = model;
                                }
                                else
                                {
                                    TaskTranscribe.UseModel = null; // use default model
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog(string.Format(@"言語モデルのセット失敗。{0}", ex.Message), Log.TypeNLog.Error);
                            }

                            // file server start
                            _fileServer.StartFileServer();
                            _fileServer.InitDLProcess();

                            // ruby model install
                            _rdModel.UserModelAllInstall();
                            // When a model build is pending, the word file is written and the
                            // state moves to CreateModel; if writing it fails, normal running
                            // begins without the build.
                            if (_rdModel.IsCreateingModel)
                            {
                                if (_rdModel.CreateModelWordFile())
                                {
                                    MainStatus = TypeMainStatus.CreateModel;
                                }
                                else
                                {
                                    MainStatus = TypeMainStatus.Start;
                                }
                            }
                            else
                            {
                                MainStatus = TypeMainStatus.Start;
                            }
                        }
                        else if (_task!.TaskStatus == TaskManagement.TypeTaskStatus.Timeout)
                        {
                            WriteEventLog(EVEMT_LOG_INIT_ERROR_TASK_START, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_TASK_START);
                            MainStatus = TypeMainStatus.Stop;
                            Environment.Exit(-1);
                        }
                        else if (_apiServer!.ApiServerStatus == RESTfulAPIServer.TypeAPIServerStatus.Timeout)
                        {
                            WriteEventLog(EVEMT_LOG_INIT_ERROR_API_SERVER_START, EventLogEntryType.Error, EVEMT_LOG_CODE_INIT_ERROR_API_SERVER_START);
                            MainStatus = TypeMainStatus.Stop;
                            Environment.Exit(-1);
                        }
                    }
                    break;
                case TypeMainStatus.Start:
                case TypeMainStatus.CreateModel:
                    {
                        // Both running states do the same file server work and health checks on
                        // each 500 ms tick; CreateModel adds only the build polling below.
                        _fileServer.TaskFileServer(MAIN_TIMER_INTERVAL);

                        // HealthCheck
                        _task!.HealthCheck(MAIN_TIMER_INTERVAL, _notificationData);
                        _service!.HealthCheck(MAIN_TIMER_INTERVAL, _notificationData);

                        // Temp auto save data delete
                        if ((_counter % 50) == 0)
                        {
                            string dir = string.Format(@"{0}\{1}", ConfigData!.Data.VoicePath, @"temp");
                            _func.DeleteDirectoryInFile(dir, true, DateTime.Now.AddDays(-1));
                        }

                        if (MainStatus == TypeMainStatus.CreateModel)
                        {
                            // Every 10th tick, about 5 s, checks the model build; once
                            // CreateModelProcessing reports finished, the success or failure
                            // notification is written and the state returns to Start.
                            if ((_counter % 10) == 0)
                            {
                                if (_rdModel.CreateModelProcessing())
                                {
                                    if (_rdModel.Error)
                                    {
                                        _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeSettingFailed);
                                    }
                                    else
                                    {
                                        _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeSettingComplete);
                                    }
                                    MainStatus = TypeMainStatus.Start;
                                }
                            }
                        }
                        else if ((_counter % 60) == 0)
                        {
                            _rdModel.DeleteModel();
                        }
                    }
                    break;
                // Wipes data over several ticks. While the task manager reports Start, every
                // component is asked to stop, and the request repeats on each tick until the
                // status changes. The else branch polls until the tasks are stopped and the
                // service request is complete. Then globals are cleared, the data is wiped, fresh
                // components are created and the state returns to Initialize.
                case TypeMainStatus.DataInit:
                    {
                        if (_task!.TaskStatus == TaskManagement.TypeTaskStatus.Start)
                        {
                            // 停止
                            _service!.ServiceStopRequest();
                            _apiServer!.StopServer();
                            _apiServer!.StopServerCti();
                            _task!.StopTask();
                            _fileServer.FinishDLProcess();
                            _fileServer.Dispose();
                        }
                        else if ((_task!.TaskStatus == TaskManagement.TypeTaskStatus.Stop) &&
                                 (_service!.ServiceRequest == ServiceManagement.TypeServiceRequest.Complete))
                        {
                            // 初期化
                            TaskTranscribe.ClearGlobal();
                            TaskIndexDBWrite.ClearGlobal();
                            TaskWebSocket.ClearGlobal();
                            _apiServer!.Dispose();

                            // DataInit runs inside this tick, and the timer is re-armed only after
                            // it returns, so no other tick runs during the deletion.
                            DataInit();
                            string password = _func.GetSHA256Password(Function.DbPasswordSeed);
                            _task = new TaskManagement(password);
                            _apiServer = new RESTfulAPIServer(password);
                            _service = new ServiceManagement();
                            _fileServer = new FileServer();
                            if (_fileServer.CreateFileWatcher() == false)
                            {
                                _notificationData.WriteNotification(Notification.TypeNotificationCode.MainFileServerEventFailed);
                            }
                            // Version data and Version.txt are refreshed before the state returns
                            // to Initialize.
                            GetVersionInfo(password, true);
                            MainStatus = TypeMainStatus.Initialize;
                        }
                        else
                        {
                            _task!.CheckTaskStop((int)_timer!.Interval);
                            _service!.CheckServiceRequestComplete();
                        }
                    }
                    break;
                case TypeMainStatus.DatabaseNone:
                    {
                        // Set from outside through DatabaseNoneRequest; the next tick ends the
                        // process with exit code -1.
                        MainStatus = TypeMainStatus.Stop;
                        Environment.Exit(-1);
                    }
                    break;
            }

            // The next interval depends on the state this tick left: 500 ms while running, 100 ms
            // while starting up, wiping data or stopping.
            if ((MainStatus == TypeMainStatus.Start) || (MainStatus == TypeMainStatus.CreateModel))
            {
                _timer!.Interval = MAIN_TIMER_INTERVAL;
            }
            else
            {
                _timer!.Interval = MAIN_TIMER_INTERVAL_MAINTENANCE;
            }

            // Re-arms the one-shot timer; any path above that calls Environment.Exit never reaches
            // this line.
            _timer!.Enabled = true;
        }

        /// <summary>
        /// The two destination checks run before the move so that TextSavingDir sees validity flags
        /// updated in this same tick.
        /// </summary>
        private void OnTimedEventSub(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this.CheckLocalDrive();     //自動テキスト保存 ローカルドライブ
                this.CheckShareDrive();     //自動テキスト保存 ネットワークドライブ
                this.TextSavingDir();       //自動テキスト保存 一時ファイルコピー
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format(@"自動テキスト保存。一時ファイル操作失敗。{0}", ex.Message), Log.TypeNLog.Warn);
            }
            finally
            {
                _timerSub!.Enabled = true;
            }
        }

        /// <summary>
        /// Only sets the state; the wipe starts on the next main tick, whatever state the service
        /// was in before.
        /// </summary>
        public static void DataInitRequest()
        {
            MainStatus = TypeMainStatus.DataInit;
        }

        /// <summary>
        /// Calls func.CopyFileToBackup with the index database in the startup folder and the one
        /// under VoiceToc, and deletes nothing unless that succeeds. It then deletes recordings in
        /// each subfolder of {VoicePath}\Voice, then the files in the log, x64\log and
        /// VoiceConverter folders. The result is sent as exactly one notification from the finally
        /// block, MainDataInit on success and MainDataInitError if any step failed.
        /// </summary>
        private void DataInit()
        {
            int processCount = 0;
            int errCount = 0;
            string path;
            string[] files;
            string src;
            string dst;
            bool isIndex;
            Function func = new Function();
            Notification.TypeNotificationCode type = Notification.TypeNotificationCode.MainDataInit;

            // Db Prepare
            TaskIndexDBWrite.ClearNotification();

            try
            {
                src = string.Format(@"{0}\{1}\{2}", ConfigData!.Data.VoicePath, @"VoiceToc", @"index_caltevex.db");
                path = _func.GetStartupPath();
                dst = string.Format(@"{0}\{1}", path, @"index_caltevex.db");
                if (func.CopyFileToBackup(dst, src))
                {
                    // Delete Voice
                    src = string.Format(@"{0}\{1}", ConfigData.Data.VoicePath, @"Voice");
                    if (Directory.Exists(src))
                    {
                        foreach (string directory in Directory.GetDirectories(src))
                        {
                            files = Directory.GetFiles(directory);
                            for (int i = 0; i < files.Length; i++)
                            {
                                // The second DeleteFile argument is true only for the last file of
                                // each recording folder and false for the rest.
                                if (i < (files.Length - 1))
                                {
                                    isIndex = false;
                                }
                                else
                                {
                                    isIndex = true;
                                }
                                if (!func.DeleteFile(files[i], isIndex, false))
                                {
                                    errCount++;
                                }
                                // processCount is shared by all four deletion loops, so with 250
                                // files in total the thread sleeps 100 ms after the 100th and the
                                // 200th deletion.
                                if ((++processCount % MAIN_TIMER_INTERVAL_MAINTENANCE) == 0)
                                {
                                    Thread.Sleep(MAIN_TIMER_INTERVAL_MAINTENANCE);
                                }
                            }
                        }
                        if (errCount > 0)
                        {
                            type = Notification.TypeNotificationCode.MainDataInitError;
                            Log.WriteLog(string.Format(@"音声およびログの初期化失敗。音声ファイル削除失敗。{0}ファイル", errCount), Log.TypeNLog.Warn);
                        }
                    }

                    // Delete Server log
                    errCount = 0;
                    path = string.Format(@"{0}\{1}", _func.GetStartupPath(), @"log");
                    if (Directory.Exists(path))
                    {
                        files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (!func.DeleteFile(files[i], false, false))
                            {
                                errCount++;
                            }
                            if ((++processCount % MAIN_TIMER_INTERVAL_MAINTENANCE) == 0)
                            {
                                Thread.Sleep(MAIN_TIMER_INTERVAL_MAINTENANCE);
                            }
                        }
                        if (errCount > 0)
                        {
                            type = Notification.TypeNotificationCode.MainDataInitError;
                            Log.WriteLog(string.Format(@"音声およびログの初期化失敗。ログファイル削除失敗。{0}ファイル", errCount), Log.TypeNLog.Warn);
                        }
                    }

                    // Delete DownloadModule log
                    errCount = 0;
                    path = string.Format(@"{0}\{1}\{2}", _func.GetStartupPath(), @"x64", @"log");
                    if (Directory.Exists(path))
                    {
                        files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (!func.DeleteFile(files[i], false, false))
                            {
                                errCount++;
                            }
                            if ((++processCount % MAIN_TIMER_INTERVAL_MAINTENANCE) == 0)
                            {
                                Thread.Sleep(MAIN_TIMER_INTERVAL_MAINTENANCE);
                            }
                        }
                        if (errCount > 0)
                        {
                            type = Notification.TypeNotificationCode.MainDataInitError;
                            Log.WriteLog(string.Format(@"音声およびログの初期化失敗。ダウンロードモジュール - ログファイル削除失敗。{0}ファイル", errCount), Log.TypeNLog.Warn);
                        }
                    }

                    // Delete VoiceConverter log
                    errCount = 0;
                    path = string.Format(@"{0}\{1}", _func.GetStartupPath(), @"VoiceConverter");
                    if (Directory.Exists(path))
                    {
                        files = Directory.GetFiles(path);
                        for (int i = 0; i < files.Length; i++)
                        {
                            // VCSLog.conf is kept, and it is not counted toward the pacing
                            // counter.
                            if (Path.GetFileName(files[i]) != @"VCSLog.conf")
                            {
                                if (!func.DeleteFile(files[i], false, false))
                                {
                                    errCount++;
                                }
                                if ((++processCount % MAIN_TIMER_INTERVAL_MAINTENANCE) == 0)
                                {
                                    Thread.Sleep(MAIN_TIMER_INTERVAL_MAINTENANCE);
                                }
                            }
                        }
                        if (errCount > 0)
                        {
                            type = Notification.TypeNotificationCode.MainDataInitError;
                            Log.WriteLog(string.Format(@"音声およびログの初期化失敗。VoiceConverter - ログファイル削除失敗。{0}ファイル", errCount), Log.TypeNLog.Warn);
                        }
                    }
                }
                else
                {
                    type = Notification.TypeNotificationCode.MainDataInitError;
                    Log.WriteLog(@"音声およびログの初期化失敗。データベース削除失敗。", Log.TypeNLog.Warn);
                }
            }
            catch (Exception e)
            {
                type = Notification.TypeNotificationCode.MainDataInitError;
                Log.WriteLog(string.Format(@"音声およびログの初期化失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            finally
            {
                // Notify Message
                _notificationData.WriteNotification(type);
                Log.WriteLog(@"音声およびログの初期化終了。", Log.TypeNLog.Info);
            }
        }

        /// <summary>
        /// Static entry for starting a language model build. The state moves to CreateModel only
        /// when both InitCreateModel and CreateModelWordFile succeed; otherwise MainStatus is left
        /// unchanged.
        /// </summary>
        public static void CreateModelRequest()
        {
            if (_rdModel.InitCreateModel())
            {
                if (_rdModel.CreateModelWordFile())
                {
                    MainStatus = TypeMainStatus.CreateModel;
                }
            }
        }

        /// <summary>
        /// Only sets the state; the next main tick ends the process.
        /// </summary>
        public static void DatabaseNoneRequest()
        {
            MainStatus = TypeMainStatus.DatabaseNone;
        }

        /// <summary>
        /// Writes to the Windows event log only when AutoLog is on and an EventLog object exists,
        /// always logs the ID and message through NLog, and swallows any exception so that
        /// reporting a failure cannot throw.
        /// </summary>
        private void WriteEventLog(string msg, EventLogEntryType type, int id)
        {
            try
            {
                if ((this.EventLog != null) && this.AutoLog)
                {
                    this.EventLog.WriteEntry(msg, type, id);
                }
                Log.WriteLog(string.Format(@"RS-100 起動失敗。{0}：{1}", id, msg), Log.TypeNLog.Error);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called once when startup completes, just before the start notification, and acts only
        /// when Debug is set in the config.
        /// </summary>
        private void TestStart()
        {
            if (ConfigData!.Data.Debug != null)
            {
            }
        }

        /// <summary>
        /// The API server and task manager are disposed whether or not disposing is true; the
        /// designer container is disposed only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_apiServer != null)
            {
                _apiServer.Dispose();
            }
            if (_task != null)
            {
                _task.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AutoLog = true;
            this.CanHandleSessionChangeEvent = true;
            this.CanShutdown = true;
            this.ServiceName = @"VR-RS100";
        }
    }
}
