/*
 * Polls a phone recording source on a timer and copies new call recordings into a local download
 * folder, either over FTPS from a device or from a cloud storage API after a browser OAuth login.
 * StartDownload prepares the paths, a SQLite work list and a JSON progress file, then starts one
 * background task that loops: wait, connect or authenticate, retry rows of the error table, then
 * list and download each day from _searchStartDate up to today. Per-day listings insert rows into
 * t_DownloadList, and failed downloads are copied to t_DownloadErrorList with a retry count.
 * _downloadCompleteDate is persisted, and each session restarts from the day after it.
 */
using VRRS100.Logic.Sys;
using FluentFTP;
using FluentFTP.GnuTLS;
using FluentFTP.GnuTLS.Enums;
using FluentFTP.Streams;
using FluentFTP.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using VR_RS100_Download.Info;
using VR_RS100_Download.Json;
using System.Data.SQLite;
using VR_RS100_Download.Sys;

namespace VR_RS100_Download.Logic
{
    /// <summary>
    /// Holds all state for one background downloader: settings copied in by StartDownload, the
    /// per-step SQLite connection in _sqlConn, the FTP client or the HTTP client, the OAuth tokens,
    /// and the search dates shared by the session methods. Only one session runs at a time, on the
    /// task started by StartDownload, and no locks are taken around these fields. The cancellation
    /// source is static, so each StartDownload replaces the one that Dispose cancels.
    /// </summary>
    public class Download : IDisposable
    {
        // 接続先のアドレス
        private const string HOME_ADDRESS = @"http://localhost:8085";

        // (共通)データダウンロード間隔のデフォルト値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_DEFAULT = 60;

        // (共通)データダウンロード間隔の最小値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_MIN = 30;

        // (共通)データダウンロード間隔の最大値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_MAX = 300;

        // (共通)初回のデータダウンロード開始までの時間のデフォルト値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_FIRST_DEFAULT = 120;

        // (共通)初回のデータダウンロード開始までの時間の最小値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_FIRST_MIN = 30;

        // (共通)初回のデータダウンロード開始までの時間の最大値
        private const int TIME_DATA_DOWNLOAD_INTERVAL_FIRST_MAX = 300;

        // (共通)FTPサーバとの接続の間隔(ミリ秒)
        private const int TIME_DATA_SLEEP_CONNECT_INTERVAL = 1000;

        // (共通)データダウンロードの間隔(ミリ秒)
        private const int TIME_DATA_SLEEP_DOWNLOAD_INTERVAL = 100;

        // (共通)タスクが完了するまでの時間(ミリ秒)
        private const int TIME_DATA_SLEEP_TASK_IS_COMPLETED = 5000;

        // (共通)ダウンロード失敗時の再試行回数
        private const int DOWNLOAD_FILE_RETRY = 3;

        // (共通)その日のデータなし
        private const int DOWNLOAD_FILE_NOT_TARGET = -1;

        // (共通)9時間
        private const int TIME_ZONE_JST = 9;


        // (FTP)データのソケット内ポーリングタイムアウト時間(ミリ秒)
        private const int TIME_DATA_SOCKET_POLLING = 3000;

        // (FTP)Type S/M のパス
        private const string PATH_FTP_MAIN_DEVICE_TYPE_SM = @"/sda/vm/box/stereo/stereo/";

        // (FTP)Type S/M の確認用パス
        private const string PATH_FTP_MAIN_DEVICE_TYPE_SM_STEREO = @"/sda/vm/box/stereo/";

        // (FTP)Type L のパス
        private const string PATH_FTP_MAIN_DEVICE_TYPE_L = @"/";


        // (クラウド)タイムアウト時間(ミリ秒)
        private const int TIME_DATA_TIMEOUT_AUTH = 600000;

        // (クラウド)リクエスト多すぎの場合のダウンロード間隔
        private const int TIME_DATA_DOWNLOAD_INTERVAL_TOO_MANY_REQUESTS = 300;

        // (クラウド)ストリームのバッファサイズ
        private const int DOWNLOAD_DEFAULT_BUFFER_SIZE = 81920;


        // (認証)リダイレクトURI
        private const string PARAM_REDIRECT_URI = "https://localhost/cfs/callback";

        // (認証)スコープ
        private const string PARAM_SCOPE = "openid email offline_access profile";

        // (認証)パラメータ
        private const string PARAM_RESPONSE_TYPE = "code";

        // (認証)オーディエンス
        private const string PARAM_AUDIENCE = @"https://api.fileforce.jp/";

        // (認証)グラントタイプ トークン
        private const string PARAM_GRANT_TYPE_TOKEN = "authorization_code";

        // (認証)グラントタイプ リフレッシュトークン
        private const string PARAM_GRANT_TYPE_REFRESH_TOKEN = "refresh_token";


        // ローカルボイスの格納パス
        private const string PATH_LOCAL_VOICE = "Voice";

        // 作業用ディレクトリ名
        private const string PATH_TEMP = "temp";


        // 取得リスト／リトライ失敗リストのデータベースファイル名
        private const string FILE_DOWNLOAD_DB = "download.db";


        // html
        private const string FILE_LOGIN_SUCCESS_HTML = "LoginSuccess.html";

        // html
        private const string FILE_LOGIN_SUCCESS_NO_HTML = @"<html><head><meta http-equiv='Content-Type' content='text/html; charset=UTF-8'></head><body>ログイン成功。<br />本ページは閉じていただき、音声テキスト化アプリケーション RS-100をご利用ください。</body></html>";


        // ファイル名のパラメータの数
        private const int MAX_NUM_PARAM = 10;


        // ファイル名の０文字目のアドレス
        private const int OFFSET_ADDRESS = 0;

        // ファイル名の１文字目のアドレス
        private const int OFFSET_PARTY_ADDRESS = 1;

        // ファイル名の２文字目の内線番号
        private const int OFFSET_EXTENSION_NUMBER = 2;

        // ファイル名の３文字目の着信／発信
        private const int OFFSET_CALLING_CALLED = 3;

        // ファイル名の４～１２文字目の録音開始日時
        private const int OFFSET_REC_START_TIME = 4;

        // ファイル名の１３～２１文字目の録音終了日時
        private const int OFFSET_REC_END_TIME = 5;

        // ファイル名の２２～２６文字目のホスト名
        private const int OFFSET_DEVICE_HOST_NAME = 6;

        // ファイル名の２７～２８文字目のチャンネル番号
        private const int OFFSET_CHANNEL_NUMBER = 7;

        // ファイル名の２９～３４文字目のコールID
        private const int OFFSET_CALL_ID = 8;

        // ファイル名の３８～４１文字目の拡張
        private const int OFFSET_REVISION_EXTENSION = 9;


        // ファイル名の０文字目のアドレスのサイズ
        private const int LEN_ADDRESS = 64;

        // ファイル名の２文字目の内線番号のサイズ
        private const int LEN_EXTENSION_NUMBER = 4;

        // ファイル名の３文字目の着信／発信のサイズ
        private const int LEN_CALLING_CALLED = 1;

        // ファイル名の録音開始日時 / 録音終了日時のサイズ
        private const int LEN_DATETIME = 14;

        // ファイル名の２７～２８文字目のチャンネル番号のサイズ
        private const int LEN_CHANNEL_NUMBER = 2;

        // ファイル名の２９～３４文字目のコールIDのサイズ
        private const int LEN_CALL_ID = 6;

        // ファイル名の３８～４１文字目の拡張のサイズ
        private const int LEN_REVISION = 4;

        // ファイル名のホスト名： Type S
        private const string PARAM_DEVICE_HOST_NAME_TYPE_S = @"zx2sme";

        // ファイル名のホスト名：Type S/M
        private const string PARAM_DEVICE_HOST_NAME_TYPE_M = @"zx2mme";

        // ファイル名のホスト名：Type L
        private const string PARAM_DEVICE_HOST_NAME_TYPE_L = @"zx2voc";

        // ファイル名の拡張
        private const string PARAM_REVISION = @"0000";


        // データベース テーブル 取得リスト
        private const string SQL_TABLE_DOWNLOAD_LIST = "t_DownloadList";


        // FTPサーバの場合 テーブル作成
        private const string SQL_CREATE_TABLE_DOWNLOAD_LIST = "CREATE TABLE t_DownloadList(" +
            "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "RecStartTime TEXT NOT NULL DEFAULT '', " +
            "RecEndTime TEXT NOT NULL DEFAULT '', " +
            "FileName TEXT NOT NULL DEFAULT '', " +
            "FullName TEXT NOT NULL DEFAULT '', " +
            "FileSize INTEGER NOT NULL DEFAULT 0, " +
            "FileId TEXT NOT NULL DEFAULT '', " +
            "ParentId TEXT NOT NULL DEFAULT '', " +
            "Usage INTEGER NOT NULL DEFAULT 0, " +
            "Retry INTEGER NOT NULL DEFAULT 0)";

        // FTPサーバの場合 インサート
        private const string SQL_INSERT_DOWNLOAD_FTP = "INSERT INTO " + SQL_TABLE_DOWNLOAD_LIST +
            "(RecStartTime, RecEndTime, FileName, FullName, FileSize, Usage) " +
            "SELECT @recstarttime, @recendtime, @filename, @fullname, @filesize, @usage " +
            "WHERE NOT EXISTS " +
            "(SELECT 1 FROM " + SQL_TABLE_DOWNLOAD_LIST + " WHERE FileName = @filename);";

        // クラウドストレージの場合 インサート
        private const string SQL_INSERT_DOWNLOAD_CLOUD_STORAGE = "INSERT INTO " + SQL_TABLE_DOWNLOAD_LIST +
            "(RecStartTime, RecEndTime, FileName, FullName, FileSize, FileId, ParentId, Usage) " +
            "SELECT @recstarttime, @recendtime, @filename, @fullname, @filesize, @fileid, @parentid, @usage " +
            "WHERE NOT EXISTS " +
            "(SELECT 1 FROM " + SQL_TABLE_DOWNLOAD_LIST + " WHERE FileName = @filename);";

        // FTPサーバの場合 セレクト
        private const string SQL_SELECT_DOWNLOAD_FTP = "SELECT ID, RecStartTime, RecEndTime, FileName, FullName, FileSize, Usage, Retry FROM " + SQL_TABLE_DOWNLOAD_LIST +
            " ORDER BY RecStartTime ASC, RecEndTime ASC;";

        // クラウドストレージの場合 セレクト
        private const string SQL_SELECT_DOWNLOAD_CLOUD_STORAGE = "SELECT ID, RecStartTime, RecEndTime, FileName, FullName, FileSize, FileId, ParentId, Usage, Retry FROM " + SQL_TABLE_DOWNLOAD_LIST +
            " ORDER BY RecStartTime ASC, RecEndTime ASC;";

        // デリート
        private const string SQL_DELETE_DOWNLOAD_RECORD = "DELETE FROM " + SQL_TABLE_DOWNLOAD_LIST + " WHERE ID = {0}";


        // データベース テーブル リトライ失敗リスト
        private const string SQL_TABLE_DOWNLOAD_ERROR_LIST = "t_DownloadErrorList";


        // FTPサーバの場合 テーブル作成
        private const string SQL_CREATE_TABLE_DOWNLOAD_ERROR_LIST = "CREATE TABLE t_DownloadErrorList(" +
            "ID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, " +
            "RecStartTime TEXT NOT NULL DEFAULT '', " +
            "RecEndTime TEXT NOT NULL DEFAULT '', " +
            "FileName TEXT NOT NULL DEFAULT '', " +
            "FullName TEXT NOT NULL DEFAULT '', " +
            "FileSize INTEGER NOT NULL DEFAULT 0, " +
            "FileId TEXT NOT NULL DEFAULT '', " +
            "ParentId TEXT NOT NULL DEFAULT '', " +
            "Usage INTEGER NOT NULL DEFAULT 0, " +
            "Retry INTEGER NOT NULL DEFAULT 0)";

        // FTPサーバの場合 インサート
        private const string SQL_INSERT_DOWNLOAD_ERROR_FTP = "INSERT INTO " + SQL_TABLE_DOWNLOAD_ERROR_LIST +
            "(RecStartTime, RecEndTime, FileName, FullName, FileSize, Usage, Retry) " +
            "SELECT @recstarttime, @recendtime, @filename, @fullname, @filesize, @usage, @retry " +
            "WHERE NOT EXISTS " +
            "(SELECT 1 FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST + " WHERE FileName = @filename);";

