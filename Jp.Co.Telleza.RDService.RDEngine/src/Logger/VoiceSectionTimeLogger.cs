/*
 * Appends one line per final recognition result to a per-user ".out" file: the start and end
 * seconds of the recognized voice section and its length. The times are found in the result text
 * with regular expressions, not by parsing JSON.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDEngine.Logger
{
    /// <summary>
    /// 認識した音声データの長さを出力する
    /// </summary>
    class VoiceSectionTimeLogger
    {
        /// <summary>
        /// プロセス中でロック用のオブジェクト
        /// </summary>
        private static object LogLock { get; } = new object();
        /// <summary>
        /// ユーザー設定
        /// </summary>
        private UserInfo User { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="userInfo"></param>
        public VoiceSectionTimeLogger(UserInfo userInfo)
        {
            User = userInfo;
            Directory.CreateDirectory(User.LogDir);
        }

        /// <summary>
        /// 音声データの有効な開始・終了時間を取得する。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        private double GetSecByKind(string result, string kind)
        {
            // The "sound_" key is tried before "voice_". The pattern allows no spaces around the
            // colon and accepts an optional sign and decimal part, so "sound_start_sec":1.25 gives
            // 1.25.
            var oldMatch = Regex.Match(result, "\"sound_" + kind + "_sec\":" + "(-?\\d+\\.?\\d*)");
            if(0 < oldMatch.Length)
            {
                // "sound_xxx_sec"が音声パラメータにある場合
                return double.Parse(oldMatch.Groups[1].Value);
            }

            var newMatch = Regex.Match(result, "\"voice_" + kind + "_sec\":" + "(-?\\d+\\.?\\d*)");
            if (0 < newMatch.Length)
            {
                // "voice_xxx_sec"が音声パラメータにある場合
                return double.Parse(newMatch.Groups[1].Value);
            }

            // When neither key is present the time is 0.0, so a result without both keys logs 0 0
            // 0.
            return 0.0;
        }

        /// <summary>
        /// 開始・終了時間を出力する
        /// </summary>
        /// <param name="result"></param>
        public void Write(string result)
        {
            // Only text containing exactly "asr_status":"final" with no spaces is logged; partial
            // and complete results are skipped. A null result throws here, outside the try block.
            if (!result.Contains("\"asr_status\":\"final\""))
            {
                return;
            }

            try
            {
                double startSec = GetSecByKind(result, "start");
                double endSec = GetSecByKind(result, "end");
                var logFilePath = Path.Join(User.LogDir, User.UserID + ".out");

                lock (LogLock)
                {
                    using var sw = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write));
                    // A start of 1.5 and an end of 4.0 write the current local time followed by
                    // "1.5 4 2.5".
                    sw.WriteLine($"{DateTime.Now} {startSec} {endSec} {endSec - startSec}");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                RDLogger.Warn("音声区間の出力に失敗しました。[exception = {0}, text = {1}]", ex, result);
            }
        }
    }
}
