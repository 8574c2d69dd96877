/*
 * Drives one recognition session as a pull-based sequence of requests, which an engine takes one
 * at a time through Read. The sequence first opens an audio format conversion plugin and sends
 * text filter and VAD commands. It then polls STATUS until WriteCommandResult reports the engine
 * ready, and sends the audio in fixed-size converted blocks, followed by COMPLETE. Once the
 * sequence ends, Read blocks until one "complete" result per input channel has arrived, or the
 * timeout fires, then closes the plugin and returns TERMINATE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.Audio;
using Jp.Co.Telleza.RDService.RDEngine.Filter;
using Timer = System.Timers.Timer;
using Jp.Co.Telleza.RDService.RDEngine.Logger;

namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    public class BlockAsrBuffer : IAsrBuffer
    {
        /// <summary>
        /// 認識中の音声かどうかを判定するための正規表現
        /// </summary>
        private static Regex PartialPattern { get; } = new Regex("\"asr_status\"\\s*:\\s*\"partial\"");
        /// <summary>
        /// 音声区間の認識が完了したかどうかを判定するための正規表現
        /// </summary>
        private static Regex CompletePattern { get; } = new Regex("\"asr_status\"\\s*:\\s*\"complete\"");
        /// <summary>
        /// 認識処理のタイムアウト時間[ミリ秒]
        /// </summary>
        public int TimeoutMs { get; set; } = 60000;
        /// <summary>
        /// データ送信のブロックサイズ[Byte]
        /// </summary>
        public int BlockSize { get; set; } = 4096;
        /// <summary>
        /// 認識結果をストックする変数
        /// </summary>
        public List<string> AsrResults { get; } = new();
        /// <summary>
        /// 認識再生時のエラー文字列
        /// </summary>
        public string AsrError { get; private set; } = string.Empty;
        /// <summary>
        /// プロパティ変更可能かどうか
        /// trueはプロパティ変更可能。
        /// falseは音声処理開始・全処理完了時点で変更不可。
        /// </summary>
        public bool IsConfigurable { get; private set; } = true;
        /// <summary>
        /// セッションIDを返す
        /// </summary>
        public string Id => Setting.SessionId;
        /// <summary>
        /// サンプリングレートを返す
        /// </summary>
        public int SamplingRate => RecognizerFormat.SampleRate;
        /// <summary>
        /// チャンネル数を返す
        /// </summary>
        public int ChNum => RecognizerFormat.ChNum;
        /// <summary>
        /// サンプルのビット深度を返す
        /// </summary>
        public int BitsPerSample => RecognizerFormat.BitsPerSample;
        /// <summary>
        /// ブロック認識設定
        /// </summary>
        public BlockAsrSetting Setting { get; }
        /// <summary>
        /// 送信済みの音声データク量を返す
        /// </summary>
        public ulong ReadBytes { get; set; }
        /// <summary>
        /// Set only by Read, once the wait for completion ends, whether that end came by completion
        /// or by timeout.
        /// </summary>
        public bool IsCompleted { get; private set; }
        /// <summary>
        /// 認識処理タイムアウトタイマー
        /// </summary>
        private Timer ReceiveTimeoutTimer { get;}
        /// <summary>
        /// 認識用
        /// </summary>
        private byte[] Audio { get; set; }
        /// <summary>
        /// 音声区間認識処理完了を伝えるイベント
        /// </summary>
        private CountdownEvent RecognizeCompleteEvent { get; set; }
        /// <summary>
        /// エンジンが初期化済みかどうか
        /// </summary>
        private bool EngineReady { get; set; }
        /// <summary>
        /// 音声データに適用するフォーマット
        /// </summary>
        private AudioFormat RecognizerFormat { get; set; }
        /// <summary>
        /// 音声フォーマット変換プラグイン
        /// </summary>
        private IAudioPlugin AudioFormatFilter { get; set; }
        /// <summary>
        /// 処理シーケンス
        /// </summary>
        private IEnumerator<AsrRequest> CurrentSequence { get; }

        private InAudioTimeLogger InAudioLogger { get; set; }
        private VoiceSectionTimeLogger VoiceSecLogger { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="audio"></param>
        /// <param name="recognizerFormat"></param>
        /// <param name="setting"></param>
        /// <param name="user"></param>
        public BlockAsrBuffer(byte[] audio, AudioFormat recognizerFormat, BlockAsrSetting setting, UserInfo user)
        {
            // Null arguments get defaults: no audio, the default PCM recognizer format and a
            // default setting. Empty audio sends no RECOGNIZE blocks, only COMPLETE.
            Audio = audio ?? Array.Empty<byte>();
            RecognizerFormat = recognizerFormat ?? AudioFormat.DefaultPcmFormat;
            Setting = setting ?? new BlockAsrSetting();
            // Creating the iterator runs none of its body. The plugin, the engine commands and the
            // status polling start only on the first Read.
            CurrentSequence = InitRecognitionSequence();
            // The count starts at the input format's channel count. WriteResult must therefore see
            // that many "complete" results before Read can return TERMINATE, for example two for
            // stereo input.
            RecognizeCompleteEvent = new(Setting.Format.ChNum); // chNum
            VoiceSecLogger = new(user);
            InAudioLogger = new(user);

            ReceiveTimeoutTimer = new Timer();
            // The timer is one-shot. Read enables it only while waiting, and WriteResult resets
            // its interval on each non-empty result.
            ReceiveTimeoutTimer.AutoReset = false;
            ReceiveTimeoutTimer.Elapsed += new ElapsedEventHandler((x, y) =>
            {
                AsrError = "Recognition timeout.";
                // On timeout, the remaining count is signalled down to zero, so the waiting Read
                // wakes up and finishes with AsrError set.
                while (!RecognizeCompleteEvent.IsSet)
                {
                    RecognizeCompleteEvent.Signal();
                }
            });
        }

        public void Close()
        {
            // Logs the bytes sent so far. This is the whole audio only if the sequence got through
            // every block.
            InAudioLogger.Write(ReadBytes);
            ReceiveTimeoutTimer.Dispose();
        }

        /// <summary>
        /// 処理シーケンスを読み出す
        /// </summary>
        /// <returns>リクエスト</returns>
        public AsrRequest Read()
        {
            // Each call advances the sequence by one step. While the engine is not ready, this
            // call also includes the 100 ms sleep before each STATUS request.
            if (CurrentSequence.MoveNext())
            {
                return CurrentSequence.Current;
            }

            // Once the sequence is exhausted, the caller is blocked until all channels complete or
            // TimeoutMs passes with no result. By default that is 60 seconds.
            ReceiveTimeoutTimer.Interval = TimeoutMs;
            ReceiveTimeoutTimer.Enabled = true;
            RecognizeCompleteEvent.Wait();
            ReceiveTimeoutTimer.Enabled = false;

            IsCompleted = true;
            // AudioFormatFilter is set by the first request of the sequence, so it exists whenever
            // the sequence has run to its end.
            AudioFormatFilter.Reset();
            AudioFormatFilter.Close();
            return new AsrRequest(RequestType.TERMINATE, RecognizerFormat, null);
        }

        /// <summary>
        /// 認識完了時の処理
        /// </summary>
        /// <param name="result"></param>
        public void WriteResult(string result)
        {
            // Empty results are ignored and do not restart the timeout.
            if (!string.IsNullOrEmpty(result))
            {
                // Setting the interval restarts a running timer's countdown, so the timeout
                // measures the time since the last result, not since the wait began.
                ReceiveTimeoutTimer.Interval = TimeoutMs;
                VoiceSecLogger.Write(result);
                // Partial results are only passed to the timing logger. Every other result,
                // including "complete", is kept in AsrResults.
                if(!PartialPattern.IsMatch(result))
                {
                    AsrResults.Add(result);
                }

                if (CompletePattern.IsMatch(result))
                {
                    // Each "complete" result counts down one channel. Once the count is already
                    // zero, further "complete" results are only kept in AsrResults.
                    try
                    {
                        RecognizeCompleteEvent.Signal();
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// エンジンの制御結果を処理する。
        /// エラーの場合は内部状態を更新する。
        /// </summary>
        /// <param name="result"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void WriteCommandResult(string result)
        {
            // A result that arrives before the first Read, when no request is current, is dropped.
            if (string.IsNullOrEmpty(result) || CurrentSequence.Current == null)
            {
                return;
            }

            // A command result is checked against the request the sequence returned last, so it
            // must arrive before the next Read.
            if (CurrentSequence.Current.Type == RequestType.STATUS)
            {
                // 初期化（初回取得）の場合
                // Readyの場合は認識処理に入れるフラグを立てておく。
                if (result == WebSocketCommandStatus.STATUS_OK)
                {
                    EngineReady = true;
                    return;
                }

                if (result == WebSocketCommandStatus.STATUS_NG)
                {
                    AsrError = "ASR Engine initialize failed.";
                    // The exception goes to the caller of WriteCommandResult, and AsrError keeps
                    // the message.
                    throw new InvalidOperationException(AsrError);
                }
            }
            else if (CurrentSequence.Current.Type == RequestType.ENGINE_EXT_COMMAND)
            {
                // 音声認識エンジン拡張コマンドと応答が一致しない場合
                if (result == WebSocketCommandStatus.COMMAND_IGNORE
                    || result == WebSocketCommandStatus.COMMAND_NG)
                {
                    var commandStr = Encoding.UTF8.GetString(CurrentSequence.Current.Data);
                    AsrError = $"Recognizer command '{commandStr}' failed.";
                    throw new InvalidOperationException(AsrError);
                }
            }
        }

        /// <summary>
        /// テキストフィルタやVADの状態を設定する
        /// </summary>
        /// <returns></returns>
        private IEnumerable<AsrRequest> ConfigureEngine()
        {
            // The format request comes first, so AudioFormatFilter exists before any audio block
            // is converted.
            yield return SetAudioFormat();

            string command;
            foreach (var text in Setting.TextFilter.ActivateList)
            {
                // An entry of " punct " becomes "textfilter:punct:on".
                command = $"textfilter:{text.Trim()}:on";
                RDLogger.Debug("BlockAsr[{0}] : Send command '{1}'.", Setting.SessionId, command);
                yield return new AsrRequest(RequestType.ENGINE_EXT_COMMAND, RecognizerFormat, Encoding.UTF8.GetBytes(command));
            }

            foreach (var text in Setting.TextFilter.ParamList)
            {
                command = $"textfilterparam:{text.Trim()}";
                RDLogger.Debug("BlockAsr[{0}] : Send command '{1}'.", Setting.SessionId, command);
                yield return new AsrRequest(RequestType.ENGINE_EXT_COMMAND, RecognizerFormat, Encoding.UTF8.GetBytes(command));
            }

            // VAD is switched on only when a name is set, but its parameters are sent in either
            // case.
            if (!string.IsNullOrEmpty(Setting.Vad.Active))
            {
                command = $"vad:{Setting.Vad.Active.Trim()}:on";
                RDLogger.Debug("BlockAsr[{0}] : Send command '{1}'.", Setting.SessionId, command);
                yield return new AsrRequest(RequestType.ENGINE_EXT_COMMAND, RecognizerFormat, Encoding.UTF8.GetBytes(command));
            }
            foreach (var text in Setting.Vad.ParamList)
            {
                command = $"vadparam:{text.Trim()}";
                RDLogger.Debug("BlockAsr[{0}] : Send command '{1}'.", Setting.SessionId, command);
                yield return new AsrRequest(RequestType.ENGINE_EXT_COMMAND, RecognizerFormat, Encoding.UTF8.GetBytes(command));
            }
        }

        /// <summary>
        /// 音声認識を実行する。
        /// 処理単位を小分けに分割して、適宜送信しながら認識する。
        /// </summary>
        /// <returns></returns>
        private IEnumerable<AsrRequest> DoRecognize()
        {
            RDLogger.Debug("BlockAsr[{0}] : Audio data send start.", Setting.SessionId);
            // The first block array is reused for every full block, so Apply receives the same
            // array each time. Only a short final block gets a new array of exactly its length.
            ulong blockSize = (ulong)BlockSize;
            ulong audioLength = (ulong)Audio.Length;
            byte[] chunk = new byte[blockSize];
            while (ReadBytes < audioLength)
            {
                ulong dataLength = blockSize;
                // For example, 10000 bytes with a BlockSize of 4096 are sent as 4096, 4096 and
                // then 1808 bytes, which leaves ReadBytes at 10000.
                if (audioLength < ReadBytes + blockSize)
                {
                    // データの読み出しがブロック境界と一致しない場合、最後のデータを読み込む。
                    dataLength = audioLength - ReadBytes;
                    chunk = new byte[dataLength];
                }
                System.Buffer.BlockCopy(Audio, (int)ReadBytes, chunk, 0, (int)dataLength);
                // ReadBytes is advanced before the block is yielded, so it already counts the
                // block being returned.
                ReadBytes += dataLength;
                yield return new AsrRequest(RequestType.RECOGNIZE, RecognizerFormat, AudioFormatFilter.Apply(chunk));
            }
            RDLogger.Debug("BlockAsr[{0}] : Audio data send done.  [{1} bytes]", Setting.SessionId, ReadBytes);

            // 送信完了コマンド
            yield return new AsrRequest(RequestType.COMPLETE, RecognizerFormat, AudioFormatFilter.Apply(null));
        }

        /// <summary>
        /// 音声フォーマット変換プラグインを更新し、音声データの変換を行う。
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private AsrRequest SetAudioFormat()
        {
            try
            {
                RDLogger.Debug("BlockAsr[{0}] : Set audio format to '{1}:{2}'.", Setting.SessionId, Setting.Format.FormatStr, Setting.Format.ChNum);
                // Any failure while creating or opening the plugin becomes an
                // InvalidOperationException with AsrError set, and Read throws it.
                IAudioPlugin formatFilter = AudioFilterFactory.Create(Setting.Format);
                formatFilter.Open(Setting.Format, RecognizerFormat);
                // The filter is assigned only after Open succeeds.
                AudioFormatFilter = formatFilter;
                return new AsrRequest(RequestType.FORMATCHANGED, RecognizerFormat, null);
            }
            catch (Exception)
            {
                // プラグインの作成に失敗
                AsrError = $"Audio Format {Setting.Format.FormatStr}:{Setting.Format.ChNum} set failed.";
                throw new InvalidOperationException(AsrError);
            }
        }

        /// <summary>
        /// 認識時のシーケンスを作成する。
        /// 設定制御、音声認識、認識完了通知を行う。
        /// </summary>
        /// <returns></returns>
        private IEnumerator<AsrRequest> InitRecognitionSequence()
        {
            // エンジンの設定
            foreach (var sequence in ConfigureEngine())
            {
                yield return sequence;
            }

            // エンジンの起動完了を待つ
            RDLogger.Debug("BlockAsr[{0}] : Waiting ASR engine startup.", Setting.SessionId);
            // EngineReady is set only by WriteCommandResult, so the engine must answer a STATUS
            // request with the OK status for this loop to end. The wait itself has no timeout.
            while (!EngineReady)
            {
                Thread.Sleep(100);
                yield return new AsrRequest(RequestType.STATUS, RecognizerFormat, null);
            }
            RDLogger.Debug("BlockAsr[{0}] : ASR engine startup done.", Setting.SessionId);

            // エンジンの起動完了以降は認識処理の設定値を書き換えない。
            IsConfigurable = false;

            // 音声認識
            foreach (var sequence in DoRecognize())
            {
                yield return sequence;
            }
        }
    }
}
