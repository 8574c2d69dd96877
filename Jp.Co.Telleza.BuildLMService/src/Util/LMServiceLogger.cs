/*
 * Wraps one NLog logger that is created lazily on the first log call. LoadConfig adds the service
 * root directory as the rootDir configuration variable and reconfigures existing loggers so their
 * targets see it. If setup throws, a warning goes to stderr once and null is returned, and every
 * logging method then does nothing. Because LoggerObj stays null after a failure, setup is tried
 * again on each later call.
 */
using System;
using System.IO;
using NLog;
using System.Runtime.CompilerServices;

using Jp.Co.Telleza.BuildLMService.Model;

namespace Jp.Co.Telleza.BuildLMService.Util
{
    public static class LMServiceLogger
    {
        /// <summary>
        /// Cached after the first successful setup; null until then.
        /// </summary>
        static private Logger LoggerObj;
        /// <summary>
        /// Limits the stderr warning to the first failed setup.
        /// </summary>
        private static bool ErrorFirstTime { get; set; } = true;

        static private Logger GetLogger()
        {
            if (LoggerObj is null)
            {
                LoggerObj = LoadConfig();
            }
            return LoggerObj;
        }

        static private Logger LoadConfig()
        {
            try
            {
                // GetCurrentClassLogger names the logger after this class, so all messages share
                // one logger name whichever class logs them.
                Logger logger = LogManager.GetCurrentClassLogger();

                // Set environment variables
                logger.Factory.Configuration.Variables.Add("rootDir", LMPath.ServiceRootDir);
                
                // Reload Configuration
                logger.Factory.ReconfigExistingLoggers();
                return logger;
            }
            catch
            {
                if (ErrorFirstTime)
                {
                    Console.Error.WriteLine("[Warning] Unable to start LMServiceLogger. ");
                    ErrorFirstTime = false;
                }
                return null;
            }
        }

        public static void Debug(string message)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            // The null-conditional call drops the message when setup failed, and each wrapper
            // below does the same.
            logger?.Debug(message);
        }

        public static void Debug(string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            // The format and args are passed to NLog, which builds the message from them.
            logger?.Debug(format, args);
        }

        public static void Error(string message)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Error(message);
        }

        public static void Error(string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Error(format, args);
        }

        public static void Error(Exception exception, string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            // The exception is kept with the log event, so layouts can render it beside the
            // message.
            logger?.Error(exception, format, args);
        }

        public static void Fatal(string message)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Fatal(message);
        }

        public static void Fatal(string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Fatal(format, args);
        }

        public static void Fatal(Exception exception, string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Fatal(exception, format, args);
        }

        public static void Info(string message)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Info(message);
        }

        public static void Info(string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Info(format, args);
        }

        public static void Warn(string message)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Warn(message);
        }

        public static void Warn(string format, params object[] args)
        {
            Logger? logger = LMServiceLogger.GetLogger();
            logger?.Warn(format, args);
        }

        /// <summary>
        /// The compiler supplies the caller's member name and source file path. The result is the
        /// file name and method, so a call from Program.Execute yields "Program.cs:Execute()".
        /// </summary>
        public static string CallerInfo([CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
        {
            var norm = FileUtil.Normalize(callerFilePath);
            // Normalizing first makes the last separator findable whichever separator the build
            // machine used; with no separator, LastIndexOf gives -1 and the whole string is kept.
            var fileName = norm.Substring((norm.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            return String.Format("{0}:{1}()", fileName, callerMemberName);
        }
    }
}
