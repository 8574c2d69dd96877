/*
 * Decides frame by frame whether audio is speech, and holds frames back long enough to mark speech
 * that began before it was confirmed. Each Execute first runs the silence or voice handler on the
 * new frame. The handler may flip the state and move the current section's start and end frame
 * numbers. The frame then enters a delay line, and whatever frame falls out is returned. Drain
 * empties the line at the end of the stream. Reset, also run by the constructor, rebuilds every
 * piece of state from the config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jp.Co.Telleza.RDService.RDCommon.Audio;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl
{
    /// <summary>
    /// VAD ロジックの実装
    /// </summary>
    class VadImpl
    {
        public VadImpl(string confFilePath)
        {
            try
            {
                // Config already holds defaults from its initializer, so a missing or unreadable
                // file only logs an error and keeps them.
                Config = JsonIO.JsonToObject<VadConf>(File.ReadAllText(confFilePath));
            }
            catch (Exception e)
            {
                RDLogger.Error(e, "VadConfig load failed.");
            }
            finally
            {
                // Runs in finally, so the buffer and threshold exist even when loading failed.
                Reset();
            }
        }

        #region パブリックプロパティ

        /// <summary>
        /// VadConfig
        /// </summary>
        public VadConf Config { get; } = new();
        /// <summary>
        /// 1 サンプルあたりのバイト数
        /// </summary>
        public int BlockSize { get; } = 2;

        /// <summary>
        /// 処理に必要なバイト数
        /// </summary>
        public int RequiredFrameByte => Config.FrameShift * BlockSize;

        /// <summary>
        /// バッファするフレームのシーケンス番号
        /// </summary>
        private int SeqNo { get; set; } = 0;

        /// <summary>
        /// vad 音量判定オブジェクト
        /// </summary>
        private VadPower Power { get; set; }

        /// <summary>
        /// Vad 判定後のデータを保持するオブジェクト
        /// </summary>
        public List<VadFrame> PcmBuffer { get; private set; }

        /// <summary>
        /// 入力バッファに入力した frame 数
        /// </summary>
        private int ReadFrame { get; set; } = 0;

        /// <summary>
        /// 現在の VadState
        /// </summary>
        public VadState VadState { get; private set; }

        /// <summary>
        /// Active 状態のカウント
        /// </summary>
        private int ActiveCount { get; set; } = 0;

        /// <summary>
        /// Silence 状態のカウント
        /// </summary>
        private int SilentCount { get; set; } = 0;

        /// <summary>
        /// 開始フレーム番号
        /// </summary>
        private long StartSeqNo { get; set; } = -1;

        /// <summary>
        /// 終了フレーム番号
        /// </summary>
        private long EndSeqNo { get; set; } = -1;

        /// <summary>
        /// 現在の Frame が Vad 有りの場合の開始位置
        /// </summary>
        private int CurrentStartFrameNo
        {
            get
            {
                // During a handler, ReadFrame equals the current frame's number n, so this gives n
                // − MinSpeech − HeadMargin. With defaults, an onset confirmed at frame 100 starts
                // the section at frame 20, which is HeadMargin + 1 frames before the loud run that
                // began at 61. Early onsets clamp to 0.
                int startFrame = ReadFrame + 1 - (Config.MinSpeech + Config.HeadMargin) - 1;
                if (startFrame < 0)
                {
                    return 0;
                }
                else
                {
                    return startFrame;
                }
            }
        }

        /// <summary>
        /// 現在の Frame が Vad 無しの場合の終了位置
        /// </summary>
        private int CurrentEndFrameNo => ReadFrame + 1 + Config.TailMargin;

        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 呼び元の利便性の為に Stub を作成
        /// </summary>
        /// <param name="format"></param>
        public void Init(AudioFormat format)
        {
        }

        /// <summary>
        /// Frame を設定ファイルで決められた間隔で抜き出して Execute を実行する。
        /// </summary>
        /// <param name="inputPcm"></param>
        /// <returns></returns>
        public VadFrame Execute(byte[] inputPcm)
        {
            // Numbers frames from 0 in arrival order; FrameNo is what the section marks are
            // compared against.
            return Execute(new VadFrame(inputPcm, SeqNo++));
        }

        /// <summary>
        /// 終端まで VAD 結果を取得する
        /// </summary>
        /// <returns></returns>
        public VadFrame Drain()
        {
            // Meant to be called repeatedly after the last frame: it returns buffered frames
            // oldest first, then null.
            if (PcmBuffer.Count == 0)
            {
                return null;
            }
            VadFrame result = PcmBuffer[0];
            PcmBuffer.RemoveAt(0);
            return result;
        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public void Reset()
        {
            // The line holds HeadMargin + MinSpeech + 1 frames (81 by default), so a confirmed
            // section's start frame is still buffered and can be marked.
            PcmBuffer = new List<VadFrame>(Config.DelayFrame);
            Power = new VadPower(Config.PowerThreshold);
            SeqNo = 0;
            ReadFrame = 0;
            VadState = VadState.Silence;
            ActiveCount = 0;
            SilentCount = 0;
            StartSeqNo = -1;
            EndSeqNo = -1;
        }

        /// <summary>
        /// 手前のマージン分の seqNo からバッファにある Frame 全てに音声フラグを付与する
        /// </summary>
        /// <param name="startSeq"></param>
        private void SetStartSection(int startSeq)
        {
            // If the previous section's tail still reaches the new start, its StartSeqNo is kept
            // and the two sections merge. With no earlier section, EndSeqNo is −1, so the new
            // start is always taken.
            if (EndSeqNo < startSeq)
            {
                StartSeqNo = startSeq;
            }
            // Left open-ended until SetEndSection closes it.
            EndSeqNo = long.MaxValue;

            // Only frames still in the delay line can be marked; older frames were already
            // returned.
            foreach (VadFrame frame in PcmBuffer)
            {
                if (StartSeqNo <= frame.FrameNo && frame.FrameNo < EndSeqNo)
                {
                    frame.Active = true;
                }
            }
        }
        /// <summary>
        /// シリエンス状態に入った時点で後ろのマージン分の seqNo を登録しておき Active 状態で積んであるフレームの部分に Active フレームと同じ印をつける
        /// Active フレームにするのは後のフレームが処理された時点で実行してよい
        /// </summary>
        /// <param name="endSeq"></param>
        private void SetEndSection(int endSeq)
        {
            // The end is exclusive. OnSilentSection marks later frames below it as they arrive;
            // frames already buffered were marked on arrival in the voice state.
            EndSeqNo = endSeq;
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// シフトするデータ数が満たない場合は null を返す
        /// </summary>
        /// <param name="srcFrame"></param>
        /// <returns></returns>
        private VadFrame ShiftFrame(VadFrame srcFrame)
        {
            ReadFrame++;

            VadFrame shiftFrame = null;

            // The oldest frame leaves only once the line is full, so the first DelayFrame calls
            // return null.
            if (Config.DelayFrame <= PcmBuffer.Count)
            {
                shiftFrame = PcmBuffer[0];
                PcmBuffer.RemoveAt(0);
            }
            PcmBuffer.Add(srcFrame);

            return shiftFrame;
        }

        /// <summary>
        /// 入力された power 値が音声区間と判定し得る値が判定する
        /// </summary>
        /// <param name="power"></param>
        /// <returns></returns>
        private bool IsActive(double power)
        {
            return power > Power.VadTh;
        }

        /// <summary>
        /// Vad 処理を実行
        /// </summary>
        /// <param name="srcFrame"></param>
        /// <returns></returns>
        private VadFrame Execute(VadFrame srcFrame)
        {
            switch (VadState)
            {
                case VadState.Silence:
                    VadState = OnSilentSection(srcFrame);
                    break;
                case VadState.Active:
                    VadState = OnActiveSection(srcFrame);
                    break;
            }

            // The handler runs before the frame enters the line, so SetStartSection marks only
            // earlier frames and the handler marks this frame itself.
            return ShiftFrame(srcFrame);
        }

        /// <summary>
        /// 無音区間の場合の処理
        /// </summary>
        /// <returns></returns>
        private VadState OnSilentSection(VadFrame frame)
        {
            // Frames inside a finished section's tail margin stay speech even though the state is
            // already silence.
            if (StartSeqNo <= frame.FrameNo && frame.FrameNo < EndSeqNo)
            {
                frame.Active = true;
            }

            double power = frame.Power;
            if (IsActive(power))
            {
                frame.Detected = true;
                // Counts consecutive loud frames; a single quiet frame restarts the count.
                ActiveCount++;
            }
            else
            {
                ActiveCount = 0;
            }
            if (ActiveCount >= Config.MinSpeech)
            {
                frame.Active = true;
                return OnDetectVoice();
            }
            return VadState.Silence;
        }

        /// <summary>
        /// 有音区間での処理
        /// </summary>
        /// <returns></returns>
        private VadState OnActiveSection(VadFrame frame)
        {
            double power = frame.Power;
            // Every frame handled in the voice state is passed on, loud or not.
            frame.Active = true;

            if (IsActive(power))
            {
                frame.Detected = true;
                SilentCount = 0;
            }
            else
            {
                SilentCount++;
            }

            // MinSilent consecutive quiet frames end the section.
            if (SilentCount >= Config.MinSilent)
            {
                return OnDetectSilence(power);
            }
            return VadState.Active;
        }

        /// <summary>
        /// 発話区間開始時のイベント
        /// </summary>
        /// <returns></returns>
        private VadState OnDetectVoice()
        {
            SilentCount = 0;
            SetStartSection(CurrentStartFrameNo);
            return VadState.Active;
        }

        /// <summary>
        /// 発話区間終了時のイベント
        /// </summary>
        /// <returns></returns>
        private VadState OnDetectSilence(double power)
        {
            ActiveCount = 0;
            // The end is n + 1 + TailMargin, where n is this frame's number. With defaults, a
            // section ending at frame 500 keeps frames up to 600 as speech.
            SetEndSection(CurrentEndFrameNo);
            // The threshold update receives the power of the frame that ended the section.
            Power.Update(Config, power);
            return VadState.Silence;
        }
    }
    #endregion
}
