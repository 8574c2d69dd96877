/*
 * Streams call audio to a speech-recognition service over one WebSocket and turns its JSON replies
 * into a per-channel transcript. A caller first resets the transcript state with ResetTextData and
 * opens the connection with Connect. It then configures the session through the status, format and
 * text-filter commands, each of which sends one text frame and reads one reply frame. Audio is
 * streamed with SendData while replies are read through ReceiveData or ReceiveDataSync and fed to
 * ConvertText, which adds final words to the shared TranscribeProc and marks a channel done when
 * the service reports completion. Once CheckComplete sees every expected channel done,
 * CompleteTranscription copies the result into the index and saves the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Sys;
using static VRRS100.VR_RS100;

namespace VRRS100.Logic.Transcribe
{
    /// <summary>
    /// /ドリームトークWeb版
    /// </summary>
    public class RubyDictation : IDisposable
    {
        private static List<string> _exclusionWord = new List<string>()
        {
            "ふーん"
        };

        /// <summary>
        /// エラー定義
        /// </summary>
        public enum TypeErrorCode : long
        {
            /// <summary>
            /// Success and Initialize are 0 and 1, while every failure code is 100 or above,
            /// counting up from ErrorException, so ErrorConnect is 101 and ErrorJsonData is 107; a
            /// test of at least 100 separates failures from the two non-error results.
            /// </summary>
            Success = 0,               //成功
            Initialize,                //処理未開始
            ErrorException = 100,      //不明なエラー
            ErrorConnect,              //接続失敗
            ErrorStatus,               //正常ステータスではない
            ErrorFormatNotSupport,     //フォーマットがサポートされていない
            ErrorFormatChange,         //フォーマットを変更できない
            ErrorTextFilterChange,     //プラグイン設定が変更できない
            ErrorTextFilter,           //プラグイン設定失敗
            ErrorJsonData,             //受信データが不正
        }

        /// <summary>
        /// Member names are sent to the service as text through ToString in SendTextFilterCommand,
        /// so renaming a member changes the command on the wire; the numeric values are never sent.
        /// </summary>
        public enum TypeRubyDictationTextFilter : long
        {
            AddPunctuation = 0,        //句読点挿入
            ToKanaName = 1,            //カタカナ名前変換
            RemoveFiller = 2,          //フィラー除去
            ReplaceString = 3,         //文字列置換
            ToArabicNumber = 4,        //アラビア数字入力
        }

        /// <summary>
        /// One socket carries both the command exchanges and the audio stream; Connect creates it,
        /// and Close or Dispose discard it.
        /// </summary>
        private ClientWebSocket _socket;
        /// <summary>
        /// _token is replaced with a fresh timed source before each command send and each command
        /// receive, and with an untimed one for each audio send, so it only governs the latest
        /// operation.
        /// </summary>
        private CancellationTokenSource _token;          //キャンセルトークン
        /// <summary>
        /// _tokenReceive is shared by every ReceiveData and ReceiveDataSync call; once Close or a
        /// ReceiveDataSync timeout cancels it, receives using it stop until Connect creates a new
        /// one.
        /// </summary>
        private CancellationTokenSource _tokenReceive;   //キャンセルトークン
        private Function _func;
        /// <summary>
        /// _voiceTextData is null until ResetTextData runs, so KeepTextData, ConvertText and
        /// CompleteTranscription depend on that call having been made first.
        /// </summary>
        private TranscribeProc _voiceTextData;
        /// <summary>
        /// One flag per channel index, set by a complete reply in ConvertText, read by
        /// CheckComplete and cleared by ResetTextData and KeepTextData.
        /// </summary>
        private bool[] _IsComplete;
        /// <summary>
        /// Counts audio bytes passed to SendData; it starts at zero in the constructor and is only
        /// ever added to in this class, so it spans every session run on this instance.
        /// </summary>
        private float _sendSize;

        /// <summary>
        /// Set by ResetTextData; it decides both the format command text and whether one or two
        /// channels must complete.
        /// </summary>
        public InfoIndex.TypeRecordingMethod RecordingMethod { get; private set; }
        /// <summary>
        /// Set by SendFormatCommand only when the service accepts the format, and left at its
        /// default until then.
        /// </summary>
        public DateTime StartTime { get; private set; }
        public string UseModel { get; private set; }

        /// <summary>
        /// Timeouts are in milliseconds and become CancellationTokenSource delays, so 10 * 1000
        /// gives a ten-second connect limit.
        /// </summary>
        private const int CONNECT_TIMEOUT = 10 * 1000;              //接続タイムアウト
        private const int DISCONNECT_TIMEOUT = 5 * 1000;            //切断タイムアウト
        private const int SEND_TIMEOUT = 5 * 1000;                  //転送タイムアウト
        private const int RECEIVE_TIMEOUT = 5 * 1000;               //受信タイムアウト
        /// <summary>
        /// Sizes both the completion flags and the TranscribeProc channel count; a complete reply
        /// whose Ch is 2 or more indexes past _IsComplete, and ConvertText then returns
        /// ErrorException.
        /// </summary>
        private const int MAX_CH = 2;                               //最大実行CH数
        private const int TEXT_BUFFER_SIZE = 8 * 1024;              //バッファサイズ

        //webP socketのUri
        private const string WEB_SOCKET_URI =
            "{0}RubyDictationService/streamrecognition?x-rd-container-name={1}";

        /// <summary>
        /// {0} is the configured base URL placed directly before the path, so it must carry its own
        /// trailing slash; here {1} is the model name and {2} the container name, while
        /// WEB_SOCKET_URI takes only the container name as {1}.
        /// </summary>
        private const string WEB_SOCKET_URI_SELECT_MODEL =
            "{0}RubyDictationService/streamrecognition?x-rd-model-name={1}&x-rd-container-name={2}";

        //位置情報コマンド
        private const string TEXT_COMMAND_FORMAT = "format";     //フォーマットコマンド
        /// <summary>
        /// Command words go out as ASCII text frames; only format and textfilter carry parameters
        /// after the word.
        /// </summary>
        private const string TEXT_COMMAND_STATUS = "status";     //ステータスコマンド
        private const string TEXT_COMMAND_COMPLETE = "complete"; //Completeコマンド
        private const string TEXT_COMMAND_STOP    = "stop";      //Stopコマンド

        //テキスト加工
        private const string TEXT_COMMAND_TEXT_FILTER = "textfilter";   //テキスト加工
        /// <summary>
        /// Audio encoding names placed in the format command built by SendFormatCommand.
        /// </summary>
        private const string FORMAT_MULAW = "mulaw";
        private const string FORMAT_PCM = "pcm";
        private const string TEXT_FILTER_FLAG_ON = "on";
        private const string TEXT_FILTER_FLAG_OFF = "off";

        /// <summary>
        /// Reply words are compared without regard to case, so ok matches OK; NG marks a failed
        /// status here and also a failed filter in RETURN_TEXT_FILTER_ERROR.
        /// </summary>
        private const string RETURN_STATUS_OK = "OK";
        private const string RETURN_STATUS_INIT = "INIT";
        private const string RETURN_STATUS_NG = "NG";

        private const string RETURN_FORMAT_OK = "OK";
        private const string RETURN_FORMAT_ERROR = "ERROR";
        private const string RETURN_FORMAT_UNCHANGED = "UNCHANGED";

        private const string RETURN_TEXT_FILTER_OK = "OK";
        private const string RETURN_TEXT_FILTER_ERROR = "NG";
        private const string RETURN_TEXT_FILTER_UNCHANGED = "UNCHANGED";
        private const string RETURN_TEXT_FILTER_IGNORE = "IGNORE";

        //ドリームトークwebSocketの仕様にあわせる。
        public const string RETURN_TEXT_TYPE_PARTIAL = "partial";
        /// <summary>
        /// AsrStatus values found in recognition replies: ConvertText ignores partial, stores the
        /// words of final and marks a channel done on complete.
        /// </summary>
        public const string RETURN_TEXT_TYPE_FINAL = "final";
        public const string RETURN_TEXT_TYPE_COMPLETE = "complete";

        /// <summary>
        /// The socket and tokens stay null until Connect, and the transcript holder until
        /// ResetTextData; only the helper and the cleared completion flags exist from the start.
        /// </summary>
        public RubyDictation()
        {
            _socket = null;
            _token = null;
            _tokenReceive = null;

            _func = new Function();
            _voiceTextData = null;
            _IsComplete = new bool[MAX_CH];
            for (int i = 0; i < MAX_CH; i++)
            {
                _IsComplete[i] = false;
            }
            _sendSize = 0;
        }

        /// <summary>
        /// 音声認識結果初期化
        /// </summary>
        public void ResetTextData(InfoIndex.TypeRecordingMethod recordingMethod)
        {
            // RecordingMethod must be set before the TranscribeProc below is built, because it
            // decides whether the holder is stereo.
            RecordingMethod = recordingMethod;

            var Setting = new TranscribeProc.TranscribeSetting();
            Setting.NGWord = null;
            // Each word-list getter fills its list through ref, and its bool result becomes the
            // matching Check flag.
            Setting.CheckNGWord = SettingData.GetSearchDataNGWord(ref Setting.NGWord);
            Setting.RequiredWord = null;
            Setting.CheckRequiredWord = SettingData.GetSearchDataRequiredWord(ref Setting.RequiredWord);
            Setting.RemoveFiller = SettingData.GetSearchDataRemoveFiller();
            Setting.WordReplace = SettingData.GetSearchDataWordReplace();
            Setting.ArabicType = SettingData.ArabicNumeralConversion;
            Setting.ArabicMasking = SettingData.ArabicNumeralMasking;
            // Arabic-number data and exclusions come from ConfigData, while every other option
            // comes from SettingData.
            Setting.ArabiaData = ConfigData.Data.TextConvert.ArabiaData;
            Setting.ArabiaExclusion = ConfigData.Data.TextConvert.ArabiaExclusion;
            Setting.TextSaving = SettingData.AutomaticTextSavingMethod;
            Setting.TextSaveMarks = SettingData.TextSaveQuotationMarks;
            Setting.TextSaveRemoveFiller = SettingData.TextSaveRemoveFiller;
            Setting.TextSaveAddPunctuation = SettingData.TextSaveAddPunctuation;
            Setting.TextSaveFormat = SettingData.TextSaveFormat;

            // A new TranscribeProc drops any words gathered so far; it is given the stereo flag
            // and MAX_CH channels.
            _voiceTextData = new TranscribeProc(_func.IsStereo(RecordingMethod), MAX_CH, Setting);
            // Flags are cleared so CheckComplete waits for complete replies belonging to the new
            // transcript.
            for (int i = 0; i < MAX_CH; i++)
            {
                _IsComplete[i] = false;
            }
        }
        /// <summary>
        /// Keeps the words gathered so far but records where the next recognition pass starts in
        /// the audio, turning bytes sent into seconds: with 480000 bytes sent and a one-second size
        /// of 16000 bytes, RecordingStartTime becomes 30.
        /// </summary>
        public void KeepTextData()
        {
            var size = _func.GetVoiceSize1s(RecordingMethod);
            _voiceTextData.RecordingStartTime = (float)(_sendSize / size);

            // Completion is awaited again for the next pass, while earlier words remain in
            // _voiceTextData.
            for (int i = 0; i < MAX_CH; i++)
            {
                _IsComplete[i] = false;
            }
        }

        #region 終了処理

        /// <summary>
        /// リソース解放
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization keeps the finalizer from running the same cleanup a second
            // time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// デストラクタ
        /// </summary>
        ~RubyDictation()
        {
            // The disposing flag is not consulted in Dispose(bool), so finalization runs the same
            // socket and token cleanup as an explicit Dispose.
            Dispose(false);
        }
        /// <summary>
        /// リソース解放
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // The socket is closed and released only while it is open; a socket in any other
                // state is left as it is.
                if (_socket != null && _socket.State == WebSocketState.Open)
                {
                    _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "close", CancellationToken.None);
                    _socket.Dispose();
                    _socket = null;
                }
            }
            catch { }
            // Each release sits in its own try block, so a failure on one does not stop the
            // others.
            try
            {
                if (_token != null)
                {
                    _token.Dispose();
                    _token = null;
                }
            }
            catch { }
            try
            {
                if (_tokenReceive != null)
                {
                    _tokenReceive.Dispose();
                    _tokenReceive = null;
                }
            }
            catch { }
        }

        #endregion

        #region Web Soket

        /// <summary>
        /// Soket接続
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode Connect(string modelName)
        {
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                // Each call builds a new socket and new token sources, replacing any left over
                // from an earlier connection.
                _socket = new ClientWebSocket();
                _tokenReceive = new CancellationTokenSource();
                // When this token expires it cancels ConnectAsync; Wait then throws, and the outer
                // catch returns ErrorException.
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(CONNECT_TIMEOUT));
                // A missing or empty model name, or one particular default name, uses the plain
                // URI with no model parameter; any other name is sent as x-rd-model-name.
                if (modelName == null || modelName.Length == 0 || modelName == "ja_telleza_draviria")
                {
                    Uri serverUri = new Uri(
                        string.Format(
                            WEB_SOCKET_URI,
                            ConfigData.Data.NetWork.UrlRubyDictation,
                            "Draviria"
                        )
                    );
                    _socket.ConnectAsync(serverUri, _token.Token).Wait();
                }
                else
                {
                    Uri serverUri = new Uri(
                        string.Format(
                            WEB_SOCKET_URI_SELECT_MODEL,
                            ConfigData.Data.NetWork.UrlRubyDictation,
                            modelName,
                            "Draviria"
                        )
                    );
                    // A failed connection to a chosen model is retried once with the plain URI; if
                    // the retry also fails, its exception reaches the outer catch.
                    try
                    {
                        _socket.ConnectAsync(serverUri, _token.Token).Wait();
                    }
                    catch
                    {
                        Log.WriteLog("音声認識失敗。音声認識エンジン接続失敗。再接続(標準言語モデル)。", Log.TypeNLog.Warn);
                        serverUri = new Uri(
                                string.Format(
                                    WEB_SOCKET_URI,
                                    ConfigData.Data.NetWork.UrlRubyDictation,
                                    "Draviria"
                                )
                            );
                        // Close cancels and drops the receive token and the failed socket first,
                        // so the retry starts from fresh objects.
                        Close();
                        _socket = new ClientWebSocket();
                        _tokenReceive = new CancellationTokenSource();
                        _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(CONNECT_TIMEOUT));
                        _socket.ConnectAsync(serverUri, _token.Token).Wait();
                    }
                }

                // ConnectAsync can finish without throwing, so the state is checked; UseModel is
                // only updated when the socket is open.
                if (_socket.State == WebSocketState.Open)
                {
                    // 接続完了
                    UseModel = modelName;
                }
                else
                {
                    // 接続失敗
                    ret = TypeErrorCode.ErrorConnect;
                    // A socket left unopened after a connect that did not throw gives
                    // ErrorConnect, distinct from the ErrorException of a thrown connect.
                    Log.WriteLog("音声認識失敗。音声認識エンジン接続失敗。", Log.TypeNLog.Error);
                }
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。音声認識エンジン接続失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// Soket切断
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode Close()
        {
            // Close always reports Success: every exception is swallowed and both fields end as
            // null whatever happened, so ReceiveData after Close fails until Connect runs again.
            try
            {
                //キャンセル
                if (_tokenReceive != null)
                {
                    // Cancelling first ends any pending ReceiveAsync that uses this token before
                    // the socket is closed.
                    _tokenReceive.Cancel();
                    _tokenReceive.Dispose();
                }
            }
            catch (AggregateException) { }
            catch (Exception) { }
            finally
            {
                _tokenReceive = null;
            }

            try
            {
                if (_socket != null && _socket.State == WebSocketState.Open)
                {
                    // Waits at most DISCONNECT_TIMEOUT for the close handshake, then disposes the
                    // socket either way.
                    _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "close", CancellationToken.None).Wait(DISCONNECT_TIMEOUT);
                }
                _socket.Dispose();
            }
            catch (AggregateException) { }
            catch (Exception) { }
            finally
            {
                _socket = null;
            }

            return TypeErrorCode.Success;
        }
        #endregion

        /// <summary>
        /// ステータスコマンド送信
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode SendStatusCommand()
        {
            // Sends status and reads one reply frame: OK gives Success, INIT gives Initialize, and
            // anything else, NG included, gives ErrorStatus; a send or receive timeout gives
            // ErrorException.
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                var buffer = new byte[TEXT_BUFFER_SIZE];
                // Separate five-second sources bound the send and the receive, so each step has
                // its own limit.
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                //送信
                var segment = new ArraySegment<byte>(Encoding.ASCII.GetBytes(TEXT_COMMAND_STATUS));
                _socket.SendAsync(segment, WebSocketMessageType.Text, true, _token.Token).Wait();

                //受信
                segment = new ArraySegment<byte>(buffer);
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(RECEIVE_TIMEOUT));
                var task = _socket.ReceiveAsync(segment, _token.Token);
                task.Wait();

                //ステータス判断
                string resultText = Encoding.UTF8.GetString(buffer, 0, task.Result.Count);
                // Only task.Result.Count bytes were decoded above, so stale buffer bytes never
                // reach this comparison.
                if (string.Compare(resultText, RETURN_STATUS_OK, true) == 0)
                {
                    ret = TypeErrorCode.Success;
                }
                else if (string.Compare(resultText, RETURN_STATUS_INIT, true) == 0)
                {
                    ret = TypeErrorCode.Initialize;
                }
                else if (string.Compare(resultText, RETURN_STATUS_NG, true) == 0)
                {
                    ret = TypeErrorCode.ErrorStatus;
                    Log.WriteLog("音声認識失敗。statusコマンド失敗。", Log.TypeNLog.Error);
                }
                else
                {
                    ret = TypeErrorCode.ErrorStatus;
                    Log.WriteLog("音声認識失敗。statusコマンド失敗。応答不明。", Log.TypeNLog.Error);
                }
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。statusコマンド失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// フォーマットコマンド
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode SendFormatCommand()
        {
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                //送信フォーマット作成
                string sendText;
                // RecordingMethod is cast to the header format type, so the two enums must share
                // numeric values for these cases to match.
                switch((VoiceFileHeader.TypeFormat)RecordingMethod)
                {
                    case VoiceFileHeader.TypeFormat.mulaw_mono:
                        // The parameters read :encoding:bits:rate:last field; for PCM16_mono the
                        // full message is format:pcm:16:8000:1.
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_MULAW, 8, 8000, 1);
                        break;
                    case VoiceFileHeader.TypeFormat.PCM16_mono:
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_PCM, 16, 8000, 1);
                        break;
                    case VoiceFileHeader.TypeFormat.LinearPCM16_mono:
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_PCM, 16, 16000, 1);
                        break;
                    case VoiceFileHeader.TypeFormat.mulaw_8k_mono:
                        // The three _8k_ and _16k_ cases send 2 as the last field, where the first
                        // three cases send 1.
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_MULAW, 8, 8000, 2);
                        break;
                    case VoiceFileHeader.TypeFormat.PCM16_8k_mono:
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_PCM, 16, 8000, 2);
                        break;
                    case VoiceFileHeader.TypeFormat.LinearPCM16_16k_mono:
                        sendText = string.Format(":{0}:{1}:{2}:{3}", FORMAT_PCM, 16, 16000, 2);
                        break;
                    // Any other format returns ErrorFormatNotSupport before anything is sent.
                    default:
                        Log.WriteLog("音声認識失敗。フォーマット不明。", Log.TypeNLog.Error);
                        return TypeErrorCode.ErrorFormatNotSupport;
                }

                var buffer = new byte[TEXT_BUFFER_SIZE];
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                //送信
                var segment = new ArraySegment<byte>(Encoding.ASCII.GetBytes(TEXT_COMMAND_FORMAT + sendText));
                // The command word and its parameters go out together as one final ASCII text
                // frame.
                _socket.SendAsync(segment, WebSocketMessageType.Text, true, _token.Token).Wait();

                //受信
                segment = new ArraySegment<byte>(buffer);
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(RECEIVE_TIMEOUT));
                var task = _socket.ReceiveAsync(segment, _token.Token);
                task.Wait();

                //ステータス判断
                string resultText = Encoding.UTF8.GetString(buffer, 0, task.Result.Count);
                if (string.Compare(resultText, RETURN_FORMAT_OK, true) == 0)
                {
                    ret = TypeErrorCode.Success;
                    // StartTime is stamped only when the service accepts the format.
                    StartTime = DateTime.Now;
                }
                else if (string.Compare(resultText, RETURN_FORMAT_ERROR, true) == 0)
                {
                    ret = TypeErrorCode.ErrorFormatNotSupport;
                    Log.WriteLog("音声認識失敗。フォーマットがサポートされていない。", Log.TypeNLog.Error);
                }
                else if (string.Compare(resultText, RETURN_FORMAT_UNCHANGED, true) == 0)
                {
                    ret = TypeErrorCode.ErrorFormatChange;
                    Log.WriteLog("音声認識失敗。フォーマットを変更できない。", Log.TypeNLog.Error);
                }
                else
                {
                    ret = TypeErrorCode.ErrorFormatChange;
                    Log.WriteLog("音声認識失敗。formatコマンド失敗。応答不明。", Log.TypeNLog.Error);
                }
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。formatコマンド失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// テキストフィルタコマンド
        /// </summary>
        /// <param name="type"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public TypeErrorCode SendTextFilterCommand(TypeRubyDictationTextFilter type, bool enable)
        {
            // Sends textfilter with the filter name and on or off, then maps the one-frame reply:
            // OK is Success, UNCHANGED or IGNORE is ErrorTextFilterChange, and NG or anything else
            // is ErrorTextFilter.
            TypeErrorCode ret = TypeErrorCode.Success;

            try
            {
                string sendText;
                if (enable)
                {
                    // type.ToString() yields the member name, so RemoveFiller with enable true
                    // becomes textfilter:RemoveFiller:on.
                    sendText = string.Format("{0}:{1}:{2}", TEXT_COMMAND_TEXT_FILTER, type.ToString(), TEXT_FILTER_FLAG_ON);
                }
                else
                {
                    sendText = string.Format("{0}:{1}:{2}", TEXT_COMMAND_TEXT_FILTER, type.ToString(), TEXT_FILTER_FLAG_OFF);
                }

                var buffer = new byte[TEXT_BUFFER_SIZE];
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                //送信
                var segment = new ArraySegment<byte>(Encoding.ASCII.GetBytes(sendText));
                _socket.SendAsync(segment, WebSocketMessageType.Text, true, _token.Token).Wait();

                //受信
                segment = new ArraySegment<byte>(buffer);
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(RECEIVE_TIMEOUT));
                var task = _socket.ReceiveAsync(segment, _token.Token);
                task.Wait();

                //ステータス判断
                string resultText = Encoding.UTF8.GetString(buffer, 0, task.Result.Count);
                if (string.Compare(resultText, RETURN_TEXT_FILTER_OK, true) == 0)
                {
                    ret = TypeErrorCode.Success;
                }
                else if (string.Compare(resultText, RETURN_TEXT_FILTER_UNCHANGED, true) == 0 || string.Compare(resultText, RETURN_TEXT_FILTER_IGNORE, true) == 0)
                {
                    ret = TypeErrorCode.ErrorTextFilterChange;
                    Log.WriteLog("音声認識失敗。プラグイン設定が変更できない。", Log.TypeNLog.Error);
                }
                else if (string.Compare(resultText, RETURN_TEXT_FILTER_ERROR, true) == 0)
                {
                    ret = TypeErrorCode.ErrorTextFilter;
                    Log.WriteLog("音声認識失敗。プラグイン設定失敗。", Log.TypeNLog.Error);
                }
                else
                {
                    ret = TypeErrorCode.ErrorTextFilter;
                    Log.WriteLog("音声認識失敗。textfilterコマンド失敗。応答不明。", Log.TypeNLog.Error);
                }
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。textfilterコマンド失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// InputCompleteコマンド送信
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode SendCompleteCommand()
        {
            // Only sends complete; no reply is read here, so any answer is left for the next
            // receive call.
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                var buffer = new byte[TEXT_BUFFER_SIZE];
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                //送信
                var segment = new ArraySegment<byte>(Encoding.ASCII.GetBytes(TEXT_COMMAND_COMPLETE));
                _socket.SendAsync(segment, WebSocketMessageType.Text, true, _token.Token).Wait();
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。completeコマンド失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// Stopコマンド送信
        /// </summary>
        /// <returns></returns>
        public TypeErrorCode SendStopCommand()
        {
            // A failure here is returned as ErrorException without being logged, unlike the other
            // commands.
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                var buffer = new byte[TEXT_BUFFER_SIZE];
                _token = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                //送信
                var segment = new ArraySegment<byte>(Encoding.ASCII.GetBytes(TEXT_COMMAND_STOP));
                _socket.SendAsync(segment, WebSocketMessageType.Text, true, _token.Token).Wait();
            }
            catch
            {
                ret = TypeErrorCode.ErrorException;
            }
            return ret;
        }

        /// <summary>
        /// データ送信
        /// </summary>
        /// <param name="task"></param>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public TypeErrorCode SendData(ref Task task, byte[] buffer, int size)
        {
            // Starts sending one binary frame of the first size bytes and hands the unfinished
            // task back through task, so the caller must let it finish before the next send on the
            // same socket.
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                var segment = new ArraySegment<byte>(buffer, 0, size);
                // An untimed source is used, so the audio send has no timeout of its own.
                _token = new CancellationTokenSource();
                task = _socket.SendAsync(segment, WebSocketMessageType.Binary, true, _token.Token);
                // This only notices a send that failed or was cancelled at once; later failures
                // show on the returned task.
                if (task.IsCanceled || task.IsFaulted)
                {
                    ret = TypeErrorCode.ErrorException;
                    Log.WriteLog("音声認識失敗。データ送信失敗。", Log.TypeNLog.Error);
                }
                // The running byte total is what KeepTextData converts into a time offset.
                _sendSize += size;
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。データ送信失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// データ受信
        /// </summary>
        /// <param name="task"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public TypeErrorCode ReceiveData(ref Task<WebSocketReceiveResult> task, ref byte[] buffer)
        {
            // Starts a receive into the whole buffer and returns without waiting; the received
            // byte count appears on task.Result.Count, which ConvertText takes as size.
            TypeErrorCode ret = TypeErrorCode.Success;
            try
            {
                var segment = new ArraySegment<byte>(buffer);

                // _tokenReceive is null after Close, so a call then throws and returns
                // ErrorException.
                task = _socket.ReceiveAsync(segment, _tokenReceive.Token);
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。データ受信失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// データ受信(同期処理)
        /// </summary>
        /// <param name="task"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool ReceiveDataSync(ref Task<WebSocketReceiveResult> task, ref byte[] buffer)
        {
            // Blocking form of ReceiveData: it waits up to RECEIVE_TIMEOUT and returns true only
            // if a frame arrived in time.
            bool ret = true;
            try
            {
                var segment = new ArraySegment<byte>(buffer);

                task = _socket.ReceiveAsync(segment, _tokenReceive.Token);
                // On timeout the shared receive token is cancelled, which ends this pending
                // receive; later receives using it are cancelled too until Connect renews it.
                if (!task.Wait(RECEIVE_TIMEOUT))
                {
                    ret = false;
                    Log.WriteLog("音声認識失敗。タスクタイムアウト。", Log.TypeNLog.Warn);
                    _tokenReceive.Cancel();
                }
            }
            catch (OperationCanceledException e)
            {
                // A faulted or cancelled receive reaches Wait as an AggregateException, so every
                // catch here returns false.
                ret = false;
                Log.WriteLog(string.Format("音声認識失敗。スレッドキャンセル。{0}", e.Message), Log.TypeNLog.Error);
            }
            catch (AggregateException e)
            {
                ret = false;
                Log.WriteLog(string.Format("音声認識失敗。データ受信失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            catch (Exception e)
            {
                ret = false;
                Log.WriteLog(string.Format("音声認識失敗。データ受信失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// テキスト変換
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public TypeErrorCode ConvertText(byte[] buffer, int size)
        {
            // Decodes size bytes as UTF-8 JSON; text that fails to deserialize returns
            // ErrorJsonData, while partial replies and statuses other than final and complete
            // change nothing.
            TypeErrorCode ret = TypeErrorCode.Success;

            try
            {
                //データ変換
                RubyResponse rubyResQue = null;
                string data = Encoding.UTF8.GetString(buffer, 0, size);
                if (_func.JsonConvertDeserialize(data, ref rubyResQue) == false)
                {
                    Log.WriteLog(string.Format("音声認識失敗。受信データ変換失敗。{0}", data), Log.TypeNLog.Warn);
                    return TypeErrorCode.ErrorJsonData;
                }
                if (string.Compare(rubyResQue.AsrStatus, RETURN_TEXT_TYPE_PARTIAL, true) != 0)
                {
                    if (string.Compare(rubyResQue.AsrStatus, RETURN_TEXT_TYPE_FINAL, true) == 0)
                    {
                        //テキスト情報DB
                        if (rubyResQue.Contexts[0].NBest.Length > 0)
                        {
                            // Only the first context and its first, best hypothesis are used;
                            // other contexts and alternatives are dropped, and an empty NBest
                            // skips straight to ApplyLattice.
                            for (int num = 0; num < rubyResQue.Contexts[0].NBest[0].Words.Length; num++)
                            {
                                // 認識可能区間直前に発話がある場合，音声認識エンジンは認識可能区間内のワードのStartSecを返してくることがある．
                                // 発話開始前にワードがあるのはおかしいため，認識可能区間内の発話はすべて認識可能区間直後に発話を開始したことにする．
                                if ((num == 0)
                                && (rubyResQue.Contexts[0].VoiceStartSec > 0)
                                && (rubyResQue.Contexts[0].NBest[0].Words[num].StartSec < rubyResQue.Contexts[0].VoiceStartSec))
                                {
                                    // Example: with VoiceStartSec 3.2 and a first word starting at
                                    // 3.0, the word now starts at 3.2; a VoiceStartSec of 0 skips
                                    // this clamp.
                                    rubyResQue.Contexts[0].NBest[0].Words[num].StartSec = rubyResQue.Contexts[0].VoiceStartSec;
                                }

                                // 認識可能区間直後に発話がある場合，音声認識エンジンは認識可能区間内のワードのEndSecを返してくることがある．
                                // 発話終了後にワードがあるのはおかしいため，認識可能区間内の発話はすべて認識可能区間直前に発話を終了したことにする．
                                if ((num == (rubyResQue.Contexts[0].NBest[0].Words.Length - 1))
                                && (rubyResQue.Contexts[0].VoiceEndSec > 0)
                                && (rubyResQue.Contexts[0].NBest[0].Words[num].EndSec > rubyResQue.Contexts[0].VoiceEndSec))
                                {
                                    // Likewise the last word's end is cut back to VoiceEndSec, so
                                    // 9.5 with VoiceEndSec 9.1 becomes 9.1; with a single word,
                                    // both clamps apply to it.
                                    rubyResQue.Contexts[0].NBest[0].Words[num].EndSec = rubyResQue.Contexts[0].VoiceEndSec;
                                }

                                // Words are added one at a time with the reply's channel and each
                                // word's timings, text and confidence.
                                _voiceTextData.SetLattice(
                                    rubyResQue.Ch,
                                    rubyResQue.Contexts[0].NBest[0].Words[num].StartSec,
                                    rubyResQue.Contexts[0].NBest[0].Words[num].EndSec,
                                    rubyResQue.Contexts[0].NBest[0].Words[num].Text,
                                    rubyResQue.Contexts[0].NBest[0].Words[num].Confidence
                                );
                            }

                            //音量分析
                            if (_func.IsStereo(RecordingMethod))
                            {
                                // Only stereo recordings update the analysis here, using the
                                // hypothesis's overall confidence and false for a non-final
                                // update.
                                _voiceTextData.UpdateAnalysis(rubyResQue.Ch, rubyResQue.Contexts[0].NBest[0].Confidence, false);
                            }

                            //テキスト加工
                            _voiceTextData.ArabicConversion();
                            // The conversions run in this order once all words are added: Arabic
                            // conversion, word replacement with the configured match type, then
                            // Arabic masking.
                            _voiceTextData.WordReplace((TextConvert.TypeWordMatchType)ConfigData.Data.TextConvert.ReplaceCheck);
                            _voiceTextData.ArabicMasking();
                            
                        }
                        // ApplyLattice runs for every final reply, including one with no
                        // hypotheses.
                        _voiceTextData.ApplyLattice();
                    }
                    else if (string.Compare(rubyResQue.AsrStatus, RETURN_TEXT_TYPE_COMPLETE, true) == 0)
                    {
                        // A complete reply closes the segment, gives stereo recordings a final
                        // analysis with the context's confidence, and marks its channel done.
                        _voiceTextData.IncrementSegment();

                        // 音声認識終了時の音量分析
                        if (_func.IsStereo(RecordingMethod))
                        {
                            _voiceTextData.UpdateAnalysis(rubyResQue.Ch, rubyResQue.Contexts[0].Confidence, true);
                        }

                        //完了フラグ設定
                        _IsComplete[rubyResQue.Ch] = true;
                    }
                }
            }
            catch (Exception e)
            {
                ret = TypeErrorCode.ErrorException;
                Log.WriteLog(string.Format("音声認識失敗。テキスト変換失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            return ret;
        }

        /// <summary>
        /// 完了チェック
        /// </summary>
        public bool CheckComplete()
        {
            // Stereo needs complete replies on channels 0 and 1; otherwise only channel 0 counts,
            // so a flag on channel 1 alone never completes a mono run.
            if (_func.IsStereo(RecordingMethod))
            {
                if (_IsComplete[0] && _IsComplete[1])
                {
                    return true;
                }
            }
            else
            {
                if (_IsComplete[0])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// テキスト変換完了
        /// </summary>
        public void CompleteTranscription(ref InfoIndex index)
        {
            // Requires ResetTextData to have built _voiceTextData; the result is written into
            // index, which is marked Transcribed before saving is attempted.
            _voiceTextData.GetTranscriptionResult(ref index);
            index.TranscribeResult
                = InfoIndex.TypeTranscribeResult.Transcribed;

            // テキスト結果を保存
            try
            {
                // The save folder is VoicePath\temp\autoSaving; a failed save is only logged as a
                // warning, and the index keeps its Transcribed result.
                string autoSvingFolderPath = string.Format(@"{0}\{1}\{2}", ConfigData.Data.VoicePath, "temp", "autoSaving");
                _voiceTextData.AutomaticTextSaving(index, autoSvingFolderPath);
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("音声認識失敗。自動テキスト保存失敗。{0}", e.Message), Log.TypeNLog.Warn);
            }
        }
    }
}
