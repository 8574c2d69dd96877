/*
 * Optionally writes a session's raw input audio and the engine's result strings to per-user log
 * files. Each kind is switched on by a JSON log configuration. Both kinds use one timestamp taken
 * at construction, so all writes from one instance append to the same two files. These files are
 * named from that time, the audio format and the identifier. Write failures are ignored, so
 * logging never interrupts the caller.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using System;
using System.IO;

namespace Jp.Co.Telleza.RDService.RDEngine.Logger
{
    /// <summary>
    /// 音声認識の入力データのログ出力を担当するクラス
    /// </summary>
    class AsrBufferLogger
    {
        private const string AudioLogType = "audio";
        private const string JsonLogType = "json";
        /// <summary>
        /// Starts as an empty configuration, which reports every log type as disabled. It is kept
        /// when the file cannot be read.
        /// </summary>
        private LogConfig LogConfig { get; } = new LogConfig();
        private AudioFormat Format { get; }
        private readonly DateTime Date = DateTime.Now;
        private string Identifier { get; }
        private UserInfo User { get; }
        private object JsonLockObj { get; } = new object();
        private object AudioLockObj { get; } = new object();
        private string UserLogDir => Path.Join(User.LogDir, User.UserID);
        private bool IsWriteAudio => LogConfig.Enabled(AudioLogType);
        private bool IsWriteRecognizeResult => LogConfig.Enabled(JsonLogType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="configPath"></param>
        /// <param name="identifier"></param>
        /// <param name="format"></param>
        /// <param name="userInfo"></param>
        public AsrBufferLogger(string configPath, string identifier, AudioFormat format, UserInfo userInfo)
        {
            Identifier = identifier;
            Format = format;
            User = userInfo;

            try
            {
                // An unreadable or missing file only logs a warning, and both log types then stay
                // disabled.
                LogConfig = JsonIO.ReadFromFile<LogConfig>(configPath);
            }
            catch (Exception ex)
            {
                RDLogger.Warn("{0}を読み込めませんでした。[exception = {1}]", configPath, ex.Message);
            }
        }

        /// <summary>
        /// 音声認識用の音声データを出力する
        /// </summary>
        public void WriteAudio(byte[] audio)
        {
            if (!IsWriteAudio)
            {
                return;
            }

            try
            {
                // The type subfolder is created on every call. This has no effect when it already
                // exists.
                Directory.CreateDirectory(Path.Join(UserLogDir, AudioLogType));
                var fileFullPath = GetLogFilePath(Date, Identifier, AudioLogType);
                // Each write opens, appends and closes the file under one lock per log type, so
                // concurrent calls on one instance do not interleave their data.
                lock (AudioLockObj)
                {
                    using BinaryWriter sw = new(new FileStream(fileFullPath, FileMode.Append, FileAccess.Write));
                    sw.Write(audio);
                }
            }
            catch
            {
                // ignored.
            }
        }

        /// <summary>
        /// エンジンが出力した認識結果を出力する
        /// </summary>
        public void WriteResult(string result)
        {
            if (!IsWriteRecognizeResult)
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(Path.Join(UserLogDir, JsonLogType));
                var fileFullPath = GetLogFilePath(Date, Identifier, JsonLogType);
                lock (JsonLockObj)
                {
                    using TextWriter sw = new StreamWriter(new FileStream(fileFullPath, FileMode.Append, FileAccess.Write));
                    sw.WriteLine(result);
                }
            }
            catch
            {
                // ignored.
            }
        }

        /// <summary>
        /// ログファイルのパスを取得する。
        /// </summary>
        /// <param name="date">ログを出力した時刻</param>
        /// <param name="sessionId">WebSocketのセッションID</param>
        /// <param name="type">ログ種別</param>
        /// <returns></returns>
        private string GetLogFilePath(DateTime date, string sessionId, string type)
        {
            // The name joins the time to the second, bits per sample, sample rate and identifier.
            // For example, 16-bit 16000 Hz audio for session "s1" gives "<time>_16_16000_s1.audio"
            // in the audio subfolder. Two loggers started in the same second for the same session
            // therefore append to the same file.
            var dateStr = date.ToString("yyyy_MM_dd_HH_mm_ss");
            var formatStr = $"{Format.BitsPerSample}_{Format.SampleRate}";
            return FilePath.Normalize(Path.Join(Path.Join(UserLogDir, type), $"{dateStr}_{formatStr}_{sessionId}.{type}"));
        }
    }
}
