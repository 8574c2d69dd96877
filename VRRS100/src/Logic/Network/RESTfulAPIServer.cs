/*
 * Runs two HttpListener endpoints that speak JSON over POST, one on the Web Voice Player URL and
 * one on the external-cooperation (CTI) URL, and both feed the same RequestCallback. Each accepted
 * request is routed by its first two path segments to an EndPoint method. That method parses the
 * body, works with the SQLite settings or index databases or the shared VR_RS100 state, and writes
 * its own reply through one of the SendResponse overloads. JSON replies share the envelope built
 * by GetResponseBody: its error field is 0 or 1000, and its data field holds the payload or a
 * message. StartServer or StartServerCti must run before requests can arrive, and
 * CheckConnectStartStatus is polled to move ApiServerStatus to Start or Timeout.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpMultipartParser;
using VRRS100.Json;
using VRRS100.Info;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Database;

namespace VRRS100.Logic.Network
{
    /// <summary>
    /// Owns both listeners and the request counters. It is built with the database password, which
    /// every EndPoint passes to SQLiteDB.ConnectionOpen. Disposing it stops both listeners and
    /// releases any URL reservations through StopServer and StopServerCti.
    /// </summary>
    public class RESTfulAPIServer : IDisposable
    {
        /// <summary>
        /// Serves the Web Voice Player prefix. It is created once in the constructor and started by
        /// StartServer. RequestCallback recognises requests from this listener by checking whether
        /// its Prefixes contain UrlApiWVP.
        /// </summary>
        private HttpListener _listener;
        /// <summary>
        /// Null whenever the external-cooperation port is closed. StartServerCti builds a fresh
        /// listener each time, and StopServerCti sets this field back to null in its finally block,
        /// which IsOpenCti relies on.
        /// </summary>
        private HttpListener _listenerCti;
        /// <summary>
        /// Password handed to every ConnectionOpen call, for both the settings database and the
        /// index database.
        /// </summary>
        private string _dbPassword;
        /// <summary>
        /// Holds the last interval given to CheckConnectStartStatus. It is overwritten rather than
        /// added to, and it is reset to 0 once the listener is seen listening.
        /// </summary>
        private int _timeout;

        /// <summary>
        /// 20000 ms. When CheckConnectStartStatus is given an interval above this while the
        /// listener is not yet listening, the server is marked Timeout.
        /// </summary>
        private const int API_SERVER_START_TIMEOUT = 1000 * 20;
        /// <summary>
        /// 10000 ms budget for EndPointUpdateIndex, spent in 100 ms sleeps. At most about 100 polls
        /// are made, and both of its waiting loops draw on the same budget.
        /// </summary>
        private const int API_WAIT_UPDATE_INDEX_TIMEOUT = 1000 * 10;
        /// <summary>
        /// Envelope used only for successful table selects; doubled braces are literal braces in
        /// string.Format. With error 0 and row text {"a":1},{"a":2}, the result is {"error": 0,
        /// "data": [{"a":1},{"a":2}]}.
        /// </summary>
        private const string RESPONSE_JSON_FORMAT = "{{\"error\": {0}, \"data\": [{1}]}}";
        private const string METHOD_POST = "POST";
        /// <summary>
        /// JSON is used for every envelope reply. The other types are used by the download replies
        /// of the second and third SendResponse overloads.
        /// </summary>
        private const string CONTENT_TYPE_APP_JSON = "application/json; charset=UTF-8";
        private const string CONTENT_TYPE_TEXT_PLAIN = "text/plain; charset=UTF-8";
        private const string CONTENT_TYPE_TEXT_CSV = "text/csv; charset=UTF-8";
        private const string CONTENT_TYPE_AUDIO_WAV = "audio/wav";
        private const string CONTENT_TYPE_APP_ZIP = "application/zip";
        /// <summary>
        /// Request header that carries the API key. CheckApiKey lower-cases incoming header names
        /// before comparing, so a header sent as X-ApiKey also matches.
        /// </summary>
        private const string REQUEST_HEADER_NAME_API_KEY = "x-apikey";
        /// <summary>
        /// Download replies set Content-Disposition to attachment with one of the fixed names
        /// below. Voice downloads use a name built from the recording instead.
        /// </summary>
        private const string RESPONSE_HEADER_NAME_CONTENT_DISPOSITION = "content-disposition";
        private const string RESPONSE_HEADER_VALUE_ATTACHMENT = "attachment; filename={0}";
        private const string DOWNLOAD_FILE_SETTING = "setting.json";
        private const string DOWNLOAD_FILE_CSV = "setting.txt";
        private const string DOWNLOAD_FILE_LOG = "log.zip";
        /// <summary>
        /// netsh arguments used by ReserveURL to add or delete an HTTP URL reservation for
        /// Everyone; {0} receives the listener prefix exactly as configured.
        /// </summary>
        private const string URL_RESERVE_ON = "http add urlacl url={0} user=Everyone";
        private const string URL_RESERVE_OFF = "http delete urlacl url={0}";

        /// <summary>
        /// Values for the Type field of an index update request, which is passed on to
        /// TaskIndexDBWrite. EndPointDeleteIndex overwrites Type with the delete value before
        /// posting.
        /// </summary>
        public const string UPDATE_INDEX_TYPE_PLAY_FLAG = "playFlag";
        public const string UPDATE_INDEX_TYPE_CALL_REASON = "callReason";
        public const string UPDATE_INDEX_TYPE_MEMO = "memo";
        public const string UPDATE_INDEX_TYPE_CUSTOMER_ID = "customerId";
        public const string UPDATE_INDEX_TYPE_CUSTOMER_NAME = "customerName";
        public const string UPDATE_INDEX_TYPE_TRANSCRIBE_RESULT = "transcribeResult";
        public const string UPDATE_INDEX_TYPE_DELETE = "delete";
        public const string UPDATE_INDEX_TYPE_TEXT_EDIT = "textEdit";

        /// <summary>
        /// Type strings shared by the setting get, set and export endpoints and by the CSV
        /// endpoints. Each endpoint switches only on the subset it handles, and a type it does not
        /// know leaves it with no data.
        /// </summary>
        public const string SETTING_TYPE_ALL = "all";
        public const string SETTING_TYPE_SYSTEM_SETTINGS = "system_settings";
        public const string SETTING_TYPE_SECURITY_SETTINGS = "security_settings";
        public const string SETTING_TYPE_SPEECH_RECOGNITION_SETTINGS = "speech_recognition_settings";
        public const string SETTING_TYPE_DEVICE = "device";
        public const string SETTING_TYPE_RECORD = "record";
        public const string SETTING_TYPE_SYSTEM = "system";
        public const string SETTING_TYPE_NETWORK = "network";
        public const string SETTING_TYPE_SPEECH_RECOGNITION = "speech_recognition";
        public const string SETTING_TYPE_SUMMARY = "summary";
        public const string SETTING_TYPE_SEARCH = "search";
        public const string SETTING_TYPE_SEARCH_RESULT = "search_result";
        public const string SETTING_TYPE_DISPLAY_ITEM = "display_item";
        public const string SETTING_TYPE_PLAY = "play";
        public const string SETTING_TYPE_USER = "user";
        public const string SETTING_TYPE_SPECIFIC_WORD = "specific_word";
        public const string SETTING_TYPE_DICTIONARY = "dictionary";
        public const string SETTING_TYPE_WORD_REPLACE = "word_replace";
        public const string SETTING_TYPE_REMOVE_FILLER = "remove_filler";
        public const string SETTING_TYPE_LM = "language_model";

        /// <summary>
        /// Type values for record/get. id looks up a single recording; range takes a
        /// comma-separated pair of bounds.
        /// </summary>
        public const string SELECT_INDEX_TYPE_ID = "id";
        public const string SELECT_INDEX_TYPE_RANGE = "range";

        /// <summary>
        /// Start-up state. It is None until CheckConnectStartStatus sees the listener listening
        /// (Start) or gives up (Timeout). StopServer sets Stop, and RequestCallback then skips its
        /// error logging while the listener shuts down.
        /// </summary>
        public enum TypeAPIServerStatus
        {
            None,
            Start,
            Stop,
            Timeout,
        }

        /// <summary>
        /// Kind of caller, derived from the listener that accepted the request and from the
        /// MultiClient setting. CheckApiSupport refuses some paths to WebVoicePlayer and others to
        /// CTI, while Multi is refused none.
        /// </summary>
        public enum TypeApiClient : long
        {
            WebVoicePlayer,
            CTI,
            Multi,
        }
        public enum TypeModelProcess : long
        {
            Create = 1,
            GetList,
            Install,
            GetInstallList,
            GetStatus,
            UnInstall,
            Delete,
            GetUserModelList,
            AddBaseModel,
        }

        /// <summary>
        /// Internal result codes. GetResponseBody turns each code into a message, but the error
        /// field sent to clients is only ever 0 for OK or 1000 (NG) for any other code.
        /// </summary>
        private enum TypeApiErrorCode : long
        {
            OK = 0,
            NG                          = 1000,
            Common_Exception            = 1001,
            Common_JsonConvert          = 1002,
            Common_Database             = 1003,
            Common_Unauthorized         = 1004,
            Common_Unknown              = 1005,
            Common_ExceptionUnknown     = 1006,
            Common_NotSupportedWvp      = 1007,
            Common_NotSupportedCti      = 1008,
            Common_NotUseCti            = 1009,
            Common_Timeout              = 1010,
            Select_TableNone            = 1100,
            Update_IndexNG              = 1101,
            Update_OtherUser            = 1102,
            Update_UserNotExist         = 1103,
            Update_UserPasswordEqual    = 1104,
            Setting_DataNone            = 1105,
            Setting_CheckData           = 1106,
            Setting_ImportFileNone      = 1107,
            Setting_ImportDataError     = 1108,
            Setting_InitDBCopy          = 1109,
            Log_Compress                = 1110,
            Log_FileNone                = 1111,
            Setting_CreateingModel      = 1112,
            Setting_CreateingModel_Import = 1113,
            Setting_CreateingModel_Init   = 1114,
            CsvImport_NotShiftJIS = 1115,
            Setting_VersionError = 1116,
        }

        /// <summary>
        /// Data text of the 202 reply sent by data/init before the initialisation is requested.
        /// </summary>
        public const string RESPONSE_MSG_ACCEPTED_DATA_INIT = "音声ファイルおよびログの初期化を受け付けました。\r\n数分後に再度ログインしてくてください。";

        /// <summary>
        /// Written by CheckConnectStartStatus and StopServer. RequestCallback reads it to decide
        /// whether listener failures should be logged.
        /// </summary>
        public TypeAPIServerStatus ApiServerStatus { get; private set; }
        /// <summary>
        /// ProcessCount counts requests being handled at this moment. It rises after a context is
        /// accepted and falls in the callback's finally block, never below 0. ProcessAllCount only
        /// ever grows.
        /// </summary>
        public int ProcessCount { get; private set; }
        public int ProcessAllCount { get; private set; }
        /// <summary>
        /// True only while a CTI listener exists and is listening.
        /// </summary>
        public bool IsOpenCti { get { return (_listenerCti != null && _listenerCti.IsListening); } }

        /// <summary>
        /// コンストラクタ処理
        /// </summary>
        /// <param name="dbPassword">DBパスワード</param>
        public RESTfulAPIServer(string dbPassword)
        {
            // Only the Web Voice Player listener is created here, and its prefix is added later in
            // StartServer. The CTI listener stays null until StartServerCti runs.
            _listener = new HttpListener();
            _listenerCti = null;
            _dbPassword = dbPassword;
            _timeout = 0;
            ProcessCount = 0;
            ProcessAllCount = 0;
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // Both listeners are stopped inside Dispose(true), so the finalizer is suppressed and
            // does not repeat the work.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~RESTfulAPIServer()
        {
            // Runs only when Dispose was never called. It still stops both listeners and releases
            // the URL reservations.
            this.Dispose(false);
        }

        /// <summary>
        /// 破棄実処理
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Both stop methods run whatever the value of disposing. Each one tolerates repeat
            // calls: StopServer skips the listener once the status is Stop, and StopServerCti
            // skips it once the field is null.
            this.StopServer();
            this.StopServerCti();
        }

        /// <summary>
        /// Web Voice Playerのサーバー開始処理
        /// </summary>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        public bool StartServer()
        {
            try
            {
                // The reservation is made before Start because a prefix with the '+' wildcard host
                // needs an urlacl entry before a non-administrative process can listen on it.
                // ReserveURL's own result is not checked, so Start is attempted either way.
                this.ReserveURL(VR_RS100.ConfigData.Data.NetWork.UrlApiWVP, true);
                // Clearing first means a restart after UrlApiWVP has changed does not keep the old
                // prefix.
                _listener.Prefixes.Clear();
                _listener.Prefixes.Add(VR_RS100.ConfigData.Data.NetWork.UrlApiWVP);
                _listener.Start();
                Sys.Log.WriteLog("APIサーバー。受信開始。", Log.TypeNLog.Info);
                // Arms the first asynchronous accept, and RequestCallback re-arms it for each
                // later request. The listener is passed as state so that one callback can serve
                // both ports.
                _listener.BeginGetContext(RequestCallback, _listener);
            }
            catch (Exception ex)
            {
                // Only exceptions from the listener reach this point. The status is left
                // unchanged, so CheckConnectStartStatus will later report Timeout if polling
                // continues.
                Log.WriteLog(string.Format("APIサーバー。開始失敗。{0}", ex.Message), Log.TypeNLog.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Web Voice Playerのサーバー停止処理
        /// </summary>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        public bool StopServer()
        {
            try
            {
                // Stop is set before aborting because the pending accept then completes with an
                // error inside RequestCallback, and its error logs are skipped when the status is
                // Stop. A second call after Stop leaves the listener untouched.
                if (this.ApiServerStatus != TypeAPIServerStatus.Stop)
                {
                    ApiServerStatus = TypeAPIServerStatus.Stop;
                    if (_listener != null)
                    {
                        try
                        {
                            // Abort drops pending requests. Errors from Abort or Stop are ignored
                            // so that Close still runs and releases the listener's resources.
                            _listener.Abort();
                            _listener.Stop();
                        }
                        catch
                        { }
                        _listener.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("APIサーバー。停止失敗。{0}", ex.Message), Log.TypeNLog.Error);
                return false;
            }
            finally
            {
                // The reservation is removed in finally, so it is released even when closing
                // threw. This step runs on every call, including repeat calls after Stop.
                this.ReserveURL(VR_RS100.ConfigData.Data.NetWork.UrlApiWVP, false);
            }

            return true;
        }

        /// <summary>
        /// サーバー開始確認処理
        /// </summary>
        /// <param name="interval">インーバル</param>
        public void CheckConnectStartStatus(int interval)
        {
            try
            {
                // The interval is compared as given, so the caller must pass the total time
                // waited. For example, 15000 leaves the status as it was, while 21000 with no
                // listening listener gives Timeout.
                _timeout = interval;

                // Once the listener is listening, the status becomes Start and _timeout returns to
                // 0, so the timeout test below cannot also fire in the same call.
                if (_listener != null && _listener.IsListening)
                {
                    this.ApiServerStatus = TypeAPIServerStatus.Start;
                    _timeout = 0;
                }
                if (_timeout > API_SERVER_START_TIMEOUT)
                {
                    this.ApiServerStatus = TypeAPIServerStatus.Timeout;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("APIサーバー。開始失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
        }

        /// <summary>
        /// CTI連携のサーバー開始処理
        /// </summary>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        public bool StartServerCti()
        {
            try
            {
                // A running CTI listener is stopped first, so its prefix and reservation are
                // released before a new listener claims the same URL or a changed one.
                if (_listenerCti != null)
                {
                    this.StopServerCti();
                }

                this.ReserveURL(VR_RS100.ConfigData.Data.NetWork.UrlApiCTI, true);
                // A new HttpListener is created because StopServerCti closes the old one, and a
                // closed HttpListener cannot be started again.
                _listenerCti = new HttpListener();
                _listenerCti.Prefixes.Clear();
                _listenerCti.Prefixes.Add(VR_RS100.ConfigData.Data.NetWork.UrlApiCTI);
                _listenerCti.Start();
                Log.WriteLog("APIサーバー(外部連携)。受信開始。", Log.TypeNLog.Info);
                // Uses the same callback as the Web Voice Player port; RequestCallback tells the
                // two ports apart by the listener's prefixes.
                _listenerCti.BeginGetContext(RequestCallback, _listenerCti);
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("APIサーバー(外部連携)。開始失敗。{0}", ex.Message), Log.TypeNLog.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// CTI連携のサーバー停止処理
        /// </summary>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        public bool StopServerCti()
        {
            try
            {
                // This port has no status flag; a null field means it is already closed. Errors
                // from Abort or Stop are ignored so that Close still runs.
                if (_listenerCti != null)
                {
                    Log.WriteLog("APIサーバー(外部連携)。受信停止。", Log.TypeNLog.Info);
                    try
                    {
                        _listenerCti.Abort();
                        _listenerCti.Stop();
                    }
                    catch
                    { }
                    _listenerCti.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("APIサーバー(外部連携)。停止失敗。{0}", ex.Message), Log.TypeNLog.Error);
                return false;
            }
            finally
            {
                // Nulling in finally makes IsOpenCti report false and makes StartServerCti build a
                // fresh listener, even when closing threw. The CTI reservation is then released.
                _listenerCti = null;
                this.ReserveURL(VR_RS100.ConfigData.Data.NetWork.UrlApiCTI, false);
            }

            return true;
        }

        /// <summary>
        /// URLの予約処理
        /// </summary>
        /// <param name="url">予想URL</param>
        /// <param name="reserve">true:予約、false:解除</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        public bool ReserveURL(string url, bool reserve)
        {
            if (url.IndexOf('+') < 0)
            {
                return true;
            }
            // Whitespace, quotes and command-line metacharacters are refused so that the URL stays
            // a single argument on the netsh command line. A refusal is logged and returns false.
            if (url.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"', '&', '|', '^' }) >= 0)
            {
                Log.WriteLog("URL予約失敗。URLに使用できない文字が含まれています。", Log.TypeNLog.Warn);
                return false;
            }
            try
            {
                string arguments;
                if (reserve)
                {
                    arguments = string.Format(URL_RESERVE_ON, url);
                }
                else
                {
                    arguments = string.Format(URL_RESERVE_OFF, url);
                }
                // netsh runs without a window, and the call blocks until it exits. Its exit code
                // is not read, so only a failure to start the process returns false.
                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = "netsh.exe";
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    process.Start();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("URL予約失敗。{0}", ex.Message), Log.TypeNLog.Warn);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 受信処理
        /// </summary>
        /// <param name="Result">非同期状態を表す IAsyncResult</param>
        private void RequestCallback(IAsyncResult Result)
        {
            // Set only when an endpoint method accepted the path. While it stays false, the
            // finally block below writes an error reply itself.
            bool endPointOk = false;

            #region 受信受付

            HttpListener listener;
            try
            {
                // The listener comes back as the async state, which is how one callback serves
                // whichever port accepted the request. A null or stopped listener ends the chain
                // of accepts here, and the message is logged only when the stop did not come
                // through StopServer.
                listener = (HttpListener)Result.AsyncState;
                if (listener == null || (listener.IsListening == false))
                {
                    if (this.ApiServerStatus != TypeAPIServerStatus.Stop)
                    {
                        Log.WriteLog("APIサーバー。受信受付停止中。", Log.TypeNLog.Info);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("APIサーバー。受信受付異常。{0}", ex.Message), Log.TypeNLog.Error);
                return;
            }
            #endregion

            #region 受信開始
            HttpListenerContext context;
            try
            {
                // The next accept is armed right after this one ends, so another request can be
                // accepted on another thread while this one is handled below.
                context = listener.EndGetContext(Result);
                listener.BeginGetContext(RequestCallback, listener);
            }
            catch (HttpListenerException ex)
            {
                // An HttpListenerException may come from one failed accept. If the listener is
                // still listening, a new accept is armed so the port keeps serving; otherwise the
                // chain ends quietly.
                Log.WriteLog(string.Format("APIサーバー。受信停止または受信失敗。{0}", ex.Message), Log.TypeNLog.Info);
                if (listener.IsListening)
                {
                    try
                    {
                        listener.BeginGetContext(RequestCallback, listener);
                    }
                    catch
                    { }
                }
                return;
            }
            catch (ObjectDisposedException ex)
            {
                // Disposal and invalid-operation errors come from a listener that was stopped or
                // closed during an accept. They end the chain and are logged only when
                // ApiServerStatus is not Stop.
                if (this.ApiServerStatus != TypeAPIServerStatus.Stop)
                {
                    Log.WriteLog(string.Format("APIサーバー。受信ブジェクト破棄。{0}", ex.Message), Log.TypeNLog.Error);
                }
                return;
            }
            catch (InvalidOperationException ex)
            {
                if (this.ApiServerStatus != TypeAPIServerStatus.Stop)
                {
                    Log.WriteLog(string.Format("APIサーバー。強制中断。{0}", ex.Message), Log.TypeNLog.Error);
                }
                return;
            }
            catch (Exception ex)
            {
                if (this.ApiServerStatus != TypeAPIServerStatus.Stop)
                {
                    Log.WriteLog(string.Format("APIサーバー。受信異常。{0}", ex.Message), Log.TypeNLog.Error);
                }
                return;
            }
            #endregion

            // From here until the finally block, this request counts as in progress.
            ProcessCount++;
            ProcessAllCount++;

            // HTTP status used only when the router answers itself. An endpoint that accepts the
            // request sends its own status.
            HttpStatusCode code = HttpStatusCode.OK;
            TypeApiErrorCode errorCode = TypeApiErrorCode.OK;

            // Used only to serialise the router's own error reply.
            Function cmn = new Function();
            try
            {
                #region クライアント情報取得

                // Only POST requests with at least one path segment after the root are routed. For
                // /setting/get, Uri.Segments is ["/", "setting/", "get"], so once slashes are
                // removed and the text lower-cased, segments1 is "setting" and segments2 is "get".
                // Any other request, such as a GET, gets Common_Unknown with status 400.
                if (context.Request.HttpMethod.ToUpper() == METHOD_POST && context.Request.Url.Segments.Length > 1)
                {
                    //segments[0]には、スラッシュが入るため、[1]を参照する
                    string segments1 = context.Request.Url.Segments[1].Replace("/", "").ToLower();
                    string segments2;
                    // segments2 becomes an empty string, not null, when there is no second
                    // segment, so the nested switches below simply find no case.
                    if (context.Request.Url.Segments.Length > 2)
                    {
                        segments2 = context.Request.Url.Segments[2].Replace("/", "").ToLower();
                    }
                    else
                    {
                        segments2 = string.Empty;
                    }
                    TypeApiClient client;
                    NameValueCollection headers = context.Request.Headers;
                    // The client kind comes from the accepting listener. The Web Voice Player port
                    // gives WebVoicePlayer and the other port gives CTI, and both become Multi
                    // when MultiClient is set.
                    if (listener.Prefixes.Contains(VR_RS100.ConfigData.Data.NetWork.UrlApiWVP))
                    {
                        client = VR_RS100.ConfigData.Data.NetWork.MultiClient == true ? TypeApiClient.Multi : TypeApiClient.WebVoicePlayer;
                    }
                    else
                    {
                        // 外部連携ポートの要求は、複数クライアント時も外部連携・APIキーを確認する
                        client = VR_RS100.ConfigData.Data.NetWork.MultiClient == true ? TypeApiClient.Multi : TypeApiClient.CTI;
                        // Requests on the external port are refused with 403 while external
                        // cooperation is disabled, and with 401 when no configured API key
                        // matches. These checks apply whichever client kind was derived.
                        if (VR_RS100.SettingData.ExternalCooperationUsage == false)
                        {
                            errorCode = TypeApiErrorCode.Common_NotUseCti;
                            code = HttpStatusCode.Forbidden;
                            Log.WriteLog("APIサーバー。外部連携(使用しない)。", Log.TypeNLog.Warn);
                        }
                        else if (this.CheckApiKey(headers) == false)
                        {
                            errorCode = TypeApiErrorCode.Common_Unauthorized;
                            code = HttpStatusCode.Unauthorized;
                            Log.WriteLog("APIサーバー。APIキー認証失敗。", Log.TypeNLog.Warn);
                        }
                    }
                    #endregion

                    if (errorCode == TypeApiErrorCode.OK)
                    {
                        // Path restrictions run only after the port checks have passed. A refusal
                        // here keeps HTTP status 200, and only the envelope carries the error.
                        errorCode = this.CheckApiSupport(segments1, client);
                    }

                    if (errorCode == TypeApiErrorCode.OK)
                    {
                        // Connection logging here covers CTI clients only. record/get and
                        // voice/get log their request bodies separately, for any client.
                        if (VR_RS100.SettingData.CommunicationLog == true)
                        {
                            if (client == TypeApiClient.CTI)
                            {
                                Log.WriteConnectLog(context.Request.RemoteEndPoint.Address.ToString(), context.Request.Url.ToString());
                            }
                        }
                    }

                    #region 各クエリ処理

                    if (errorCode == TypeApiErrorCode.OK)
                    {
                        // Each endpoint writes and closes its own response and returns true.
                        // endPointOk stays false when the first segment has no case or the second
                        // has no match, for example setting/foo or update/t_other.
                        switch (segments1)
                        {
                            case "select":
                                endPointOk = this.EndPointSelectTable(context.Request, context.Response, segments2);
                                break;

                            case "update":
                                // segments2 is already lower case, so the table names are compared
                                // ignoring case. The other second segments are matched against
                                // lower-case literals.
                                if (string.Compare(segments2, "t_Index", true) == 0)
                                {
                                    endPointOk = this.EndPointUpdateIndex(context.Request, context.Response);
                                }
                                else if (string.Compare(segments2, "t_User", true) == 0)
                                {
                                    endPointOk = this.EndPointUpdateUser(context.Request, context.Response);
                                }
                                break;

                            case "delete":
                                if (string.Compare(segments2, "t_Index", true) == 0)
                                {
                                    endPointOk = this.EndPointDeleteIndex(context.Request, context.Response);
                                }
                                break;

                            case "setting":
                                switch (segments2)
                                {
                                    case "get":
                                        endPointOk = this.EndPointSettingGet(context.Request, context.Response);
                                        break;

                                    case "set":
                                        endPointOk = this.EndPointSettingSet(context.Request, context.Response);
                                        break;

                                    case "export":
                                        endPointOk = this.EndPointSettingExport(context.Request, context.Response);
                                        break;

                                    case "import":
                                        endPointOk = this.EndPointSettingImport(context.Request, context.Response);
                                        break;

                                    case "init":
                                        endPointOk = this.EndPointSettingInit(context.Request, context.Response);
                                        break;
                                }
                                break;

                            case "csv":
                                switch (segments2)
                                {
                                    case "export":
                                        endPointOk = this.EndPointCsvExport(context.Request, context.Response);
                                        break;

                                    case "import":
                                        endPointOk = this.EndPointCsvImport(context.Request, context.Response);
                                        break;
                                }
                                break;

                            case "data":
                                switch (segments2)
                                {
                                    case "init":
                                        endPointOk = this.EndPointDataInit(context.Request, context.Response);
                                        break;
                                }
                                break;

                            case "log":
                                endPointOk = this.EndPointLog(context.Request, context.Response);
                                break;

                            case "version":
                                endPointOk = this.EndPointVersion(context.Request, context.Response);
                                break;

                            case "serial":
                                endPointOk = this.EndPointSerial(context.Request, context.Response);
                                break;

                            case "notification":
                                switch (segments2)
                                {
                                    case "get":
                                        endPointOk = this.EndPointNotificationGet(context.Request, context.Response);
                                        break;

                                    case "clear":
                                        endPointOk = this.EndPointNotificationClear(context.Request, context.Response);
                                        break;
                                }
                                break;

                            case "record":
                                switch (segments2)
                                {
                                    case "get":
                                        endPointOk = this.EndPointRecordGet(context.Request, context.Response);
                                        break;
                                }
                                break;

                            case "voice":
                                switch (segments2)
                                {
                                    case "get":
                                        endPointOk = this.EndPointVoiceGet(context.Request, context.Response);
                                        break;
                                }
                                break;
                        }
                        // An unmatched path is answered with Common_Unknown and HTTP 400.
                        if (endPointOk == false)
                        {
                            errorCode = TypeApiErrorCode.Common_Unknown;
                            code = HttpStatusCode.BadRequest;
                            Log.WriteLog("APIサーバー。不明な要求。", Log.TypeNLog.Warn);
                        }
                    }
                    #endregion
                }
                else
                {
                    // Reached for any method other than POST, or for a request to the bare root
                    // path.
                    errorCode = TypeApiErrorCode.Common_Unknown;
                    code = HttpStatusCode.BadRequest;
                    Log.WriteLog("APIサーバー。不明な要求。", Log.TypeNLog.Warn);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown out of an endpoint, for example while it sends a file from
                // its finally block, lands here with endPointOk still false. The finally block
                // then tries an error reply, and the HTTP status keeps whatever value was set
                // before.
                errorCode = TypeApiErrorCode.Common_Exception;
                Log.WriteLog(string.Format("APIサーバー。受信データ異常。{0}", ex.Message), Log.TypeNLog.Error);
            }
            finally
            {
                // Fallback reply whenever no endpoint answered. An OK code at this point means no
                // branch recorded a reason, so it becomes Common_ExceptionUnknown with status 500,
                // and for 500 SendResponse writes no body.
                if (endPointOk == false)
                {
                    if (errorCode == TypeApiErrorCode.OK)
                    {
                        errorCode = TypeApiErrorCode.Common_ExceptionUnknown;
                        code = HttpStatusCode.InternalServerError;
                        Log.WriteLog("APIサーバー。不明な例外。", Log.TypeNLog.Error);
                    }
                    if (errorCode != TypeApiErrorCode.OK)
                    {
                        string body = this.GetResponseBody(cmn, errorCode, SQLiteDB.TypeSqliteErrorCode.Success, null);
                        this.SendResponse(context.Response, code, body);
                    }
                }
                // The guarded decrement keeps ProcessCount from going below zero.
                if (ProcessCount > 0)
                {
                    ProcessCount--;
                }
            }
        }

        /// <summary>
        /// APIキーの確認処理
        /// </summary>
        /// <param name="headers">ヘッダ内のコレクション</param>
        /// <returns>結果　trueはキー一致、falseはキー不一致でエラー</returns>
        private bool CheckApiKey(NameValueCollection headers)
        {
            // Returns false whenever both configured keys are empty, so no request on the external
            // port is authorised in that state.
            bool result = false;
            if (VR_RS100.SettingData.ApiKeyPrimary.Length > 0 || VR_RS100.SettingData.ApiKeySecondary.Length > 0)
            {
                // Every value of a matching header is tried in turn. Empty values are skipped, and
                // the first value equal to either the primary key or the secondary key authorises
                // the request and stops both loops.
                foreach (string key in headers.AllKeys)
                {
                    if (key.ToLower() == REQUEST_HEADER_NAME_API_KEY)
                    {
                        string[] values = headers.GetValues(key);
                        for(int i=0; i<values.Length; i++)
                        {
                            if (string.IsNullOrEmpty(values[i]))
                            {
                                continue;
                            }
                            if (values[i] == VR_RS100.SettingData.ApiKeyPrimary)
                            {
                                result = true;
                                break;
                            }
                            if (values[i] == VR_RS100.SettingData.ApiKeySecondary)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                    if (result == true)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// API対応の確認処理
        /// </summary>
        /// <param name="segments1">要求種別</param>
        /// <param name="client">要求クライアント</param>
        /// <returns>結果　trueは対応、falseは非対応でエラー</returns>
        private TypeApiErrorCode CheckApiSupport(string segments1, TypeApiClient client)
        {
            // Paths not listed here pass as OK and are rejected later by the router's switch.
            // Administrative paths are refused to CTI clients and recording access is refused to
            // Web Voice Player clients; for example, a CTI client posting to setting/get receives
            // Common_NotSupportedCti.
            TypeApiErrorCode errorCode = TypeApiErrorCode.OK;
            switch (segments1)
            {
                case "select":
                case "update":
                case "delete":
                case "setting":
                case "csv":
                case "data":
                case "log":
                case "version":
                case "serial":
                    if (client == TypeApiClient.CTI)
                    {
                        errorCode = TypeApiErrorCode.Common_NotSupportedCti;
                        Log.WriteLog("APIサーバー。サポートしていない要求。", Log.TypeNLog.Warn);
                    }
                    break;
                case "information":
                case "record":
                case "voice":
                    if (client == TypeApiClient.WebVoicePlayer)
                    {
                        errorCode = TypeApiErrorCode.Common_NotSupportedWvp;
                        Log.WriteLog("APIサーバー。サポートしていない要求。", Log.TypeNLog.Warn);
                    }
                    break;
            }
            return errorCode;
        }

        /// <summary>
        /// レスポンスの応答処理
        /// </summary>
        /// <param name="res">出力ストリーム</param>
        /// <param name="code">HTTPステータスコード</param>
        /// <param name="body">応答</param>
        private void SendResponse(HttpListenerResponse res, HttpStatusCode code, string body)
        {
            // Every envelope reply is sent as UTF-8 JSON. For status 500 nothing is written; the
            // response is closed with only its status and content type set.
            res.StatusCode = (int)code;
            res.ContentType = CONTENT_TYPE_APP_JSON;

            if (code != HttpStatusCode.InternalServerError)
            {
                res.ContentEncoding = Encoding.UTF8;
                // Disposing the writer flushes the body into the output stream before Close ends
                // the response.
                using (StreamWriter swr = new StreamWriter(res.OutputStream, Encoding.UTF8))
                {
                    swr.Write(body);
                }
            }
            else
            {
                res.StatusCode = (int)code;
                res.ContentType = CONTENT_TYPE_APP_JSON;
            }
            res.Close();
        }

        /// <summary>
        /// レスポンスの応答処理
        /// </summary>
        /// <param name="res">出力ストリーム</param>
        /// <param name="contentType">ContentType</param>
        /// <param name="encording">文字コード</param>
        /// <param name="fileName">ダウンロードファイル名</param>
        /// <param name="data">応答データ</param>
        private void SendResponse(HttpListenerResponse res, string contentType, Encoding encording, string fileName, object data)
        {
            // Text download. The status is always 200, and the given encoding is used both for the
            // header and for the bytes. data is written through StreamWriter.Write(object), which
            // writes its ToString text.
            res.StatusCode = 200;
            res.ContentType = contentType;
            res.ContentEncoding = encording;
            res.AppendHeader(RESPONSE_HEADER_NAME_CONTENT_DISPOSITION, string.Format(RESPONSE_HEADER_VALUE_ATTACHMENT, fileName));
            
            using (StreamWriter swr = new StreamWriter(res.OutputStream, encording))
            {
                swr.Write(data);
            }
            
            res.Close();
        }

        /// <summary>
        /// レスポンスの応答処理
        /// </summary>
        /// <param name="res">出力ストリーム</param>
        /// <param name="contentType">ContentType</param>
        /// <param name="fileName">ダウンロードファイル名</param>
        /// <param name="path">データ本体のファイルパス</param>
        private void SendResponse(HttpListenerResponse res, string contentType, string fileName, string path)
        {
            res.StatusCode = 200;
            res.ContentType = contentType;
            res.AppendHeader(RESPONSE_HEADER_NAME_CONTENT_DISPOSITION, string.Format(RESPONSE_HEADER_VALUE_ATTACHMENT, fileName));
            int len;
            byte[] buff;

            // The file at path is copied into the response in 32768-byte blocks, so a large
            // recording is never held in memory all at once. A file that cannot be opened throws
            // to the caller after the headers are set but before anything is written.
            using (FileStream fsr = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fsr.Seek(0, SeekOrigin.Begin);
                using (System.IO.BinaryWriter bwr = new System.IO.BinaryWriter(res.OutputStream))
                {
                    buff = new Byte[32768];
                    while ((len = fsr.Read(buff, 0, buff.Length)) > 0)
                    {
                        bwr.Write(buff, 0, len);
                    }
                }
            }
            res.Close();
        }

        /// <summary>
        /// 受信データ変換処理
        /// </summary>
        /// <param name="func">Functionのインスタンス</param>
        /// <param name="body">受信データ</param>
        /// <param name="data">受信データを格納するJSON型のインスタンス</param>
        /// <returns>結果</returns>
        private TypeApiErrorCode GetRequestBody<T>(Function func, Stream body, ref T data)
        {
            // The whole body is read as UTF-8 text. If Function.JsonConvertDeserialize reports
            // failure, the result is Common_JsonConvert, and each endpoint then skips its work.
            string json;
            using (StreamReader reader = new StreamReader(body, Encoding.UTF8))
            {
                json = reader.ReadToEnd();
            }

            if (func.JsonConvertDeserialize(json, ref data) == false)
            {
                return TypeApiErrorCode.Common_JsonConvert;
            }

            return TypeApiErrorCode.OK;
        }

        /// <summary>
        /// 応答データ変換処理
        /// </summary>
        /// <param name="func">Functionのインスタンス</param>
        /// <param name="code">内部エラーコード</param>
        /// <param name="dbResult">SQLiteDBのエラーコード</param>
        /// <param name="data">応答データ</param>
        /// <returns>応答JSON</returns>
        private string GetResponseBody(Function func, TypeApiErrorCode code, SQLiteDB.TypeSqliteErrorCode dbResult, object data)
        {
            // Message selection follows a priority: a database timeout wins, then any other
            // database failure, then the API code. So an apiCode of Update_IndexNG together with a
            // failed dbCode is still reported as Common_Database.
            JsonWebAPIResponceBody result = new JsonWebAPIResponceBody(0);

            if(dbResult == SQLiteDB.TypeSqliteErrorCode.ErrorTimeout)
            {
                code = TypeApiErrorCode.Common_Timeout;
                result.Data = "タイムアウトしました。\r\n要求は受け付けられていない可能性があります。";
            }
            else if (dbResult != SQLiteDB.TypeSqliteErrorCode.Success)
            {
                code = TypeApiErrorCode.Common_Database;
                result.Data = "データベース処理に失敗しました。\r\n詳細はログを確認してください。";
            }
            else
            {
                // Each non-OK code maps to a fixed message in Data. Setting_CheckData instead
                // passes on the validation text supplied by the caller. With OK, data is attached
                // only when it is not null.
                if (code != TypeApiErrorCode.OK)
                {
                    switch (code)
                    {
                        case TypeApiErrorCode.Common_Exception: result.Data = "受信中にエラーが発生しました。\r\n詳細はログを確認してください。"; break;
                        case TypeApiErrorCode.Common_JsonConvert: result.Data = "受信データが正しくありません。\r\n要求を受付できません。"; break;
                        case TypeApiErrorCode.Common_Database: result.Data = "データベース処理に失敗しました。\r\n詳細はログを確認してください。"; break;
                        case TypeApiErrorCode.Common_Unauthorized: result.Data = "認証に失敗しました。\r\n要求を受付できません。"; break;
                        case TypeApiErrorCode.Common_Unknown: result.Data = "不明なリクエストを受信しました。\r\n要求を受付できません。"; break;
                        case TypeApiErrorCode.Common_ExceptionUnknown: result.Data = "サーバー側の問題により要求を受付できません。"; break;
                        case TypeApiErrorCode.Common_NotSupportedWvp: result.Data = "指定した要求はweb voice playerではサポートされていません。"; break;
                        case TypeApiErrorCode.Common_NotSupportedCti: result.Data = "指定した要求は外部連携ではサポートされていません。"; break;
                        case TypeApiErrorCode.Common_NotUseCti: result.Data = "外部連携設定が「使用しない」に設定されています。"; break;
                        case TypeApiErrorCode.Common_Timeout: result.Data = "タイムアウトしました。\r\n要求は受け付けられていない可能性があります。"; break;
                        case TypeApiErrorCode.Select_TableNone: result.Data = "検索に失敗しました。\r\nデータベース情報を取得できません。"; break;
                        case TypeApiErrorCode.Update_IndexNG: result.Data = "録音情報の更新に失敗しました。"; break;
                        case TypeApiErrorCode.Update_OtherUser: result.Data = "他のユーザーが更新中です。\r\nしばらくしてから再度操作してください。"; break;
                        case TypeApiErrorCode.Update_UserNotExist: result.Data = "対象のユーザーが見つかりません。\r\n削除された可能性があります。"; break;
                        case TypeApiErrorCode.Update_UserPasswordEqual: result.Data = "同じパスワードを使用することはできません。"; break;
                        case TypeApiErrorCode.Setting_DataNone: result.Data = "登録値の取得に失敗しました。\r\nデータが見つかりません。"; break;
                        case TypeApiErrorCode.Setting_CheckData: result.Data = data; break;
                        case TypeApiErrorCode.Setting_ImportFileNone: result.Data = "インポートに失敗しました。\r\nファイルが見つからない、またはデータがありません。"; break;
                        case TypeApiErrorCode.Setting_ImportDataError: result.Data = "登録値のインポートができませんでした。\r\nファイルを確認してください。"; break;
                        case TypeApiErrorCode.Setting_InitDBCopy: result.Data = "設定を初期化できません。\r\n他のユーザーが設定中の可能性があります。\r\nしばらくしてから再度初期化してください。"; break;
                        case TypeApiErrorCode.Log_Compress: result.Data = "ログファイルを取得できません。\r\n圧縮に失敗しました。"; break;
                        case TypeApiErrorCode.Log_FileNone: result.Data = "ログファイルを取得できません。\r\nログファイルが見つかりません。"; break;
                        case TypeApiErrorCode.Setting_CreateingModel: result.Data = "音声認識辞書を作成中です。しばらくしてから登録してください。"; break;
                        case TypeApiErrorCode.Setting_CreateingModel_Import: result.Data = "音声認識辞書を作成中です。しばらくしてからインポートしてください。"; break;
                        case TypeApiErrorCode.Setting_CreateingModel_Init: result.Data = "音声認識辞書を作成中です。しばらくしてから初期化してください。"; break;
                        case TypeApiErrorCode.CsvImport_NotShiftJIS: result.Data = "ファイルのインポートができませんでした。\r\nファイルの条件を確認してインポートしてください。\r\nファイルフォーマット:テキスト\r\n文字コード:Shift-JIS"; break;
                        case TypeApiErrorCode.Setting_VersionError: result.Data = "インポートすることができません。\r\n登録値のバージョンが一致しません。"; break;
                    }
                }
                else if (data != null)
                {
                    result.Data = data;
                }
            }

            // The specific code is reduced to NG (1000) in the error field, so clients tell
            // failures apart only by the message. The message is also logged with its line breaks
            // removed.
            if (code != TypeApiErrorCode.OK)
            {
                result.Error = (long)TypeApiErrorCode.NG;
                if (result.Data != null)
                {
                    Log.WriteLog(string.Format("APIサーバー。応答。{0}", result.Data.ToString().Replace("\r\n", "")), Log.TypeNLog.Warn);
                }
            }

            return func.JsonConvertSerialize(result, false);
        }

        /// <summary>
        /// テーブル検索要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <param name="table">テーブル名</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSelectTable(HttpListenerRequest req, HttpListenerResponse res, string table)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body = null;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            StringBuilder sb = new StringBuilder();
            JsonWebAPISelectTable json = new JsonWebAPISelectTable();
            Function cmn = new Function();

            try
            {
                // The body gives Column and Where, which are handed to SelectTableJsonList
                // together with the table named by the lower-cased second path segment.
                apiCode = this.GetRequestBody<JsonWebAPISelectTable>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    SQLiteDB dbl = new SQLiteDB();
                    // GetDatabaseName chooses which database file holds the table, and the
                    // connection is opened on that file.
                    string db = dbl.GetDatabaseName(table);

                    if (table != null)
                    {
                        dbCode = dbl.ConnectionOpen(db, this._dbPassword);
                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            // SelectTableJsonList fills sb with the row text that goes inside the
                            // data array. The connection is closed after the select, whatever its
                            // result.
                            dbCode = dbl.SelectTableJsonList(ref sb, table, json.Column, json.Where);
                            dbl.ConnectionClose();
                        }
                    }
                    else
                    {
                        apiCode = TypeApiErrorCode.Select_TableNone;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                // Success skips GetResponseBody and formats RESPONSE_JSON_FORMAT directly around
                // the row text, while any failure uses the normal envelope. Either way the reply
                // is sent with status 200, and true is returned so the router adds no second
                // reply.
                if (apiCode == TypeApiErrorCode.OK && dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    body = string.Format(RESPONSE_JSON_FORMAT, (long)apiCode, sb.ToString());
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                }

                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 録音情報更新要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointUpdateIndex(HttpListenerRequest req, HttpListenerResponse res)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JsonWebAPIUpdateIndex json = new JsonWebAPIUpdateIndex();
            // One budget is shared by the wait for the writer to become free and the wait for it
            // to finish.
            int timeout = API_WAIT_UPDATE_INDEX_TIMEOUT;

            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIUpdateIndex>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Index writes go through TaskIndexDBWrite, which holds one client request at
                    // a time. The outer loop waits in 100 ms steps until no request is pending,
                    // then posts this one, and the inner loop waits for Complete. If the writer
                    // stays busy for 3000 ms, 7000 ms remain for completion.
                    while (timeout > 0)
                    {
                        if (TaskIndexDBWrite.GetClientResponse(ref dbCode) == InfoIndex.TypeUpdateIndexStatus.NoRequest)
                        {
                            TaskIndexDBWrite.SetClientRequest(json);
                            while(timeout > 0)
                            {
                                if(TaskIndexDBWrite.GetClientResponse(ref dbCode) == InfoIndex.TypeUpdateIndexStatus.Complete)
                                {
                                    break;
                                }
                                timeout = timeout - 100;
                                Thread.Sleep(100);
                            }
                            // dbCode holds the writer's last reported result. The request slot is
                            // cleared in every case so that the next client can post.
                            if (dbCode != SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                apiCode = TypeApiErrorCode.Update_IndexNG;
                            }
                            TaskIndexDBWrite.ClearClientRequest();
                            break;
                        }
                        timeout = timeout - 100;
                        Thread.Sleep(100);
                    }
                    // The budget can run out in either loop, and both cases report
                    // Update_OtherUser. When it runs out in the inner loop, the request had
                    // already been posted and its slot cleared.
                    if (timeout <= 0)
                    {
                        apiCode = TypeApiErrorCode.Update_OtherUser;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                // The reply always goes out with HTTP 200, and the result is carried only in the
                // envelope.
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 録音情報削除要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointDeleteIndex(HttpListenerRequest req, HttpListenerResponse res)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JsonWebAPIUpdateIndex json = new JsonWebAPIUpdateIndex();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIUpdateIndex>(cmn, req.InputStream, ref json);
                // The type is forced to delete after parsing, so any Type the client sent is
                // ignored.
                json.Type = UPDATE_INDEX_TYPE_DELETE;
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Unlike an update, a delete does not wait for the writer to become free: a
                    // pending request returns Update_OtherUser at once. Once posted, the request
                    // is polled every 100 ms until the writer reports Complete, with no time
                    // limit.
                    if (TaskIndexDBWrite.GetClientResponse(ref dbCode) == InfoIndex.TypeUpdateIndexStatus.NoRequest)
                    {
                        TaskIndexDBWrite.SetClientRequest(json);
                        while (TaskIndexDBWrite.GetClientResponse(ref dbCode) != InfoIndex.TypeUpdateIndexStatus.Complete)
                        {
                            Thread.Sleep(100);
                        }
                        if (dbCode != SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            apiCode = TypeApiErrorCode.Update_IndexNG;
                        }
                        TaskIndexDBWrite.ClearClientRequest();
                    }
                    else
                    {
                        apiCode = TypeApiErrorCode.Update_OtherUser;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// ユーザー更新要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointUpdateUser(HttpListenerRequest req, HttpListenerResponse res)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JsonWebAPIUpdateUser json = new JsonWebAPIUpdateUser();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIUpdateUser>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    SQLiteDB dbl = new SQLiteDB();
                    // User records are kept in the settings database.
                    dbCode = dbl.ConnectionOpen("setting_caltevex.db", this._dbPassword);
                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        long res_id = -1;
                        long res_expirationDate = 0;
                        string res_password = string.Empty;
                        dbCode = dbl.SelectUser(json.UserId, ref res_id, ref res_expirationDate, ref res_password);
                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            // A res_id still below 0 after SelectUser is treated as a missing user
                            // and gives Update_UserNotExist.
                            if (res_id >= 0)
                            {
                                // A new password equal to the stored value is refused with
                                // Update_UserPasswordEqual, using plain string equality.
                                if (res_password != json.NewPassword)
                                {
                                    long expirationDate;
                                    // The stored expiration value is a number of days. 0 keeps the
                                    // account without an expiry date; any other value sets the new
                                    // expiry to today plus that many days, written as a yyyyMMdd
                                    // number. A stored 90, for example, gives the eight-digit date
                                    // 90 days ahead.
                                    if (res_expirationDate == 0)
                                    {
                                        expirationDate = 0;
                                    }
                                    else
                                    {
                                        DateTime ymd = DateTime.Now;
                                        ymd = ymd.AddDays(res_expirationDate);
                                        expirationDate = long.Parse(ymd.ToString("yyyyMMdd"));
                                    }

                                    // The update runs in its own transaction and is rolled back on
                                    // failure. After a commit, the security settings are reloaded
                                    // so that the running program sees the change.
                                    dbCode = dbl.BeginTransaction();
                                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                    {
                                        dbCode = dbl.UpdateUser(json.UserId, json.NewPassword, expirationDate);
                                    }
                                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                    {
                                        dbCode = dbl.CommitTransaction();
                                    }
                                    else
                                    {
                                        dbl.RollbackTransaction();
                                    }
                                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                    {
                                        dbCode = VR_RS100.SettingData.GetSecuritySettings(dbl);
                                    }
                                }
                                else
                                {
                                    apiCode = TypeApiErrorCode.Update_UserPasswordEqual;
                                }
                            }
                            else
                            {
                                apiCode = TypeApiErrorCode.Update_UserNotExist;
                            }
                        }
                        dbl.ConnectionClose();
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 設定値取得要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSettingGet(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            object obj = null;
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // An unknown type leaves obj null, which becomes Setting_DataNone. The
                    // security group is read with false passed to GetJsonDataSecurity.
                    switch (json.Type)
                    {
                        case SETTING_TYPE_RECORD: obj = VR_RS100.SettingData.GetJsonDataRecord(); break;
                        case SETTING_TYPE_SYSTEM: obj = VR_RS100.SettingData.GetJsonDataSystem(); break;
                        case SETTING_TYPE_NETWORK: obj = VR_RS100.SettingData.GetJsonDataNetwork(); break;
                        case SETTING_TYPE_SPEECH_RECOGNITION: obj = VR_RS100.SettingData.GetJsonDataSpeechRecognition(); break;
                        case SETTING_TYPE_SUMMARY: obj = VR_RS100.SettingData.GetJsonDataSummary(); break;
                        case SETTING_TYPE_SEARCH: obj = VR_RS100.SettingData.GetJsonDataSearch(); break;
                        case SETTING_TYPE_SEARCH_RESULT: obj = VR_RS100.SettingData.GetJsonDataSearchResult(); break;
                        case SETTING_TYPE_DISPLAY_ITEM: obj = VR_RS100.SettingData.GetJsonDataDisplayItem(); break;
                        case SETTING_TYPE_PLAY: obj = VR_RS100.SettingData.GetJsonDataPlay(); break;
                        case SETTING_TYPE_SECURITY_SETTINGS: obj = VR_RS100.SettingData.GetJsonDataSecurity(false); break;
                        case SETTING_TYPE_SPECIFIC_WORD: obj = VR_RS100.SettingData.GetJsonDataSpecificWord(); break;
                        case SETTING_TYPE_DICTIONARY: obj = VR_RS100.SettingData.GetJsonDataDictionary(); break;
                        case SETTING_TYPE_WORD_REPLACE: obj = VR_RS100.SettingData.GetJsonDataWordReplace(); break;
                        case SETTING_TYPE_REMOVE_FILLER: obj = VR_RS100.SettingData.GetJsonDataRemoveFiller(); break;
                        case SETTING_TYPE_LM: obj = VR_RS100.SettingData.GetJsonDataLM(); break;
                    }

                    if (apiCode == TypeApiErrorCode.OK && obj == null)
                    {
                        apiCode = TypeApiErrorCode.Setting_DataNone;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                // No database is touched here, so Success is always passed as the database result,
                // and obj is attached only when the code is OK.
                body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, obj);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 設定値更新要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSettingSet(HttpListenerRequest req, HttpListenerResponse res)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            string checkResult = null;
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    SQLiteDB dbl = new SQLiteDB();
                    dbCode = dbl.ConnectionOpen("setting_caltevex.db", this._dbPassword);
                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // All set types share one transaction. Each case deserialises json.Data
                        // into its own settings type, runs its Check method (null means valid,
                        // otherwise a message), and writes only when the check passed. A missing
                        // Data makes ToString throw, which ends in Common_Exception.
                        dbCode = dbl.BeginTransaction();
                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            switch (json.Type)
                            {
                                case SETTING_TYPE_RECORD:
                                    SettingSystemRecord record = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref record))
                                    {
                                        // A non-null check result breaks out of the switch before
                                        // anything is written. It later becomes Setting_CheckData,
                                        // with that message sent as data.
                                        if ((checkResult =VR_RS100.SettingData.CheckRecord(record)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetRecord(dbl, record);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SYSTEM:
                                    SettingSystemSystem system = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref system))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSystem(system)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSystem(dbl, system);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_NETWORK:
                                    SettingSystemNetwork network = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref network))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckNetwork(network)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetNetwork(dbl, network);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SPEECH_RECOGNITION:
                                    SettingSpeechRecognition speechRecognition = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref speechRecognition))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSpeechRecognition(speechRecognition)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSpeechRecognition(dbl, speechRecognition);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SUMMARY:
                                    SettingSummary summary = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref summary))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSummary(summary)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSummary(dbl, summary);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SEARCH:
                                    SettingSearch search = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref search))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSearch(search)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSearch(dbl, search);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SEARCH_RESULT:
                                    SettingSearchResult searchResult = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref searchResult))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSearchResult(searchResult)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSearchResult(dbl, searchResult);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_DISPLAY_ITEM:
                                    SettingDisplayItem[] displayItem = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref displayItem))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckDisplayItem(displayItem)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetDisplayItem(dbl, displayItem);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_PLAY:
                                    SettingPlay play = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref play))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckPlay(play)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetPlay(dbl, play);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SECURITY_SETTINGS:
                                    SettingSecuritySettings securitySettings = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref securitySettings))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSecuritySettings(securitySettings)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSecuritySettings(dbl, securitySettings);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_SPECIFIC_WORD:
                                    SettingSpecificWord specificWord = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref specificWord))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckSpecificWord(specificWord)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetSpecificWord(dbl, specificWord);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_DICTIONARY:
                                    SettingAdditionalDictionary dictionary = null;
                                    // Dictionary changes are refused while a model is being
                                    // created, because saving a dictionary requests model creation
                                    // after the commit below.
                                    if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                                    {
                                        apiCode = TypeApiErrorCode.Setting_CreateingModel;
                                        break;
                                    }
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref dictionary))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckDictionary(dictionary, null)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetDictionary(dbl, dictionary);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_WORD_REPLACE:
                                    SettingWordReplace[] wordReplace = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref wordReplace))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckWordReplace(wordReplace)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetWordReplace(dbl, wordReplace);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_REMOVE_FILLER:
                                    string[] removeFiller = null;
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref removeFiller))
                                    {
                                        if ((checkResult = VR_RS100.SettingData.CheckRemoveFiller(removeFiller)) != null)
                                        {
                                            break;
                                        }
                                        dbCode = VR_RS100.SettingData.SetRemoveFiller(dbl, removeFiller);
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                                case SETTING_TYPE_LM:
                                    SettingEngine lm = null;
                                    // The language model is also refused during model creation. It
                                    // has no Check step, and a null result skips the write but
                                    // still commits.
                                    if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                                    {
                                        apiCode = TypeApiErrorCode.Setting_CreateingModel;
                                        break;
                                    }
                                    if (cmn.JsonConvertDeserialize(json.Data.ToString(), ref lm))
                                    {
                                        if(lm != null)
                                        {
                                            dbCode = VR_RS100.SettingData.SetLanguageModel(dbl, lm.LanguageModel.Select);
                                        }
                                    }
                                    else
                                    {
                                        apiCode = TypeApiErrorCode.Common_JsonConvert;
                                    }
                                    break;
                            }


                            // Commit happens only when writing, conversion and validation all
                            // succeeded; otherwise the transaction is rolled back. An unknown type
                            // matches no case, so an empty transaction is committed and the system
                            // settings are reloaded.
                            if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success && apiCode == TypeApiErrorCode.OK && checkResult == null)
                            {
                                dbCode = dbl.CommitTransaction();
                                if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                {
                                    // After the commit, the affected group is reloaded from the
                                    // database into memory: security for security settings, speech
                                    // recognition for the dictionary and list types, and system
                                    // settings for everything else.
                                    switch (json.Type)
                                    {
                                        case SETTING_TYPE_SECURITY_SETTINGS:
                                            dbCode = VR_RS100.SettingData.GetSecuritySettings(dbl);
                                            break;
                                        case SETTING_TYPE_DICTIONARY:
                                            dbCode = VR_RS100.SettingData.GetSpeechRecognitionSettings(dbl);
                                            if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                            {
                                                // Saving a dictionary requests a new model. The
                                                // notification is written only if MainStatus has
                                                // actually switched to CreateModel.
                                                VR_RS100.CreateModelRequest();
                                                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                                                {
                                                    Notification notification = new Notification();
                                                    notification.WriteNotification(Notification.TypeNotificationCode.TranscribeSettingStart, null);
                                                }
                                            }
                                            break;
                                        case SETTING_TYPE_SPECIFIC_WORD:
                                        case SETTING_TYPE_WORD_REPLACE:
                                        case SETTING_TYPE_REMOVE_FILLER:
                                        case SETTING_TYPE_LM:
                                            dbCode = VR_RS100.SettingData.GetSpeechRecognitionSettings(dbl);
                                            break;
                                        default:
                                            dbCode = VR_RS100.SettingData.GetSystemSettings(dbl);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                dbl.RollbackTransaction();
                            }
                        }
                    }
                    // The connection is closed whether or not it opened. A validation message
                    // turns into Setting_CheckData here, overriding any other code, and that
                    // message becomes the reply's data.
                    dbl.ConnectionClose();
                    if(checkResult != null)
                    {
                        apiCode = TypeApiErrorCode.Setting_CheckData;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, checkResult);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 設定値エクスポート要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSettingExport(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JObject obj = null;
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    switch (json.Type)
                    {
                        // Export groups map to GetJsonDataSelect registration types: all, system,
                        // security and speech recognition. Any other type leaves obj null and
                        // gives Setting_DataNone.
                        case SETTING_TYPE_ALL: obj = VR_RS100.SettingData.GetJsonDataSelect(InfoSetting.TypeRgistrationType.All); break;
                        case SETTING_TYPE_SYSTEM_SETTINGS: obj = VR_RS100.SettingData.GetJsonDataSelect(InfoSetting.TypeRgistrationType.System); break;
                        case SETTING_TYPE_SECURITY_SETTINGS: obj = VR_RS100.SettingData.GetJsonDataSelect(InfoSetting.TypeRgistrationType.Secutiry); break;
                        case SETTING_TYPE_SPEECH_RECOGNITION_SETTINGS: obj = VR_RS100.SettingData.GetJsonDataSelect(InfoSetting.TypeRgistrationType.SpeechRecognition); break;
                    }

                    if (apiCode == TypeApiErrorCode.OK && obj == null)
                    {
                        apiCode = TypeApiErrorCode.Setting_DataNone;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                if (apiCode == TypeApiErrorCode.OK && obj != null)
                {
                    // A successful export is a UTF-8 file without a byte order mark, named
                    // setting.json and written from the JObject's text. A failure is answered with
                    // a JSON envelope instead of a file.
                    this.SendResponse(res, CONTENT_TYPE_TEXT_PLAIN, new UTF8Encoding(false), DOWNLOAD_FILE_SETTING, obj);
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, null);
                    this.SendResponse(res, HttpStatusCode.OK, body);
                }
            }
            return true;
        }

        /// <summary>
        /// 設定値更新要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSettingImport(HttpListenerRequest req, HttpListenerResponse res)
        {
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            string body = null;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            string checkResult = null;
            byte[] readBytes;
            SettingVRRS100 json = new SettingVRRS100();
            MultipartFormDataParser parser;
            bool modelCreate = false;

            try
            {
                // The upload is a multipart form. Only the first file is used, and it is decoded
                // as UTF-8; no file, or an empty one, gives Setting_ImportFileNone.
                parser = MultipartFormDataParser.Parse(req.InputStream);
                if (parser.Files.Count > 0)
                {
                    FilePart filePart = parser.Files[0];
                    readBytes = new byte[filePart.Data.Length];
                    filePart.Data.Read(readBytes, 0, readBytes.Length);
                    body = Encoding.UTF8.GetString(readBytes);
                }
                else
                {
                    apiCode = TypeApiErrorCode.Setting_ImportFileNone;
                }
                if (body == null || body.Length == 0)
                {
                    apiCode = TypeApiErrorCode.Setting_ImportFileNone;
                }
                if (apiCode == TypeApiErrorCode.OK)
                {
                    if (cmn.JsonConvertDeserialize(body, ref json) == false)
                    {
                        apiCode = TypeApiErrorCode.Setting_ImportDataError;
                    }
                }
                // RegistrationType 0 and 3 carry the additional dictionary that cases 0 and 3
                // compare below, so they are refused while a model is being created; types 1 and 2
                // are still allowed.
                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                {
                    if (json.RegistrationType == 0 || json.RegistrationType == 3)
                    {
                        apiCode = TypeApiErrorCode.Setting_CreateingModel_Import;
                    }
                }
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // The file's version must pass CheckVersion, otherwise the result is
                    // Setting_VersionError. CheckNewData then adjusts json in place before it is
                    // checked and written.
                    if (VR_RS100.SettingData.CheckVersion(json) == false)
                    {
                        apiCode = TypeApiErrorCode.Setting_VersionError;
                    }
                    else
                    {
                        VR_RS100.SettingData.CheckNewData(ref json);
                    }
                }
                if (apiCode == TypeApiErrorCode.OK)
                {
                    SQLiteDB dbl = new SQLiteDB();
                    dbCode = dbl.ConnectionOpen("setting_caltevex.db", this._dbPassword);
                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        dbCode = dbl.BeginTransaction();
                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            // Each registration type validates and writes its own part, then
                            // reloads that part into memory while the transaction is still open. A
                            // type outside 0 to 3 matches no case, so nothing is written and an
                            // empty transaction is committed.
                            switch (json.RegistrationType)
                            {
                                case 0:
                                    if ((checkResult = VR_RS100.SettingData.CheckAllSettings(json)) == null)
                                    {
                                        // modelCreate is decided before writing, from
                                        // CheckDictionaryChange on the imported dictionary.
                                        modelCreate = VR_RS100.SettingData.CheckDictionaryChange(json.SpeechRecognitionSettings.AdditionalDictionary);
                                        dbCode = VR_RS100.SettingData.SetAllSettings(dbl, json, true);
                                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                        {
                                            dbCode = VR_RS100.SettingData.GetAllSettings(dbl);
                                        }
                                    }
                                    break;
                                case 1:
                                    if ((checkResult = VR_RS100.SettingData.CheckSystemSettings(json.SystemSettings)) == null)
                                    {
                                        dbCode = VR_RS100.SettingData.SetSystemSettings(dbl, json.SystemSettings);
                                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                        {
                                            dbCode = VR_RS100.SettingData.GetSystemSettings(dbl);
                                        }
                                    }
                                    break;
                                case 2:
                                    if ((checkResult = VR_RS100.SettingData.CheckSecuritySettings(json.SecuritySettings)) == null)
                                    {
                                        dbCode = VR_RS100.SettingData.SetSecuritySettings(dbl, json.SecuritySettings);
                                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                        {
                                            dbCode = VR_RS100.SettingData.GetSecuritySettings(dbl);
                                        }
                                    }
                                    break;
                                case 3:
                                    if ((checkResult = VR_RS100.SettingData.CheckSpeechRecognitionSettings(json.SpeechRecognitionSettings)) == null)
                                    {
                                        modelCreate = VR_RS100.SettingData.CheckDictionaryChange(json.SpeechRecognitionSettings.AdditionalDictionary);
                                        dbCode = VR_RS100.SettingData.SetSpeechRecognitionSettings(dbl, json.SpeechRecognitionSettings, true);
                                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                        {
                                            dbCode = VR_RS100.SettingData.GetSpeechRecognitionSettings(dbl);
                                        }
                                    }
                                    break;
                            }
                            if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success && apiCode == TypeApiErrorCode.OK && checkResult == null)
                            {
                                dbCode = dbl.CommitTransaction();
                                // A new model is requested only when the imported dictionary
                                // changed, and the notification is written only if the status
                                // actually switched.
                                if (modelCreate == true)
                                {
                                    VR_RS100.CreateModelRequest();
                                    if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                                    {
                                        Notification notification = new Notification();
                                        notification.WriteNotification(Notification.TypeNotificationCode.TranscribeSettingStart, null);
                                    }
                                }
                            }
                            else
                            {
                                dbl.RollbackTransaction();
                            }
                        }
                    }
                    dbl.ConnectionClose();
                    if (checkResult != null)
                    {
                        apiCode = TypeApiErrorCode.Setting_CheckData;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, checkResult);
                // checkResult is passed as data, and only Setting_CheckData shows it; the other
                // codes use their fixed messages.
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 設定値リセット要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointSettingInit(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            try
            {
                // Refused while a model is being created.
                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel)
                {
                    apiCode = TypeApiErrorCode.Setting_CreateingModel_Init;
                }
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Initialisation copies the settings database found in the startup folder over
                    // the working copy under VoicePath\Setting. If CopyFileToBackup reports
                    // failure, the result is Setting_InitDBCopy and nothing is reloaded.
                    string desPath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Setting", "setting_caltevex.db");
                    string sourcePath = string.Format("{0}\\{1}", cmn.GetStartupPath(), "setting_caltevex.db");
                    if (cmn.CopyFileToBackup(sourcePath, desPath) == false)
                    {
                        apiCode = TypeApiErrorCode.Setting_InitDBCopy;
                    }

                    if (apiCode == TypeApiErrorCode.OK)
                    {
                        // The base model step runs only after a successful copy, and only when
                        // GetDatabaseModel returns true.
                        if (VR_RS100._rdModel.GetDatabaseModel())
                        {
                            VR_RS100._rdModel.SettingCopyBaseModel();
                        }
                    }
                    if (apiCode == TypeApiErrorCode.OK)
                    {
                        // All settings are then reloaded from the copied file, and the version
                        // information is read again with true as its second argument, so memory
                        // matches the reset database.
                        SQLiteDB dbl = new SQLiteDB();
                        dbCode = dbl.ConnectionOpen("setting_caltevex.db", this._dbPassword);
                        if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            dbCode = VR_RS100.SettingData.GetAllSettings(dbl);
                        }
                        dbl.ConnectionClose();

                        VR_RS100.GetVersionInfo(_dbPassword, true);
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// CSVエクスポート要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointCsvExport(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            string dataStr = null;
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    switch (json.Type)
                    {
                        // Each list type produces CSV text. An unknown type leaves dataStr null,
                        // which gives Setting_DataNone.
                        case SETTING_TYPE_USER: dataStr = VR_RS100.SettingData.GetCsvDataUser(); break;
                        case SETTING_TYPE_SPECIFIC_WORD: dataStr = VR_RS100.SettingData.GetCsvDataSpecificWord(); break;
                        case SETTING_TYPE_DICTIONARY: dataStr = VR_RS100.SettingData.GetCsvDataLanguageModelWord(); break;
                        case SETTING_TYPE_WORD_REPLACE: dataStr = VR_RS100.SettingData.GetCsvDataWordReplace(); break;
                        case SETTING_TYPE_REMOVE_FILLER: dataStr = VR_RS100.SettingData.GetCsvDataRemoveFiller(); break;
                    }

                    if (apiCode == TypeApiErrorCode.OK && dataStr == null)
                    {
                        apiCode = TypeApiErrorCode.Setting_DataNone;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                if (apiCode == TypeApiErrorCode.OK && dataStr != null)
                {
                    // The CSV is encoded as Shift_JIS and downloaded as setting.txt with a
                    // text/csv type.
                    this.SendResponse(res, CONTENT_TYPE_TEXT_CSV, Encoding.GetEncoding("Shift_JIS"), DOWNLOAD_FILE_CSV, dataStr);
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, null);
                    this.SendResponse(res, HttpStatusCode.OK, body);
                }
            }
            return true;
        }


        /// <summary>
        /// CSVインポート要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointCsvImport(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body = null;
            string csvStr = null;
            string type = null;
            string checkResult = null;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            object data = null;
            byte[] readBytes;
            MultipartFormDataParser parser;
            List<string> wordList = new List<string>();

            try
            {
                parser = MultipartFormDataParser.Parse(req.InputStream);
                if (parser.Files.Count > 0)
                {
                    FilePart filePart = parser.Files[0];
                    readBytes = new byte[filePart.Data.Length];
                    filePart.Data.Read(readBytes, 0, readBytes.Length);
                    // Shift_JIS is checked by a round trip: the bytes are decoded, re-encoded, and
                    // the file passes only when the result matches byte for byte. Bytes that are
                    // not valid Shift_JIS decode to replacement characters whose encoding differs,
                    // so such a file gets CsvImport_NotShiftJIS.
                    csvStr = Encoding.GetEncoding("Shift_JIS").GetString(readBytes);
                    byte[] encBytes = Encoding.GetEncoding("Shift_JIS").GetBytes(csvStr);

                    if (encBytes.Length == readBytes.Length)
                    {
                        for (int i = 0; i < encBytes.Length; i++)
                        {
                            if (encBytes[i] != readBytes[i])
                            {
                                apiCode = TypeApiErrorCode.CsvImport_NotShiftJIS;
                                break;
                            }
                        }
                    }
                    else
                    {
                        apiCode = TypeApiErrorCode.CsvImport_NotShiftJIS;
                    }

                }
                else
                {
                    apiCode = TypeApiErrorCode.Setting_ImportFileNone;
                }

                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Only the first form parameter is examined, and it must be named type.
                    // Otherwise type stays null and the upload is treated as missing with
                    // Setting_ImportFileNone.
                    if (parser.Parameters.Count > 0)
                    {
                        ParameterPart part = parser.Parameters[0];
                        if (part.Name == "type")
                        {
                            type = part.Data;
                        }
                    }
                    if (csvStr == null || csvStr.Length == 0 || type == null)
                    {
                        apiCode = TypeApiErrorCode.Setting_ImportFileNone;
                    }
                }

                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Each type first converts the CSV text, with conversion errors returned
                    // through checkResult, and then validates the result. Nothing is written to a
                    // database here; on success the converted data becomes the reply's data.
                    switch (type)
                    {
                        case SETTING_TYPE_SPECIFIC_WORD:
                            SettingSpecificWord settingSpecificWord = VR_RS100.SettingData.CsvToDataSpecificWord(csvStr, ref checkResult);
                            if (checkResult != null)
                            {
                                break;
                            }
                            if ((checkResult = VR_RS100.SettingData.CheckSpecificWord(settingSpecificWord)) != null)
                            {
                                break;
                            }
                            data = settingSpecificWord;
                            break;
                        case SETTING_TYPE_DICTIONARY:
                            // The dictionary conversion also fills wordList, which CheckDictionary
                            // receives as its second argument.
                            SettingAdditionalDictionary settingLanguageModelWord = VR_RS100.SettingData.CsvToDataLanguageModelWord(csvStr, ref checkResult, ref wordList);
                            if(checkResult != null)
                            {
                                break;
                            }
                            if ((checkResult = VR_RS100.SettingData.CheckDictionary(settingLanguageModelWord, wordList)) != null)
                            {
                                break;
                            }
                            data = settingLanguageModelWord;
                            break;
                        case SETTING_TYPE_WORD_REPLACE:
                            SettingWordReplace[] settingWordReplace = VR_RS100.SettingData.CsvToDataWordReplace(csvStr, ref checkResult);
                            if (checkResult != null)
                            {
                                break;
                            }
                            if ((checkResult = VR_RS100.SettingData.CheckWordReplace(settingWordReplace)) != null)
                            {
                                break;
                            }
                            data = settingWordReplace;
                            break;
                        case SETTING_TYPE_REMOVE_FILLER:
                            string[] removeFiller = VR_RS100.SettingData.CsvToDataRemoveFiller(csvStr, ref checkResult);
                            if (checkResult == null)
                            {
                                if ((checkResult = VR_RS100.SettingData.CheckRemoveFiller(removeFiller)) == null)
                                {
                                    data = removeFiller;
                                }
                            }
                            break;
                    }
                    // An unknown type leaves data null and is still reported as OK.
                    if(checkResult != null)
                    {
                        apiCode = TypeApiErrorCode.Setting_CheckData;
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                // A success sends the converted data. A failure sends checkResult, which only
                // Setting_CheckData displays.
                if (apiCode == TypeApiErrorCode.OK)
                {
                    body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, data);
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, checkResult);
                }

                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// データ初期化要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointDataInit(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            Function cmn = new Function();
            try
            {
                // The 202 reply is sent and closed first, and DataInitRequest is called
                // afterwards, so the client is answered before initialisation starts. Exceptions
                // are swallowed and true is still returned, so the router never sends a reply of
                // its own.
                body = this.GetResponseBody(cmn, TypeApiErrorCode.OK, SQLiteDB.TypeSqliteErrorCode.Success, RESPONSE_MSG_ACCEPTED_DATA_INIT);
                this.SendResponse(res, HttpStatusCode.Accepted, body);
                VR_RS100.DataInitRequest();
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// ログ取得要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointLog(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            Function cmn = new Function();
            string outFile = null;
            List<string> lists = new List<string>();
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            try
            {
                // Files are gathered from three folders under the startup path: log, x64\log and
                // VoiceConverter.
                string path = string.Format("{0}\\{1}", cmn.GetStartupPath(), "log");
                cmn.SearchAllFile(path, ref lists);

                path = string.Format("{0}\\x64\\{1}", cmn.GetStartupPath(), "log");
                cmn.SearchAllFile(path, ref lists);

                path = string.Format("{0}\\{1}", cmn.GetStartupPath(), "VoiceConverter");
                cmn.SearchAllFile(path, ref lists);

                // The archive is built in the temp folder under VoicePath and deleted after it has
                // been streamed.
                outFile = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "temp", DOWNLOAD_FILE_LOG);

                if (lists.Count > 0)
                {
                    // Column 0 holds the source path and column 1 the entry name inside the
                    // archive; for example, C:\app\log\a.log becomes the entry a.log.
                    string[,] param = new string[lists.Count, 2];
                    for (int i = 0; i < param.GetLength(0); i++)
                    {
                        param[i, 0] = lists[i];
                        param[i, 1] = Path.GetFileName(lists[i]);
                    }
                    // No files at all gives Log_FileNone, and a failed compression gives
                    // Log_Compress.
                    if (cmn.FileCompress(param, outFile) == false)
                    {
                        apiCode = TypeApiErrorCode.Log_Compress;
                    }
                }
                else
                {
                    apiCode = TypeApiErrorCode.Log_FileNone;
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                if (apiCode == TypeApiErrorCode.OK && outFile != null)
                {
                    // The archive is streamed as application/zip under the name log.zip and then
                    // deleted.
                    this.SendResponse(res, CONTENT_TYPE_APP_ZIP, DOWNLOAD_FILE_LOG, outFile);
                    cmn.DeleteFile(outFile, false, true);
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, SQLiteDB.TypeSqliteErrorCode.Success, null);
                    this.SendResponse(res, HttpStatusCode.OK, body);
                }
            }
            return true;
        }

        /// <summary>
        /// バージョン取得要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns>結果　trueは成功、falseは失敗</returns>
        private bool EndPointVersion(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            Function cmn = new Function();
            try
            {
                // VersionData.Data is sent as the data field, always with OK.
                body = this.GetResponseBody(cmn, TypeApiErrorCode.OK, SQLiteDB.TypeSqliteErrorCode.Success, VR_RS100.VersionData.Data);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// シリアル番号の応答処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns></returns>
        private bool EndPointSerial(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            Function cmn = new Function();
            string serial;
            try
            {
                // A missing serial is logged as an error but still answered as OK, with an empty
                // string as data.
                if (VR_RS100.VersionData.Serial != null && VR_RS100.VersionData.Serial != string.Empty)
                {
                    serial = VR_RS100.VersionData.Serial;
                }
                else
                {
                    serial = string.Empty;
                    Sys.Log.WriteLog(string.Format("APIサーバー。シリアル番号なし。"), Log.TypeNLog.Error);
                }
                body = this.GetResponseBody(cmn, TypeApiErrorCode.OK, SQLiteDB.TypeSqliteErrorCode.Success, serial);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            catch (Exception ex)
            {
                Sys.Log.WriteLog(string.Format("APIサーバー。シリアル番号異常。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return true;
        }

        /// <summary>
        /// 通知情報の応答処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns></returns>
        private bool EndPointNotificationGet(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            Function cmn = new Function();
            try
            {
                // The notification data held by TaskIndexDBWrite is returned as it is.
                body = this.GetResponseBody(cmn, TypeApiErrorCode.OK, SQLiteDB.TypeSqliteErrorCode.Success, TaskIndexDBWrite.Notification);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// 通知情報の削除要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns></returns>
        private bool EndPointNotificationClear(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            Function cmn = new Function();
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // Data must be a JSON array of id strings. Each id becomes a hide request,
                    // with Insert false, queued to TaskIndexDBWrite. An id that long.Parse rejects
                    // throws and ends in Common_Exception, while the ids before it have already
                    // been queued.
                    body = json.Data.ToString();
                    if (body != null)
                    {
                        string[] ids = null;
                        if (cmn.JsonConvertDeserialize(body, ref ids))
                        {
                            for (int i = 0; i < ids.Length; i++)
                            {
                                TaskIndexDBWrite.EnqueueNotification(new Notification.NotificationInfo
                                {
                                    Insert = false,
                                    Show = Notification.TypeNotificationShow.Hide,
                                    Id = long.Parse(ids[i]),
                                });
                            }
                        }
                        else
                        {
                            apiCode = TypeApiErrorCode.Common_JsonConvert;
                        }
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = GetResponseBody(cmn, apiCode, VRRS100.Logic.Database.SQLiteDB.TypeSqliteErrorCode.Success, null);
                SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 録音情報取得要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns></returns>
        private bool EndPointRecordGet(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            Function cmn = new Function();
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            object res_data = null;
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    // When communication logging is on, the request body is written to the
                    // connection log together with the caller's address.
                    if (VR_RS100.SettingData.CommunicationLog == true)
                    {
                        Log.WriteConnectLog(req.RemoteEndPoint.Address.ToString(), cmn.JsonConvertSerialize(json, false));
                    }

                    SQLiteDB dbl = new SQLiteDB();
                    // Recordings are read from the index database.
                    dbCode = dbl.ConnectionOpen("index_caltevex.db", this._dbPassword);
                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        if (json.Data != null)
                        {
                            // With type id, Data is parsed as a single index id; a non-numeric
                            // value throws and ends in Common_Exception.
                            if (json.Type == SELECT_INDEX_TYPE_ID)
                            {
                                InfoIndex result = new InfoIndex();
                                result.Id = long.Parse(json.Data.ToString());
                                dbCode = dbl.SelectIndex(ref result);
                                if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                {
                                    res_data = result;
                                }
                            }
                            else if (json.Type == SELECT_INDEX_TYPE_RANGE)
                            {
                                // With type range, Data must hold two comma-separated bounds. A
                                // bound of 0, or one that does not parse, becomes the smallest or
                                // largest yyyyMMddHHmmss value DateTime can produce, so "123,0"
                                // has no upper limit. Any other number of parts, or an unknown
                                // type, leaves res_data null and gives OK without data.
                                string[] range = json.Data.ToString().Split(',');
                                if (range != null && range.Length == 2)
                                {
                                    long max;
                                    if (!long.TryParse(range[0], out long min) || min == 0)
                                    {
                                        min = long.Parse(DateTime.MinValue.ToString("yyyyMMddHHmmss"));
                                    }
                                    if (!long.TryParse(range[1], out max) || max == 0)
                                    {
                                        max = long.Parse(DateTime.MaxValue.ToString("yyyyMMddHHmmss"));
                                    }

                                    List<InfoIndex> result = new List<InfoIndex>();
                                    dbCode = dbl.SelectIndex(ref result, min, max);
                                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                                    {
                                        // The matching recordings are sent as an array.
                                        res_data = result.ToArray();
                                    }
                                }
                            }
                        }
                        dbl.ConnectionClose();
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                body = this.GetResponseBody(cmn, apiCode, dbCode, res_data);
                this.SendResponse(res, HttpStatusCode.OK, body);
            }
            return true;
        }

        /// <summary>
        /// 音声ファイル取得要求の処理
        /// </summary>
        /// <param name="req">枠組みのクラス型から送信されたHTTP要求</param>
        /// <param name="res">送信先に返送するHTTP応答</param>
        /// <returns></returns>
        private bool EndPointVoiceGet(HttpListenerRequest req, HttpListenerResponse res)
        {
            string body;
            TypeApiErrorCode apiCode = TypeApiErrorCode.OK;
            SQLiteDB.TypeSqliteErrorCode dbCode = SQLiteDB.TypeSqliteErrorCode.Success;
            Function cmn = new Function();
            JsonWebAPIRequestBody json = new JsonWebAPIRequestBody();
            string getPath = null;
            string getName = null;
            try
            {
                apiCode = this.GetRequestBody<JsonWebAPIRequestBody>(cmn, req.InputStream, ref json);
                if (apiCode == TypeApiErrorCode.OK)
                {
                    if (VR_RS100.SettingData.CommunicationLog == true)
                    {
                        Log.WriteConnectLog(req.RemoteEndPoint.Address.ToString(), cmn.JsonConvertSerialize(json, false));
                    }

                    SQLiteDB dbl = new SQLiteDB();
                    dbCode = dbl.ConnectionOpen("index_caltevex.db", this._dbPassword);
                    if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        if (json.Data != null)
                        {
                            InfoIndex result = new InfoIndex();
                            // Data is the index id. The recording's file is looked up under
                            // VoicePath\Voice, and its download name joins the start time and
                            // milliseconds, so a start value S with milliseconds 123 gives
                            // S_123.wav.
                            result.Id = long.Parse(json.Data.ToString());
                            dbCode = dbl.SelectIndex(ref result);
                            if (dbCode == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                getPath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Voice", result.FileName);
                                getName = string.Format("{0}_{1}.wav", result.RecStartDateTime, result.RecStartMillisec);
                            }
                        }
                        dbl.ConnectionClose();
                    }
                }
            }
            catch
            {
                apiCode = TypeApiErrorCode.Common_Exception;
            }
            finally
            {
                // The WAV is streamed only when a path was found; a null Data or a failed lookup
                // is answered with the JSON envelope. A file that cannot be opened throws out of
                // this finally block, and the router then answers.
                if (apiCode == TypeApiErrorCode.OK && getPath != null)
                {
                    this.SendResponse(res, CONTENT_TYPE_AUDIO_WAV, getName, getPath);
                }
                else
                {
                    body = this.GetResponseBody(cmn, apiCode, dbCode, null);
                    this.SendResponse(res, HttpStatusCode.OK, body);
                }
            }
            return true;
        }

    }
}
