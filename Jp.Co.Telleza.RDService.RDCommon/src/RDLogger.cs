/*
 * Static logging front end over NLog. The first call at any level creates the logger, registers
 * the log folder as the NLog variable rootDir, reconfigures the existing loggers and caches the
 * result, and every later call forwards to that cached logger. If setup fails, messages are
 * dropped, a warning goes to standard error once, and each later call tries the setup again.
 * CallerInfo builds a short "file:member()" tag that callers put at the start of their messages.
 */
using System;
using System.IO;

using NLog;
using System.Runtime.CompilerServices;

namespace Jp.Co.Telleza.RDService.RDCommon
{
    public static class RDLogger
    {
        /// <summary>
        /// Null until LoadConfig succeeds; it is read and written only through GetLogger.
        /// </summary>
        private static Logger? LoggerObj;

        private static Logger? GetLogger()
        {
            if (LoggerObj == null)
            {
                LoggerObj = LoadConfig();
            }
            return LoggerObj;
        }
        /// <summary>
        /// Limits the standard-error warning to the first failed setup, so later failures stay
        /// silent.
        /// </summary>
        private static bool ErrorFirstTime { get; set; } = true;
        private static Logger? LoadConfig()
        {
            try
            {
                Logger? logger = LogManager.GetCurrentClassLogger();
                // LogDir("") places logs in the log folder directly under the data root, with no
                // container subfolder.
                logger?.Factory.Configuration.Variables.Add("rootDir", FilePath.LogDir(""));
                logger?.Factory.ReconfigExistingLoggers();

                return logger;
            }
            catch
            {
                if (ErrorFirstTime)
                {
                    Console.Error.WriteLine($"[Warning] Unable to start {nameof(RDLogger)}. ");
                }
                ErrorFirstTime = false;
            }
            return null;
        }

        public static void Debug(string message)
        {
            Logger? logger = GetLogger();
            logger?.Debug(message);
        }

        public static void Error(string message)
        {
            Logger? logger = GetLogger();
            logger?.Error(message);
        }
        public static void Fatal(string message)
        {
            Logger? logger = GetLogger();
            logger?.Fatal(message);
        }
        public static void Info(string message)
        {
            Logger? logger = GetLogger();
            logger?.Info(message);
        }

        public static void Warn(string message)
        {
            Logger? logger = GetLogger();
            logger?.Warn(message);
        }

        public static void Debug(string format, params object[] args) { GetLogger()?.Debug(format, args); }
        public static void Error(string format, params object[] args) { GetLogger()?.Error(format, args); }
        public static void Error(Exception exception, string format, params object[] args) { GetLogger()?.Error(exception, format, args); }
        public static void Fatal(string format, params object[] args) { GetLogger()?.Fatal(format, args); }
        public static void Fatal(Exception exception, string format, params object[] args) { GetLogger()?.Fatal(exception, format, args); }
        public static void Info(string format, params object[] args) { GetLogger()?.Info(format, args); }
        public static void Warn(string format, params object[] args) { GetLogger()?.Warn(format, args); }

        /// <summary>
        /// The caller-info attributes fill both parameters from the call site, so a call from
        /// Detect in src/plugin/vad/ThroughVad.cs gives "ThroughVad.cs:Detect()". Normalizing first
        /// lets the last separator be found whatever slash style the path uses, and a path with no
        /// separator is kept whole.
        /// </summary>
        public static string CallerInfo([CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
        {
            var normalizedFilePath = FilePath.Normalize(callerFilePath);
            var fileName = normalizedFilePath.Substring(normalizedFilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            return $"{fileName}:{callerMemberName}()";
        }
    }
}
