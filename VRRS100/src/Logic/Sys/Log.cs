/*
 * Configures NLog in code with two rotating UTF-8 files under the program's log folder: one for
 * application messages and one for device connection records. Static methods write to each file.
 * InitLogger must run once at startup before any write; until then, or if it fails, both loggers
 * are null and WriteLog and WriteConnectLog silently drop their messages. Write errors are
 * swallowed too, so logging never throws into callers.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Text;

namespace VRRS100.Logic.Sys
{
    /// <summary>
    /// クラス：Log（ログ処理）
    /// </summary>
    public class Log
    {
        /// <summary>
        /// アプリケーションログ取得クラス定義
        /// </summary>
        private static NLog.Logger _app = null;

        /// <summary>
        /// 接続ログ取得クラス定義
        /// </summary>
        private static NLog.Logger _conn = null;
        
        /// <summary>
        /// ファイルターゲット名（アプリケーションログ用）
        /// </summary>
        private const string FILE_TARGET_NAME_APP = "appLogger";

        /// <summary>
        /// ターゲット名（接続ログ用）
        /// </summary>
        private const string FILE_TARGET_NAME_CONN = "connLogger";

        /// <summary>
        /// ログレイアウト（nLogのマクロ）
        /// </summary>
        private const string FILE_LAYOUT = "${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} [${uppercase:${level}}] ${message}";

        /// <summary>
        /// ログファイル名（アプリケーションログ用）
        /// </summary>
        private const string FILE_NAME_APP = "${basedir}/log/VR-RS100-Server.log";

        /// <summary>
        /// ログファイル名（接続ログ用）
        /// </summary>
        private const string FILE_NAME_CONN = "${basedir}/log/VR-RS100-Server_connect.log";

        /// <summary>
        /// ログ退避ファイル名（アプリケーションログ用）
        /// </summary>
        private const string FILE_NAME_ARCHIVE_APP = "${basedir}/log/VR-RS100-Server.log_{#}";

        /// <summary>
        /// ログ退避ファイル名（接続ログ用）
        /// </summary>
        private const string FILE_NAME_ARCHIVE_CONN = "${basedir}/log/VR-RS100-Server_connect.log_{#}";

        /// <summary>
        /// ログ退避を開始するログファイルサイズ（バイト）
        /// </summary>
        private const int FILE_ARCHIVE_ABOVE_SIZE = 1000000;

        /// <summary>
        /// 退避ログファイル最大保持数
        /// </summary>
        private const int FILE_MAX_ARCHIVE_FILES = 10 * 31;

        /// <summary>
        /// 最大保持日数
        /// </summary>
        private const int FILE_MAX_ARCHIVE_DAYS = 31;

        /// <summary>
        /// 日付フォーマット
        /// </summary>
        private const string FILE_FORMAT_ARCHIVE = "yyyyMMdd";

        /// <summary>
        /// ログ処理を行うクラスの初期化処理。プログラムの開始時に実行すること。
        /// </summary>
        public static void InitLogger()
        {
            try
            {
                // A fresh configuration replaces any existing NLog configuration, so calling
                // InitLogger again resets both files' setup.
                LoggingConfiguration config = new LoggingConfiguration();
                
                // Each call adds one file target and a rule that routes the logger of the same
                // name to it.
                InitLog(ref config, FILE_TARGET_NAME_APP, FILE_NAME_APP, FILE_NAME_ARCHIVE_APP);
                InitLog(ref config, FILE_TARGET_NAME_CONN, FILE_NAME_CONN, FILE_NAME_ARCHIVE_CONN);

                // Loggers are fetched by the target names, which the rules match exactly. _app
                // therefore writes only to the application file and _conn only to the connection
                // file.
                LogManager.Configuration = config;
                _app = LogManager.GetLogger(FILE_TARGET_NAME_APP);
                _conn = LogManager.GetLogger(FILE_TARGET_NAME_CONN);
            }
            catch
            {
                // Any failure leaves both loggers null, and every later write is then dropped.
                _app = null;
                _conn = null;
            }
        }

        /// <summary>
        /// ログを初期化する
        /// </summary>
        /// <param name="config">NLogの設定</param>
        /// <param name="name">ログ書き込みに使用する名前（なんでもよい）</param>
        /// <param name="fileName">ログファイル名</param>
        /// <param name="archiveFileName">退避ログファイル名</param>
        private static void InitLog(ref LoggingConfiguration config, string name, string fileName, string archiveFileName)
        {
            FileTarget target = new FileTarget(name);

            target.Encoding = Encoding.UTF8;
            // Lines hold the time to the millisecond, the level in upper case in brackets, then
            // the message. The colons in the time format are escaped because a bare colon
            // separates layout options.
            target.Layout = FILE_LAYOUT;
            target.FileName = fileName;
            target.ArchiveFileName = archiveFileName;
            // The current file is archived when it passes 1,000,000 bytes or when the day changes,
            // whichever comes first.
            target.ArchiveAboveSize = FILE_ARCHIVE_ABOVE_SIZE;
            // Up to 10 × 31 = 310 archives are kept, and archives older than 31 days are removed.
            target.MaxArchiveFiles = FILE_MAX_ARCHIVE_FILES;
            target.MaxArchiveDays = FILE_MAX_ARCHIVE_DAYS;
            target.ArchiveEvery = FileArchivePeriod.Day;
            target.ArchiveDateFormat = FILE_FORMAT_ARCHIVE;
            // With date-and-sequence numbering, {#} in the archive name becomes the yyyyMMdd date
            // plus a sequence number, so several size-based archives on one day stay distinct.
            target.ArchiveNumbering = ArchiveNumberingMode.DateAndSequence;

            // ターゲットとルールを追加
            config.AddTarget(target);
            // With Debug as the minimum level, Debug, Info, Warn and Error messages are written;
            // Trace is not.
            config.LoggingRules.Add(new LoggingRule(name, LogLevel.Debug, target));
        }


        /// <summary>
        /// 定義は情報、警告、エラー、デバッグの4種。
        /// </summary>
        public enum TypeNLog : long
        {
            /// <summary>
            /// 情報
            /// </summary>
            Info = 0,

            /// <summary>
            /// 警告
            /// </summary>
            Warn = 1,

            /// <summary>
            /// エラー
            /// </summary>
            Error = 2,

            /// <summary>
            /// デバッグ
            /// </summary>
            Debug = 3,
        }

        /// <summary>
        /// ログ出力
        /// </summary>
        /// <param name="msg">ログメッセージ</param>
        /// <param name="type">ログタイプ</param>
        public static void WriteLog(string msg, TypeNLog type)
        {
            try
            {
                // Only the application logger is used here, and a null logger drops the message.
                if (_app != null)
                {
                    switch (type)
                    {
                        case TypeNLog.Info:
                            _app.Info(msg);
                            break;

                        case TypeNLog.Warn:
                            _app.Warn(msg);
                            break;

                        case TypeNLog.Error:
                            _app.Error(msg);
                            break;

                        case TypeNLog.Debug:
                            _app.Debug(msg);
                            break;

                        default:
                            // 異常なタイプを指定しているので何もしない
                            break;
                    }
                }
            }
            catch
            {
                // エラーは何も出力しない
            }
        }

        /// <summary>
        /// デバイス接続ログ出力
        /// ホスト,URLをカンマ区切りでログに出力する
        /// </summary>
        /// <param name="host">ホスト</param>
        /// <param name="url">URL</param>
        public static void WriteConnectLog(string host, string url)
        {
            try
            {
                if (_conn != null)
                {
                    // A null host, or a null or empty url, writes nothing. An empty host is still
                    // written.
                    if (host == null || url == null || url.Length == 0)
                    {
                        return;
                    }

                    // Recorded at Info level as host,url on one line in the connection file.
                    _conn.Info(string.Format("{0},{1}",
                        host,
                        url));
                }
            }
            catch
            {
                // エラーは何も出力しない
            }
        }
    }
}
