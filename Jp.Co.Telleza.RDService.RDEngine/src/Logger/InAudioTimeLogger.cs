/*
 * Appends to a per-user ".in" file the length in seconds of the audio sent for recognition. The
 * length is always computed with the default PCM format, whatever format the buffer actually used.
 */
using System;
using System.IO;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDEngine.Logger
{
    /// <summary>
    /// 入力した音声データの長さを出力するクラス
    /// </summary>
    class InAudioTimeLogger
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
        public InAudioTimeLogger(UserInfo userInfo)
        {
            User = userInfo;
            // The log directory is created once, here. If that fails, construction throws, while
            // failures in Write are only logged.
            Directory.CreateDirectory(User.LogDir);
        }

        /// <summary>
        /// 音声データのデータ量（バイト数）を出力する
        /// </summary>
        /// <param name="bytes"></param>
        public void Write(ulong bytes)
        {
            try
            {
                AudioFormat recognizerFormat = AudioFormat.DefaultPcmFormat;
                // Seconds are bytes divided by bytes per second. For example, if the default
                // format were 16000 Hz, 16-bit and mono, 64000 bytes would give 64000 / 32000 =
                // 2.0.
                double sec = (double)bytes / (recognizerFormat.SampleRate * (recognizerFormat.BitsPerSample / 8) * recognizerFormat.ChNum);
                var logFilePath = Path.Join(User.LogDir, User.UserID + ".in");

                // The lock is static, so the loggers of all users in the process append one at a
                // time.
                lock (LogLock)
                {
                    using var sw = new StreamWriter(new FileStream(logFilePath, FileMode.Append, FileAccess.Write));
                    sw.WriteLine($"{DateTime.Now} {sec}");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                RDLogger.Warn("音声長の出力に失敗しました。[exception = {0}]", ex);
            }
        }
    }
}