        // クラウドストレージの場合 インサート
        private const string SQL_INSERT_DOWNLOAD_ERROR_CLOUD_STORAGE = "INSERT INTO " + SQL_TABLE_DOWNLOAD_ERROR_LIST +
            "(RecStartTime, RecEndTime, FileName, FullName, FileSize, FileId, ParentId, Usage, Retry) " +
            "SELECT @recstarttime, @recendtime, @filename, @fullname, @filesize, @fileid, @parentid, @usage, @retry " +
            "WHERE NOT EXISTS " +
            "(SELECT 1 FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST + " WHERE FileName = @filename);";

        // FTPサーバの場合 セレクト
        private const string SQL_SELECT_DOWNLOAD_ERROR_FTP = "SELECT ID, RecStartTime, RecEndTime, FileName, FullName, FileSize, Usage, Retry FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST +
            " WHERE Retry IS NOT {0} ORDER BY RecStartTime ASC, RecEndTime ASC;";

        // クラウドストレージの場合 セレクト
        private const string SQL_SELECT_DOWNLOAD_ERROR_CLOUD_STORAGE = "SELECT ID, RecStartTime, RecEndTime, FileName, FullName, FileSize, FileId, ParentId, Usage, Retry FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST +
            " WHERE Retry IS NOT {0} ORDER BY RecStartTime ASC, RecEndTime ASC;";

        // デリート
        private const string SQL_DELETE_DOWNLOAD_ERROR_RECORD = "DELETE FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST + " WHERE ID = {0}";

        // アップデート
        private const string SQL_UPDATE_DOWNLOAD_ERROR_RECORD_RETRY = "UPDATE " + SQL_TABLE_DOWNLOAD_ERROR_LIST + " SET Retry = {0} WHERE ID = {1}";

        // その日のファイル名なしの場合 セレクト
        private const string SQL_SELECT_DOWNLOAD_ERROR__RECORDRETRY_OVER = "SELECT ID, RecStartTime FROM " + SQL_TABLE_DOWNLOAD_ERROR_LIST +
            " WHERE Retry = ({0});";


        // デリートテーブル 
        private const string SQL_DELETE_TABLE = "DELETE FROM {0}";

        // テーブルシーケンス テーブル 
        private const string SQL_DELETE_TABLE_SEQUENCE = "DELETE FROM sqlite_sequence WHERE name = '{0}'";

        // バキューム 
        private const string SQL_VACUUM = "VACUUM";


        // FTP返信コード 接続成功
        private const int FTP_CONNECT_SUCCESS = 0;

        // FTP返信コード 接続タイムアウト
        private const int FTP_CONNECT_ERROR_TIMEOUT = 1;

        // FTP返信コード 接続失敗(TLSエラー)
        private const int FTP_CONNECT_ERROR_TLS_NEGOTIATION = 2;

        // FTP返信コード 接続失敗(認証エラー)
        private const int FTP_CONNECT_ERROR_AUTHENTICATION = 3;

        // FTP返信コード 接続失敗(コマンドエラー)
        private const int FTP_CONNECT_ERROR_COMMAND = 4;

        // FTP返信コード 接続失敗(その他)
        private const int FTP_CONNECT_ERROR_OTHER = 5;

        // FTP返信コード 取得成功
        private const int FTP_LISTING_SUCCESS = 0;

        // FTP返信コード 取得失敗
        private const int FTP_LISTING_ERROR = 1;

        // FTP返信コード ダウンロード成功
        private const int FTP_DOWNLOAD_SUCCESS = 0;

        // FTP返信コード ダウンロードキャンセル(ユーザーキャンセル)
        private const int FTP_DOWNLOAD_ERROR_CANCEL = 1;

        // FTP返信コード ダウンロードキャンセル(コール失敗)
        private const int FTP_DOWNLOAD_ERROR_ABORT = 2;

        // FTP返信コード ダウンロード失敗(ファイルなし)
        private const int FTP_DOWNLOAD_ERROR_FILE_NONE = 3;

        // FTP返信コード ダウンロード失敗(ファイルサイズ不一致)
        private const int FTP_DOWNLOAD_ERROR_FILE_SIZE = 4;

        // FTP返信コード ダウンロード失敗(リネーム失敗)
        private const int FTP_DOWNLOAD_ERROR_RENAME = 5;


        // クラウドストレージ返信コード ダウンロード成功
        private const int CLOUD_DOWNLOAD_SUCCESS = 0;

        // クラウドストレージ返信コード ダウンロードキャンセル(ユーザーキャンセル)
        private const int CLOUD_DOWNLOAD_ERROR_CANCEL = 1;

        // クラウドストレージ返信コード ダウンロードキャンセル(コール失敗)
        private const int CLOUD_DOWNLOAD_ERROR_ABORT = 2;

        // クラウドストレージ返信コード ダウンロード失敗(ファイルなし)
        private const int CLOUD_DOWNLOAD_ERROR_FILE_NONE = 3;

        // クラウドストレージ返信コード ダウンロード失敗(ファイルサイズ不一致)
        private const int CLOUD_DOWNLOAD_ERROR_FILE_SIZE = 4;

        // クラウドストレージ返信コード ダウンロード失敗(リネーム失敗)
        private const int CLOUD_DOWNLOAD_ERROR_RENAME = 5;

        // クラウドストレージ返信コード 失敗(認証エラー)
        private const int CLOUD_DOWNLOAD_ERROR_AUTH = 6;

        // クラウドストレージ返信コード 失敗(未認証)
        private const int CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED = 7;

        // クラウドストレージ返信コード 失敗(リクエスト多すぎ)
        private const int CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS = 8;


        // HTTPステータスコード 429(リクエスト多すぎ)
        private const int HTTP_STATUS_CODE_TOO_MANY_REQUESTS = 429;


        // ダウンロードクライアント - タスク
        public Task<bool> _taskDownloadClient = null;

        // ダウンロードクライアント - キャンセルトークン
        public static CancellationTokenSource _ctsDownloadClient = null;


        // アプリケーション再起動
        private bool _appRestart = false;

        /// <summary>
        /// Set to true only by FtpDownload, when a file transfer ends cancelled or aborted. Nothing
        /// in this class reads the flag back or clears it, so the owner decides what to do with it
        /// and must reset it itself.
        /// </summary>
        public bool AppRestart
        {
            get { return this._appRestart; }
            set { this._appRestart = value; }
        }


        // ダウンロード中
        private bool _downloading = false;

        // ダウンロード中
        public bool Downloading
        {
            // True while a session runs. The task loops set it before FtpSession or
            // CloudStorageSession and clear it afterwards and again in their finally blocks, so it
            // is false during the wait between sessions.
            get { return this._downloading; }
            set { this._downloading = value; }
        }


        // (FTP)ホスト
        private string _ftpIpAddress = "";

        // (FTP)ポート番号
        private int _ftpPort = 21;

        // (FTP)ユーザー名
        private string _ftpUserName = "";

        // (FTP)パスワード
        private string _ftpPassword = "";

        // (FTP)FTPクライアント
        private AsyncFtpClient _ftpClient = null;


        // (クラウド)制御用HTTPインスタンス
        private HttpClient _httpClient = null;

        // (クラウド)ログインした日時
        private DateTime? _loginDateTime;

        // (クラウド)トークンを取得した日時
        private DateTime? _tokenDateTime;


        // (クラウド)サービス名
        private string _nameCloudStorage = "";

        // (クラウド)認証API エンドポイント
        private string _endpointAuthenticationApi = "";

        // (クラウド)ファイルフォースAPI エンドポイント
        private string _endpointFileforceApi = "";

        // (クラウド)クライアントID
        private string _clientId = "";

        // (クラウド)OEM ID
        private string _oemId = "";

        // (クラウド)アクセストークン
        private string _accessToken = "";

        // (クラウド)ID トークン
        private string _idToken = "";

        // (クラウド)更新トークン
        private string _refreshToken = "";

        // (クラウド)更新トークンを取り消し
        public bool _revokeRefreshToken = false;

        // (クラウド)User-Agent      
        private string _userAgent = "";


        // (クラウド)フォルダパスをIDに変換
        private string PATH_CLOUD_ROOT_ID = @"folder.root";

        // (クラウド)全社共有
        private string PATH_CLOUD_SHARE = "全社共有";

        // (クラウド)フォルダパス
        private string _pathNameCloudStorage = "";

        // (クラウド)フォルダID
        private string _pathIdCloudStorage = "";


        // (クラウド)認証のタイムアウト
        private System.Timers.Timer _timerTimeoutAuth;

        // (クラウド)認証用HTTPインスタンス
        private HttpListener _httpListener;


        // 設定項目
        private InfoSetting _infoSetting;

        // ダウンロード情報
        private InfoDownload _infoDownload;

        // (共通)フォルダパス データ
        private string _pathData = "";

        // (共通)フォルダパス ダウンロード
        private string _pathDownload = "";

        // (共通)ファイル ダウンロード情報のパス
        private string _fileDownloadInfo = "";

        // (共通)データダウンロード間隔
        private uint _downloadInterval;

        // (共通)初回ダウンロード開始
        private uint _downloadIntervalFirst;

        // (共通)次回ダウンロード対象日
        private DateTime _searchStartDate;

        // (共通)取得ファイルの有無
        private int _searchResult;

        // (共通)メイン機種タイプ Type S(zx2sme), Type S/M(zx2mme), Type L(zx2voc)
        private int _mainDeviceType = DEFINE_MainDeviceType._Unconfirmed;

        // (共通)内線番号
        private string _extensionNumber = "";

        // (共通)ダウンロード完了日
        private DateTime _downloadCompleteDate;

        // (共通)最後に取得失敗リストのクリーンアップを行った日時
        private DateTime? _cleanupDateTime;

        // (共通)データベース接続
        private SQLiteConnection _sqlConn = null;

        // Function
        Function _func = new Function();


        /// <summary>
        /// Only clears references, and nothing runs until StartDownload. Setting the static
        /// cancellation source to null here also drops the reference left by any earlier instance.
        /// </summary>
        public Download()
        {
            this._taskDownloadClient = null;
            _ctsDownloadClient = null;
            this._httpListener = null;
        }

        /// <summary>
        /// Stops the OAuth listener first, so that a DoOAuthAsync blocked waiting for the browser
        /// redirect is released. It then cancels the running task, waits for it, and disposes both
        /// the task and the token. Every exception is logged rather than thrown, so the owner's
        /// shutdown continues.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // 認証のWebリスナー停止
                HttpListenerStop();


                // ダウンロードクライアント
                if (this._taskDownloadClient != null && !this._taskDownloadClient.IsCompleted)
                {
                    // キャンセルリクエスト
                    _ctsDownloadClient.Cancel();
                }
                // Waits at most TIME_DATA_SLEEP_TASK_IS_COMPLETED (5000 ms). The wait loops notice
                // cancellation within about a second, but a transfer in progress may outlast this
                // wait, and DisposeTask then has to deal with a task that has not finished.
                this._taskDownloadClient.Wait(TIME_DATA_SLEEP_TASK_IS_COMPLETED);


                // タスクの停止
                DisposeTask(ref _taskDownloadClient, ref _ctsDownloadClient);
            }
            catch(ObjectDisposedException ex)
            {
                Log.WriteLog($"Dispose: {ex.Message}", Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"Dispose: {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // タスクの停止
        private void DisposeTask(ref Task<bool> task, ref CancellationTokenSource token)
        {
            // Cancels the task if it is still running, then disposes the token and the task.
            // Task.Dispose throws InvalidOperationException for a task that has not completed, and
            // the matching catch logs it. The finally block still sets both ref arguments to null,
            // so the caller's fields are cleared in every case and a second call does nothing.
            try
            {
                if (task != null)
                {
                    if(token != null)
                    {
                        // キャンセルリクエスト
                        if(!task.IsCompleted) token.Cancel();
                        token.Dispose();
                    }
                    task.Dispose();
                }
            }
            catch (ObjectDisposedException ex)
            {
                Log.WriteLog($"DisposeTask (ObjectDisposedException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (AggregateException ex)
            {
                Log.WriteLog($"DisposeTask (AggregateException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"DisposeTask (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"DisposeTask: {ex.Message}", Log.TypeNLog.Warn);
            }
            finally
            {
                token = null;
                task = null;
            }
        }

        // データベースの作成
        private bool CreateDatabese()
        {
            // Creates download.db with both tables when the file is missing; if the file exists,
            // its two tables are emptied instead. StartDownload calls this only after finding the
            // file absent. On failure the cause is logged and false is returned.
            string fileDownloadDB;
            bool result = false;

            try
            {
                // データベースファイル名
                fileDownloadDB = $@"{this._pathDownload}\{FILE_DOWNLOAD_DB}";

                // データベースファイルの有無
                if (!File.Exists(fileDownloadDB))
                {
                    // データベースファイルの作成
                    SQLiteConnection.CreateFile(fileDownloadDB);

                    // データベース接続設定
                    var sqlConnectionStringBuilder = new SQLiteConnectionStringBuilder
                    {
                        DataSource = fileDownloadDB
                    };
                    // The new connection is stored in _sqlConn so that CloseDatabese below can
                    // close and release it. Leaving _sqlConn null afterwards matches the
                    // open-per-step pattern that every other database method follows.
                    this._sqlConn = new SQLiteConnection(sqlConnectionStringBuilder.ToString());
                    this._sqlConn.Open();

                    // コマンドの設定
                    var cmd = new SQLiteCommand(this._sqlConn)
                    {
                        // テーブルの作成 - 取得リスト
                        CommandText = SQL_CREATE_TABLE_DOWNLOAD_LIST
                    };
                    // Both tables share one column set, so a row can be copied from the work list
                    // to the error list unchanged. FileId and ParentId stay empty for FTP rows,
                    // and Retry defaults to 0.
                    cmd.ExecuteNonQuery();

                    // テーブルの作成 - 取得失敗リスト
                    cmd.CommandText = SQL_CREATE_TABLE_DOWNLOAD_ERROR_LIST;
                    cmd.ExecuteNonQuery();

                    // コマンドの終了
                    cmd.Dispose();

                    // データベース接続の終了
                    CloseDatabese();
                }
                else
                {
                    // テーブル データ内容の削除
                    DeleteTable(SQL_TABLE_DOWNLOAD_LIST);
                    // For an existing file the schema is kept. DeleteTable empties each table,
                    // resets its autoincrement counter and vacuums the file, and it closes the
                    // connection after each call.
                    DeleteTable(SQL_TABLE_DOWNLOAD_ERROR_LIST);
                }

                // 結果確定
                result = true;
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"CreateDatabese(SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CreateDatabese: {ex.Message}", Log.TypeNLog.Warn);
            }

            // 結果を返します
            return result;
        }

        // データベースの接続
        private bool OpenDatabese()
        {
            // Opens _sqlConn lazily and returns true if it is already set, without checking its
            // state. Callers pair it with CloseDatabese in a finally block, so each listing,
            // download or cleanup step works on a fresh connection. On failure it logs the error
            // and returns false, and the callers then skip their work.
            string fileDownloadDB;
            bool result = false;

            try
            {
                // データベースへの接続
                if (this._sqlConn == null)
                {
                    // データベースファイル名
                    fileDownloadDB = $@"{this._pathDownload}\{FILE_DOWNLOAD_DB}";

                    // データベース接続設定
                    var sqlConnectionStringBuilder = new SQLiteConnectionStringBuilder
                    {
                        DataSource = fileDownloadDB
                    };
                    this._sqlConn = new SQLiteConnection(sqlConnectionStringBuilder.ToString());
                    this._sqlConn.Open();
                }

                // 結果確定
                result = true;
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"OpenDatabese(SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"OpenDatabese: {ex.Message}", Log.TypeNLog.Warn);
            }

            // 結果を返します
            return result;
        }

        // テーブル データ内容の削除
        private void DeleteTable(string table)
        {
            // Empties one table with three statements: delete all rows, remove the table's
            // sqlite_sequence entry, then VACUUM. The table name is formatted straight into the
            // SQL, so it must be one of the two table constants. The connection is closed at the
            // end even if the caller had it open.
            try
            {
                // データベースの接続
                if (this._sqlConn == null)
                {
                    if (!OpenDatabese()) return;
                }

                // コマンドの設定
                var cmd = new SQLiteCommand(this._sqlConn)
                {
                    CommandText = string.Format(SQL_DELETE_TABLE, table)
                };
                cmd.ExecuteNonQuery();

                // SQLite keeps the last AUTOINCREMENT value for each table in sqlite_sequence.
                // Removing the row makes the next insert get ID 1 again, instead of continuing
                // from the old maximum.
                cmd.CommandText = string.Format(SQL_DELETE_TABLE_SEQUENCE, table);
                cmd.ExecuteNonQuery();

                // VACUUM rebuilds the database file so that the pages freed by the delete are
                // returned and the file shrinks. It must run outside any transaction, and none is
                // open here.
                cmd.CommandText = SQL_VACUUM;
                cmd.ExecuteNonQuery();

                // コマンドの終了
                cmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"DeleteTable(SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"DeleteTable: {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // データベースの切断
        private void CloseDatabese()
        {
            // Closes and disposes the connection and sets _sqlConn to null, so the next
            // OpenDatabese builds a new one. With no connection it does nothing, which lets every
            // finally block call it without a check.
            try
            {
                // データベースからの切断
                if (this._sqlConn != null)
                {
                    if (this._sqlConn.State != System.Data.ConnectionState.Closed)
                    {
                        this._sqlConn.Close();
                    }
                    this._sqlConn.Dispose();
                    this._sqlConn = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CloseDatabese: {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // 取得失敗リストのクリーンアップ
        private void CleanupDownloadErrorList(
            CancellationToken token
            )
        {
            // Deletes error-list rows that have been given up on (Retry =
            // DOWNLOAD_FILE_NOT_TARGET, -1) once their recording started more than 27 hours ago.
            // It does this work at most once an hour. _cleanupDateTime records the last successful
            // pass and is not changed when a pass fails, so a failed pass is tried again on the
            // next session instead of an hour later.
            int id;
            string recStartTime;
            List<int> listDeleteId = new List<int>();
            SQLiteCommand sqlCmd = null;
            SQLiteDataReader sqlReader = null;


            try
            {
                // 日時
                DateTime currentDateTime = DateTime.Now;
                // timeSpanHour sets the one-hour gap between passes, and timeSpanDay is 1 day 3
                // hours. Example: at 12:00, a given-up row whose recording started at 08:59 the
                // previous day is deleted, while one that started at 09:01 is kept.
                TimeSpan timeSpanHour = new TimeSpan(0, 1, 0, 0);
                TimeSpan timeSpanDay = new TimeSpan(1, 3, 0, 0);

                // 前回のクリーンアップから1時間経過した場合にクリーンアップ実施
                if (this._cleanupDateTime != null && currentDateTime < this._cleanupDateTime + timeSpanHour) return;

                // データベースの接続
                if (!OpenDatabese()) return;

                // コマンドの設定
                sqlCmd = new SQLiteCommand(this._sqlConn);

                // その日のデータなしに該当する内容の取得
                sqlCmd.CommandText = string.Format(SQL_SELECT_DOWNLOAD_ERROR__RECORDRETRY_OVER, DOWNLOAD_FILE_NOT_TARGET);
                // Only rows marked -1 by the download methods are read. Rows still waiting for a
                // retry are never removed here, however old they are.
                sqlReader = sqlCmd.ExecuteReader();

                // 読込む
                while (sqlReader.Read())
                {
                    // 行
                    id = int.Parse(sqlReader["ID"].ToString());
                    // RecStartTime is the 14-digit yyyyMMddHHmmss field of the file name.
                    // CheckDateTime checked it before the row was first inserted, so the fixed
                    // Substring positions below find the year, month, day, hour, minute and
                    // second.
                    recStartTime = sqlReader["RecStartTime"].ToString();

                    // 削除対象
                    if (new DateTime(int.Parse(recStartTime.Substring(0, 4)), int.Parse(recStartTime.Substring(4, 2)), int.Parse(recStartTime.Substring(6, 2)),
                            int.Parse(recStartTime.Substring(8, 2)), int.Parse(recStartTime.Substring(10, 2)), int.Parse(recStartTime.Substring(12, 2)))
                        < (currentDateTime - timeSpanDay))
                    {
                        listDeleteId.Add(id);
                    }

                    // Cancellation stops reading further rows, but the IDs already collected are
                    // still deleted below before the method returns.
                    if (token.IsCancellationRequested) break;
                }

                // クローズ
                sqlReader.Close();

                // レコードの削除
                foreach (int deleteId in listDeleteId)
                {
                    // The deletes run only after the reader is closed, because the same command
                    // object is reused for them. Each ID is formatted into the statement text.
                    long id64 = deleteId;

                    SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                    // 行
                    sqlCmd.CommandText = string.Format(SQL_DELETE_DOWNLOAD_ERROR_RECORD, id64);
                    if (sqlCmd.ExecuteNonQuery() != 1)
                    {
                        transaction.Rollback();
                    }

                    transaction.Commit();
                }

                // バキューム
                sqlCmd.CommandText = SQL_VACUUM;
                // VACUUM reclaims the space of the deleted rows. The pass time is stored only
                // after this succeeds; an exception skips that step, so the next session tries
                // again instead of waiting an hour.
                sqlCmd.ExecuteNonQuery();

                // 完了した日時
                this._cleanupDateTime = currentDateTime;
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"CleanupDownloadErrorList(SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CleanupDownloadErrorList: {ex.Message}", Log.TypeNLog.Warn);
            }
            finally
            {
                // クローズ
                if (sqlReader != null) sqlReader.Close();

                // コマンドの終了
                if (sqlCmd != null) sqlCmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }
        }

        // ダウンロード完了日の更新
        private void UpdateDownloadCompleteDate(DateTime downloadCompleteDate)
        {
            // Stores the date as an eight-digit yyyyMMdd string (four-digit year, zero-padded
            // month and day) and rewrites download.json at once, so a restart resumes from the day
            // after it. StartDownload reads the string back with the same fixed Substring
            // positions. A write failure is only logged, and the in-memory _downloadCompleteDate
            // is not touched here.
            try
            {
                // ダウンロード完了日
                this._infoDownload.Data.DownloadCompleteDate = $"{downloadCompleteDate.Year:0000}{downloadCompleteDate.Month:00}{downloadCompleteDate.Day:00}";

                // ダウンロード情報更新
                this._infoDownload.SetJsonDownload(this._fileDownloadInfo, this._infoDownload.Data);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"UpdateDownloadCompleteDate: {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // メイン機種種別の更新
        private void UpdateMainDeviceType()
        {
            // メイン機種種別
            this._infoDownload.Data.MainDeviceType = this._mainDeviceType;

            // ダウンロード情報更新
            this._infoDownload.SetJsonDownload(this._fileDownloadInfo, this._infoDownload.Data);
        }

        // ダウンロードの開始
        public bool StartDownload(
            InfoSetting infoSetting,
            InfoConfig infoConfig,
            InfoDownload infoDownload,
            bool clearDownloadInfo
            )
        {
            // The order of steps matters. The paths come first because download.db and
            // download.json live under them, both files must exist before the session task reads
            // them, and the search start date must be set before the task starts. Returns true
            // once setup completes; a background task is started only for the FTP usage
            // (_NxCursor) or for one of the two cloud usages (_ZHybridWorkFx, _ZVirtualOffice).
            string macAddress;
            bool result = false;
            // One day, used to derive the search start from the completion date and to derive the
            // completion date from the configured start date.
            TimeSpan timeSpanDay = new TimeSpan(1, 0, 0, 0);


            try
            {
                // フォルダパス
                this._pathData = infoConfig.Data.VoicePath;
                this._pathDownload = $@"{this._pathData}\{PATH_TEMP}\download";

                // データベース 作成
                if (!File.Exists($@"{this._pathDownload}\{FILE_DOWNLOAD_DB}") && !CreateDatabese())
                {
                    // イベントログに出力
                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DatabaseErr);
                    // Without a database nothing else is set up: an alarm is raised and false is
                    // returned before any setting is stored or any task is started.
                    return result;
                }

                // 設定項目
                this._infoSetting = infoSetting;

                // ダウンロード情報
                this._infoDownload = infoDownload;

                // ダウンロード情報ファイルのパス
                this._fileDownloadInfo = $@"{this._pathDownload}\download.json";


                // ダウンロード情報ファイルクリア
                if (clearDownloadInfo || (!clearDownloadInfo && (infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage != this._infoDownload.Data.CooperationUsage)))
                {
                    // テーブル データ内容の削除
                    DeleteTable(SQL_TABLE_DOWNLOAD_LIST);
                    // Clearing happens when the caller asks for it, or when the configured usage
                    // differs from the usage saved in download.json; rows queued under one usage
                    // are dropped by the other usage's download method anyway. Deleting the JSON
                    // file makes the next block rebuild it with an empty completion date and an
                    // unconfirmed device type. The next session therefore searches again from the
                    // configured StartDate and probes the FTP device again.
                    DeleteTable(SQL_TABLE_DOWNLOAD_ERROR_LIST);

                    // ダウンロード情報ファイルを削除します
                    File.Delete(this._fileDownloadInfo);
                }


                // ダウンロード情報ファイルが存在チェック
                if (!File.Exists(this._fileDownloadInfo))
                {
                    // ダウンロード完了日をクリア
                    this._infoDownload.Data.DownloadCompleteDate = "";

                    // 連携方式
                    this._infoDownload.Data.CooperationUsage = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage;

                    // メイン機種種別
                    this._infoDownload.Data.MainDeviceType = DEFINE_MainDeviceType._Unconfirmed;

                    // ダウンロード情報ファイルの更新
                    if (!this._infoDownload.SetJsonDownload(this._fileDownloadInfo, this._infoDownload.Data))
                    {
                        // _infoSetting and _infoDownload are already stored at this point, but no
                        // task has been started.
                        Log.WriteLog("ダウンロード情報ファイルの更新に失敗しました。", Log.TypeNLog.Warn);
                        return result;
                    }
                }


                // データダウンロード間隔
                if (infoConfig.Data.CaltevexCooperation == null || infoConfig.Data.CaltevexCooperation.Interval < TIME_DATA_DOWNLOAD_INTERVAL_MIN || infoConfig.Data.CaltevexCooperation.Interval > TIME_DATA_DOWNLOAD_INTERVAL_MAX)
                    this._downloadInterval = TIME_DATA_DOWNLOAD_INTERVAL_DEFAULT;
                else
                    this._downloadInterval = (uint)infoConfig.Data.CaltevexCooperation.Interval;


                // 初回のデータダウンロード開始までの時間
                uint downloadIntervalFirst;
                // Both waits are in seconds. Each falls back to its default when the config
                // section is missing or the value is out of range: the regular interval must lie
                // in 30–300 (otherwise 60), and the first wait must lie in 30–300 (otherwise 120).
                // Example: Interval 20 gives 60, and Interval 90 gives 90.
                if (infoConfig.Data.CaltevexCooperation == null || infoConfig.Data.CaltevexCooperation.IntervalFirst < TIME_DATA_DOWNLOAD_INTERVAL_FIRST_MIN || infoConfig.Data.CaltevexCooperation.IntervalFirst > TIME_DATA_DOWNLOAD_INTERVAL_FIRST_MAX)
                    downloadIntervalFirst = TIME_DATA_DOWNLOAD_INTERVAL_FIRST_DEFAULT;
                else
                    downloadIntervalFirst = (uint)infoConfig.Data.CaltevexCooperation.IntervalFirst;

                // A normal start varies the first wait per machine from its MAC address.
                // GetRandomValue returns a value from 31 up to the configured wait, or 31 when the
                // configured wait is 30. A start that cleared the download info uses 0 instead.
                // Because the task's wait loop is a do-while, 0 still means one one-second sleep.
                if (!clearDownloadInfo)
                {
                    // MACアドレスの取得
                    macAddress = GetMacAddress();
                    // GetMacAddress returns an empty string when no suitable interface is found,
                    // and the configured first wait is then used unchanged.
                    if (macAddress != "")
                        this._downloadIntervalFirst = (uint)GetRandomValue((int)downloadIntervalFirst, macAddress);
                    else
                        this._downloadIntervalFirst = downloadIntervalFirst;
                }
                else
                {
                    // 操作がクリアの場合 直ちに開始
                    this._downloadIntervalFirst = 0;
                }


                // ダウンロード完了日から対象日を取得
                if (this._infoDownload.Data.DownloadCompleteDate == "")
                {
                    // On a first run there is no completion date. The configured StartDate is
                    // formatted as text and its first eight characters are read as yyyyMMdd. A
                    // shorter or non-numeric value throws here, and StartDownload returns false.
                    string dateTimeStr = $"{this._infoSetting.Data.SystemSettings.Network.NTTcooperation.StartDate}";
                    this._searchStartDate = new DateTime(int.Parse(dateTimeStr.Substring(0, 4)), int.Parse(dateTimeStr.Substring(4, 2)), int.Parse(dateTimeStr.Substring(6, 2)));
                    // The completion date is set to the day before StartDate, so the rule
                    // _searchStartDate = _downloadCompleteDate + 1 day holds from the start. The
                    // session methods restore _searchStartDate from the completion date in their
                    // finally blocks. The date is written to download.json at once.
                    this._downloadCompleteDate = this._searchStartDate - timeSpanDay;

                    // ダウンロード情報ファイルの更新 - ダウンロード完了日
                    UpdateDownloadCompleteDate(this._downloadCompleteDate);
                }
                else
                {
                    // When resuming, the stored yyyyMMdd string gives the last completed day, and
                    // the search starts with the day after it. Example: a stored value for the 9th
                    // of a month starts the search on the 10th. The last day of a month rolls into
                    // the next month, because the addition is done on DateTime.
                    this._downloadCompleteDate = new DateTime(int.Parse(this._infoDownload.Data.DownloadCompleteDate.Substring(0, 4)), int.Parse(this._infoDownload.Data.DownloadCompleteDate.Substring(4, 2)), int.Parse(this._infoDownload.Data.DownloadCompleteDate.Substring(6, 2)));
                    this._searchStartDate = new DateTime(this._downloadCompleteDate.Year, this._downloadCompleteDate.Month, this._downloadCompleteDate.Day) + timeSpanDay;
                }


                // (クラウド)ログインした日時
                this._loginDateTime = null;


                // ダウンロードクライアントの開始
                _ctsDownloadClient = new CancellationTokenSource();
                // The lambdas read _ctsDownloadClient.Token when the task starts running, taking
                // it from the static field set just above. Usage values other than these three
                // start no task.
                if (this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == DEFINE_Usage._NxCursor)
                {
                    this._taskDownloadClient = Task.Run(() => { return TaskFtpClient(_ctsDownloadClient.Token); });
                }
                else if ((this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == DEFINE_Usage._ZHybridWorkFx)
                      || (this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage == DEFINE_Usage._ZVirtualOffice))
                {
                    this._taskDownloadClient = Task.Run(() => { return TaskCloudStorageClient(_ctsDownloadClient.Token); });
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Any exception during setup, such as a malformed date string, is logged and false
                // is returned. Fields set before the failure keep their new values.
                Log.WriteLog($"StartDownload: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // FTPセッション
        private async Task<bool> TaskFtpClient(CancellationToken token)
        {
            // Runs until cancelled: wait, run one FtpSession, run the error-list cleanup, then
            // wait again. The FTP connection settings are copied from _infoSetting once when the
            // task starts, so later changes to the settings object are not seen until
            // StartDownload runs again. Returns true when the loop exits through its cancellation
            // check and false when an exception ends it; the session's own result is ignored.
            bool result = true;

            try
            {
                // キャンセルの確認
                token.ThrowIfCancellationRequested();


                // 外部から入力されたFTP情報の設定
                this._mainDeviceType = (int)this._infoDownload.Data.MainDeviceType;
                // _mainDeviceType comes from download.json, so a device type confirmed in an
                // earlier run skips the TLS probing in FtpSession. It is _Unconfirmed after the
                // info file has been cleared.
                this._extensionNumber = this._infoSetting.Data.SystemSettings.Network.ExtensionNumber;
                this._ftpIpAddress = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.IpAddress;
                this._ftpUserName = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.UserName;
                this._ftpPassword = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Password;
                this._ftpPort = (int)this._infoSetting.Data.SystemSettings.Network.NTTcooperation.BusinessPhoneCooperation.Port;

                // The first wait is the jittered first delay; after each session the wait switches
                // to _downloadInterval. Example: a first delay of 75 and an interval of 60 start
                // the first session after about 75 s, and later sessions 60 s after each one ends.
                uint timeInterval = this._downloadIntervalFirst;

                while (true)
                {
                    // ダウンロード対象日時のデータを取得
                    uint timeCount = 0;
                    // Waits timeInterval seconds as a series of one-second sleeps, so cancellation
                    // is noticed within about a second. Because this is a do-while, a value of 0
                    // and a value of 1 both give a single one-second sleep. Thread.Sleep blocks
                    // the pool thread running this task for the whole wait.
                    do
                    {
                        // データダウンロードの待機(ループからの脱出監視用)
                        if (token.IsCancellationRequested) break;
                        Thread.Sleep(TIME_DATA_SLEEP_CONNECT_INTERVAL);
                        timeCount++;
                    }
                    while (timeCount < timeInterval);

                    // キャンセルの確認
                    if (token.IsCancellationRequested) break;


                    // ダウンロード中
                    this._downloading = true;

                    // FTPセッション実行
                    await FtpSession(
                            this._ftpIpAddress,
                            this._ftpUserName,
                            this._ftpPassword,
                            this._ftpPort,
                            this._mainDeviceType,
                            token
                            );

                    // クリーンアップ実施
                    if (!token.IsCancellationRequested)
                    {
                        // Cleanup is skipped once cancellation has been requested. Otherwise it
                        // runs after every session whatever the session's result, and
                        // CleanupDownloadErrorList itself limits the real work to once an hour.
                        CleanupDownloadErrorList(token);
                    }

                    // ダウンロード終了
                    this._downloading = false;

                    // 待機時間の変更
                    timeInterval = this._downloadInterval;
                }
            }
            catch (OperationCanceledException ex)
            {
                // Reached only through ThrowIfCancellationRequested at the start, since FtpSession
                // and the cleanup catch their own exceptions. A cancellation seen by the loop
                // checks breaks out normally and returns true.
                Log.WriteLog($"FTPセッション (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
                result = false;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"FTPセッション: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }
            finally
            {
                // ダウンロード終了
                this._downloading = false;
            }

            return result;
        }

        // FTPセッション
        private async Task<bool> FtpSession(
            string ipAddress,
            string userName,
            string password,
            int port,
            int mainDeviceType,
            CancellationToken token
            )
        {
            // Connects, then downloads: first the retry rows of the error table, then each day
            // from _searchStartDate to today. While the device type is unconfirmed, it tries the
            // types from _TypeSM to _TypeL in order. It moves on to the next type only after a TLS
            // negotiation failure or a failed Type S/M TLS 1.3 folder check; a timeout, a login
            // error or a command error ends the probing. Returns false when a listing, a download
            // or the session itself fails.
            int resultConnect = FTP_CONNECT_ERROR_OTHER;
            // Log labels indexed by the probed deviceType. The array has four entries, so the type
            // constants used by the loop must be 0–3.
            string[] strDeviceType = new string[4] { "", "Type S/M (TLS1.2)", "Type S/M (TLS1.3)", "Type L (TLS1.3)" };

            TimeSpan timeSpanDay = new TimeSpan(1, 0, 0, 0);
            // Two hours, used by the completion rule in the day loop. A day whose listing queued
            // nothing is recorded as complete if it is before yesterday, or if it is yesterday and
            // the time is now past 02:00. Example: at 01:30 an empty yesterday is not recorded and
            // is listed again next session; at 02:30 it is recorded.
            TimeSpan timeSpanHour = new TimeSpan(0, 2, 0, 0);

            bool result = true;


            try
            {
                // TLS1.2(Type S/M) →TLS1.3(Type S/M) →TLS1.3(Type L)に接続できる機器に対応する
                for (int deviceType = DEFINE_MainDeviceType._TypeSM; deviceType <= DEFINE_MainDeviceType._TypeL; deviceType++)
                {
                    // Reset on every pass, so the check after the loop sees only the outcome of
                    // the last attempt.
                    resultConnect = FTP_CONNECT_ERROR_OTHER;


                    // FTPクライアントの設定
                    this._ftpClient = new AsyncFtpClient(ipAddress, userName, password, port);

                    // FTP設定
                    this._ftpClient.Config.ServerTimeZone = TimeZoneInfo.CreateCustomTimeZone("JST", TimeSpan.FromHours(TIME_ZONE_JST), "JST", "JST"); // 機器時間の時間帯を基準とした時刻とする
                    // With ServerTimeZone fixed at nine hours ahead of UTC and TimeConversion set
                    // to LocalTime, FluentFTP reads listing timestamps as device time and converts
                    // them to this machine's local time.
                    this._ftpClient.Config.TimeConversion = FtpDate.LocalTime;                      // 日時をローカル時刻に変換する
                    this._ftpClient.Config.CheckCapabilities = false;                               // 機器の返す機能が自分のDataConnectionTypeと合致することを確認しない
                    this._ftpClient.Config.DataConnectionType = FtpDataConnectionType.PASVEX;       // データ接続の方法はPASVEX
                    // (FluentFTP 51+ has no SocketPollInterval: the socket poll it timed was removed) this._ftpClient.Config.SocketPollInterval = TIME_DATA_SOCKET_POLLING;
                    this._ftpClient.Config.EncryptionMode = FtpEncryptionMode.Explicit;             // セキュアな接続を使う
                    this._ftpClient.Config.ValidateAnyCertificate = false;                          // サーバーの証明書を検証する（信頼された証明書のみ受け入れる）
                    this._ftpClient.Config.LogToConsole = true;                                     // FTPログ:コンソール出力

                    // FTPSの通信設定
                    if (mainDeviceType == DEFINE_MainDeviceType._Unconfirmed)
                    {
                        // While probing, each pass gets the candidate type's TLS settings: TLS 1.2
                        // only for _TypeSM, and TLS 1.3 only for the other types.
                        SetFtpsConfig(deviceType, ref this._ftpClient);
                    }
                    else
                    {
                        // A confirmed type gets its own settings, so a known device is not tried
                        // with the other TLS version.
                        SetFtpsConfig(mainDeviceType, ref this._ftpClient);
                    }

                    Log.WriteLog($"FTP接続: {ipAddress}:{port}", Log.TypeNLog.Info);

                    // FTPへの接続
                    resultConnect = await FtpConnect(token);

                    // 戻り値の判定
                    if (resultConnect == FTP_CONNECT_SUCCESS)
                    {
                        // メイン機種の確認
                        if (this._mainDeviceType == DEFINE_MainDeviceType._Unconfirmed)
                        {
                            // メイン機種がType S/M (TLS1.3)の場合フォルダの一覧を取得
                            if (deviceType == DEFINE_MainDeviceType._TypeSM2)
                            {
                                // _TypeSM2 and _TypeL use the same TLS 1.3 settings, so a
                                // successful TLS 1.3 connect cannot tell them apart. The Type S/M
                                // folder must list with reply 226 and at least one entry.
                                // Otherwise the client is closed, and the next pass tries _TypeL.
                                result = await FtpListingTypeSM(token);
                                if (!result)
                                {
                                    // FTP切断
                                    Log.WriteLog($"FTP切断: {ipAddress}", Log.TypeNLog.Info);
                                    await this._ftpClient.Disconnect();
                                    DisponseFtp();

                                    continue;
                                }
                            }

                            // Reached for _TypeSM after any successful connect, for _TypeSM2 after
                            // the folder check passes, and for _TypeL after any successful
                            // connect.
                            Log.WriteLog($"FTP接続完了: {strDeviceType[deviceType]}", Log.TypeNLog.Info);

                            // メイン機種
                            mainDeviceType = deviceType;
                            // The type is stored in three places. The local variable sets the
                            // listing path for this session, while the field and download.json let
                            // later sessions and restarts skip probing.
                            this._mainDeviceType = mainDeviceType;

                            // ダウンロード情報ファイルの更新
                            UpdateMainDeviceType();
                        }


                        // イベントログに出力
                        this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._Connect);

                        // ループを抜ける
                        break;
                    }
                    else
                    {
                        // FTPの破棄
                        DisponseFtp();

                        // 戻り値の判定
                        if (resultConnect == FTP_CONNECT_ERROR_TLS_NEGOTIATION)
                        {
                            // TLSネゴシエーションエラー
                            continue;
                        }

                        // ループを抜ける
                        break;
                    }
                }


                // 戻り値の判定
                if (resultConnect != FTP_CONNECT_SUCCESS)
                {
                    // イベントログに出力
                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._ConnectErr);
                }


                // FTPへの接続の確認
                if ((resultConnect == FTP_CONNECT_SUCCESS) && this._ftpClient.IsConnected)
                {
                    // ダウンロードリストからダウンロード
                    result = await FtpDownload(SQL_TABLE_DOWNLOAD_ERROR_LIST, token);

                    // エラーなし
                    if (result)
                    {
                        // 日付取得
                        DateTime currentDateTime = DateTime.Now;
                        // Midnight today bounds the day loop: days are listed from
                        // _searchStartDate through today inclusive. Example: with a search start
                        // two days ago, the loop lists day -2, day -1 and today, then stops
                        // because the next day would be after today.
                        DateTime downloadStartDate = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day);

                        // ダウンロード日時を以降の録音ファイルを取得(日単位)
                        while (true)
                        {
                            // キャンセルの確認
                            if (IsCancellationFtp(token)) break;

                            // 取得ファイルの有無
                            this._searchResult = FTP_LISTING_SUCCESS;

                            // ダウンロードリスト作成
                            result = await FtpListing(mainDeviceType, this._searchStartDate, token);
                            // _searchResult was just reset to 0, and FtpListing adds one for each
                            // file that reaches its insert, so it stays 0 only for a day with
                            // nothing new. A failed listing ends the loop. Because the finally
                            // block resets _searchStartDate from the completion date, the failed
                            // day and every later day are listed again next session.
                            if (!result) break;

                            // 取得ファイルなしの場合は完了日を更新
                            if (this._searchResult == FTP_LISTING_SUCCESS)
                            {
                                // ダウンロード自動開始時刻(毎日実施時のみ更新)
                                if (this._searchStartDate < (downloadStartDate - timeSpanDay)
                                    || (this._searchStartDate == (downloadStartDate - timeSpanDay)
                                    && ((downloadStartDate + timeSpanHour) < currentDateTime)))
                                {
                                    // ダウンロード完了日
                                    this._downloadCompleteDate = this._searchStartDate;

                                    // ダウンロード情報ファイルの更新 - ダウンロード完了日
                                    UpdateDownloadCompleteDate(this._downloadCompleteDate);
                                }
                            }

                            // キャンセルの確認
                            if (IsCancellationFtp(token)) break;

                            // ダウンロードリストからダウンロード
                            result = await FtpDownload(SQL_TABLE_DOWNLOAD_LIST, token);
                            // A failed download also ends the day loop and leaves later days for
                            // the next session. Files that did download have already been removed
                            // from t_DownloadList by FtpDownload.
                            if (!result) break;

                            // ダウンロード日時を以降の録音ファイルを取得(日単位) 次の日へ
                            if ((this._searchStartDate + timeSpanDay) > downloadStartDate) break;
                            // Advances one day in memory only. The completion date is persisted
                            // only by the completion rule above.
                            this._searchStartDate = this._searchStartDate + timeSpanDay;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"FTP接続: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }
            finally
            {
                // Whatever happened, the next session starts from the day after the last recorded
                // completion, not from where this loop stopped. Days that were listed but not
                // recorded as complete are therefore listed again. Example: with completion at day
                // -3 and a loop that reached today, the next session starts at day -2.
                this._searchStartDate = this._downloadCompleteDate + timeSpanDay;

                // FTPへの接続の確認
                if ((this._ftpClient != null) && this._ftpClient.IsConnected)
                {
                    // FTP切断
                    Log.WriteLog($"FTP切断: {ipAddress}", Log.TypeNLog.Info);
                    // A client that has already dropped is not disposed here; the next pass
                    // replaces the field with a new client.
                    await this._ftpClient.Disconnect();
                    DisponseFtp();
                }
            }

            return result;
        }

        // FTPの設定
        private void SetFtpsConfig(int mainDeviceType, ref AsyncFtpClient ftpClient)
        {
            // Chooses the GnuTLS stream settings: _TypeSM gets TLS 1.2 only, and every other value
            // gets TLS 1.3 only. The control-channel encoding is set to code page 932 for _TypeSM
            // and _TypeL, while _TypeSM2 keeps whatever encoding the client already has.
            if (mainDeviceType == DEFINE_MainDeviceType._TypeSM)
            {
                // TLS1.2
                ftpClient.Config.CustomStream = typeof(GnuTlsStream);
                ftpClient.Config.CustomStreamConfig = new GnuConfig  // GnuTLS
                {
                    // GnuTLS
                    LogLevel = 1,
                    SecuritySuite = GnuSuite.Normal,
                    SecurityOptions = new List<GnuOption> {
                            new GnuOption(GnuOperator.Include, GnuCommand.Protocol_Tls12),
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls10),  // TLS 1.0の接続を許さない
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls11),  // TLS 1.1の接続を許さない 
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls13),  // TLS 1.3の接続を許さない
                        },
                    SecurityProfile = GnuProfile.None,
                    SetALPNControlConnection = string.Empty,
                    SetALPNDataConnection = string.Empty,
                    AdvancedOptions = new List<GnuAdvanced> {
                            GnuAdvanced.None,
                        }
                };
                ftpClient.Encoding = Encoding.GetEncoding(932);
            }
            else
            {
                // TLS1.3
                ftpClient.Config.CustomStream = typeof(GnuTlsStream);
                ftpClient.Config.CustomStreamConfig = new GnuConfig  // GnuTLS
                {
                    // GnuTLS
                    LogLevel = 1,
                    SecuritySuite = GnuSuite.Normal,
                    SecurityOptions = new List<GnuOption> {
                            new GnuOption(GnuOperator.Include, GnuCommand.Protocol_Tls13),
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls10),  // TLS 1.0の接続を許さない
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls11),  // TLS 1.1の接続を許さない 
                            new GnuOption(GnuOperator.Exclude, GnuCommand.Protocol_Tls12),  // TLS 1.2の接続を許さない
                        },
                    SecurityProfile = GnuProfile.None,
                    SetALPNControlConnection = string.Empty,
                    SetALPNDataConnection = string.Empty,
                    AdvancedOptions = new List<GnuAdvanced> {
                            GnuAdvanced.None,
                        }
                };
                if (mainDeviceType == DEFINE_MainDeviceType._TypeL)
                {
                    // Type L
                    ftpClient.Encoding = Encoding.GetEncoding(932);
                }
            }
        }

        // FTPへの接続
        private async Task<int> FtpConnect(
            CancellationToken token
            )
        {
            // Turns the connect outcome into a code instead of throwing. FtpSession treats only
            // FTP_CONNECT_ERROR_TLS_NEGOTIATION as a reason to try the next device type; that code
            // comes from a GnuTLS failure or from a server without TLS support. Every other error
            // code ends the probing for this session.
            int result = FTP_CONNECT_SUCCESS;

            try
            {
                // 機器への接続
                await this._ftpClient.Connect(token);
            }
            catch (TimeoutException ex)
            {
                Log.WriteLog($"接続要求 (TimeoutException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_TIMEOUT;
            }
            catch (GnuTlsException ex)
            {
                Log.WriteLog($"接続要求 (GnuTlsException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_TLS_NEGOTIATION;
            }
            catch (FtpSecurityNotAvailableException ex)
            {
                Log.WriteLog($"接続要求 (FtpSecurityNotAvailableException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_TLS_NEGOTIATION;
            }
            catch (FtpAuthenticationException ex)
            {
                Log.WriteLog($"接続要求 (FtpAuthenticationException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_AUTHENTICATION;
            }
            catch (FtpCommandException ex)
            {
                Log.WriteLog($"接続要求 (FtpCommandException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_COMMAND;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"接続要求: {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_CONNECT_ERROR_OTHER;
            }

            return result;
        }

        // (Type SMの場合のみ) FTPの列挙
        private async Task<bool> FtpListingTypeSM(
            CancellationToken token
            )
        {
            // Confirms a Type S/M device on TLS 1.3 by listing its stereo folder. It returns true
            // only when the reply is 226 and the listing has at least one entry. An empty folder,
            // any other reply or any exception gives false, and FtpSession then moves on to
            // _TypeL.
            bool result = false;

            try
            {
                string fileRemote = $"{PATH_FTP_MAIN_DEVICE_TYPE_SM_STEREO}";

                // ファイルの列挙
                FtpListItem[] resultList = await this._ftpClient.GetListing(fileRemote, token);

                // 返信が成功で、サーバー上にファイルが1つ以上ある場合
                if (this._ftpClient.LastReply.Code == "226" && resultList.Length > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"フォルダ列挙: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }

            return result;
        }

        // ダウンロードリストの作成
        private async Task<bool> FtpListing(
            int mainDeviceType,
            DateTime searchDateTime,
            CancellationToken token
            )
        {
            // Lists one day's recordings on the device and queues each new one in t_DownloadList.
            // A name must pass CheckFileName, the file must have a non-zero size, and it must not
            // already exist in the local Voice folder for its start date. _searchResult is raised
            // for every file that reaches the insert. Returns true after a successful listing,
            // including a 550 reply for a missing day folder, and false on a listing or database
            // error.
            SQLiteCommand sqlCmd = null;

            bool result = false;

            try
            {
                Log.WriteLog($"取得リスト作成: 内線番号 {this._extensionNumber} 対象日 {searchDateTime.Year:0000}/{searchDateTime.Month:00}/{searchDateTime.Day:00}", Log.TypeNLog.Info);


                string pathFtpMainDeviceType;

                // ダウンロード対象のファイルを列挙するパス
                if (mainDeviceType == DEFINE_MainDeviceType._TypeSM || mainDeviceType == DEFINE_MainDeviceType._TypeSM2)
                {
                    // Type S/M devices keep recordings under the stereo subtree, and any other
                    // type is listed from the root. Under either root the layout is a yyyyMM
                    // folder, then a two-digit day folder.
                    pathFtpMainDeviceType = $"{PATH_FTP_MAIN_DEVICE_TYPE_SM}";
                }
                else
                {
                    pathFtpMainDeviceType = $"{PATH_FTP_MAIN_DEVICE_TYPE_L}";
                }

                // データベースの接続
                if (!OpenDatabese()) return result;

                // コマンドの設定
                sqlCmd = new SQLiteCommand(this._sqlConn);


                // 対象の日付から取得するファイル一覧を取得
                string fileRemote = $"{pathFtpMainDeviceType}{searchDateTime.Year:0000}{searchDateTime.Month:00}/{searchDateTime.Day:00}/*_*_{this._extensionNumber}_*_*_*_*_*_*_{PARAM_REVISION}.wav";
                (FtpListItem[] resultList, int resultFtp) = await FtpListingFile(fileRemote, token);
                // The mask asks the server only for names that have the configured extension
                // number as the third field and revision 0000 as the last. Example with extension
                // 1234: the day folder is listed with *_*_1234_*_*_*_*_*_*_0000.wav. A 550 reply
                // comes back as success with a null list, so a missing day folder counts as an
                // empty day.
                if (resultFtp == FTP_LISTING_SUCCESS)
                {
                    if (resultList != null)
                    {
                        // 解析
                        for (int i = 0; i < resultList.Length; i++)
                        {
                            string fileName = resultList[i].Name;
                            string fileRemoteFull = resultList[i].FullName;
                            long fileSize = resultList[i].Size;
                            // Splitting on underscores gives the ten fields CheckFileName expects.
                            // The full check is needed because the wildcard mask alone accepts
                            // fields of any form.
                            string[] paramFileName = fileName.Split('_');
                            if (CheckFileName(paramFileName, this._extensionNumber))
                            {
                                // サイズ確認
                                if (fileSize == 0)
                                {
                                    // Zero-byte files are skipped without being counted, so a day
                                    // that contains only such files can still be recorded as
                                    // complete.
                                    Log.WriteLog($"取得リスト作成: ファイルサイズ異常 {fileRemoteFull} ({fileSize:#,0} byte)", Log.TypeNLog.Warn);

                                    continue;
                                }


                                // Address fields may contain '#' and '+', and the stored name
                                // replaces them with 's' and 'a'. This replaced name is used for
                                // the local Voice check, the downloaded file and the final .wav,
                                // while FullName keeps the device's original path for the
                                // transfer.
                                fileName = fileName.Replace('#', 's').Replace('+', 'a');


                                // 重複する録音ファイルが、ローカルにないことを確認
                                if (!File.Exists($@"{this._pathData}\{PATH_LOCAL_VOICE}\{paramFileName[OFFSET_REC_START_TIME].Substring(0, 4)}{paramFileName[OFFSET_REC_START_TIME].Substring(4, 2)}{paramFileName[OFFSET_REC_START_TIME].Substring(6, 2)}\{fileName}"))
                                {
                                    // ファイルの有無
                                    this._searchResult++;

                                    // The local check looks in Voice\yyyyMMdd under the data
                                    // folder, taking the date from the first eight characters of
                                    // the start time. A file not found there is counted in
                                    // _searchResult before the insert. The insert skips a FileName
                                    // that is already queued, but the count still includes it, so
                                    // a day with queued files is not recorded as complete.
                                    SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                                    // コマンドの設定
                                    sqlCmd.CommandText = SQL_INSERT_DOWNLOAD_FTP;
                                    // Start and end are stored as their 14-digit text. The SELECT
                                    // statements order by these columns, so downloads proceed from
                                    // the oldest recording.
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@recstarttime", paramFileName[OFFSET_REC_START_TIME]));
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@recendtime", paramFileName[OFFSET_REC_END_TIME]));
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@filename", fileName));
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@fullname", fileRemoteFull));
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@filesize", fileSize));
                                    // Usage is stored with each row, so the download step can drop
                                    // rows that were queued under a different cooperation method.
                                    sqlCmd.Parameters.Add(new SQLiteParameter("@usage", this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage));

                                    // 行
                                    int execResult = sqlCmd.ExecuteNonQuery();
                                    if (execResult != 0 && execResult != 1)
                                    {
                                        // ファイルの有無
                                        if(this._searchResult > 0) this._searchResult--;

                                        transaction.Rollback();
                                    }

                                    transaction.Commit();
                                }
                            }
                        }
                    }

                    // Success means the listing worked; a day with no matching file also returns
                    // true.
                    result = true;
                }
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"取得リスト作成 (SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"取得リスト作成: {ex.Message}", Log.TypeNLog.Warn);
            }
            finally
            {
                // コマンドの終了
                if (sqlCmd != null) sqlCmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }

            return result;
        }

        // ファイルの列挙
        private async Task<(FtpListItem[], int)> FtpListingFile(
            String fileRemote,
            CancellationToken token
            )
        {
            // Returns the listing together with a code. Reply 226 gives the list and success; 550
            // gives a null list and success (no such folder or file); any other reply, or any
            // exception, gives a null list and FTP_LISTING_ERROR.
            int result = FTP_LISTING_ERROR;
            FtpListItem[] resultList = null;

            try
            {
                // ファイルの列挙
                FtpListItem[] list = await this._ftpClient.GetListing(fileRemote, token);

                // 返信が成功の場合
                if (this._ftpClient.LastReply.Code == "226")
                {
                    // リストの設定
                    resultList = list;
                    result = FTP_LISTING_SUCCESS;
                }
                else if (this._ftpClient.LastReply.Code == "550")
                {
                    // ファイルなし
                    result = FTP_LISTING_SUCCESS;
                }
                else
                {
                    // 要求コマンドが失敗した場合
                    Log.WriteLog($"ファイル列挙: コマンド失敗 (Command: {this._ftpClient.LastReply.Command}, Code: {this._ftpClient.LastReply.Code})", Log.TypeNLog.Warn);
                }
            }
            catch (GnuTlsException ex)
            {
                Log.WriteLog($"ファイル列挙 (GnuTlsException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (OperationCanceledException ex)
            {
                Log.WriteLog($"ファイル列挙 (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                // An exception whose message is the runtime's Japanese task-cancelled text is
                // logged at Info, like a cancellation. The result is FTP_LISTING_ERROR either way.
                if (ex.Message == "タスクが取り消されました。")
                {
                    Log.WriteLog($"ファイル列挙: {ex.Message}", Log.TypeNLog.Info);
                }
                else
                {
                    Log.WriteLog($"ファイル列挙: {ex.Message}", Log.TypeNLog.Warn);
                }
            }

            return (resultList, result);
        }

        // ファイルのダウンロード
        private async Task<bool> FtpDownload(
            string dbTable,
            CancellationToken token
            )
        {
            // Works through every row of one table: all of t_DownloadList, or t_DownloadErrorList
            // without the rows marked -1. A row is dropped when its .wav is already in the
            // download folder or when it was queued under a non-FTP usage; otherwise the file is
            // fetched and moved into place. Inserts, retry updates and deletes are collected in
            // lists and applied only after the reader is closed. Returns false when any file
            // failed or an exception occurred.
            int id;
            int usage;
            int retry;
            int execResult;
            string recStartTime;
            string recEndTime;
            string fileName;
            string fileRemote;
            string fileLocal;
            string fileTemp;
            string fileDownload;
            long fileSize;
            List<int> listDeleteId = new List<int>();
            // Failed rows from t_DownloadList are copied to the error table with Retry = retry +
            // 1. The tuple carries every column that copy needs.
            List<(int, string, string, string, string, long, int, int)> listInsertId = new List<(int, string, string, string, string, long, int, int)>();
            // (ID, new Retry) pairs for error-table rows that failed again.
            List<(int, int)> listUpdateId = new List<(int, int)>();
            SQLiteCommand sqlCmd = null;
            SQLiteDataReader sqlReader = null;

            bool result = true;


            try
            {
                // データベースの接続
                if (!OpenDatabese()) return false;

                // コマンドの設定
                sqlCmd = new SQLiteCommand(this._sqlConn);


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                {
                    // ダウンロードリストから取得
                    sqlCmd.CommandText = string.Format(SQL_SELECT_DOWNLOAD_FTP);
                }
                else
                {
                    // 取得失敗リストから取得
                    sqlCmd.CommandText = string.Format(SQL_SELECT_DOWNLOAD_ERROR_FTP, DOWNLOAD_FILE_NOT_TARGET);
                }


                // 読込み
                sqlReader = sqlCmd.ExecuteReader();


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_ERROR_LIST)
                {
                    // 存在チェック
                    if (sqlReader.HasRows)
                    {
                        Log.WriteLog($"取得リスト作成: リトライ対象", Log.TypeNLog.Info);
                    }
                }


                // キャンセル判定
                int errorCode = FTP_CONNECT_SUCCESS;

                // 読込む
                while (sqlReader.Read())
                {
                    // 行
                    id = int.Parse(sqlReader["ID"].ToString());
                    recStartTime = sqlReader["RecStartTime"].ToString();
                    recEndTime = sqlReader["RecEndTime"].ToString();
                    fileName = sqlReader["FileName"].ToString();
                    fileRemote = sqlReader["FullName"].ToString();
                    fileSize = int.Parse(sqlReader["FileSize"].ToString());
                    usage = int.Parse(sqlReader["Usage"].ToString());
                    // Three paths are built per file. The transfer lands in temp\<name>, is moved
                    // to temp\download\<name>.tmp, then renamed to temp\download\<name>.wav.
                    // Example: A.wav goes temp\A.wav → temp\download\A.tmp → temp\download\A.wav,
                    // so a .wav appears in the download folder only through the final rename.
                    retry = int.Parse(sqlReader["Retry"].ToString());


                    // ダウンロードファイルのパス
                    fileDownload = $@"{this._pathData}\{PATH_TEMP}\{fileName}";

                    // 録音ファイル名(Temp)
                    fileTemp = $@"{this._pathDownload}\{Path.ChangeExtension(fileName, "tmp")}";

                    // 録音ファイル名(Local)
                    fileLocal = Path.ChangeExtension(fileTemp, "wav");


                    // 重複する録音ファイルが、ローカルの場合
                    if (File.Exists(fileLocal))
                    {
                        // The .wav is already present in the download folder, so the row is
                        // removed without a transfer. This is a different folder from the Voice
                        // folder that was checked when the row was queued.
                        listDeleteId.Add(id);
                    }
                    // FTP連携以外の場合
                    else if (usage != DEFINE_Usage._NxCursor)
                    {
                        // Rows queued while a cloud usage was configured are removed here, not
                        // downloaded.
                        listDeleteId.Add(id);
                    }
                    // 録音ファイルあり
                    else
                    {
                        // ファイルのダウンロード
                        errorCode = await FtpDownloadFile(
                                        fileDownload,
                                        fileRemote,
                                        fileSize,
                                        token
                                        );

                        // ダウンロード成功
                        if (errorCode == FTP_DOWNLOAD_SUCCESS)
                        {
                            // ダウンロード成功
                            if (FileMoveTempToDownload(fileTemp, fileDownload, fileLocal))
                            {
                                // 履歴
                                Log.WriteLog($"ダウンロード: {fileRemote} ({fileSize:#,0} byte)", Log.TypeNLog.Info);
                            }
                            else
                            {
                                // エラーコード
                                errorCode = FTP_DOWNLOAD_ERROR_RENAME;
                            }

                            // リストから削除
                            listDeleteId.Add(id);
                        }


                        // ダウンロード失敗
                        if (errorCode != FTP_DOWNLOAD_SUCCESS)
                        {
                            // 失敗
                            result = false;


                            // ログ
                            if (errorCode == FTP_DOWNLOAD_ERROR_CANCEL)
                            {
                                Log.WriteLog($"ダウンロードキャンセル: {fileRemote}", Log.TypeNLog.Info);
                            }
                            else
                            {
                                // retry is the count read from the row. Rows in t_DownloadList
                                // have 0, so the count is added to the message only for retries. A
                                // rename failure also reaches this branch even though its row is
                                // already queued for deletion. From t_DownloadList it is still
                                // copied to the error table; in the error table its retry update
                                // runs before the delete.
                                if (retry == 0)
                                {
                                    Log.WriteLog($"ダウンロード失敗: {fileRemote}", Log.TypeNLog.Warn);
                                }
                                else
                                {
                                    Log.WriteLog($"ダウンロード失敗: {fileRemote} ({retry})", Log.TypeNLog.Warn);
                                }
                            }


                            // キャンセル以外
                            if (errorCode != FTP_DOWNLOAD_ERROR_CANCEL)
                            {
                                // イベントログに出力
                                this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DownloadErr);


                                // リストを作成
                                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                                {
                                    // ダウンロードリストから取得
                                    listInsertId.Add((id, recStartTime, recEndTime, fileName, fileRemote, fileSize, usage, (retry + 1)));
                                }
                                else
                                {
                                    // 取得失敗リストから取得
                                    // 回数の判定
                                    if ((retry >= DOWNLOAD_FILE_RETRY) || (errorCode == FTP_DOWNLOAD_ERROR_FILE_NONE))
                                    {
                                        // Retry trace: the first failure from t_DownloadList
                                        // stores Retry 1. Failures from the error table then give
                                        // 2, then 3, and a failure at 3 gives -1, which the SELECT
                                        // excludes and the cleanup later deletes. A 550 'file not
                                        // found' sets -1 at once.
                                        retry = DOWNLOAD_FILE_NOT_TARGET;
                                    }
                                    else
                                    {
                                        retry++;
                                    }

                                    listUpdateId.Add((id, retry));
                                }
                            }
                        }
                    }


                    // キャンセルの確認(ループからの脱出監視用)
                    if (IsCancellationFtp(token)) break;
                    // Cancellation, a dropped connection, a cancelled transfer or an aborted
                    // transfer stops the loop, and rows not yet reached stay queued. A cancelled
                    // or aborted transfer also sets _appRestart for the owner.
                    if ((errorCode == FTP_DOWNLOAD_ERROR_CANCEL) || (errorCode == FTP_DOWNLOAD_ERROR_ABORT))
                    {
                        this._appRestart = true;
                        break;
                    }

                    // データ間隔
                    Thread.Sleep(TIME_DATA_SLEEP_DOWNLOAD_INTERVAL);
                }


                // クローズ
                sqlReader.Close();


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                {
                    // ダウンロードリストから取得
                    for (int i = 0; i < listInsertId.Count; i++)
                    {
                        // Each failed row is copied with the NOT EXISTS guard on FileName, so a
                        // file that already has a row in the error table keeps that row and its
                        // count. The source row stays in t_DownloadList, because only successes
                        // and dropped rows are deleted, and it is tried again next session.
                        SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                        // ダウンロード失敗リストにインサートします
                        sqlCmd.CommandText = SQL_INSERT_DOWNLOAD_ERROR_FTP;
                        sqlCmd.Parameters.Add(new SQLiteParameter("@recstarttime", listInsertId[i].Item2.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@recendtime", listInsertId[i].Item3.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@filename", listInsertId[i].Item4.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@fullname", listInsertId[i].Item5.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@filesize", int.Parse(listInsertId[i].Item6.ToString())));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@usage", int.Parse(listInsertId[i].Item7.ToString())));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@retry", int.Parse(listInsertId[i].Item8.ToString())));

                        // 行
                        execResult = sqlCmd.ExecuteNonQuery();
                        if (execResult != 0 && execResult != 1)
                        {
                            transaction.Rollback();
                        }

                        transaction.Commit();
                    }
                }
                else
                {
                    // 取得失敗リストから取得
                    if (listUpdateId != null && listUpdateId.Count > 0)
                    {
                        for (int i = 0; i < listUpdateId.Count; i++)
                        {
                            SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                            // 実行回数変更
                            sqlCmd.CommandText = string.Format(SQL_UPDATE_DOWNLOAD_ERROR_RECORD_RETRY, listUpdateId[i].Item2.ToString(), listUpdateId[i].Item1.ToString());

                            // 行
                            if (sqlCmd.ExecuteNonQuery() != 1)
                            {
                                transaction.Rollback();
                            }

                            transaction.Commit();
                        }
                    }
                }


                // 重複する録音ファイルの削除
                foreach (int deleteId in listDeleteId)
                {
                    // Deletes come last, after the copies to the error table, so a row whose
                    // rename failed is copied before its source row is removed.
                    long id64 = deleteId;

                    SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                    // 行
                    // テーブル判定
                    if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                    {
                        // ダウンロードリストから取得
                        sqlCmd.CommandText = string.Format(SQL_DELETE_DOWNLOAD_RECORD, id64);
                    }
                    else
                    {
                        // 取得失敗リストから取得
                        sqlCmd.CommandText = string.Format(SQL_DELETE_DOWNLOAD_ERROR_RECORD, id64);
                    }
                    if (sqlCmd.ExecuteNonQuery() != 1)
                    {
                        transaction.Rollback();
                    }

                    transaction.Commit();
                }


                // バキューム
                sqlCmd.CommandText = SQL_VACUUM;
                // A VACUUM after each pass keeps download.db from growing with deleted rows.
                sqlCmd.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"ダウンロード (SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロード: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }
            finally
            {
                // クローズ
                if (sqlReader != null) sqlReader.Close();

                // コマンドの終了
                if (sqlCmd != null) sqlCmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }

            return result;
        }

        // ファイルのダウンロード
        private async Task<int> FtpDownloadFile(
            String fileDownload,
            String fileRemote,
            long fileSize,
            CancellationToken token
            )
        {
            // Fetches one file to fileDownload and checks it against the listed size. Creating the
            // download folder also creates its parent temp folder, where the transfer lands.
            // Returns SUCCESS; CANCEL on cancellation; FILE_NONE when the exception came with
            // reply 550; FILE_SIZE on a length mismatch; and ABORT for everything else.
            int result = FTP_DOWNLOAD_ERROR_ABORT;

            try
            {
                // 作業用ディレクトリを作成します
                Directory.CreateDirectory(_pathDownload);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロードファイル: フォルダ作成失敗 {ex.Message}", Log.TypeNLog.Warn);
                return FTP_DOWNLOAD_ERROR_ABORT;
            }


            // FtpLocalExists.Resume continues a partial local file of the same name. A size
            // mismatch or a non-226 reply deletes the local file, while an exception leaves it in
            // place, so the next attempt resumes from it.
            try
            {
                // 機器からファイルのダウンロード
                await this._ftpClient.DownloadFile(fileDownload, fileRemote, FtpLocalExists.Resume,
                    FtpVerify.None, null, token);

                // 返信が成功の場合
                if (this._ftpClient.LastReply.Code == "226")
                {
                    // ファイルの長さの確認
                    FileInfo fileInfo = new FileInfo(fileDownload);
                    // FtpVerify.None turns off FluentFTP's own verification, so matching the
                    // listed size is the only check made on the file.
                    if (fileInfo.Length == fileSize)
                    {
                        // ダウンロード成功
                        result = FTP_DOWNLOAD_SUCCESS;
                    }
                    else
                    {
                        Log.WriteLog($"ダウンロードファイル: ファイルサイズ不一致 {fileDownload} (Local: {fileInfo.Length:#,0} byte, Remote: {fileSize:#,0} byte)", Log.TypeNLog.Warn);

                        // ファイルを削除
                        result = FTP_DOWNLOAD_ERROR_FILE_SIZE;
                        DeleteFile(fileDownload);
                    }
                }
                else
                {
                    // 要求コマンドが失敗した場合
                    Log.WriteLog($"ダウンロードファイル: コマンド失敗 (Command: {this._ftpClient.LastReply.Command}, Code: {this._ftpClient.LastReply.Code})", Log.TypeNLog.Warn);

                    // ファイルを削除
                    result = FTP_DOWNLOAD_ERROR_ABORT;
                    DeleteFile(fileDownload);
                }
            }
            catch (GnuTlsException ex)
            {
                Log.WriteLog($"ダウンロードファイル (GnuTlsException): {ex.Message}", Log.TypeNLog.Warn);
                result = FTP_DOWNLOAD_ERROR_ABORT;
            }
            catch (OperationCanceledException ex)
            {
                Log.WriteLog($"ダウンロードファイル (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
                result = FTP_DOWNLOAD_ERROR_CANCEL;
            }
            catch (Exception ex)
            {
                if (ex.Message == "タスクが取り消されました。")
                {
                    Log.WriteLog($"ダウンロードファイル: {ex.Message}", Log.TypeNLog.Info);
                    result = FTP_DOWNLOAD_ERROR_CANCEL;
                }
                else
                {
                    // LastReply still holds the server's last reply, so a 550 after a failed
                    // transfer is read as the file being gone. The caller then marks the row -1
                    // and stops retrying it.
                    if (this._ftpClient.LastReply.Code == "550")
                    {
                        // ファイルなし
                        Log.WriteLog($"ダウンロードファイル: {ex.Message}", Log.TypeNLog.Warn);
                        result = FTP_DOWNLOAD_ERROR_FILE_NONE;
                    }
                    else
                    {
                        Log.WriteLog($"ダウンロードファイル: ダウンロード失敗 {ex.Message}", Log.TypeNLog.Warn);
                        result = FTP_DOWNLOAD_ERROR_ABORT;
                    }
                }
            }

            return result;
        }

        // FTPセッション中にキャンセルの確認
        private bool IsCancellationFtp(CancellationToken token)
        {
            // True when cancellation has been requested or the client is missing or disconnected.
            // A dropped control connection therefore ends the day loop and the file loop the same
            // way a cancel does.
            bool cancel = false;


            // キャンセル判定
            if (token.IsCancellationRequested)
                cancel = true;
            // FTP判定
            else if ((this._ftpClient == null) || (this._ftpClient != null && !this._ftpClient.IsConnected))
                cancel = true;


            return cancel;
        }

        // FTPの破棄
        private void DisponseFtp()
        {
            // Disposes the client and clears the field. FtpSession calls this after a failed
            // attempt, so the next pass builds a fresh client.
            try
            {
                this._ftpClient.Dispose();
                this._ftpClient = null;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"DisponseFtp: {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // クラウド認証タイムアウト監視
        private void OnTimerTimeoutAuth(object source, ElapsedEventArgs e)
        {
            // Fires once, TIME_DATA_TIMEOUT_AUTH (600000 ms, ten minutes) after
            // CloudStorageConnect starts the timer, and runs on a timer thread. Stopping the
            // listener makes the pending wait for the browser redirect in DoOAuthAsync fail, so
            // the login attempt ends with an error instead of blocking the session indefinitely.
            try
            {
                // ログ
                Log.WriteLog($"クラウド接続: 認証タイムアウト", Log.TypeNLog.Warn);

                // 認証のWebリスナー停止
                HttpListenerStop();
            }
            catch (Exception ex)
            {
                Log.WriteLog($"クラウド接続: 認証タイムアウト {ex.Message}", Log.TypeNLog.Warn);
            }
        }

        // クラウド認証 Webリスナー停止
        private void HttpListenerStop()
        {
            // Stops the listener only if it is listening, so it can be called repeatedly from the
            // timer, from CloudStorageConnect, from the task's exit and from Dispose.
            try
            {
                if ((this._httpListener != null) && this._httpListener.IsListening) this._httpListener.Stop();
            }
            catch (Exception ex)
            {
                Log.WriteLog($"HTTPリスナー停止 {ex.Message}", Log.TypeNLog.Warn);
            }
        }


        // クラウドストレージセッション
        private async Task<bool> TaskCloudStorageClient(CancellationToken token)
        {
            // Uses the same wait-then-session loop as the FTP task, plus the login machinery: a
            // one-shot auth timer, an HTTPS listener for the OAuth redirect, and one HttpClient
            // shared by all requests. After a session that ended with HTTP 429, the next wait is
            // 300 s instead of the configured interval. Only a cancellation break reaches the
            // teardown after the loop; it stops the timer and the listener and revokes the refresh
            // token when _revokeRefreshToken is set.
            bool result = true;

            try
            {
                // キャンセルの確認
                token.ThrowIfCancellationRequested();


                // 外部から入力された情報の設定
                this._extensionNumber = this._infoSetting.Data.SystemSettings.Network.ExtensionNumber;


                // クラウド情報取得
                int id = (int)this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage - DEFINE_Usage._ZHybridWorkFx;
                // The endpoint entry is chosen by the usage value's offset from _ZHybridWorkFx.
                // EndPoint[0] therefore belongs to _ZHybridWorkFx, and the list order must follow
                // the usage values.
                this._nameCloudStorage = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].Name;
                this._endpointAuthenticationApi = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].AuthenticationApi;
                this._endpointFileforceApi = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].FileforceApi;
                this._clientId = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].ClientId;
                this._oemId = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].OemId;
                this._pathNameCloudStorage = this._infoSetting.Data.SystemSettings.Network.NTTcooperation.CloudCooperation.EndPoint[id].Path;
                // An empty folder ID makes the first CloudStorageListing resolve the configured
                // path again. The resolved ID is then cached for the life of the task.
                this._pathIdCloudStorage = "";

                // User-Agent生成
                this._userAgent = CreateUserAgent();


                // Starts with the jittered first delay. After each session the next wait is chosen
                // from the session's result code.
                uint timeInterval = this._downloadIntervalFirst;


                // 認証 タイムアウト
                this._timerTimeoutAuth = new System.Timers.Timer(TIME_DATA_TIMEOUT_AUTH);
                this._timerTimeoutAuth.Elapsed += new ElapsedEventHandler(OnTimerTimeoutAuth);
                // With AutoReset false the timer fires only once per Start. It is created disabled
                // and started by CloudStorageConnect.
                this._timerTimeoutAuth.AutoReset = false;
                this._timerTimeoutAuth.Enabled = false;


                // 認証用HTTPインスタンス
                this._httpListener = new HttpListener();
                // One wildcard HTTPS prefix catches the browser's redirect after login. The
                // listener is started only inside CloudStorageConnect.
                this._httpListener.Prefixes.Add("https://+:443/");


                // 制御用HTTPインスタンス
                WinHttpHandler winHttpHandler = new WinHttpHandler();
                // One client serves every request. Each helper clears and refills
                // DefaultRequestHeaders before sending, so requests must stay sequential, as they
                // are in this loop.
                this._httpClient = new HttpClient(winHttpHandler);


                while (true)
                {
                    // ダウンロード対象日時のデータを取得
                    uint timeCount = 0;
                    do
                    {
                        // データダウンロードの待機(ループからの脱出監視用)
                        if (token.IsCancellationRequested) break;
                        Thread.Sleep(TIME_DATA_SLEEP_CONNECT_INTERVAL);
                        timeCount++;
                    }
                    while (timeCount < timeInterval);

                    // キャンセルの確認
                    if (token.IsCancellationRequested) break;


                    // ダウンロード中
                    this._downloading = true;

                    // クラウドセッション実行
                    int resultSession = await CloudStorageSession(token);

                    // クリーンアップ実施
                    if (!token.IsCancellationRequested)
                    {
                        // Same rule as the FTP task: cleanup is skipped on cancellation and is
                        // otherwise throttled to once an hour inside CleanupDownloadErrorList.
                        CleanupDownloadErrorList(token);
                    }

                    // ダウンロード終了
                    this._downloading = false;

                    // 待機時間の変更
                    if(resultSession == CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS)
                    {
                        // ダウンロード間隔変更
                        timeInterval = TIME_DATA_DOWNLOAD_INTERVAL_TOO_MANY_REQUESTS;
                    }
                    else
                    {
                        // データダウンロード間隔
                        timeInterval = this._downloadInterval;
                    }
                }


                // 認証のタイムアウト
                this._timerTimeoutAuth.Stop();

                // 認証のWebリスナー停止
                HttpListenerStop();


                // 更新トークンの取消し
                if (this._revokeRefreshToken)
                {
                    // The cancelled token is passed in, but RevokeRefreshTokensAsync does not hand
                    // it to SendAsync, so the revoke request can still be sent during shutdown.
                    await RevokeRefreshTokensAsync(token);
                }
            }
            catch (OperationCanceledException ex)
            {
                Log.WriteLog($"TaskCloudStorageClient (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
                result = false;
            }
            catch (ObjectDisposedException ex)
            {
                // An ObjectDisposedException is logged, but result stays true.
                Log.WriteLog($"TaskCloudStorageClient (ObjectDisposedException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"TaskCloudStorageClient: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }
            finally
            {
                // ダウンロード終了
                this._downloading = false;
            }

            return result;
        }

        // クラウドストレージセッション
        private async Task<int> CloudStorageSession(
            CancellationToken token
            )
        {
            // One session: make sure the tokens are valid, check the API with a ping, retry the
            // error table, then list and download day by day as the FTP session does. The return
            // value is the code of the last step; the task looks only for
            // CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS, to stretch the next wait. A 401 from the
            // download steps clears the login times, so the next session starts with a browser
            // login.
            bool resultPing = false;
            int resultSession = CLOUD_DOWNLOAD_SUCCESS;
            TimeSpan timeSpanDay = new TimeSpan(1, 0, 0, 0);
            TimeSpan timeSpanHour = new TimeSpan(0, 2, 0, 0);


            try
            {
                // A full browser login is needed when none has happened or the last one is more
                // than a day old. Otherwise the access token is refreshed when it is more than two
                // hours old. Example: after a login at 09:00, sessions after 11:00 refresh the
                // token, and the first session after 09:00 the next day logs in again.
                TimeSpan timeLogin = new TimeSpan(1, 0, 0, 0);
                TimeSpan timeToken = new TimeSpan(0, 2, 0, 0);

                // 未ログイン、またはログイン後1日を過ぎた場合は認証を行う
                if (this._loginDateTime == null || (this._loginDateTime + timeLogin) < DateTime.Now)
                {
                    // 認証開始
                    Log.WriteLog($"クラウド接続: 認証開始 ({this._nameCloudStorage})", Log.TypeNLog.Info);


                    // トークンを取得した日時
                    this._tokenDateTime = null;

                    // クラウド認証
                    resultSession = await CloudStorageConnect(token);

                    // 認証確認
                    if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                    {
                        // 認証完了
                        Log.WriteLog($"クラウド接続: 認証完了 ({this._nameCloudStorage})", Log.TypeNLog.Info);

                        // 認証完了
                        this._loginDateTime = DateTime.Now;

                        // トークンを取得した日時
                        this._tokenDateTime = this._loginDateTime;

                        // イベントログに出力
                        this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationOk);
                    }
                    else
                    {
                        // A cancelled login is only logged, and the failure alarm is raised only
                        // for a real failure. The login time is not updated, so the next session
                        // tries to log in again.
                        if (token.IsCancellationRequested)
                        {
                            // 認証キャンセル
                            Log.WriteLog($"クラウド接続: 認証キャンセル ({this._nameCloudStorage})", Log.TypeNLog.Info);
                        }
                        else
                        {
                            // 認証失敗
                            Log.WriteLog($"クラウド接続: 認証失敗 ({this._nameCloudStorage})", Log.TypeNLog.Warn);

                            // イベントログに出力
                            this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);
                        }
                    }
                }
                else
                {
                    // トークンの更新を行う
                    if ((this._tokenDateTime == null) || ((this._tokenDateTime + timeToken) < DateTime.Now))
                    {
                        // 認証トークンの取得
                        resultSession = await ExchangeCodeForRefreshTokensAsync(this._clientId, this._refreshToken, token);
                        // When the refresh fails, the login times are cleared, which forces a
                        // browser login next session. The exception is a 429: the times are kept,
                        // and the refresh is retried after the 300 s wait.
                        if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                        {
                            // イベントログに出力
                            this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationOk);

                            // トークンを取得した日時
                            this._tokenDateTime = DateTime.Now;
                        }
                        else
                        {
                            // イベントログに出力
                            this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);

                            // リクエスト多い以外
                            if (resultSession != CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS)
                            {
                                // ログイン日時をクリア
                                this._loginDateTime = null;

                                // トークンを取得した日時
                                this._tokenDateTime = null;
                            }
                        }
                    }
                }


                // 認証済みの場合
                if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                {
                    // サーバー起動確認
                    resultSession = await CheckServerStatus(token);
                    // The ping runs only after successful authentication. resultPing records that
                    // the API answered, so the finally block logs a session end only for sessions
                    // that really started.
                    if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                    {
                        resultPing = true;

                        // イベントログに出力
                        this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationOk);
                    }
                    else
                    {
                        // イベントログに出力
                        this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);
                    }
                }


                // サーバーセッション確認
                if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                {
                    // セッション開始
                    Log.WriteLog($"クラウド接続: セッション開始 ({this._nameCloudStorage})", Log.TypeNLog.Info);


                    // 取得失敗リストからダウンロード
                    resultSession = await CloudStorageDownload(SQL_TABLE_DOWNLOAD_ERROR_LIST, token);
                    // If the error-table pass fails, the day loop is skipped. ABORT raises a
                    // download alarm and any other code raises an authentication alarm; no alarm
                    // is raised when cancellation was requested.
                    if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                    {
                        // キャンセルの確認
                        if (!token.IsCancellationRequested)
                        {
                            if (resultSession == CLOUD_DOWNLOAD_ERROR_ABORT)
                            {
                                // イベントログに出力
                                this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DownloadErr);
                            }
                            else
                            {
                                // イベントログに出力
                                this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);
                            }
                        }
                    }
                    else
                    {
                        // ダウンロード
                        // 日付取得
                        DateTime currentDateTime = DateTime.Now;
                        // Same day bounds and completion rule as FtpSession: days from
                        // _searchStartDate through today are listed, and a day is recorded as
                        // complete only when nothing was queued and it is before yesterday, or it
                        // is yesterday and the time is past 02:00.
                        DateTime downloadStartDate = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day);

                        // ダウンロード日時を以降の録音ファイルを取得(日単位)
                        while (true)
                        {
                            // キャンセルの確認
                            if (token.IsCancellationRequested) break;

                            // 取得ファイルの有無
                            this._searchResult = CLOUD_DOWNLOAD_SUCCESS;

                            // ダウンロードリスト作成
                            resultSession = await CloudStorageListing(this._searchStartDate, token);
                            // Listing failures end the loop. ABORT and FILE_NONE raise a download
                            // alarm; other codes, such as 401 or 429, raise an authentication
                            // alarm; cancellation raises none.
                            if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                            {
                                // キャンセルの確認
                                if (token.IsCancellationRequested)
                                {
                                    // ダウンロード終了
                                    break;
                                }
                                else if ((resultSession == CLOUD_DOWNLOAD_ERROR_ABORT) || (resultSession == CLOUD_DOWNLOAD_ERROR_FILE_NONE))
                                {
                                    // イベントログに出力
                                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DownloadErr);
                                  
                                    // ダウンロード終了
                                    break;
                                }
                                else
                                {
                                    // イベントログに出力
                                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);

                                    // ダウンロード終了
                                    break;
                                }
                            }

                            // 取得ファイルなしの場合は完了日を更新
                            if (this._searchResult == CLOUD_DOWNLOAD_SUCCESS)
                            {
                                // ダウンロード自動開始時刻(毎日実施時のみ更新)
                                if (this._searchStartDate < (downloadStartDate - timeSpanDay)
                                    || (this._searchStartDate == (downloadStartDate - timeSpanDay)
                                    && ((downloadStartDate + timeSpanHour) < currentDateTime)))
                                {
                                    // ダウンロード完了日
                                    this._downloadCompleteDate = this._searchStartDate;

                                    // ダウンロード情報ファイルの更新 - ダウンロード完了日
                                    UpdateDownloadCompleteDate(this._downloadCompleteDate);
                                }
                            }

                            // キャンセルの確認
                            if (token.IsCancellationRequested) break;

                            // ダウンロードリストからダウンロード
                            resultSession = await CloudStorageDownload(SQL_TABLE_DOWNLOAD_LIST, token);
                            // Unlike FtpDownload, CloudStorageDownload returns success after rows
                            // that failed in a retryable way. Only a stopping code (abort, 401,
                            // 429, cancel) or an exception ends the day loop here.
                            if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                            {
                                // キャンセルの確認
                                if (token.IsCancellationRequested)
                                {
                                    // ダウンロード終了
                                    break;
                                }
                                else if (resultSession == CLOUD_DOWNLOAD_ERROR_ABORT)
                                {
                                    // イベントログに出力
                                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DownloadErr);

                                    // ダウンロード終了
                                    break;
                                }
                                else
                                {
                                    // イベントログに出力
                                    this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._AuthenticationErr);

                                    // ダウンロード終了
                                    break;
                                }
                            }

                            // ダウンロード日時を以降の録音ファイルを取得(日単位) 次の日へ
                            if ((this._searchStartDate + timeSpanDay) > downloadStartDate) break;
                            this._searchStartDate = this._searchStartDate + timeSpanDay;
                        }
                    }


                    // 認証エラーの場合
                    if (resultSession == CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED)
                    {
                        // ログイン日時をクリア
                        this._loginDateTime = null;

                        // トークンを取得した日時
                        this._tokenDateTime = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"クラウド接続: {ex.Message}", Log.TypeNLog.Warn);
                // Any unexpected exception is reported as ABORT, and the task then uses the normal
                // interval for the next wait.
                resultSession = CLOUD_DOWNLOAD_ERROR_ABORT;
            }
            finally
            {
                // As in FtpSession, the next session starts from the day after the last recorded
                // completion, not from where this loop stopped.
                this._searchStartDate = this._downloadCompleteDate + timeSpanDay;

                if (resultPing)
                {
                    // セッション終了
                    Log.WriteLog($"クラウド接続: セッション終了 ({this._nameCloudStorage})", Log.TypeNLog.Info);
                }
            }

            return resultSession;
        }

        // クラウドストレージ認証
        private async Task<int> CloudStorageConnect(
            CancellationToken token
            )
        {
            // Runs one browser login: starts the listener and the ten-minute timer, waits for
            // DoOAuthAsync, then stops the listener, and the finally block stops the timer on
            // every path. Start is called for each login because HttpListenerStop only stops the
            // listener and does not close it. Any failure, such as the listener failing to start,
            // leaves the result at CLOUD_DOWNLOAD_ERROR_AUTH.
            int resultSession = CLOUD_DOWNLOAD_ERROR_AUTH;

            try
            {
                // 認証用HTTPインスタンス
                this._httpListener.Start();


                // 認証 タイムアウトを開始
                this._timerTimeoutAuth.Start();


                // 認証処理
                resultSession = await DoOAuthAsync(token);


                // 認証のWebリスナー停止
                HttpListenerStop();
            }
            catch (HttpListenerException ex)
            {
                // HTTPリスナー起動失敗 ファイアウォールが機能しているアプリケーションを許可していない，ユーザーの操作により認証を拒否された，など
                Log.WriteLog($"認証 (HttpListenerException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (ObjectDisposedException ex)
            {
                // HTTPリスナー起動画面拒否
                Log.WriteLog($"認証 (ObjectDisposedException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"認証: {ex.Message}", Log.TypeNLog.Warn);
            }
            finally
            {
                // 認証 タイムアウトを停止
                this._timerTimeoutAuth.Stop();
            }

            return resultSession;
        }

        // クラウドストレージ取得リストの作成
        private async Task<int> CloudStorageListing(
            DateTime searchDateTime,
            CancellationToken token
            )
        {
            // Cloud counterpart of FtpListing for one day. On first use it resolves the configured
            // folder path to an ID, with one folder lookup per path segment, and caches it in
            // _pathIdCloudStorage. It then looks up the yyyyMM folder, lists that folder's
            // subfolders to find the two-digit day folder, and lists the day folder's files,
            // queueing each valid, non-empty file not yet stored locally with its file ID and
            // parent ID. A missing month or day folder returns success with nothing queued.
            int resultSession = CLOUD_DOWNLOAD_ERROR_ABORT;

            string recTotalFile;
            int execResult;
            long fileSize;

            string recName;
            string recId;
            string recParentId;
            string[] paramFileName;
            string folderIdRoot;
            string folderIdFirst;
            string folderIdSecond;
            string folderIdDay = "";
            string folderNameYearMonth;

            SQLiteCommand sqlCmd = null;

            // (クラウドストレージ) フォルダ名のルートフォルダ用
            const int OFFSET_INDEX_PARAM_FOLDER_NAME_ROOT = 0;

            // (クラウドストレージ) フォルダ名の第1階層フォルダ用
            const int OFFSET_INDEX_PARAM_FOLDER_NAME_FIRST = 1;


            try
            {
                Log.WriteLog($"取得リスト作成: 内線番号 {this._extensionNumber} 対象日 {searchDateTime.Year:0000}/{searchDateTime.Month:00}/{searchDateTime.Day:00}", Log.TypeNLog.Info);


                // 録音ファイルを格納するフォルダのIDが未発見の場合、初めに取得する
                if (this._pathIdCloudStorage == "")
                {
                    // パスの先頭と末尾のスラッシュを削除
                    string formatPathName = this._pathNameCloudStorage.TrimStart('/');
                    // Leading and trailing slashes are dropped before splitting. Example: the path
                    // /S/Rec/, whose first segment S equals PATH_CLOUD_SHARE, gives [S, Rec]. S is
                    // looked up under the root ID, then Rec under S, and Rec's ID becomes the
                    // cached folder.
                    formatPathName = formatPathName.TrimEnd('/');


                    // パスを解析
                    String[] paramFolderName = formatPathName.Split('/');
                    // An empty path splits into one empty segment, which fails this test. The
                    // first segment must be the shared-folder name.
                    if ((paramFolderName.Length > 0) && (paramFolderName[OFFSET_INDEX_PARAM_FOLDER_NAME_ROOT] == this.PATH_CLOUD_SHARE))
                    {
                        // ルート：ID取得
                        (resultSession, folderIdRoot) = await RequestFindFolderAsync(this._accessToken, this.PATH_CLOUD_ROOT_ID, this.PATH_CLOUD_SHARE, token);
                        if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                        {
                            Log.WriteLog($"取得リスト作成: フォルダのIDが取得できません。(/{this.PATH_CLOUD_SHARE})", Log.TypeNLog.Warn);
                            return resultSession;
                        }
                        else if (folderIdRoot == "")
                        {
                            Log.WriteLog($"取得リスト作成: フォルダが見つかりません。(/{this.PATH_CLOUD_SHARE})", Log.TypeNLog.Warn);
                            return CLOUD_DOWNLOAD_ERROR_ABORT;
                        }
                    }
                    else
                    {
                        Log.WriteLog("取得リスト作成: 全社共有フォルダが指定されていません。", Log.TypeNLog.Warn);
                        return CLOUD_DOWNLOAD_ERROR_ABORT;
                    }

                    // 下位階層：ID取得
                    folderIdSecond = folderIdRoot;
                    // When the path has only the shared-folder segment, the shared folder itself
                    // is the folder that holds the yyyyMM folders.
                    if (paramFolderName.Length > 1)
                    {
                        for (int i = OFFSET_INDEX_PARAM_FOLDER_NAME_FIRST; i < paramFolderName.Length; i++)
                        {
                            (resultSession, folderIdFirst) = await RequestFindFolderAsync(this._accessToken, folderIdSecond, paramFolderName[i], token);
                            if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                            {
                                Log.WriteLog($"取得リスト作成: フォルダのIDが取得できません。({this._pathNameCloudStorage})", Log.TypeNLog.Warn);
                                return resultSession;
                            }
                            else if (folderIdFirst == "")
                            {
                                Log.WriteLog($"取得リスト作成: フォルダが見つかりません。({this._pathNameCloudStorage})", Log.TypeNLog.Warn);
                                return CLOUD_DOWNLOAD_ERROR_ABORT;
                            }

                            folderIdSecond = folderIdFirst;
                        }
                    }

                    // ID取得
                    this._pathIdCloudStorage = folderIdSecond;
                }


                // データベースの接続
                if (!OpenDatabese()) return CLOUD_DOWNLOAD_ERROR_ABORT;

                // コマンドの設定
                sqlCmd = new SQLiteCommand(this._sqlConn);


                // 録音ファイルを格納するフォルダ
                folderIdDay = "";

                // 録音ファイルを格納するフォルダの有無
                bool findFolder = false;


                // 対象の年月のフォルダIDを取得
                folderNameYearMonth = $"{searchDateTime.Year:0000}{searchDateTime.Month:00}";
                (resultSession, folderIdSecond) = await RequestFindFolderAsync(this._accessToken, this._pathIdCloudStorage, folderNameYearMonth, token);
                // RequestFindFolderAsync reports success with an empty ID when no folder of that
                // name exists. A missing month folder therefore skips the day lookup and ends as
                // an empty day, and only an error code returns here.
                if (resultSession != CLOUD_DOWNLOAD_SUCCESS)
                {
                    Log.WriteLog($"取得リスト作成: フォルダのIDが取得できません。({this._pathNameCloudStorage}/{folderNameYearMonth})", Log.TypeNLog.Warn);
                    return resultSession;
                }
                else if (folderIdSecond != "")
                {
                    // 対象の年月フォルダから対象の日付のフォルダIDを取得
                    Dictionary<string, string> folderDays;
                    (resultSession, folderDays) = await RequestEnumFolderAsync(this._accessToken, folderIdSecond, token);
                    if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                    {
                        if (folderDays.Count > 0)
                        {
                            // 日付フォルダIDの確認
                            string folderNameDay = $"{searchDateTime.Day:00}";
                            // Day folders are matched by exact two-digit name; for example, day 5
                            // is looked up as 05.
                            if (folderDays.ContainsKey(folderNameDay))
                            {
                                // 該当の日付フォルダの場合
                                findFolder = folderDays.TryGetValue(folderNameDay, out folderIdDay);
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog($"取得リスト作成: フォルダを列挙できません。({this._pathNameCloudStorage}/{folderNameYearMonth})", Log.TypeNLog.Warn);
                        return resultSession;
                    }
                }


                // 録音ファイル格納フォルダがある場合
                if (findFolder && (folderIdDay != ""))
                {
                    // 対象の日付フォルダから取得するファイル一覧を取得
                    List<(string, string, long, string, string)> fileRemotes;
                    (resultSession, fileRemotes) = await RequestEnumFileAsync(this._accessToken, folderIdDay, token);
                    if (resultSession == CLOUD_DOWNLOAD_SUCCESS)
                    {
                        if (fileRemotes != null && fileRemotes.Count > 0)
                        {
                            for (int i = 0; i < fileRemotes.Count; ++i)
                            {
                                recName = fileRemotes[i].Item1.ToString();
                                recTotalFile = fileRemotes[i].Item2.ToString();
                                // The fields of each entry are the name, the cloud path (used only
                                // in logs), the size, the file ID (used for the download) and the
                                // parent folder ID.
                                fileSize = int.Parse(fileRemotes[i].Item3.ToString());
                                recId = fileRemotes[i].Item4.ToString();
                                recParentId = fileRemotes[i].Item5.ToString();


                                // 解析
                                paramFileName = recName.Split('_');
                                if (CheckFileName(paramFileName, this._extensionNumber))
                                {
                                    // 録音ファイルのファイルサイズを取得できない場合
                                    if (fileSize == 0)
                                    {
                                        Log.WriteLog($"取得リスト作成: ファイルサイズ異常 {recTotalFile} ({fileSize:#,0} byte)", Log.TypeNLog.Warn);
                                    }
                                    else
                                    {
                                        // Same replacement as on the FTP side: '#' becomes 's' and
                                        // '+' becomes 'a' in the stored and local names.
                                        recName = recName.Replace('#', 's').Replace('+', 'a');


                                        // 重複する録音ファイルが、ローカルにないことを確認
                                        if (!File.Exists($@"{this._pathData}\{PATH_LOCAL_VOICE}\{paramFileName[OFFSET_REC_START_TIME].Substring(0, 4)}{paramFileName[OFFSET_REC_START_TIME].Substring(4, 2)}{paramFileName[OFFSET_REC_START_TIME].Substring(6, 2)}\{recName}"))
                                        {
                                            // ファイルの有無
                                            this._searchResult++;

                                            // Counting works as in FtpListing: a name that is
                                            // already queued still counts, so that day is not
                                            // recorded as complete.
                                            SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                                            // コマンドの設定
                                            sqlCmd.CommandText = SQL_INSERT_DOWNLOAD_CLOUD_STORAGE;
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@recstarttime", paramFileName[OFFSET_REC_START_TIME]));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@recendtime", paramFileName[OFFSET_REC_END_TIME]));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@filename", recName));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@fullname", recTotalFile));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@filesize", fileSize));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@fileid", recId));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@parentid", recParentId));
                                            sqlCmd.Parameters.Add(new SQLiteParameter("@usage", this._infoSetting.Data.SystemSettings.Network.NTTcooperation.Usage));

                                            // 行
                                            execResult = sqlCmd.ExecuteNonQuery();
                                            if (execResult != 0 && execResult != 1)
                                            {
                                                // ファイルの有無
                                                if (this._searchResult > 0) this._searchResult--;

                                                transaction.Rollback();
                                            }

                                            transaction.Commit();
                                        }
                                    }
                                }
                            }
                        }
                   
                        // 成功
                        resultSession = CLOUD_DOWNLOAD_SUCCESS;
                    }
                    else
                    {
                        Log.WriteLog($"取得リスト作成: ファイルを列挙できません。({this._pathNameCloudStorage}/{folderNameYearMonth})", Log.TypeNLog.Warn);
                        return resultSession;
                    }
                }
                else
                {
                    // 成功
                    resultSession = CLOUD_DOWNLOAD_SUCCESS;
                }
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"取得リスト作成 (SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
                resultSession = CLOUD_DOWNLOAD_ERROR_ABORT;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"取得リスト作成: {ex.Message}", Log.TypeNLog.Warn);
                resultSession = CLOUD_DOWNLOAD_ERROR_ABORT;
            }
            finally
            {
                // コマンドの終了
                if (sqlCmd != null) sqlCmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }

            return resultSession;
        }

        // クラウドストレージ ダウンロード
        private async Task<int> CloudStorageDownload(
            string dbTable,
            CancellationToken token
            )
        {
            // キャンセル判定
            int errorCode = CLOUD_DOWNLOAD_SUCCESS;


            // Cloud counterpart of FtpDownload; it reads the same two tables plus FileId and
            // ParentId. A row is dropped when its .wav is already in the download folder, or when
            // it was queued with the 'none' usage constant or the FTP usage. Cancel, abort, 401
            // and 429 stop the loop with no retry bookkeeping and leave the row as it is; other
            // failures get the same retry handling as on the FTP side. errorCode is reset after
            // each row, so the method returns a stopping code, the ABORT set for an exception, or
            // success.
            int id;
            int usage;
            int retry;
            int execResult;
            string recStartTime;
            string recEndTime;
            string recName;
            string recRemote;
            string recLocal;
            string recTemp;
            string recDownload;
            string recId;
            string recParentId;
            long recTotalFile;
            List<int> listDeleteId = new List<int>();
            // Rows to copy into the error table: ID, start, end, name, cloud path, file ID, parent
            // ID, size, usage and retry + 1.
            List<(int, string, string, string, string, string, string, long, int, int)> listInsertId = new List<(int, string, string, string, string, string, string, long, int, int)>();
            List<(int, int)> listUpdateId = new List<(int, int)>();
            SQLiteCommand sqlCmd = null;
            SQLiteDataReader sqlReader = null;


            try
            {
                // データベースの接続
                if (!OpenDatabese()) return CLOUD_DOWNLOAD_ERROR_ABORT;

                // コマンドの設定
                sqlCmd = new SQLiteCommand(this._sqlConn);


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                {
                    // ダウンロードリストから取得
                    sqlCmd.CommandText = string.Format(SQL_SELECT_DOWNLOAD_CLOUD_STORAGE);
                }
                else
                {
                    // 取得失敗リストから取得
                    sqlCmd.CommandText = string.Format(SQL_SELECT_DOWNLOAD_ERROR_CLOUD_STORAGE, DOWNLOAD_FILE_NOT_TARGET);
                }


                // 読込み
                sqlReader = sqlCmd.ExecuteReader();


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_ERROR_LIST)
                {
                    // 存在チェック
                    if (sqlReader.HasRows)
                    {
                        Log.WriteLog($"取得リスト作成: リトライ対象", Log.TypeNLog.Info);
                    }
                }


                // 読込む
                while (sqlReader.Read())
                {
                    // 行
                    id = int.Parse(sqlReader["ID"].ToString());
                    recStartTime = sqlReader["RecStartTime"].ToString();
                    recEndTime = sqlReader["RecEndTime"].ToString();
                    recName = sqlReader["FileName"].ToString();
                    recRemote = sqlReader["FullName"].ToString();
                    recTotalFile = int.Parse(sqlReader["FileSize"].ToString());
                    usage = int.Parse(sqlReader["Usage"].ToString());
                    retry = int.Parse(sqlReader["Retry"].ToString());
                    recId = sqlReader["FileId"].ToString();
                    // The download path and the temp path below are built from the same FileName
                    // column as recName, so the three paths follow the same temp → .tmp → .wav
                    // pattern as in FtpDownload.
                    recParentId = sqlReader["ParentId"].ToString();


                    // ダウンロードファイルのパス
                    recDownload = $@"{this._pathData}\{PATH_TEMP}\{sqlReader["FileName"]}";

                    // 録音ファイル名(Temp)
                    recTemp = $@"{this._pathDownload}\{Path.ChangeExtension(sqlReader["FileName"].ToString(), "tmp")}";

                    // 録音ファイル名(Local)
                    recLocal = Path.ChangeExtension(recTemp, "wav");


                    // ローカルに該当する録音ファイル発見
                    if (File.Exists(recLocal))
                    {
                        // リストから削除
                        listDeleteId.Add(id);
                    }
                    // クラウド連携以外の場合
                    else if (usage == VR_RS100_Download.CALTEVEX_COOPERATION_NONE || usage == DEFINE_Usage._NxCursor)
                    {
                        // リストから削除
                        listDeleteId.Add(id);
                    }
                    // 取得対象
                    else
                    {
                        // 録音ファイルのダウンロード
                        errorCode = await CloudStorageDownloadFile(
                                        recDownload,
                                        recId,
                                        recTotalFile,
                                        token
                                        );

                        // ダウンロード成功
                        if (errorCode == CLOUD_DOWNLOAD_SUCCESS)
                        {
                            // ダウンロード成功
                            if (FileMoveTempToDownload(recTemp, recDownload, recLocal))
                            {
                                // 履歴
                                Log.WriteLog($"ダウンロード: {recRemote} ({recTotalFile:#,0} byte)", Log.TypeNLog.Info);
                            }
                            else
                            {
                                // エラーコード
                                errorCode = CLOUD_DOWNLOAD_ERROR_RENAME;
                            }

                            // リストから削除
                            listDeleteId.Add(id);
                        }


                        // ダウンロード失敗
                        if (errorCode != CLOUD_DOWNLOAD_SUCCESS)
                        {
                            // ログ
                            if (errorCode == CLOUD_DOWNLOAD_ERROR_CANCEL || errorCode == CLOUD_DOWNLOAD_ERROR_ABORT
                                || errorCode == CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED || errorCode == CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS)
                            {
                                // These four codes stop the whole pass rather than mark this one
                                // file as failed, so they are logged as a cancellation.
                                Log.WriteLog($"ダウンロードキャンセル: {recRemote}", Log.TypeNLog.Info);
                            }
                            else
                            {
                                if (retry == 0)
                                {
                                    Log.WriteLog($"ダウンロード失敗: {recRemote}", Log.TypeNLog.Warn);
                                }
                                else
                                {
                                    Log.WriteLog($"ダウンロード失敗: {recRemote} ({retry})", Log.TypeNLog.Warn);
                                }
                            }


                            // キャンセルと切断以外
                            if (errorCode != CLOUD_DOWNLOAD_ERROR_CANCEL && errorCode != CLOUD_DOWNLOAD_ERROR_ABORT
                                && errorCode != CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED && errorCode != CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS)
                            {
                                // イベントログに出力
                                this._func.AlarmNotifications(VR_RS100_Download._memoryMap, DEFINE_EventData._NTTcooperation._DownloadErr);


                                // リストを作成
                                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                                {
                                    // ダウンロードリストから取得
                                    listInsertId.Add((id, recStartTime, recEndTime, recName, recRemote, recId, recParentId, recTotalFile, usage, (retry + 1)));
                                }
                                else
                                {
                                    // 取得失敗リストから取得
                                    // 回数の判定
                                    if ((retry >= DOWNLOAD_FILE_RETRY) || (errorCode == CLOUD_DOWNLOAD_ERROR_FILE_NONE))
                                    {
                                        // Same retry counting as FtpDownload: 1 on the first copy,
                                        // then 2, then 3, and finally -1. A missing file (404)
                                        // sets -1 at once.
                                        retry = DOWNLOAD_FILE_NOT_TARGET;
                                    }
                                    else
                                    {
                                        retry++;
                                    }

                                    listUpdateId.Add((id, retry));
                                }
                            }
                        }
                    }


                    // キャンセルの確認(ループからの脱出監視用)
                    if (token.IsCancellationRequested || errorCode == CLOUD_DOWNLOAD_ERROR_CANCEL || errorCode == CLOUD_DOWNLOAD_ERROR_ABORT
                        || errorCode == CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED || errorCode == CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS) break;

                    // データ間隔
                    Thread.Sleep(TIME_DATA_SLEEP_DOWNLOAD_INTERVAL);
                    // Reset, so that a retryable failure on this row does not become the method's
                    // return value.
                    errorCode = CLOUD_DOWNLOAD_SUCCESS;
                }


                // クローズ
                sqlReader.Close();


                // テーブル判定
                if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                {
                    // ダウンロードリストから取得
                    for (int i = 0; i < listInsertId.Count; i++)
                    {
                        SQLiteTransaction transaction = this._sqlConn.BeginTransaction();


                        // ダウンロード失敗リストにインサートします
                        sqlCmd.CommandText = SQL_INSERT_DOWNLOAD_ERROR_CLOUD_STORAGE;
                        sqlCmd.Parameters.Add(new SQLiteParameter("@recstarttime", listInsertId[i].Item2.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@recendtime", listInsertId[i].Item3.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@filename", listInsertId[i].Item4.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@fullname", listInsertId[i].Item5.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@fileid", listInsertId[i].Item6.ToString()));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@parentid", listInsertId[i].Item7.ToString()));
                        // A ten-element tuple nests its eighth and later members in Rest, so size,
                        // usage and retry are read as Rest.Item1, Rest.Item2 and Rest.Item3.
                        sqlCmd.Parameters.Add(new SQLiteParameter("@filesize", int.Parse(listInsertId[i].Rest.Item1.ToString())));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@usage", int.Parse(listInsertId[i].Rest.Item2.ToString())));
                        sqlCmd.Parameters.Add(new SQLiteParameter("@retry", int.Parse(listInsertId[i].Rest.Item3.ToString())));

                        // 行
                        execResult = sqlCmd.ExecuteNonQuery();
                        if (execResult != 0 && execResult != 1)
                        {
                            transaction.Rollback();
                        }

                        transaction.Commit();
                    }
                }
                else
                {
                    // 取得失敗リストから取得
                    if (listUpdateId != null && listUpdateId.Count > 0)
                    {
                        for (int i = 0; i < listUpdateId.Count; i++)
                        {
                            SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                            // 実行回数変更
                            sqlCmd.CommandText = string.Format(SQL_UPDATE_DOWNLOAD_ERROR_RECORD_RETRY, listUpdateId[i].Item2.ToString(), listUpdateId[i].Item1.ToString());

                            // 行
                            if (sqlCmd.ExecuteNonQuery() != 1)
                            {
                                transaction.Rollback();
                            }

                            transaction.Commit();
                        }
                    }
                }


                // 重複する録音ファイルの削除
                foreach (int deleteId in listDeleteId)
                {
                    long id64 = deleteId;

                    SQLiteTransaction transaction = this._sqlConn.BeginTransaction();

                    // 行
                    // テーブル判定
                    if (dbTable == SQL_TABLE_DOWNLOAD_LIST)
                    {
                        // ダウンロードリストから取得
                        sqlCmd.CommandText = string.Format(SQL_DELETE_DOWNLOAD_RECORD, id64);
                    }
                    else
                    {
                        // 取得失敗リストから取得
                        sqlCmd.CommandText = string.Format(SQL_DELETE_DOWNLOAD_ERROR_RECORD, id64);
                    }
                    if (sqlCmd.ExecuteNonQuery() != 1)
                    {
                        transaction.Rollback();
                    }

                    transaction.Commit();
                }


                // バキューム
                sqlCmd.CommandText = SQL_VACUUM;
                sqlCmd.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                Log.WriteLog($"ダウンロード (SQLiteException): {ex.Message}", Log.TypeNLog.Warn);
                errorCode = CLOUD_DOWNLOAD_ERROR_ABORT;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロード: {ex.Message}", Log.TypeNLog.Warn);
                errorCode = CLOUD_DOWNLOAD_ERROR_ABORT;
            }
            finally
            {
                // クローズ
                if (sqlReader != null) sqlReader.Close();

                // コマンドの終了
                if (sqlCmd != null) sqlCmd.Dispose();

                // データベース接続の終了
                CloseDatabese();
            }

            return errorCode;
        }

        // クラウドストレージ ファイルのダウンロード
        private async Task<int> CloudStorageDownloadFile(
            String fileDownload,
            String fileId,
            long fileSize,
            CancellationToken token
            )
        {
            // Downloads one file by ID and checks its length against the listed size. Unlike the
            // FTP path, every unsuccessful result code from the request deletes the local file, so
            // nothing is resumed. Otherwise the request's code is passed through.
            int result = CLOUD_DOWNLOAD_ERROR_ABORT;


            try
            {
                // 作業用ディレクトリを作成します
                Directory.CreateDirectory(_pathDownload);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロードファイル: フォルダ作成失敗 {ex.Message}", Log.TypeNLog.Warn);
                return CLOUD_DOWNLOAD_ERROR_ABORT;
            }


            try
            {
                // ファイルからダウンロード
                result = await RequestDownloadFileAsync(this._accessToken, fileId, fileDownload, token);
                if (result == CLOUD_DOWNLOAD_SUCCESS)
                {
                    // ファイルの長さの確認
                    FileInfo fileInfo = new FileInfo(fileDownload);
                    if (fileInfo.Length == fileSize)
                    {
                        // ダウンロード成功
                        result = CLOUD_DOWNLOAD_SUCCESS;
                    }
                    else
                    {
                        Log.WriteLog($"ダウンロードファイル: ファイルサイズ不一致 {fileDownload} (Local: {fileInfo.Length:#,0} byte, Remote: {fileSize:#,0} byte)", Log.TypeNLog.Warn);

                        // ファイルを削除
                        result = CLOUD_DOWNLOAD_ERROR_FILE_SIZE;
                        DeleteFile(fileDownload);
                    }
                }
                else
                {
                    if (result == CLOUD_DOWNLOAD_ERROR_FILE_NONE)
                    {
                        Log.WriteLog($"ダウンロードファイル: ファイルなし {fileDownload}", Log.TypeNLog.Warn);
                    }
                    else if (result == CLOUD_DOWNLOAD_ERROR_CANCEL)
                    {
                        Log.WriteLog($"ダウンロードファイル: キャンセル {fileDownload}", Log.TypeNLog.Info);
                    }
                    else
                    {
                        Log.WriteLog($"ダウンロードファイル: ダウンロード失敗 {fileDownload}", Log.TypeNLog.Warn);
                    }

                    DeleteFile(fileDownload);
                }
            }
            catch (OperationCanceledException ex)
            {
                Log.WriteLog($"ダウンロードファイル (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
                result = CLOUD_DOWNLOAD_ERROR_CANCEL;
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロードファイル: ダウンロード失敗 {ex.Message}", Log.TypeNLog.Warn);
                result = CLOUD_DOWNLOAD_ERROR_ABORT;
            }

            return result;
        }

        // 指定したファイルを削除
        private void DeleteFile(String fileName)
        {
            // Deletes the file if it is present and ignores every error, so removing a partial
            // file never changes the caller's result code.
            try
            {
                if (File.Exists(fileName)) File.Delete(fileName);
            }
            catch { }
        }


        // (共通) MACアドレスの取得
        private string GetMacAddress()
        {
            // Returns the address of the first Ethernet, Wi-Fi or Wwanpp2 interface, in
            // enumeration order, whose description is non-empty and does not mention Bluetooth,
            // whether or not the interface is up. PhysicalAddress.ToString gives twelve hex digits
            // without separators. The result is empty when nothing matches or an error occurs.
            string macAddress = "";

            try
            {
                NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (allNetworkInterfaces != null && allNetworkInterfaces.Length >= 1)
                {
                    foreach (NetworkInterface networkInterface in allNetworkInterfaces)
                    {
                        // イーサネット or 無線LAN or モバイルブロードバンド
                        if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                         || (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                         || (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2))
                        {
                            // Bluetooth以外
                            if (networkInterface.Description != string.Empty && networkInterface.Description.IndexOf("Bluetooth", StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                macAddress = networkInterface.GetPhysicalAddress().ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"MACアドレス取得: {ex.Message}", Log.TypeNLog.Warn);
                macAddress = "";
            }

            return macAddress;
        }

        // (共通) 乱数
        private int GetRandomValue(int range, string macAddress)
        {
            // Seeds Random with the last six hex digits of the MAC address, so a machine gets the
            // same value on each start of the same runtime, and returns Next(30, range) + 1.
            // Example: a range of 120 gives 31–120. A range below 30 makes Next throw, and a short
            // or non-hex address fails to parse; both cases fall back to range.
            int waitSeconds = range;

            try
            {
                // 待機秒数分散処理
                if (range > 0)
                {
                    waitSeconds = (new Random(int.Parse(macAddress.Substring(6, 6), NumberStyles.AllowHexSpecifier)).Next(30, range) + 1);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"GetRandomValue: {ex.Message}", Log.TypeNLog.Warn);
                waitSeconds = range;
            }

            return waitSeconds;
        }

        // User-Agent生成
        private string CreateUserAgent()
        {
            // Builds the User-Agent from the application name, the assembly version and the
            // major.minor part of the Version reported by WMI's Win32_OperatingSystem. Example: an
            // OS version a.b.c gives Windows NT a.b. If WMI fails or the version has fewer than
            // two parts, the fixed fallback without version numbers is used.
            string windowsVer = "";
            string userAgent;

            try
            {
                // Windowsのバージョンを取得
                ManagementClass managementClass = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    windowsVer = (string)managementObject["Version"];
                }
                managementObjectCollection.Dispose();
                managementClass.Dispose();

                // User-Agent生成 RS-100/1.0.8 (Windows NT 10.0; Win64; x64)
                string[] verParams = windowsVer.Split('.');
                Version exeVer = Assembly.GetExecutingAssembly().GetName().Version;
                userAgent = $"RS-100/{exeVer} (Windows NT {verParams[0]}.{verParams[1]}; Win64; x64)";
            }
            catch(Exception ex)
            {
                Log.WriteLog($"User-Agent作成: {ex.Message}", Log.TypeNLog.Warn);
                userAgent = $"RS-100 (Windows NT; Win64; x64)";
            }

            return userAgent;
        }

        // (クラウド) ロードHTML
        private string GetHtmlString()
        {
            // The browser is shown LoginSuccess.html from the x64 application folder. If that file
            // can't be read, the built-in page is sent instead, so the redirect request always
            // gets a reply.
            string result;

            try
            {
                // HTML
                using (StreamReader reader = new StreamReader($@"{VR_RS100_Download._pathApp_x64}\{FILE_LOGIN_SUCCESS_HTML}", Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch(Exception ex)
            {
                Log.WriteLog($"GetHtmlString: {ex.Message}", Log.TypeNLog.Warn);
                result = FILE_LOGIN_SUCCESS_NO_HTML;
            }

            return result;
        }

        // (クラウド) OAuth 認証
        private async Task<int> DoOAuthAsync(
            CancellationToken token
            )
        {
            // Authorization-code login with PKCE. It hands the authorize URL to the shell to open,
            // waits for the redirect on the listener, answers the browser with the success page,
            // then validates the query and exchanges the code for tokens. The wait takes no
            // cancellation token; only the auth timer or Dispose stopping the listener ends it
            // early. Any error or mismatch returns CLOUD_DOWNLOAD_ERROR_AUTH.
            int result = CLOUD_DOWNLOAD_ERROR_AUTH;


            // state and the code verifier are each 32 random bytes in base64url without padding,
            // which is 43 characters. The challenge is base64url(SHA-256(verifier)) sent with
            // method S256; the verifier itself is sent only in the token exchange.
            try
            {
                // state変数の作成
                string state = GenerateRandomDataBase64url(32);

                // 認可コードを取得する際に、認可コードとトークンの取得に使用するコードを紐づけるための文字列
                string codeVerifier = GenerateRandomDataBase64url(32);

                // ハッシュ
                var codeChallenge = Base64UrlEncodeNoPadding(Sha256Ascii(codeVerifier));

                // 認証ページを表示(OAuth)
                System.Diagnostics.Process.Start($@"{this._endpointAuthenticationApi}/authorize?scope={Uri.EscapeDataString(PARAM_SCOPE)}&response_type={PARAM_RESPONSE_TYPE}&client_id={this._clientId}&state={state}&redirect_uri={Uri.EscapeDataString(PARAM_REDIRECT_URI)}&code_challenge_method={"S256"}&code_challenge={codeChallenge}&audience={Uri.EscapeDataString(PARAM_AUDIENCE)}&oem_id={this._oemId}");

                // 接続を待機
                HttpListenerContext context = await this._httpListener.GetContextAsync();

                // HTML作成
                HttpListenerResponse response = context.Response;
                // The page is sent before the query is checked, so the browser shows the success
                // page even when the login is rejected below.
                string responseString = GetHtmlString();
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                System.IO.Stream responseOutput = response.OutputStream;
                await responseOutput.WriteAsync(buffer, 0, buffer.Length);
                responseOutput.Close();

                // エラーの場合の判定
                var error = context.Request.QueryString.Get("error");
                if (error != null)
                {
                    Log.WriteLog($"認証要求: OAuth authorization error: {error}.", Log.TypeNLog.Warn);
                    return result;
                }
                // 認証コード、state判定 
                if (context.Request.QueryString.Get(PARAM_RESPONSE_TYPE) is null || context.Request.QueryString.Get("state") is null)
                {
                    // 不正な認証コードのレスポンス
                    Log.WriteLog($"認証要求: Malformed authorization response. {context.Request.QueryString}", Log.TypeNLog.Warn);
                    return result;
                }

                // 認証コード、state設定
                var code = context.Request.QueryString.Get(PARAM_RESPONSE_TYPE);
                var incoming_state = context.Request.QueryString.Get("state");

                // CSRF認証
                if (incoming_state != state)
                {
                    // 不正なstateの要求
                    Log.WriteLog($"認証要求: Received request with invalid state ({incoming_state})", Log.TypeNLog.Warn);
                    // A state that differs from the one generated here rejects the response, which
                    // ties the redirect to this login attempt.
                    return result;
                }

                // 認証コードによるトークンの取得処理
                result = await ExchangeCodeForTokensAsync(code, codeVerifier, PARAM_REDIRECT_URI, token);
            }
            catch (ObjectDisposedException ex)
            {
                Log.WriteLog($"認証要求 (ObjectDisposedException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"認証要求 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"認証要求: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // (クラウド) 認証コードによるトークンの取得
        private async Task<int> ExchangeCodeForTokensAsync(
            string code,
            string codeVerifier,
            string redirectUri,
            CancellationToken token
            )
        {
            // Posts the code and the verifier as a form to /oauth/token. On 200, the access, ID
            // and refresh tokens replace the stored ones. 401 maps to UNAUTHORIZED and 429 to
            // TOO_MANY_REQUESTS; any other status or any exception leaves
            // CLOUD_DOWNLOAD_ERROR_AUTH. The default headers are cleared so that no bearer token
            // or User-Agent from an earlier request is sent.
            int result = CLOUD_DOWNLOAD_ERROR_AUTH;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointAuthenticationApi}{"/oauth/token"}";
                var postParams = new Dictionary<string, string>
                {
                    {"grant_type",      PARAM_GRANT_TYPE_TOKEN},
                    {"client_id",       this._clientId},
                    {"code",            code},
                    {"code_verifier",   codeVerifier},
                    {"redirect_uri",    redirectUri}
                };


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();


                // HTTPリクエストインスタンス作成
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Content = new FormUrlEncodedContent(postParams);


                // 認証要求
                using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    // 結果判定
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // トークン情報を取得した結果をJsonをクラスへ変換して各情報を取得する
                        var json = await response.Content.ReadAsStringAsync();
                        // Only these three fields are read from the response. Renewal timing comes
                        // from the fixed two-hour rule in CloudStorageSession.
                        var JsonOjb = JsonConvert.DeserializeObject<JsonOauthToken>(json);

                        // トークン情報
                        this._accessToken = JsonOjb.AccessToken;
                        this._idToken = JsonOjb.IdToken;
                        this._refreshToken = JsonOjb.RefreshToken;

                        Log.WriteLog($"トークン取得: 成功 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Info);
                        result = CLOUD_DOWNLOAD_SUCCESS;
                    }
                    else
                    {
                        Log.WriteLog($"トークン取得: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // 認証エラー
                            result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                        }
                        else if(response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                        {
                            // リクエスト多すぎ
                            result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"トークン取得 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"トークン取得 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"トークン取得 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"トークン取得: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // (クラウド)(認証) リフレッシュトークンの取得 refreshToken
        private async Task<int> ExchangeCodeForRefreshTokensAsync(
            string clientId,
            string refreshToken,
            CancellationToken token
            )
        {
            // Same request and status mapping as the code exchange, but with the refresh_token
            // grant type; the form key for the token is the same constant. A successful refresh
            // replaces all three tokens, including the refresh token, with the values in the
            // response.
            int result = CLOUD_DOWNLOAD_ERROR_AUTH;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointAuthenticationApi}{"/oauth/token"}";
                var postParams = new Dictionary<string, string>
                    {
                        {"grant_type",                      PARAM_GRANT_TYPE_REFRESH_TOKEN},
                        {"client_id",                       clientId},
                        {PARAM_GRANT_TYPE_REFRESH_TOKEN,    refreshToken},
                        {"scope",                           PARAM_SCOPE}
                    };


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();


                // HTTPリクエストインスタンス作成
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Content = new FormUrlEncodedContent(postParams);


                // 認証要求
                using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    // 結果判定
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // トークン情報を取得した結果をJsonをクラスへ変換して各情報を取得する
                        var json = await response.Content.ReadAsStringAsync();
                        var JsonOjb = JsonConvert.DeserializeObject<JsonOauthToken>(json);

                        // トークン情報
                        this._accessToken = JsonOjb.AccessToken;
                        this._idToken = JsonOjb.IdToken;
                        this._refreshToken = JsonOjb.RefreshToken;

                        Log.WriteLog($"トークン更新: 成功 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Info);
                        result = CLOUD_DOWNLOAD_SUCCESS;
                    }
                    else
                    {
                        Log.WriteLog($"トークン更新: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // 認証エラー
                            result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                        }
                        else if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                        {
                            // リクエスト多すぎ
                            result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"トークン更新 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"トークン更新 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"トークン更新 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"トークン更新: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // (クラウド)(認証) リフレッシュトークンの取消
        private async Task<bool> RevokeRefreshTokensAsync(
            CancellationToken token
            )
        {
            // Revokes the stored refresh token with a JSON POST to /oauth/revoke. With no refresh
            // token it returns true without sending anything. The request is sent without the
            // cancellation token.
            bool result = false;

            try
            {
                if (this._refreshToken == ""){
                    // リフレッシュトークンない場合は、何もせずに終了する
                    return true;
                }

                // HTTPリクエスト設定
                string uri = $"{this._endpointAuthenticationApi}{"/oauth/revoke"}";
                string postContent = @"{" +
                           $"\"client_id\": \"{this._clientId}\"," +
                           $"\"token\": \"{this._refreshToken}\"" +
                            "}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();


                // HTTPリクエストインスタンス作成
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Content = new StringContent(postContent, Encoding.UTF8, @"application/json");


                // トークンの取消し要求
                using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    // 結果判定
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Log.WriteLog($"トークン取消: 成功 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Info);
                        result = true;
                    }
                    else
                    {
                        Log.WriteLog($"トークン取消: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);
                    }
                }

            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"トークン取消 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"トークン取消 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"トークン取消 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"トークン取消: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // (クラウド) サーバ確認
        private async Task<int> CheckServerStatus(
            CancellationToken token
            )
        {
            // GETs /ping with only the User-Agent header. A 200 gives success unless reading or
            // parsing the body throws, and the parsed contents are not used. A 429 gives
            // TOO_MANY_REQUESTS; other statuses and exceptions leave CLOUD_DOWNLOAD_ERROR_CANCEL.
            int result = CLOUD_DOWNLOAD_ERROR_CANCEL;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointFileforceApi}{"/ping"}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();
                // The ping sends the User-Agent but no Authorization header.
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this._userAgent);


                // HTTPリクエストインスタンス作成
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    // Ping送信
                    using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        // 結果判定
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // 応答をJsonをクラスへ変換する
                            var json = await response.Content.ReadAsStringAsync();
                            var JsonOjb = JsonConvert.DeserializeObject<JsonFileforcePing>(json);

                            result = CLOUD_DOWNLOAD_SUCCESS;
                        }
                        else
                        {
                            Log.WriteLog($"Ping送信: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                            if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                            {
                                // リクエスト多すぎ
                                result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"Ping送信 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"Ping送信 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"Ping送信 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"Ping送信: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }

        // (クラウド) 親フォルダの取得
        private async Task<(int, string)> RequestFindFolderAsync(
            string accessToken,
            string parentId,
            string folderName,
            CancellationToken token
            )
        {
            // Lists the entries of parentId and returns the ID of the first folder whose name
            // matches exactly. Success with an empty ID means there is no such folder. 404, 401
            // and 429 map to their own codes, and other statuses or exceptions leave
            // CLOUD_DOWNLOAD_ERROR_CANCEL.
            string folderId = "";
            int result = CLOUD_DOWNLOAD_ERROR_CANCEL;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointFileforceApi}{"/entries/"}{parentId}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();
                // Every entry request sends the bearer access token and the User-Agent. The header
                // set is rebuilt on each call because the HttpClient is shared.
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this._userAgent);


                // HTTPリクエストインスタンス作成
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    // ファイルパスをIDに変換
                    using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        // 結果判定
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // ファイル一覧情報を取得した結果をJsonをクラスへ変換して各情報を取得する
                            var json = await response.Content.ReadAsStringAsync();
                            // Entries are compared by exact, case-sensitive name and by the folder
                            // attribute, so a file with the folder's name is ignored.
                            var JsonOjb = JsonConvert.DeserializeObject<JsonFileforceEntries[]>(json);
                            for (var i = 0; i < JsonOjb.Length; ++i)
                            {
                                // フォルダパス一致
                                if (folderName == JsonOjb[i].Name && JsonOjb[i].Attributes == DEFINE_CfsEntryAttributes._Folder)
                                {
                                    // IDを取得
                                    folderId = JsonOjb[i].Id;
                                    break;
                                }
                            }

                            result = CLOUD_DOWNLOAD_SUCCESS;
                        }
                        else
                        {
                            Log.WriteLog($"フォルダID取得: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                            if (response.StatusCode == HttpStatusCode.NotFound)
                            {
                                // ファイルなし
                                result = CLOUD_DOWNLOAD_ERROR_FILE_NONE;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // 認証エラー
                                result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                            }
                            else if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                            {
                                // リクエスト多すぎ
                                result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"フォルダID取得 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"フォルダID取得 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"フォルダID取得 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"フォルダID取得: {ex.Message}", Log.TypeNLog.Warn);
            }


            return (result, folderId);
        }
        
        // (クラウド) 親フォルダから取得日でフォルダを列挙
        private async Task<(int, Dictionary<string, string>)> RequestEnumFolderAsync(
            string accessToken,
            string parentId,
            CancellationToken token
            )
        {
            // Returns a name-to-ID map of the folders directly under parentId; files are ignored.
            // Two folders with the same name make Dictionary.Add throw, and the result then stays
            // CLOUD_DOWNLOAD_ERROR_CANCEL with the partly filled map.
            Dictionary<string, string> folderDays = new Dictionary<string, string>();
            int result = CLOUD_DOWNLOAD_ERROR_CANCEL;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointFileforceApi}{"/entries/"}{parentId}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this._userAgent);


                // HTTPリクエストインスタンス作成
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    // 対象の年月フォルダからフォルダ一覧を取得
                    using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        // 結果判定
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // ファイル一覧情報を取得した結果をJsonをクラスへ変換して各情報を取得する
                            var json = await response.Content.ReadAsStringAsync();
                            var JsonOjb = JsonConvert.DeserializeObject<JsonFileforceEntries[]>(json);
                            for (var i = 0; i < JsonOjb.Length; ++i)
                            {
                                // フォルダの判定
                                if (JsonOjb[i].Attributes == DEFINE_CfsEntryAttributes._Folder)
                                {
                                    // フォルダ名、フォルダID
                                    folderDays.Add(JsonOjb[i].Name, JsonOjb[i].Id);
                                }
                            }

                            result = CLOUD_DOWNLOAD_SUCCESS;
                        }
                        else
                        {
                            Log.WriteLog($"フォルダ列挙: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                            if (response.StatusCode == HttpStatusCode.NotFound)
                            {
                                // ファイルなし
                                result = CLOUD_DOWNLOAD_ERROR_FILE_NONE;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // 認証エラー
                                result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                            }
                            else if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                            {
                                // リクエスト多すぎ
                                result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"フォルダ列挙 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"フォルダ列挙 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"フォルダ列挙 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"フォルダ列挙: {ex.Message}", Log.TypeNLog.Warn);
            }


            return (result, folderDays);
        }

        // (クラウド) 日付で取得
        private async Task<(int, List<(string, string, long, string, string)>)> RequestEnumFileAsync(
            string accessToken,
            string parentId,
            CancellationToken token
            )
        {
            // Collects the files directly under parentId as (name, path, size of the current
            // version, ID, parent ID); folders are ignored. Status codes map as in the other entry
            // requests.
            List<(string, string, long, string, string)> fileDays = new List<(string, string, long, string, string)>();
            int result = CLOUD_DOWNLOAD_ERROR_CANCEL;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointFileforceApi}{"/entries/"}{parentId}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this._userAgent);


                // HTTPリクエストインスタンス作成
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    // 対象の日付から取得するファイル一覧を取得
                    using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        // 結果判定
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // ファイル一覧情報を取得した結果をJsonをクラスへ変換して各情報を取得する
                            var json = await response.Content.ReadAsStringAsync();
                            var JsonOjb = JsonConvert.DeserializeObject<JsonFileforceEntries[]>(json);
                            // The size comes from CurrentVersion.Length, and the downloaded file's
                            // length is compared with it later.
                            for (var i = 0; i < JsonOjb.Length; ++i)
                            {
                                // ファイルの判定
                                if (JsonOjb[i].Attributes == DEFINE_CfsEntryAttributes._File)
                                {
                                    // ファイル名、ファイルパス、ファイルサイズ、録音ファイルのID、フォルダID
                                    fileDays.Add((JsonOjb[i].Name, JsonOjb[i].Path, JsonOjb[i].CurrentVersion.Length, JsonOjb[i].Id, JsonOjb[i].ParentId));
                                }
                            }

                            result = CLOUD_DOWNLOAD_SUCCESS;
                        }
                        else
                        {
                            Log.WriteLog($"ファイル列挙: 失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                            if (response.StatusCode == HttpStatusCode.NotFound)
                            {
                                // ファイルなし
                                result = CLOUD_DOWNLOAD_ERROR_FILE_NONE;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // 認証エラー
                                result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                            }
                            else if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                            {
                                // リクエスト多すぎ
                                result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"ファイル列挙 (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"ファイル列挙 (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"ファイル列挙 (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ファイル列挙: {ex.Message}", Log.TypeNLog.Warn);
            }


            return (result, fileDays);
        }

        // (クラウド) ファイルのダウンロード
        private async Task<int> RequestDownloadFileAsync(
            string accessToken,
            string fileId,
            string fileName,
            CancellationToken token
            )
        {
            // Streams /files/{id}/content into fileName with an 81920-byte buffer, replacing any
            // existing file. Status codes map as in the listing requests. Any other status or any
            // exception leaves CLOUD_DOWNLOAD_ERROR_CANCEL, which CloudStorageDownload treats as a
            // stop with no retry bookkeeping.
            int result = CLOUD_DOWNLOAD_ERROR_CANCEL;

            try
            {
                // HTTPリクエスト設定
                string uri = $"{this._endpointFileforceApi}{"/files/"}{fileId}{"/content"}";


                // HTTPヘッダ設定
                this._httpClient.DefaultRequestHeaders.Clear();
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + accessToken);
                this._httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this._userAgent);


                // HTTPリクエストインスタンス作成
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
                {
                    // 録音ファイル取得要求
                    using (HttpResponseMessage response = await this._httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // ダウンロード格納フォルダのパスに実ファイルとして生成する
                            using (var content = response.Content)
                            using (var responseReader = await content.ReadAsStreamAsync())
                            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                            {
                                // The copy observes the token. A cancellation lands in the
                                // OperationCanceledException catch, and the method returns
                                // CLOUD_DOWNLOAD_ERROR_CANCEL.
                                await responseReader.CopyToAsync(fs, DOWNLOAD_DEFAULT_BUFFER_SIZE, token);
                            }

                            result = CLOUD_DOWNLOAD_SUCCESS;
                        }
                        else
                        {
                            Log.WriteLog($"ダウンロードファイル: ダウンロード失敗 ({(int)response.StatusCode} {response.StatusCode})", Log.TypeNLog.Warn);

                            if (response.StatusCode == HttpStatusCode.NotFound)
                            {
                                // ファイルなし
                                result = CLOUD_DOWNLOAD_ERROR_FILE_NONE;
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // 認証エラー
                                result = CLOUD_DOWNLOAD_ERROR_UNAUTHORIZED;
                            }
                            else if (response.StatusCode == (HttpStatusCode)HTTP_STATUS_CODE_TOO_MANY_REQUESTS)
                            {
                                // リクエスト多すぎ
                                result = CLOUD_DOWNLOAD_ERROR_TOO_MANY_REQUESTS;
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Log.WriteLog($"ダウンロードファイル (ArgumentNullException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (InvalidOperationException ex)
            {
                Log.WriteLog($"ダウンロードファイル (InvalidOperationException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (HttpRequestException ex)
            {
                Log.WriteLog($"ダウンロードファイル (HttpRequestException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (IOException ex)
            {
                Log.WriteLog($"ダウンロードファイル (IOException): {ex.Message}", Log.TypeNLog.Warn);
            }
            catch (OperationCanceledException ex)
            {
                Log.WriteLog($"ダウンロードファイル (OperationCanceledException): {ex.Message}", Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                Log.WriteLog($"ダウンロードファイル: {ex.Message}", Log.TypeNLog.Warn);
            }

            return result;
        }


        /* 以下　共通ルーチン */

        // 認可コードを取得する際に、認可コードとトークンの取得に使用する
        private static string GenerateRandomDataBase64url(
            uint length
            )
        {
            // Fills the buffer from the cryptographic random generator and encodes it as
            // base64url.
            var rng = new RNGCryptoServiceProvider();
            var bytes = new byte[length];
            rng.GetBytes(bytes);
            return Base64UrlEncodeNoPadding(bytes);
        }

        // SHA256ハッシュ
        private static byte[] Sha256Ascii(
            string text
            )
        {
            // ASCII is sufficient because the base64url verifier contains only letters, digits,
            // '-' and '_'.
            var bytes = Encoding.ASCII.GetBytes(text);
            using (var sha256 = new SHA256Managed())
            {
                return sha256.ComputeHash(bytes);
            }
        }

        // Base64UrlEncode
        private static string Base64UrlEncodeNoPadding(
            byte[] buffer
            )
        {
            // Converts standard Base64 to the URL-safe alphabet: '+' becomes '-', '/' becomes '_',
            // and trailing '=' characters are removed. Example: 32 bytes encode to 44 Base64
            // characters ending in one '=', which leaves 43.
            var base64 = Convert.ToBase64String(buffer);
            return base64.Replace("+", "-").Replace("/", "_").Replace("=", "");
        }

        // ファイル名を解析
        public bool CheckFileName(
            string[] paramFileName,
            string extensionNumber
            )
        {
            // Accepts only names with exactly ten underscore-separated fields: address, party
            // address, extension number, direction, start, end, host name, channel, call ID, and
            // revision with extension. Example for extension 1234:
            // 111_222_1234_1_<start>_<end>_zx2voc_01_000123_0000.wav passes when start and end are
            // valid 14-digit times and start is not after end. Any exception gives false.
            bool result = false;

            try
            {
                // パラメータ
                if (paramFileName.Length == MAX_NUM_PARAM)
                {
                    // 拡張子
                    string revisonExtension = Path.GetExtension(paramFileName[OFFSET_REVISION_EXTENSION]);
                    // The extension check ignores case, so 0000.WAV passes. The revision part is
                    // checked separately at the end.
                    if (string.IsNullOrEmpty(revisonExtension) || revisonExtension.ToLowerInvariant() != ".wav")
                    {
                        return false;
                    }


                    // 文字列
                    if (paramFileName[OFFSET_EXTENSION_NUMBER] != extensionNumber)
                    {
                        // 内線番号
                        return false;
                    }

                    // The extension field must equal the configured number exactly and must also
                    // be 1–4 characters of digits, '#' or '+'. A configured number longer than
                    // four characters can therefore match no file.
                    if (!CheckAddress(paramFileName[OFFSET_EXTENSION_NUMBER], LEN_EXTENSION_NUMBER))
                    {
                        // 内線番号の形式
                        return false;
                    }

                    // Both address fields allow 1–64 characters of digits, '#' and '+'; the last
                    // two are the characters later replaced in the stored name.
                    if (!CheckAddress(paramFileName[OFFSET_ADDRESS], LEN_ADDRESS))
                    {
                        // アドレス
                        return false;
                    }

                    if (!CheckAddress(paramFileName[OFFSET_PARTY_ADDRESS], LEN_ADDRESS))
                    {
                        // 相手アドレス
                        return false;
                    }

                    // Direction must be exactly 0 or 1.
                    if ((paramFileName[OFFSET_CALLING_CALLED] != "0" && paramFileName[OFFSET_CALLING_CALLED] != "1") ||
                        !CheckNumeric(paramFileName[OFFSET_CALLING_CALLED], LEN_CALLING_CALLED, LEN_CALLING_CALLED))
                    {
                        // 方向
                        return false;
                    }


                    // 日付時刻
                    if (!CheckDateTime(paramFileName[OFFSET_REC_START_TIME], LEN_DATETIME))
                    {
                        // 録音開始日時
                        return false;
                    }

                    if (!CheckDateTime(paramFileName[OFFSET_REC_END_TIME], LEN_DATETIME))
                    {
                        // 録音終了日時
                        return false;
                    }

                    // 録音開始日時/録音終了日時の判定
                    ulong recStartTime, recEndTime;
                    // Both strings are 14 fixed-width digits, so comparing them as numbers gives
                    // the same order as comparing the times. Equal start and end times pass.
                    recStartTime = ulong.Parse(paramFileName[OFFSET_REC_START_TIME]);
                    recEndTime = ulong.Parse(paramFileName[OFFSET_REC_END_TIME]);
                    if (recStartTime > recEndTime)
                    {
                        return false;
                    }


                    // デバイスタイプ
                    if (paramFileName[OFFSET_DEVICE_HOST_NAME] != PARAM_DEVICE_HOST_NAME_TYPE_S && paramFileName[OFFSET_DEVICE_HOST_NAME] != PARAM_DEVICE_HOST_NAME_TYPE_M && paramFileName[OFFSET_DEVICE_HOST_NAME] != PARAM_DEVICE_HOST_NAME_TYPE_L)
                    {
                        // Only the three known device host names pass: zx2sme, zx2mme and zx2voc.
                        return false;
                    }

                    // 機器CH
                    if (paramFileName[OFFSET_CHANNEL_NUMBER] == "00" || !CheckNumeric(paramFileName[OFFSET_CHANNEL_NUMBER], LEN_CHANNEL_NUMBER, LEN_CHANNEL_NUMBER))
                    {
                        // The channel must be two digits from 01 to 99.
                        return false;
                    }

                    // コールID
                    if (paramFileName[OFFSET_CALL_ID] == "000000" || !CheckNumeric(paramFileName[OFFSET_CALL_ID], LEN_CALL_ID, LEN_CALL_ID))
                    {
                        // The call ID must be six digits from 000001 to 999999.
                        return false;
                    }

                    // 拡張
                    string fileRevision = Path.ChangeExtension(paramFileName[OFFSET_REVISION_EXTENSION], null);
                    // Path.ChangeExtension with null strips .wav and leaves the revision, which
                    // must be exactly 0000.
                    if (fileRevision == null || fileRevision.Length != LEN_REVISION || fileRevision != PARAM_REVISION)
                    {
                        // 拡張
                        return false;
                    }


                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CheckFileName: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }

            return result;
        }

        // 録音ファイル名 アドレスのパラメータ内容を確認
        public bool CheckAddress(
            string str,
            int length
            )
        {
            // Accepts 1 to length characters made only of digits, '#' and '+'. A null or empty
            // string fails.
            try
            {
                // フォーマットの確認
                if (str == null || str.Length < 1 || str.Length > length)
                {
                    return false;
                }

                return Regex.IsMatch(str, "^[0-9#+]+$");
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CheckAddress: {ex.Message}", Log.TypeNLog.Warn);
                return false;
            }
        }

        // 録音ファイル名 数値のパラメータ内容を確認
        public bool CheckNumeric(
            string str,
            int lengthMin,
            int lengthMax
            )
        {
            // Accepts only digits, with a length from lengthMin to lengthMax inclusive.
            try
            {
                // フォーマットの確認
                if (str == null || str.Length < lengthMin || str.Length > lengthMax)
                {
                    return false;
                }

                return Regex.IsMatch(str, "^[0-9]+$");
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CheckNumeric: {ex.Message}", Log.TypeNLog.Warn);
                return false;
            }
        }

        // 録音ファイル名 日付時刻のパラメータ内容を確認
        public bool CheckDateTime(
            string str,
            int length
            )
        {
            // Validates a 14-digit yyyyMMddHHmmss value: year 2000–2099, a real calendar day,
            // hours 00–23, and minutes and seconds 00–59. The range test runs first so that
            // DaysInMonth never receives a month outside 1–12, which it would reject with an
            // exception.
            int y, m, d;
            int hour, min, sec;
            bool result;

            try
            {
                // フォーマットの確認
                if (str == null || str.Length != length)
                {
                    result = false;
                }
                else
                {
                    result = Regex.IsMatch(str, "^[0-9]+$");
                }

                if (result)
                {
                    result = false;

                    y = int.Parse(str.Substring(0, 4));
                    m = int.Parse(str.Substring(4, 2));
                    d = int.Parse(str.Substring(6, 2));
                    hour = int.Parse(str.Substring(8, 2));
                    min = int.Parse(str.Substring(10, 2));
                    sec = int.Parse(str.Substring(12, 2));

                    if (y < 2000 || y > 2099 || m < 1 || m > 12 || d < 1 || d > 31 ||
                        hour < 0 || hour > 23 || min < 0 || min > 59 || sec < 0 || sec > 59)
                    {
                        return result;
                    }

                    // Rejects days past the end of the month, such as day 31 in a 30-day month or
                    // day 29 of February in a non-leap year.
                    if (DateTime.DaysInMonth(y, m) < d)
                    {
                        return result;
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"CheckDateTime: {ex.Message}", Log.TypeNLog.Warn);
                result = false;
            }

            return result;
        }

        // ダウンロードファイルを一時ファイル経由で録音ファイル名へ移動
        private bool FileMoveTempToDownload(String fileTemp, String fileDownload, String fileLocal)
        {
            // Tempフォルダからダウンロードフォルダに移動する
            try
            {
                // ファイル移動
                File.Move(fileDownload, fileTemp);
            }
            catch (Exception ex)
            {
                // The first move takes the finished transfer out of temp and places it as a .tmp
                // inside the download folder. File.Move fails when the destination exists, so a
                // .tmp left by an earlier failed rename blocks this step; the transfer then stays
                // in temp, and the caller reports a rename failure.
                Log.WriteLog($"ファイル移動失敗: {fileDownload} ({ex.Message})", Log.TypeNLog.Warn);
                return false;
            }


            // ファイル名を変更する
            try
            {
                // ファイルのリネーム
                File.Move(fileTemp, fileLocal);
            }
            catch (Exception ex)
            {
                // The second move gives the file its final .wav name. If it fails, the .tmp stays
                // in the download folder.
                Log.WriteLog($"ファイルリネーム失敗: {fileTemp} ({ex.Message})", Log.TypeNLog.Warn);
                return false;
            }

            // Returns true only when both moves succeeded.
            return true;
        }

    }
}
