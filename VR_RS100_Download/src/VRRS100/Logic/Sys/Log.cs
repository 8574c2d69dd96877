/*
 * Sets up one NLog file logger and routes messages to it by level. InitLogger must run first: it
 * builds a configuration with a single rolling file target, installs it globally and caches the
 * logger. Until then, or if setup throws, _app stays null and WriteLog drops every message.
 * WriteLog also swallows any exception, so callers can log inside their own catch blocks and never
 * get an exception back from it.
 */
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;

namespace VRRS100.Logic.Sys
{
    /// <summary>
    /// ログクラス
    /// </summary>
    public class Log
    {
        /// <summary>
        /// ログ種類
        /// </summary> 
        public enum TypeNLog : long { Info = 0, Warn, Error, Debug };

        /// <summary>
        /// ロガー名
        /// </summary>
        static private NLog.Logger _app = null;
        private const string FILE_TARGET_NAME_APP = "appLogger";
        private const string FILE_TARGET_NAME_CONN = "connLogger";
        /// <summary>
        /// Backslashes escape the colons in the time format, since an unescaped colon would start a
        /// new layout option.
        /// </summary>
        private const string FILE_LAYOUT = "${date:format=yyyy-MM-dd HH\\:mm\\:ss.fff} [${uppercase:${level}}] ${message}";
        private const string FILE_NAME_APP = "${basedir}/log/VR-RS100-Download.log";
        private const string FILE_NAME_ARCHIVE_APP = "${basedir}/log/VR-RS100-Download.log_{#}";
        /// <summary>
        /// A file rolls over at each day change or once it passes 1,000,000 bytes; archives beyond
        /// 310 files or older than 31 days are removed.
        /// </summary>
        private const int FILE_ARCHIVE_ABOVE_SIZE = 1000000;    // bytes
        private const int FILE_MAX_ARCHIVE_FILES = 310;
        private const int FILE_MAX_ARCHIVE_DAYS = 31;
        private const string FILE_FORMAT_ARCHIVE = "yyyyMMdd";

        /// <summary>
        /// ログ初期化
        /// </summary>
        static public void InitLogger()
        {
            try
            {
                LoggingConfiguration config = new LoggingConfiguration();
                InitLog(ref config, FILE_TARGET_NAME_APP, FILE_NAME_APP, FILE_NAME_ARCHIVE_APP);

                //// default logger
                LogManager.Configuration = config;

                //// app ロガーを取得
                _app = LogManager.GetLogger(FILE_TARGET_NAME_APP);
            }
            catch
            {
                // On any setup failure logging is switched off here, and WriteLog then drops
                // messages.
                _app = null;
            }
        }

        static private void InitLog(ref LoggingConfiguration config, string name, string fileName, string archiveFileName)
        {
            FileTarget fileTarget = new FileTarget(name)
            {
                Encoding = Encoding.UTF8,
                Layout = FILE_LAYOUT,
                FileName = fileName,
                ArchiveFileName = archiveFileName,
                ArchiveAboveSize = FILE_ARCHIVE_ABOVE_SIZE,
                MaxArchiveFiles = FILE_MAX_ARCHIVE_FILES,
                MaxArchiveDays = FILE_MAX_ARCHIVE_DAYS,
                ArchiveEvery = FileArchivePeriod.Day,
                ArchiveDateFormat = FILE_FORMAT_ARCHIVE,
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence
            };

            config.AddTarget(fileTarget);
            // The rule's logger-name pattern equals the target name, so only the logger fetched as
            // appLogger in InitLogger reaches the file. Debug as the minimum level lets all four
            // TypeNLog levels through.
            config.LoggingRules.Add(new LoggingRule(name, LogLevel.Debug, fileTarget));
        }

        static public void WriteLog(string msg, TypeNLog type)
        {
            try
            {
                if (_app != null)
                {
                    switch (type)
                    {
                        case Log.TypeNLog.Info: { _app.Info(msg); break; }
                        case Log.TypeNLog.Warn: { _app.Warn(msg); break; }
                        case Log.TypeNLog.Error: { _app.Error(msg); break; }
                        case Log.TypeNLog.Debug: { _app.Debug(msg); break; }
                        // Values outside the four enum members are dropped.
                        default: { break; }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
