/*
 * Accepts raw audio chunks for a tagged stream and cuts them into fixed-size frames for the
 * detector. Frames the detector releases as speech go to the callback, and every released frame's
 * length goes into that tag's time map. Because the detector holds frames back, output trails
 * input. An empty or null chunk ends the stream: it flushes the partial frame and the held-back
 * frames, then resets the detector. Only the time maps are kept per tag; the byte buffer, the
 * detector and the voice flag are shared by every caller. SetParam changes one detector setting
 * and resets the detector.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad
{
    /// <summary>
    /// Vadプラグイン
    /// </summary>
    public class VadPlugin : IVadPlugin
    {
        #region プロパティ

        /// <summary>
        /// vad オブジェクト
        /// </summary>
        private VadImpl Vad { get; }

        /// <summary>
        /// 音声を検知したかどうかのステータス
        /// </summary>
        private bool VoiceDetected { get; set; } = false;

        /// <summary>
        /// 処理されていないバイト配列であり、vad 処理を行う際、以下に設定した DelayFrame と VadPcmFrame のバッファリング用に使用する。
        /// <br />
        /// DelayFrame：過去の無音区間を追加するために、入力音声を投入するフレームの遅延数
        /// <br />
        /// VadPcmFrame：delayframe に格納した音声のサンプリング数を保持するフレーム
        /// </summary>
        private byte[] PendingBytes
        {
            get;
            set;
        } = Enumerable.Empty<byte>().ToArray();

        /// <summary>
        /// 音声パスで指定した入力音声と VAD 後の音声の時間の対応表
        /// </summary>
        private ConcurrentDictionary<string, SyncTime> TimeMapper { get; } = new ConcurrentDictionary<string, SyncTime>();

        /// <summary>
        /// 音声フォーマット
        /// </summary>
        private AudioFormat Format { get; set; } = AudioFormat.DefaultPcmFormat;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// VadPlugin Constructor<br />
        /// プロパティの初期化を行う
        /// </summary>
        public VadPlugin()
        {
            // The settings file is read from the plugin directory; if it cannot be loaded, the
            // detector keeps its built-in defaults.
            string path = System.IO.Path.Join(IVadPlugin.PluginDir, "VadConfig.json");
            Vad = new VadImpl(path);
        }

        #endregion

        #region publicメソッド

        /// <summary>
        /// 処理開始前に1回だけ呼ぶメソッド
        /// <br />
        /// raw 形式を想定した Pcm Pcm の入力 16kHz 以上を推奨
        /// </summary>
        public void Init(AudioFormat format)
        {
            // Format is used only for the end-of-stream placeholder size and the time maps' sample
            // rate. Frames are always cut as 2-byte samples.
            Format = format;
            Vad.Init(format);
            RDLogger.Debug("{0} [Format = {1}, {2}bit, {3}Hz]", RDLogger.CallerInfo(), format.Encoding, format.BitsPerSample, format.SampleRate);
        }

        /// <summary>
        /// 各パラメータを設定する。
        /// </summary>
        /// <param name="command">例: FrameShift=280</param>
        /// <returns></returns>
        public bool SetParam(string command)
        {
            try
            {
                bool result = false;

                // Splits at the first '=' only, so "FrameShift=280" gives the key FrameShift and
                // the value 280. A command without '=' yields one part, returns false and still
                // resets the detector.
                var splits = command.Split('=', 2);
                if (splits.Length == 2)
                {
                    // An empty value returns before the reset, leaving the detector state
                    // untouched.
                    if (string.IsNullOrEmpty(splits[1]))
                    {
                        return false;
                    }
                    // Keys must match exactly, including case; an unknown key gives false.
                    result = splits[0] switch
                    {
                        "FrameShift" => SetFrameShift(splits[1]),
                        "PowerThreshold" => SetPowerThreshold(splits[1]),
                        "HeadMargin" => SetHeadMargin(splits[1]),
                        "TailMargin" => SetTailMargin(splits[1]),
                        "MinSilent" => SetMinSilent(splits[1]),
                        "MinSpeech" => SetMinSpeech(splits[1]),
                        _ => false,
                    };
                }

                // Also runs for unknown keys and rejected values. This reset is what applies a new
                // PowerThreshold, because the threshold object is rebuilt only here. It also sizes
                // a fresh delay line for the new margins, dropping any frames held back.
                Vad.Reset();

                return result;
            }
            catch (Exception e)
            {
                // A value that fails to parse, or a null command, ends here with false and skips
                // the reset.
                RDLogger.Warn("{0} SetParam failed. {1}", RDLogger.CallerInfo(), e.Message);
                return false;
            }
        }

        /// <summary>
        /// audio で入力した入音声に対して Vad 処理を行う。
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="audio"></param>
        /// <param name="notifyVoice"></param>
        public void Detect(string tag, byte[] audio, IVadPlugin.NotifyVoiceSection notifyVoice)
        {
            // A null or empty chunk marks the end of the stream.
            if (audio == null || audio.Length == 0)
            {
                Drain(tag, notifyVoice);
                // The tag's time map survives the reset, so ToInputAudioTime keeps working until
                // ClearInputAudioTime removes it.
                Reset();
            }
            else
            {
                DoVad(tag, audio, notifyVoice);
            }
        }

        /// <summary>
        /// VAD 後の音声の時間を入力音声のの時間に変換する
        /// </summary>
        /// <param name="vadAudioTime"></param>
        /// <returns></returns>
        public TimeSpan? ToInputAudioTime(string tag, TimeSpan vadAudioTime)
        {
            // Unknown tags, including cleared ones, give null.
            if (!TimeMapper.ContainsKey(tag))
            {
                return null;
            }
            return TimeMapper[tag].Sync(vadAudioTime);
        }

        /// <summary>
        /// ToInputAudioTime に必要なキャッシュをクリアする
        /// </summary>
        /// <param name="tag">クリアしたいタグ</param>
        public void ClearInputAudioTime(string tag)
        {
            if (TimeMapper.ContainsKey(tag))
            {
                TimeMapper.Remove(tag, out var _);
            }
        }

        #endregion

        #region privateメソッド

        /// <summary>
        /// vad 処理を実行する
        /// </summary>
        private void DoVad(string tag, byte[] audio, IVadPlugin.NotifyVoiceSection notifyVoice)
        {
            // Appends to the bytes left over from the previous call; the whole array is copied
            // each time.
            PendingBytes = PendingBytes.Concat(audio).ToArray();

            int requiredStepByte = Vad.RequiredFrameByte;
            // With FrameShift 256 a frame is 512 bytes, so 1200 pending bytes give two frames and
            // leave 176 bytes for the next call.
            int loopCount = PendingBytes.Length / requiredStepByte;

            for (int i = 0; i < loopCount; i++)
            {
                // Execute returns the frame that leaves the detector's delay line, or null while
                // the line fills, so output frames lag input frames.
                VadFrame vadFrame = Vad.Execute(PendingBytes.Skip(i * requiredStepByte).Take(requiredStepByte).ToArray());
                AddVoiceSection(tag, vadFrame, notifyVoice);
            }
            // Keeps only the incomplete tail, which is fewer bytes than one frame.
            PendingBytes = PendingBytes.Skip(requiredStepByte * loopCount).ToArray();
        }

        /// <summary>
        /// 音声終了時に入力音声から余った分のバイトを処理する
        /// </summary>
        private void Drain(string tag, IVadPlugin.NotifyVoiceSection notifyVoice)
        {
            // A partial frame is padded with zeros to full size, so the time map counts the padded
            // samples as well.
            if (PendingBytes.Length > 0)
            {
                var paddingFrame = new byte[Vad.RequiredFrameByte];
                Array.Copy(PendingBytes, paddingFrame, PendingBytes.Length);
                VadFrame frame = Vad.Execute(paddingFrame);
                AddVoiceSection(tag, frame, notifyVoice);
                PendingBytes = Enumerable.Empty<byte>().ToArray();
            }
            VadFrame heldFrame;
            // Releases every frame still held in the delay line, oldest first, with the voice
            // marks they already carry.
            while ((heldFrame = Vad.Drain()) != null)
            {
                AddVoiceSection(tag, heldFrame, notifyVoice);
            }

            // If no frame reached the callback as speech since the last reset, one all-zero sample
            // is sent so the caller still gets a callback. It is BitsPerSample / 8 bytes, which is
            // 2 for 16-bit audio. This sample is not added to the time map.
            if (!VoiceDetected)
            {
                notifyVoice?.Invoke(tag, new byte[Format.BitsPerSample / 8]);
            }
        }

        private void AddVoiceSection(string tag, VadFrame frame, IVadPlugin.NotifyVoiceSection notifyVoice)
        {
            // Null frames, returned while the delay line fills, are ignored. Every other frame
            // extends the time map as voice or silence, so sample counts stay aligned with the
            // input, but only voice frames reach the callback.
            if (frame != null)
            {
                if (frame.Active)
                {
                    VoiceDetected = true;
                    notifyVoice?.Invoke(tag, frame.Frame);
                    // GetOrAdd creates the tag's map on its first released frame.
                    TimeMapper.GetOrAdd(tag, new SyncTime(Format)).AddVoice(frame.SampleNum);
                }
                else
                {
                    TimeMapper.GetOrAdd(tag, new SyncTime(Format)).AddSilence(frame.SampleNum);
                }
            }
        }

        /// <summary>
        /// Vad オブジェクトのデータをすべて削除する
        /// </summary>
        private void Reset()
        {
            VoiceDetected = false;
            // Discards the delay line and any adapted threshold, restoring the configured
            // threshold.
            Vad.Reset();
        }

        /// <summary>
        /// Vad 検出に伴う引数を変更する
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool SetFrameShift(string param)
        {
            // int.Parse throws on a non-number; SetParam catches that and returns false.
            int val = int.Parse(param);
            // Must be positive. The frame size is FrameShift × 2 bytes, and DoVad divides by that
            // size.
            if (0 < val)
            {
                // Takes effect on the next DoVad, since RequiredFrameByte reads the config on
                // every call.
                Vad.Config.FrameShift = val;
                RDLogger.Debug("Change FrameShift:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid frame shift value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.FrameShift);
            return false;
        }

        private bool SetPowerThreshold(string param)
        {
            double val = double.Parse(param);
            // Zero is accepted; the value reaches the detector's threshold only through the reset
            // in SetParam.
            if (0 <= val)
            {
                Vad.Config.PowerThreshold = val;
                RDLogger.Debug("Change PowerThreshold:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid power threshold value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.PowerThreshold);
            return false;
        }

        private bool SetHeadMargin(string param)
        {
            int val = int.Parse(param);
            if (0 <= val)
            {
                // Together with MinSpeech, this sets the delay-line length to HeadMargin +
                // MinSpeech + 1 frames.
                Vad.Config.HeadMargin = val;
                RDLogger.Debug("Change HeadMargin:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid head margin value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.HeadMargin);
            return false;
        }

        private bool SetTailMargin(string param)
        {
            int val = int.Parse(param);
            if (0 <= val)
            {
                // Number of frames after a section's end that are still passed on as speech.
                Vad.Config.TailMargin = val;
                RDLogger.Debug("Change TailMargin:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid tail margin value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.TailMargin);
            return false;
        }

        private bool SetMinSilent(string param)
        {
            int val = int.Parse(param);
            if (0 <= val)
            {
                // At zero, every frame handled in the voice state ends the section.
                Vad.Config.MinSilent = val;
                RDLogger.Debug("Change MinSilent:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid min silent value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.MinSilent);
            return false;
        }

        private bool SetMinSpeech(string param)
        {
            int val = int.Parse(param);
            if (0 <= val)
            {
                // At zero, any frame in the silence state starts a section, even a quiet one.
                Vad.Config.MinSpeech = val;
                RDLogger.Debug("Change MinSpeech:" + val);
                return true;
            }
            RDLogger.Warn("{0} Invalid min speech value:{1}, current value:{2}", RDLogger.CallerInfo(), val, Vad.Config.MinSpeech);
            return false;
        }

        #endregion
    }
}
