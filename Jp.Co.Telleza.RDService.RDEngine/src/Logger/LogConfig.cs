/*
 * Maps log type names in the "logfile" JSON object to on/off switches, which AsrBufferLogger
 * checks before each write.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.RDEngine.Logger
{
    [DataContract]
    class LogConfig
    {
        [DataMember(Name = "logfile")]
        public Dictionary<string, object> Types { get; set; } = new();
        public LogConfig() { }

        /// <summary>
        /// 指定されたtypeの設定の状態を返す。
        /// </summary>
        /// <param name="type">ログファイルの種別を示す文字列</param>
        /// <returns></returns>
        public bool Enabled(string type)
        {
            bool result = false;
            try
            {
                if (Types.ContainsKey(type))
                {
                    // A missing key means disabled. Only string values are accepted, and "true" is
                    // matched in any letter case. A non-string value fails the cast, and other
                    // text fails the parse; both are logged as a warning and treated as disabled.
                    result = bool.Parse((string)Types[type]);
                }
                return result;
            }
            catch
            {
                RDLogger.Warn("{0}: LogConfig value parse failed[value = {1}]", RDLogger.CallerInfo(), type);
                return false;
            }
        }
    }
}
