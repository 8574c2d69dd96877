/*
 * Routes log messages to whatever handlers are registered on a static delegate. With none
 * registered, every message is dropped.
 */
using System;

namespace Jp.Co.Telleza.LMBuilder.Util
{
    public class BuildLMLogger
    {
        /// <summary>
        /// Shared by the whole process. AddLogger and DeleteLogger combine and remove handlers, and
        /// each registered handler receives every message whatever its level.
        /// </summary>
        private static Action<LogLevel, string> LogFunc;

        public static void Debug(string message) {
            LogFunc?.Invoke(LogLevel.DEBUG, message);
        }

        public static void Info(string message) {
            LogFunc?.Invoke(LogLevel.INFO, message);
        }

        public static void Warn(string message) {
            LogFunc?.Invoke(LogLevel.WARNING, message);
        }

        public static void Error(string message) {
            LogFunc?.Invoke(LogLevel.ERROR, message);
        }

        public static void AddLogger(Action<LogLevel, string> func) => LogFunc += func;

        public static void DeleteLogger(Action<LogLevel, string> func) => LogFunc -= func;
    }

    public static class EnumExtend
    {
        /// <summary>
        /// Returns the display name of a level, or an empty string for a value outside the four
        /// cases.
        /// </summary>
        public static string GetTypeName(this LogLevel level) {
            var ret = string.Empty;
            switch (level) {
                case LogLevel.ERROR:
                    ret = "Error";
                    break;
                case LogLevel.WARNING:
                    ret = "Warning";
                    break;
                case LogLevel.INFO:
                    ret = "Info";
                    break;
                case LogLevel.DEBUG:
                    ret = "Debug";
                    break;
            }

            return ret;
        }
    }
}
