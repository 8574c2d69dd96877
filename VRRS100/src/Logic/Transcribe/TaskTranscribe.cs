/*
 * Runs two polling loops that stream recorded audio files to a speech-recognition engine and hand
 * the finished index records on for database writing. TaskTranscribeMain takes indexes queued by
 * EnqueueServerData, and when that queue is empty it falls back to a capped backlog of
 * untranscribed rows read from the SQLite database. TaskTranscribeSub works through the manual
 * request list, which it fetches again whenever ClientTranscribeRequest has bumped the shared
 * request counter. Each loop owns its own RubyDictation session and reads its file in paced chunks
 * into a per-job ring buffer, and TranscribeProcessing drains that buffer through a connect,
 * initialise, send, complete and check state machine, polling the receive side after each step.
 * Only the sub loop watches the engine service and waits for it to run again after a failure; both
 * loops sleep 10 ms per pass while audio is in flight and 100 ms otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Remoting;
using System.Net.WebSockets;

using static VRRS100.VR_RS100;

using VRRS100;

using VRRS100.Info;

using VRRS100.Logic.Sys;
using VRRS100.Logic.Database;

namespace VRRS100.Logic.Transcribe
{
    /// <summary>
    /// 音声認識タスク（メインタスク用）
    /// </summary>
    public class TaskTranscribe
    {
        // リングバッファ名
        private const string RING_BUFFER_NAME_TR_INDEX = "音声認識(音声認識対象インデックス)";
        /// <summary>
        /// Names given to the per-job send buffers of the main and sub loops; a new buffer under
        /// the same name is created for every job, so chunks left in the old one are not carried
        /// into the next job.
        /// </summary>
        private const string RING_BUFFER_NAME_TR_MAIN = "音声認識(メイン)";
        private const string RING_BUFFER_NAME_TR_SUB = "音声認識(サブ)";
        /// <summary>
        /// Passed as the size of the shared queue that EnqueueServerData fills, and used as the row
        /// limit for each backlog search in GetNotTranscribedIndex.
        /// </summary>
        private const int MAX_TRANSCRIBING_COUNT = 500;

        // 音声認識対象インデックス検索間隔（秒）
        private const int SEARCH_INDEX_INTERVAL_SEC = 300;

        // 音声認識データ受信バッファ
        private const int RUBY_DICTATION_RECEIVE_BUFFER = 131072;

        // 音声認識初期化（リトライ回数、リトライ間隔）
        private const int RUBY_DICTATION_INIT_RETRY_COUNT = 5;
        /// <summary>
        /// Connection polling in ConnectRubyDictation waits 3000 ms, then lets each Initialize
        /// status reply cost one of 5 tries plus a 5000 ms wait. A session that never leaves that
        /// state gives up on the fifth reply, after about 3 + 4 × 5 = 23 seconds.
        /// </summary>
        private const int RUBY_DICTATION_INIT_RETRY_INTERVAL = 5000;
        private const int RUBY_DICTATION_INIT_DELAY_INTERVAL = 3000;

        /// <summary>
        /// Short pause used while audio is being sent or results are awaited; GetSendBufferSize
        /// also divides the GetVoiceSize1s value by it.
        /// </summary>
        private const int TASK_CPU_SLEEP_RES = 10;      // タスク用スリープ時間ms（負荷軽減用）
        /// <summary>
        /// Longer pause used when idle, when disconnected and while waiting for the system to
        /// start.
        /// </summary>
        private const int TASK_CPU_SLEEP = 100;          // タスク用スリープ時間ms（負荷軽減用）

        // 音声認識対象インデックス格納リングバッファ一時格納クラス
        private static RingBuffer<InfoIndex> _queueTranscribing =
            new RingBuffer<InfoIndex>(RING_BUFFER_NAME_TR_INDEX, MAX_TRANSCRIBING_COUNT);

        /// <summary>
        /// Bumped by ClientTranscribeRequest; the sub loop compares it with its own copy to notice
        /// new manual requests, so only a change in the value matters, not the value itself.
        /// </summary>
        private static long _clientRequest = 0;

        // 音声認識通知データクラス
        private static Notification _notificationData = new Notification();

        /// <summary>
        /// Model names reported by the main and sub sessions on every pass of their loops;
        /// CheckTranscribeModel matches against either one.
        /// </summary>
        private static string _nowModel = null;         // 言語モデル・実行中
        private static string _nowModelFile = null;     // 言語モデル・ファイル
        /// <summary>
        /// Set through UseModel; each loop copies it into its local useModel only while idle or
        /// after a job ends, so a change never interrupts a file that is already streaming.
        /// </summary>
        private static string _useModel = null;         // 言語モデル・使
        /// <summary>
        /// Controller for the service named RDService; only the sub loop checks it and waits for it
        /// after a failure.
        /// </summary>
        private static ServiceControl _service          // 音声認識サービス（RDService）
            = new ServiceControl("RDService");

        /// <summary>
        /// Cleared when the sub loop's periodic check fails and set again once recovery finds the
        /// service running; while it is false, the periodic check is skipped.
        /// </summary>
        private static bool _aliveService = true;       // 音声認識サービス稼働チェック

        /// <summary>
        /// 音声認識データ（ディクテーション送信データ）
        /// </summary>
        public struct TranscribeData
        {
            /// <summary>
            /// A chunk of audio read from the file, or null on the end-of-file marker.
            /// </summary>
            public Byte[] Buffer;       // 送信データ
            /// <summary>
            /// Bytes actually read, which can be fewer than Buffer.Length on the last read.
            /// </summary>
            public int Size;            // バイト数
            /// <summary>
            /// Format of the job; TranscribeProcessing finishes a session early if a queued chunk's
            /// format differs from the one the session was set up with.
            /// </summary>
            public InfoIndex.TypeRecordingMethod RecordingMethod;       // フォーマット
            public InfoIndex Index;     // インデックス
            /// <summary>
            /// True only on the final marker, which is queued once a read returns zero bytes. The
            /// SendData state treats it as the end of the audio, and the Initial state treats it as
            /// an empty file.
            /// </summary>
            public bool Stop;           // 録音停止
        }

        /// <summary>
        /// 音声認識タスク実行状態
        /// </summary>
        public enum TranscribeMode : long
        {
            NoConnect = 0,
            Initial = 1,
            SendData = 2,
            SendComplete = 3,
            CheckComplete = 4,
            Complete = 5,
            ConnectFailed = 98,
            Error = 99
        }

        /// <summary>
        /// Advanced on every pass of the main loop and of its start-wait loop, so the value keeps
        /// changing while the task runs; it is reset to zero when the task starts.
        /// </summary>
        public static ulong RunCounterMain { get; private set; } = 0;
        public static ulong RunCounterSub { get; private set; } = 0;

        /// <summary>
        /// Write-only way to change the model; the loops see the new value only through _useModel.
        /// </summary>
        public static string UseModel
        {
            set
            {
                _useModel = value;
            }
        }

        /// <summary>
        /// 音声認識タスク（メインタスク）動作
        /// </summary>
        /// <param name="token">キャンセルトークン</param>
        /// <param name="dbPassword">DBパスワード</param>
        public static int TaskTranscribeMain(CancellationToken token, string dbPassword)
        {
            // Runs until cancellation or an unexpected exception, and always returns 0. Each pass
            // either streams the current file while sendNow is true or picks the next index, with
            // the shared queue taking priority over the backlog list. When there is nothing to do,
            // the pass lets the engine session idle or reconnect.
            RunCounterMain = 0;

            // 音声認識関数クラス
            RubyDictation rubyDictation = new RubyDictation();

            // 音声認識制御用変数
            TranscribeMode mode = TranscribeMode.NoConnect;         // タスク制御状態
            // Pending send and receive operations are kept across passes, so TranscribeProcessing
            // can check them without blocking.
            Task taskSend = null;                                   // データ送信タスク
            Task<WebSocketReceiveResult> taskReceive = null;        // データ受信タスク
            // One 131072-byte receive buffer is reused for every receive; larger messages are
            // assembled in ReceiveRubyDictation.
            byte[] bufferReceive = new byte[RUBY_DICTATION_RECEIVE_BUFFER];     // データ受信バッファ

            // dataAll is the chunk just read from the file; dataNew receives whatever
            // TranscribeProcessing last took from the ring buffer.
            TranscribeData dataAll = new TranscribeData();          // 送信データ（一時）
            TranscribeData dataNew = new TranscribeData();          // 送信データ（最新）

            // Model name used when this loop's session connects; it is refreshed from _useModel
            // only after a job ends or while idle.
            string useModel = _useModel;                            // 言語モデル（記録用）

            // その他
            Function func = new Function();                         // 便利関数
            InfoIndex indexNew = null;                              // 音声認識対象インデックス
            FileStream fs = null;                                   // 音声ファイルストリーム
            RingBuffer<TranscribeData> dataAllB                     // 送信データ（一時）
                = new RingBuffer<TranscribeData>(RING_BUFFER_NAME_TR_MAIN);

            // 音声認識時間計測
            Stopwatch swTimer = new Stopwatch();

            // 送信間隔調整用
            String path = null;                                     // 音声認識ファイルパス
            // sendNow marks that a file is open and being streamed, and sendCount counts the
            // chunks read so far to drive pacing. dataSize first holds the header size and then
            // the chunk size.
            bool sendNow = false;                                   // 送信中フラグ
            int sendCount = 0;                                      // 送信回数カウンタ
            long dataSize = 0;                                      // 1回当たりの送信データサイズ

            // 音声認識対象インデックス一括検索（リングバッファあふれ時対策）
            List<InfoIndex> listNotTranscribed = new List<InfoIndex>();                 // 音声認識未処理データ
            // The backlog is loaded once before the start wait, then replaced every
            // SEARCH_INDEX_INTERVAL_SEC seconds on idle passes.
            DateTime timeSearchNewData = DateTime.Now;                                  // 新規データ検索間隔
            GetNotTranscribedIndex(dbPassword, MAX_TRANSCRIBING_COUNT, ref listNotTranscribed);

            // メインタスク開始待ち
            WaitTaskStartMain(token, func);

            try
            {
                // A cancellation requested during the start wait ends here and is logged as a
                // cancellation, without running the loop.
                token.ThrowIfCancellationRequested();

                while (true)
                {
                    RunCounterMain = func.IncrementCounter(RunCounterMain);

                    // タスクキャンセルチェック
                    if (token.IsCancellationRequested)
                        break;

                    // 言語モデルチェック
                    _nowModel = rubyDictation.UseModel;

                    // While mode is ConnectFailed a pass does no work apart from the sleep; every
                    // hundredth pass (about every 10 s) mode goes back to NoConnect so that the next
                    // pass reconnects.
                    if (mode != TranscribeMode.ConnectFailed)
                    {
                        // 音声変換処理が中断可能な場合、音声認識対象インデックスをキュー確認
                        if (sendNow == true && indexNew != null)
                        {
                            // 送信処理メッセージ生成
                            if (fs != null
                                && swTimer.ElapsedMilliseconds >= VR_RS100.ConfigData.Data.RubyDictation.ManualInterval * 100 * sendCount
                                && dataAllB.IsMax == false)
                            {
                                // A chunk is read only when the elapsed time reaches
                                // ManualInterval × 100 ms × the chunks already read, and the ring
                                // buffer has room. With ManualInterval 5, chunk 0 is read at once,
                                // chunk 1 after 500 ms and chunk 2 after 1000 ms. The counter is
                                // bumped before the read, so the next chunk waits for the next
                                // step.
                                sendCount++;

                                // Each chunk gets a new array because the struct stored in the
                                // ring buffer only refers to its Buffer array; sharing one array
                                // would let later reads overwrite chunks still queued.
                                dataAll = new TranscribeData();
                                dataAll.Index = null;
                                dataAll.RecordingMethod = indexNew.RecordingMethod;
                                dataAll.Buffer = new byte[dataSize];
                                // Read can return fewer bytes than requested, so Size records how
                                // many are valid.
                                dataAll.Size = fs.Read(dataAll.Buffer, 0, dataAll.Buffer.Length);

                                // ファイルの終了チェック
                                if (dataAll.Size > 0)
                                {
                                    dataAll.Stop = false;
                                }
                                else
                                {
                                    // A zero-byte read means end of file. The stop marker is
                                    // queued and the file closed at once, and later passes stop
                                    // reading because fs is null.
                                    dataAll.Stop = true;
                                    dataAll.Buffer = null;
                                    fs.Close();
                                    fs.Dispose();
                                    fs = null;
                                }

                                // リングバッファ格納
                                dataAllB.EnqueueData(dataAll);
                            }

                            // 音声認識実行
                            mode = TranscribeProcessing(rubyDictation, mode, useModel, ref dataAllB,
                                ref dataNew, ref taskSend, ref taskReceive, ref bufferReceive);

                            // 音声認識完了・失敗
                            if (mode == TranscribeMode.Complete || mode == TranscribeMode.Error)
                            {
                                // Complete and Error are reported here once each. On the next call
                                // TranscribeProcessing moves Complete on to Initial, or to
                                // NoConnect after a model change, and turns Error into a
                                // disconnect.
                                if (mode == TranscribeMode.Complete)
                                {
                                    // 音声認識結果取得・テキスト化情報更新
                                    rubyDictation.CompleteTranscription(ref indexNew);
                                    // The updated index is handed to the TaskIndexDBWrite queue
                                    // instead of being written here.
                                    TaskIndexDBWrite.EnqueueIndex(indexNew);
                                    Log.WriteLog(String.Format("音声認識完了。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);
                                }
                                else
                                {
                                    // Failures are saved with an Error result, which
                                    // GetNotTranscribedIndex leaves out, so a failed file is not
                                    // picked up again from the backlog.
                                    indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                    TaskIndexDBWrite.EnqueueIndex(indexNew);
                                    Log.WriteLog(String.Format("音声認識失敗。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Warn);

                                    // 音声認識エラー通知出力
                                    _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailed, null);
                                }

                                // 音声ファイルクローズ
                                if (fs != null)
                                {
                                    // Usually the end-of-file read has already closed the file;
                                    // this covers errors that end a job early.
                                    fs.Close();
                                    fs.Dispose();
                                    // After the file is closed the loop refreshes its model copy,
                                    // so a model set during the job applies from the next one, and
                                    // it clears sendNow so the next pass picks a new index.
                                    fs = null;
                                }

                                // 使用言語モデルを退避
                                useModel = _useModel;

                                // 音声認識実行時間
                                swTimer.Stop();

                                // タスクを待機状態にする
                                sendNow = false;
                            }
                        }
                        else
                        {
                            // 音声認識対象インデックス格納クラス初期化
                            indexNew = null;

                            // 音声認識対象インデックスキューチェック
                            if (_queueTranscribing.IsEmpty == false)
                            {
                                // インデックス情報取得（リングバッファ）
                                if (_queueTranscribing.DequeueData(out indexNew) == false)
                                {
                                    indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                    TaskIndexDBWrite.EnqueueIndex(indexNew);
                                    Log.WriteLog("テキスト化情報取得失敗。インデックス情報取得失敗。", Log.TypeNLog.Warn);

                                    // 音声認識エラー通知出力
                                    _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailed, null);
                                }
                            }
                            else if (listNotTranscribed.Count > 0)
                            {
                                // Backlog rows are used only when the shared queue is empty, taken
                                // from the front in the order GetNotTranscribedIndex added them.
                                indexNew = listNotTranscribed[0];
                                listNotTranscribed.RemoveAt(0);
                            }

                            // 音声認識対象インデックスがキューに存在した場合、音声認識開始
                            if (indexNew != null)
                            {
                                // 音声認識対象インデックスに紐づく音声ファイルがあれば、含める。
                                if (indexNew.FileName != null && indexNew.FileName != String.Empty)
                                {
                                    // 音声ファイルパス生成
                                    path = String.Format("{0}\\{1}\\{2}",
                                        ConfigData.Data.VoicePath,
                                        "Voice",
                                        indexNew.FileName);

                                    // 音声ファイル存在チェック
                                    if (func.FileExists(path) == false) path = null;
                                }
                                else
                                {
                                    // An index with no file name is handled like a missing file
                                    // and saved with an Error result below.
                                    path = null;
                                }

                                // 音声ファイルが存在すれば、音声認識を実施する。
                                if (path != null)
                                {
                                    // Setting sendNow sends the following passes into the
                                    // streaming branch until the job completes or fails.
                                    sendNow = true;

                                    // 音声ファイルオープン
                                    fs = new FileStream(
                                        path,
                                        FileMode.Open,
                                        FileAccess.Read);

                                    // 音声ファイルヘッダサイズ取得
                                    dataSize = func.GetWavHeaderSize(fs);
                                    // The GetWavHeaderSize result is used as a skip offset only
                                    // when it is not negative; otherwise reading starts at byte 0.
                                    // dataSize is then overwritten with the chunk size from
                                    // GetSendBufferSize.
                                    if (dataSize >= 0)
                                    {
                                        fs.Seek(dataSize, SeekOrigin.Begin);
                                    }

                                    // 音声認識データ書込用ストレージ
                                    dataAllB = new RingBuffer<TranscribeData>(RING_BUFFER_NAME_TR_MAIN);

                                    // 送信データバッファ生成
                                    dataSize = GetSendBufferSize(path, indexNew.RecordingMethod);
                                    // Resetting the counter and the stopwatch restarts pacing for
                                    // the new file, and the ring buffer created above starts the
                                    // job with no chunks left over.
                                    sendCount = 0;
                                    swTimer.Reset();
                                    swTimer.Start();

                                    Log.WriteLog(String.Format("音声認識開始。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);
                                }
                                else
                                {
                                    // A missing file is logged as a skip but still saved with an
                                    // Error result, so the backlog search stops returning it.
                                    indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                    TaskIndexDBWrite.EnqueueIndex(indexNew);
                                    Log.WriteLog(String.Format("音声認識スキップ。ファイルなし。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);
                                }
                            }
                            else
                            {
                                // 使用言語モデルを退避
                                useModel = _useModel;

                                // 音声認識データ送受信処理
                                mode = TranscribeProcessing(rubyDictation, mode, useModel, ref dataAllB,
                                    ref dataNew, ref taskSend, ref taskReceive, ref bufferReceive);

                                // DB未整備分検索
                                if (timeSearchNewData > DateTime.Now ||
                                    (DateTime.Now - timeSearchNewData).TotalSeconds >= SEARCH_INDEX_INTERVAL_SEC)
                                {
                                    // This runs only on idle passes, after TranscribeProcessing
                                    // has had a chance to connect or reconnect the session. The
                                    // new list replaces what remained of the old backlog. The
                                    // search runs 300 s after the previous one, or at once if the
                                    // clock has moved back so that the last search time lies in
                                    // the future.
                                    listNotTranscribed = new List<InfoIndex>();
                                    GetNotTranscribedIndex(dbPassword, MAX_TRANSCRIBING_COUNT, ref listNotTranscribed);
                                    timeSearchNewData = DateTime.Now;
                                }
                            }
                        }
                    }
                    else if (RunCounterMain % 100 == 0)
                    {
                        // 接続失敗後は、一定周回ごとに再接続する
                        mode = TranscribeMode.NoConnect;
                    }

                    // The short sleep while audio is in flight or results are awaited keeps
                    // sending and receiving moving; all other states use the longer pause.
                    if(mode == TranscribeMode.SendData || mode == TranscribeMode.SendComplete || mode == TranscribeMode.CheckComplete)
                        Thread.Sleep(TASK_CPU_SLEEP_RES);
                        else
                        Thread.Sleep(TASK_CPU_SLEEP);
                }
            }
            catch (OperationCanceledException ex)
            {
                // タスクキャンセル実行
                Log.WriteLog(string.Format("音声認識(メイン)タスクキャンセル。{0}", ex.Message), Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                // 処理を失敗
                Log.WriteLog(string.Format("音声認識(メイン)異常。{0}", ex.Message), Log.TypeNLog.Error);
            }

            // タスク終了処理
            if(mode != TranscribeMode.NoConnect)
            {
                // A session that may still be open is stopped and closed before returning; this is
                // skipped only when mode is already NoConnect.
                DisConnectRubyDictation(rubyDictation);
                mode = TranscribeMode.NoConnect;
            }

            return 0;
        }

        /// <summary>
        /// 音声認識タスク（サブタスク）動作
        /// </summary>
        /// <param name="token">キャンセルトークン</param>
        public static int TaskTranscribeSub(CancellationToken token, string dbPassword)
        {
            // Uses the same streaming machinery as the main loop, but is fed by the manual request
            // list from the database. The list is fetched again only once it is empty and the
            // request counter has changed. While the list has entries, its first entry is either
            // started or streamed, and it is removed once its job ends in any way. This loop also
            // checks the engine service periodically and, after a failure, waits for it to run
            // again before allowing a reconnect.
            RunCounterSub = 0;

            // 音声認識関数クラス
            RubyDictation rubyDictation = new RubyDictation();

            // 音声認識制御用変数
            TranscribeMode mode = TranscribeMode.NoConnect;         // タスク制御状態
            Task taskSend = null;                                   // データ送信タスク
            Task<WebSocketReceiveResult> taskReceive = null;        // データ受信タスク
            byte[] bufferReceive = new byte[RUBY_DICTATION_RECEIVE_BUFFER];     // データ受信バッファ

            TranscribeData dataAll = new TranscribeData();          // 送信データ（一時）
            TranscribeData dataNew = new TranscribeData();          // 送信データ（最新）

            string useModel = _useModel;                            // 言語モデル（記録用）

            // サービス動作チェック
            bool firstError = false;

            // その他
            Function func = new Function();                         // 便利関数
            InfoIndex indexNew = null;                              // 音声認識対象インデックス
            FileStream fs = null;                                   // 音声ファイルストリーム
            RingBuffer<TranscribeData> dataAllB                     // 送信データ（一時）
                = new RingBuffer<TranscribeData>(RING_BUFFER_NAME_TR_SUB);
            // Ids of the requested rows; the first entry is always the one in progress.
            List<long> reqList = new List<long>();                  // テキスト化実行要求リスト

            // 音声認識時間計測
            Stopwatch swTimer = new Stopwatch();

            // 送信間隔調整用
            String path = null;                                     // 音声認識ファイルパス
            bool sendNow = false;                                   // 送信中フラグ
            int sendCount = 0;                                      // 送信回数カウンタ
            // Starts at -1 so that it differs from _clientRequest, which is 0 at start and after
            // ClearGlobal, and the request list is fetched on the first pass.
            long reqRequest = -1;                                   // テキスト化要求カウンタ
            long dataSize = 0;                                      // 1回当たりの送信データサイズ

            // サブタスク開始待ち
            WaitTaskStartSub(token, func);
            
            try
            {
                token.ThrowIfCancellationRequested();

                while (true)
                {
                    RunCounterSub = func.IncrementCounter(RunCounterSub);

                    // タスクキャンセルチェック
                    if (token.IsCancellationRequested)
                        break;

                    // 言語モデルチェック
                    _nowModelFile = rubyDictation.UseModel;

                    // サービスチェック
                    if (RunCounterSub % 100 == 0 && _aliveService == true)
                    {
                        // On every hundredth pass while the service is believed alive, its state
                        // is checked; with sleeps of 10 to 100 ms that is roughly every 1 to 10
                        // seconds plus work time. On failure the session is closed and mode
                        // becomes ConnectFailed, which moves this loop into the recovery branch
                        // below.
                        _aliveService = _service.CheckService(true);

                        if (_aliveService == false)
                        {
                            DisConnectRubyDictation(rubyDictation);
                            mode = TranscribeMode.ConnectFailed;

                            // 音声認識エンジン異常通知
                            _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeDisconnectEngine, null);
                        }
                    }

                    if (mode != TranscribeMode.ConnectFailed)
                    {
                        // 選択テキスト化リストに変更有無チェック（リストに要素が存在すれば処理不実行）
                        if (reqRequest != _clientRequest || reqList.Count > 0)
                        {
                            // 新規要求あり（テキスト化リスト書換え）
                            if (reqList.Count == 0)
                            {
                                // A changed counter is taken up only when no list is being worked,
                                // so requests that arrive mid-list are fetched after the list
                                // drains.
                                reqRequest = _clientRequest;
                                sendNow = false;        // キャンセルされた際の念のための措置

                                // The counter was recorded before the fetch, so a failed fetch is
                                // not repeated until ClientTranscribeRequest is called again.
                                if (GetTranscriptionList(dbPassword, ref reqList))
                                {
                                    Log.WriteLog(String.Format("選択テキスト化リスト取得。{0}件。", reqList.Count), Log.TypeNLog.Info);
                                }
                                else
                                {
                                    Log.WriteLog("選択テキスト化リスト取得失敗。", Log.TypeNLog.Warn);
                                }
                            }
                            else if (sendNow == true && indexNew != null)
                            {
                                // 送信処理メッセージ生成
                                if (fs != null
                                    && swTimer.ElapsedMilliseconds >= VR_RS100.ConfigData.Data.RubyDictation.ManualInterval * 100 * sendCount
                                    && dataAllB.IsMax == false)
                                {
                                    // Pacing and end-of-file handling match the main loop: one
                                    // chunk per ManualInterval × 100 ms step while the ring buffer
                                    // has room.
                                    sendCount++;

                                    dataAll = new TranscribeData();
                                    dataAll.Index = null;
                                    dataAll.RecordingMethod = indexNew.RecordingMethod;
                                    dataAll.Buffer = new byte[dataSize];
                                    dataAll.Size = fs.Read(dataAll.Buffer, 0, dataAll.Buffer.Length);

                                    // ファイルの終了チェック
                                    if (dataAll.Size > 0)
                                    {
                                        dataAll.Stop = false;
                                    }
                                    else
                                    {
                                        dataAll.Stop = true;
                                        dataAll.Buffer = null;
                                        fs.Close();
                                        fs.Dispose();
                                        fs = null;
                                    }

                                    // リングバッファ格納
                                    dataAllB.EnqueueData(dataAll);
                                }

                                // 音声認識実行
                                mode = TranscribeProcessing(rubyDictation, mode, useModel, ref dataAllB,
                                    ref dataNew, ref taskSend, ref taskReceive, ref bufferReceive);
                                                                
                                // 音声認識完了・失敗
                                if (mode == TranscribeMode.Complete || mode == TranscribeMode.Error)
                                {
                                    if (mode == TranscribeMode.Complete)
                                    {
                                        // 音声認識結果取得・テキスト化情報更新
                                        rubyDictation.CompleteTranscription(ref indexNew);
                                        TaskIndexDBWrite.EnqueueIndex(indexNew);
                                        Log.WriteLog(String.Format("音声認識(選択テキスト化)完了。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);

                                        // The finished request is removed only now, so reqList[0]
                                        // stays the job in progress for as long as it streams.
                                        reqList.RemoveAt(0);
                                    }
                                    else
                                    {
                                        indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                        TaskIndexDBWrite.EnqueueIndex(indexNew);
                                        Log.WriteLog(String.Format("音声認識(選択テキスト化)失敗。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Warn);

                                        // 音声認識エラー通知出力
                                        _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailed, null);

                                        reqList.RemoveAt(0);
                                    }

                                    // 音声ファイルクローズ
                                    if (fs != null)
                                    {
                                        fs.Close();
                                        fs.Dispose();
                                        // As in the main loop, the model copy is refreshed and
                                        // sendNow cleared after the file is closed, so the next
                                        // pass starts the next request.
                                        fs = null;
                                    }

                                    // 使用言語モデルを退避
                                    useModel = _useModel;

                                    // 音声認識実行時間
                                    swTimer.Stop();

                                    // タスクを待機状態にする
                                    sendNow = false;
                                }
                            }
                            else
                            {
                                // 音声認識対象インデックス格納クラス初期化
                                indexNew = new InfoIndex();
                                // A blank index carrying only the requested id is passed to
                                // GetTranscriptionIndex, which fills it from the database.
                                indexNew.Id = reqList[0];

                                // ※ファイル存在チェック付きでインデックスを取得
                                if (GetTranscriptionIndex(dbPassword, ref indexNew, out path))
                                {
                                    // GetTranscriptionIndex returns true with a null path when the
                                    // row has no file name or the file is absent; only a database
                                    // failure returns false.
                                    if (path != null)
                                    {
                                        // ファイルあり
                                        sendNow = true;

                                        // 音声ファイルオープン
                                        fs = new FileStream(
                                            path,
                                            FileMode.Open,
                                            FileAccess.Read);

                                        // 音声ファイルヘッダサイズ取得
                                        dataSize = func.GetWavHeaderSize(fs);
                                        // The header is skipped only when its size is not
                                        // negative; dataSize is then replaced by the chunk size,
                                        // as in the main loop.
                                        if (dataSize >= 0)
                                        {
                                            fs.Seek(dataSize, SeekOrigin.Begin);
                                        }

                                        // 音声認識データ書込用ストレージ
                                        dataAllB = new RingBuffer<TranscribeData>(RING_BUFFER_NAME_TR_SUB);

                                        // 送信データバッファ生成
                                        dataSize = GetSendBufferSize(path, indexNew.RecordingMethod);
                                        sendCount = 0;
                                        swTimer.Reset();
                                        swTimer.Start();

                                        Log.WriteLog(String.Format("音声認識(選択テキスト化)開始。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);
                                    }
                                    else
                                    {
                                        // ファイルなし
                                        reqList.RemoveAt(0);
                                        // In both failure paths the entry is removed before the
                                        // result is queued, so one bad id cannot block the rest of
                                        // the list.
                                        indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                        TaskIndexDBWrite.EnqueueIndex(indexNew);
                                        Log.WriteLog(String.Format("音声認識(選択テキスト化)スキップ。ファイルなし。{0}", indexNew.RecStartDateTime), Log.TypeNLog.Info);
                                    }
                                }
                                else
                                {
                                    reqList.RemoveAt(0);
                                    indexNew.TranscribeResult = InfoIndex.TypeTranscribeResult.Error;
                                    TaskIndexDBWrite.EnqueueIndex(indexNew);
                                    Log.WriteLog("選択テキスト化情報取得失敗。インデックス情報取得失敗。", Log.TypeNLog.Warn);

                                    // 音声認識エラー通知出力
                                    _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeFailed, null);
                                }
                            }
                        }
                        else
                        {
                            // 使用言語モデルを退避
                            useModel = _useModel;

                            // 音声認識処理
                            mode = TranscribeProcessing(rubyDictation, mode, useModel, ref dataAllB,
                                ref dataNew, ref taskSend, ref taskReceive, ref bufferReceive);
                        }
                    }
                    else
                    {
                        // サービス起動再実行（常駐から切り離して条件判定する。）
                        if (firstError == false)
                        {
                            // In recovery, the first step calls CheckService(false). Once that
                            // returns true, each pass calls CheckService(true), and when that
                            // succeeds the service flag is restored and mode set to NoConnect, so
                            // the next TranscribeProcessing call reconnects.
                            firstError = _service.CheckService(false);
                        }
                        else
                        {
                            if (_service.CheckService(true) == true)
                            {
                                firstError = false;
                                _aliveService = true;
                                mode = TranscribeMode.NoConnect;
                                Log.WriteLog("音声認識サービス停止。再起動。", Log.TypeNLog.Error);
                            }
                        }
                    }

                    if (mode == TranscribeMode.SendData || mode == TranscribeMode.SendComplete || mode == TranscribeMode.CheckComplete)
                        Thread.Sleep(TASK_CPU_SLEEP_RES);
                    else
                        Thread.Sleep(TASK_CPU_SLEEP);
                }
            }
            catch (OperationCanceledException ex)
            {
                // タスクキャンセル実行
                Log.WriteLog(string.Format("音声認識(サブ)タスクキャンセル。{0}", ex.Message), Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                // 処理を失敗
                Log.WriteLog(string.Format("音声認識(サブ)異常。{0}", ex.Message), Log.TypeNLog.Error);
            }

            // タスク終了処理
            if (mode != TranscribeMode.NoConnect)
            {
                // As in the main loop, any session still open is stopped and closed on exit.
                DisConnectRubyDictation(rubyDictation);
                mode = TranscribeMode.NoConnect;
            }

            return 0;
        }

        /// <summary>
        /// 音声認識タスク（メイン）開始待ち
        /// </summary>
        /// <param name="token">キャンセルトークン</param>
        private static void WaitTaskStartMain(CancellationToken token, Function func)
        {
            // Blocks until the main status is Start or CreateModel, or cancellation is requested,
            // polling every 100 ms and advancing RunCounterMain so the counter moves while
            // waiting. Cancellation only ends the wait; the caller's ThrowIfCancellationRequested
            // turns it into the cancellation path.
            while (true)
            {
                RunCounterMain = func.IncrementCounter(RunCounterMain);

                if (  VR_RS100.MainStatus == VR_RS100.TypeMainStatus.Start
                    || VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel || token.IsCancellationRequested) break;

                Thread.Sleep(TASK_CPU_SLEEP);
            }
        }

        /// <summary>
        /// 音声認識タスク（サブ）開始待ち
        /// </summary>
        /// <param name="token">キャンセルトークン</param>
        private static void WaitTaskStartSub(CancellationToken token, Function func)
        {
            // Same wait as WaitTaskStartMain, but advancing RunCounterSub.
            while (true)
            {
                RunCounterSub = func.IncrementCounter(RunCounterSub);

                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.Start
                    || VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel || token.IsCancellationRequested) break;

                Thread.Sleep(TASK_CPU_SLEEP);
            }
        }

        /// <summary>
        /// 変数クリア
        /// </summary>
        public static void ClearGlobal()
        {
            // Resets the shared request counter, the notification object, the model names and the
            // service flag; the index queue and the run counters are left as they are.
            _clientRequest = 0;
            _notificationData = new Notification();
            _nowModel = null;
            _nowModelFile = null;
            _useModel = null;
            _aliveService = true;
        }

        /// <summary>
        /// 音声認識状態遷移制御
        /// </summary>
        /// <param name="rubyDictation">音声認識クラス</param>
        /// <param name="mode">音声認識実行状態</param>
        /// <param name="modelName">言語モデル名</param>
        /// <param name="allData">未送信メッセージバッファ</param>
        /// <param name="newData">音声認識メッセージ構造体</param>
        /// <param name="taskSend">音声データ送信タスク</param>
        /// <param name="taskReceive">音声データ受信タスク</param>
        /// <param name="bufferReceive">受信バッファ</param>
        public static TranscribeMode TranscribeProcessing(RubyDictation rubyDictation, TranscribeMode mode, string modelName,
            ref RingBuffer<TranscribeData> allData, ref TranscribeData newData, ref Task taskSend,
            ref Task<WebSocketReceiveResult> taskReceive, ref byte[] bufferReceive)
        {
            // モード分岐
            switch (mode)
            {
                // 接続状態チェック。エラーの場合は、モード切替。
                case TranscribeMode.NoConnect:
                    // 音声認識エンジン接続
                    if (ConnectRubyDictation(rubyDictation, modelName))
                    {
                        // Called once per loop pass. Each call makes at most one state step and
                        // then, in the sending and waiting states, starts or polls the receive. A
                        // successful connect moves to Initial and clears the engine-disconnect
                        // notification.
                        mode = TranscribeMode.Initial;

                        // 音声認識エンジン切断通知消去
                        _notificationData.RepairNotification(Notification.TypeNotificationCode.TranscribeConnectEngine,
                            Notification.TypeNotificationCode.TranscribeDisconnectEngine);
                    }
                    else
                    {
                        // This method leaves ConnectFailed unchanged; each loop sets mode back to
                        // NoConnect itself (the sub loop after its service recovery).
                        mode = TranscribeMode.ConnectFailed;

                        // 音声認識エンジン接続失敗通知
                        _notificationData.WriteNotification(Notification.TypeNotificationCode.TranscribeDisconnectEngine, null);
                    }
                    break;

                    // データチェック・音声認識初期化。音声認識結果でエラーの場合、モード切替。
                case TranscribeMode.Initial:
                    // 言語モデルを切り替えた場合、モード切替
                    if (modelName != rubyDictation.UseModel)
                    {
                        // A model change seen between jobs closes the session, and the next call
                        // reconnects under the new model name.
                        DisConnectRubyDictation(rubyDictation);
                        mode = TranscribeMode.NoConnect;
                        break;
                    }

                    // 未送信データ有無
                    if (allData.IsEmpty == true || (taskSend != null && taskSend.IsCompleted == false))
                    {
                        // 送信データなし・送信中
                        break;
                    }

                    // 送信データ取得
                    allData.DequeueData(out newData);

                    // Nothing happens while the buffer is empty or an earlier send is still
                    // running, so a job begins only once its first chunk is queued. A Stop marker
                    // as the first chunk means the file yielded no audio after its header and
                    // counts as an error. Otherwise the text store is reset for the format, the
                    // format and filters are sent, and the chunk goes out.
                    if (newData.Stop == false)
                    {
                        // 音声認識初期化設定
                        rubyDictation.ResetTextData(newData.RecordingMethod);

                        // 音声認識初期化
                        if (InitRubyDictation(rubyDictation))
                        {
                            // データ送信
                            if (SendRubyDictation(rubyDictation, ref taskSend, newData.Buffer, newData.Size))
                            {
                                // From here on, the receive side is also polled at the end of
                                // every call.
                                mode = TranscribeMode.SendData;
                            }
                            else
                            {
                                Log.WriteLog("音声認識失敗。データ送信失敗。", Log.TypeNLog.Error);
                                mode = TranscribeMode.Error;
                            }
                        }
                        else
                        {
                            Log.WriteLog("音声認識失敗。イニシャル失敗。", Log.TypeNLog.Error);
                            mode = TranscribeMode.Error;
                        }
                    }
                    else
                    {
                        Log.WriteLog("音声認識失敗。音声認識データ異常。", Log.TypeNLog.Error);
                        mode = TranscribeMode.Error;
                    }
                    break;

                // 未送信データ有無
                case TranscribeMode.SendData:
                    // A canceled or faulted send ends the job as an error before the next chunk is
                    // looked at.
                    if (taskSend != null)
                    {
                        if (taskSend.IsCanceled || taskSend.IsFaulted)
                        {
                            Log.WriteLog("音声認識失敗。送信タイムアウトまたは送信失敗。", Log.TypeNLog.Error);
                            mode = TranscribeMode.Error;
                            break;
                        }
                    }

                    // 未送信データ有無
                    if (allData.IsEmpty == true || (taskSend != null && taskSend.IsCompleted == false))
                    {
                        // 送信データなし・送信中
                        break;
                    }

                    // 送信データ先削除データ有無チェック（削除データを検知させ、状態遷移させる。）
                    allData.PeekData(out newData);
                    // The next chunk is only peeked, so a format change leaves it queued while the
                    // session finishes through SendComplete.
                    if (newData.RecordingMethod != rubyDictation.RecordingMethod)
                    {
                        // フォーマット変更
                        Log.WriteLog("音声認識中断。フォーマット変更。", Log.TypeNLog.Warn);
                        mode = TranscribeMode.SendComplete;
                        break;
                    }

                    if (newData.Stop == true)
                    {
                        // The stop marker is removed before finishing, so it is not seen again.
                        allData.DequeueData(out newData);
                        mode = TranscribeMode.SendComplete;
                        break;
                    }

                    // A session running more than 121 minutes since StartTime is finished early,
                    // and chunks still queued are not sent in that session.
                    if ((DateTime.Now - rubyDictation.StartTime).TotalMinutes > 121)
                    {
                      Log.WriteLog("音声認識時間超過", Log.TypeNLog.Info);

                       mode = TranscribeMode.SendComplete;
                       break;
                    }
                    

                    // 送信データ取得
                    allData.DequeueData(out newData);

                    // データ送信
                    if (SendRubyDictation(rubyDictation, ref taskSend, newData.Buffer, newData.Size) == false)
                    {
                        Log.WriteLog("音声認識失敗。データ送信失敗。", Log.TypeNLog.Error);
                        mode = TranscribeMode.Error;
                    }
                    break;

                // 送信完了指示（最後の送信データに送信依頼の合わせて実施）・音声認識エラーの場合、モード切替。
                case TranscribeMode.SendComplete:
                    // The last send must finish before the engine is told that the audio is
                    // complete.
                    if (taskSend != null)
                    {
                        if (taskSend.IsCompleted == false)
                        {
                            break;
                        }
                    }

                    // 状態送信
                    if (rubyDictation.SendCompleteCommand() == 0)
                    {
                        // A return of 0 from SendCompleteCommand counts as success.
                        mode = TranscribeMode.CheckComplete;
                    }
                    else
                    {
                        Log.WriteLog("音声認識失敗。完了送信失敗。", Log.TypeNLog.Error);
                        mode = TranscribeMode.Error;
                    }
                    break;

                // 結果取得。音声認識エラーの場合、モード切替。
                case TranscribeMode.CheckComplete:

                    // 認識終了チェック
                    if (rubyDictation.CheckComplete() == true)
                    {
                        // Stays in CheckComplete, polling on each call, until the engine reports
                        // that recognition has finished.
                        mode = TranscribeMode.Complete;
                    }
                    break;

                // 成功
                case TranscribeMode.Complete:

                    // 言語モデルを切り替えた場合、モード切替
                    if (modelName != rubyDictation.UseModel)
                    {
                        // Complete lasts one call. The caller sees it once and saves the results,
                        // then the next call either reconnects for a new model or returns to
                        // Initial, ready for the next job on the same session.
                        DisConnectRubyDictation(rubyDictation);
                        mode = TranscribeMode.NoConnect;
                        break;
                    }

                    // 認識終了状態
                    mode = TranscribeMode.Initial;

                    break;

                // 接続失敗（切断状態）
                case TranscribeMode.ConnectFailed:
                    // Nothing is attempted while disconnected after a failed connect.
                    break;

                // 失敗（切断）
                case TranscribeMode.Error:
                // Error, and any unexpected value, closes the session so that the next call starts
                // again from NoConnect.
                default:
                    DisConnectRubyDictation(rubyDictation);
                    mode = TranscribeMode.NoConnect;
                    break;
            }

            // 送受信データ要求（送信完了前も受信を開始する必要有のため、各ステータスに分けない。）
            if(mode == TranscribeMode.SendData || mode == TranscribeMode.SendComplete || mode == TranscribeMode.CheckComplete)
            {
                // Receiving runs alongside sending because results can arrive before all the audio
                // is sent. A failed receive turns the step into Error, which the caller reports as
                // a failed job.
                if(ReceiveRubyDictation(rubyDictation, ref taskReceive, ref bufferReceive) == false)
                {
                    Log.WriteLog("音声認識失敗。受信失敗。", Log.TypeNLog.Error);
                    mode = TranscribeMode.Error;
                }
            }
            
            return mode;
        }

        /// <summary>
        /// 音声認識エンジン言語モデルチェック
        /// </summary>
        /// <param name="modelName">言語モデル名</param>
        /// <returns>戻り値</returns>
        public static bool CheckTranscribeModel(string modelName)
        {
            // True when either loop's session reports the given model name; each value is
            // refreshed on every pass of its loop.
            if (modelName == _nowModel || modelName == _nowModelFile) return true;
            return false;
        }

        /// <summary>
        /// 音声認識対象インデックス追加
        /// </summary>
        /// <param name="index">音声認識対象インデックス</param>
        public static void EnqueueServerData(InfoIndex index)
        {
            // Called from outside to feed the main loop; CheckMaxTranscribing lets callers first
            // see whether the queue is at its limit.
            _queueTranscribing.EnqueueData(index);
        }

        /// <summary>
        /// 音声認識対象インデックスのバッファチェック
        /// </summary>
        public static bool CheckMaxTranscribing()
        {
            return _queueTranscribing.IsMax;
        }

        /// <summary>
        /// クライアント通知からのテキスト化要求通知
        /// </summary>
        public static void ClientTranscribeRequest()
        {
            _clientRequest++;
        }

        /// <summary>
        /// 音声認識エンジンセッション接続
        /// </summary>
        /// <param name="rubyDictation">RubyDictation音声認識機能インスタンス</param>
        /// <param name="modelName">言語モデル名</param>
        private static bool ConnectRubyDictation(RubyDictation rubyDictation, string modelName)
        {
            bool result = false;
            RubyDictation.TypeErrorCode err = RubyDictation.TypeErrorCode.Success;
            // Returns true only after Connect succeeds and a status command then answers 0.
            int retryCount = RUBY_DICTATION_INIT_RETRY_COUNT;

            err = rubyDictation.Connect(modelName);

            // 接続成功時のみ接続状態チェック
            if (err == 0)
            {
                // 初回のみ遅延をかける接続状態チェック
                Thread.Sleep(RUBY_DICTATION_INIT_DELAY_INTERVAL);

                while (true)
                {
                    err = rubyDictation.SendStatusCommand();

                    // 正常応答で成功終了
                    if (err == 0)
                    {
                        result = true;

                        // A null model name is logged under a fixed model name string.
                        if (modelName == null)
                        {
                            Log.WriteLog(String.Format("RubyDictation接続。言語モデル：{0}", "ja_telleza_draviria"), Log.TypeNLog.Info);
                        }
                        else
                        {
                            Log.WriteLog(String.Format("RubyDictation接続。言語モデル：{0}", modelName), Log.TypeNLog.Info);
                        }
                            
                        break;
                    }
                    // 初期化中のみ再接続
                    else if (err == RubyDictation.TypeErrorCode.Initialize)
                    {
                        // Only TypeErrorCode.Initialize is retried; any other error ends the
                        // attempt at once.
                        retryCount--;

                        if (retryCount == 0)
                        {
                            Log.WriteLog("RubyDictation接続失敗。タイムアウト。", Log.TypeNLog.Error);
                            break;
                        }

                        Thread.Sleep(RUBY_DICTATION_INIT_RETRY_INTERVAL);
                    }
                    // 以外エラー
                    else
                    {
                        Log.WriteLog("RubyDictation接続失敗。音声認識不可。", Log.TypeNLog.Error);
                        break;
                    }
                }
            }
            else
            {
                Log.WriteLog("RubyDictation接続失敗。", Log.TypeNLog.Error);
            }

            return result;
        }

        /// <summary>
        /// 音声認識エンジンセッション切断
        /// </summary>
        /// <param name="rubyDictation">RubyDictation音声認識機能インスタンス</param>
        private static bool DisConnectRubyDictation(RubyDictation rubyDictation)
        {
            // Sends the stop command and then closes, whatever the session state, and always
            // returns true.
            rubyDictation.SendStopCommand();
            rubyDictation.Close();
            Log.WriteLog("RubyDictation切断。", Log.TypeNLog.Info);
            return true;
        }

        /// <summary>
        /// 音声認識エンジン初期化設定
        /// </summary>
        /// <param name="rubyDictation">RubyDictation音声認識機能インスタンス</param>
        private static bool InitRubyDictation(RubyDictation rubyDictation)
        {
            // Only a failure of SendFormatCommand fails initialisation. The two text filter
            // commands are tried only after it succeeds, and their failures are logged as
            // warnings. The name-to-kana filter follows the PersonalNameKatakanaConversion
            // setting, while punctuation is always requested.
            RubyDictation.TypeErrorCode err = rubyDictation.SendFormatCommand();

            if (err == 0)
            {
                // 人名・地名カタカナ変換
                if (rubyDictation.SendTextFilterCommand(
                    RubyDictation.TypeRubyDictationTextFilter.ToKanaName, VR_RS100.SettingData.PersonalNameKatakanaConversion) != 0)
                {
                    Log.WriteLog("音声認識結果整形プラグイン失敗。人名・地名カタカナ変換。", Log.TypeNLog.Warn);
                }
            }

            if (err == 0)
            {
                // 句読点の付与
                if (rubyDictation.SendTextFilterCommand(
                    RubyDictation.TypeRubyDictationTextFilter.AddPunctuation, true) != 0)
                {
                    Log.WriteLog("音声認識結果整形プラグイン失敗。句読点の付与。", Log.TypeNLog.Warn);
                }
            }

            if (err != 0)
            {
                Log.WriteLog("音声認識初期化失敗。フォーマット失敗。", Log.TypeNLog.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 音声認識エンジン送信
        /// </summary>
        /// <param name="rubyDictation">RubyDictation音声認識機能インスタンス</param>
        /// <param name="taskSend">送信スレッド</param>
        /// <param name="buffer">送信データ</param>
        /// <param name="size">バイト数</param>
        private static bool SendRubyDictation(RubyDictation rubyDictation, ref Task taskSend, byte[] buffer, int size)
        {
            RubyDictation.TypeErrorCode err = RubyDictation.TypeErrorCode.Success;

            // A null buffer or a non-positive size sends nothing and counts as success, leaving
            // taskSend unchanged.
            if (buffer != null && size > 0)
            {
                err = rubyDictation.SendData(ref taskSend, buffer, size);

                if (err != RubyDictation.TypeErrorCode.Success)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 音声認識エンジン受信
        /// </summary>
        /// <param name="rubyDictation">RubyDictation音声認識機能インスタンス</param>
        /// <param name="taskReceive">受信スレッド</param>
        /// <param name="buffer">受信データ</param>
        private static bool ReceiveRubyDictation(RubyDictation rubyDictation, ref Task<WebSocketReceiveResult> taskReceive, ref byte[] buffer)
        {
            // Non-blocking receive pump. With no pending receive it starts one; with a finished
            // one it assembles the whole message and passes it to ConvertText; with one still
            // running it returns true and does nothing. A finished receive is always cleared, so
            // the next call starts a new one.
            Function func = new Function();
            bool error = false;

            try
            {
                // 受信チェック
                if (taskReceive == null)
                {
                    if (rubyDictation.ReceiveData(ref taskReceive, ref buffer) != 0)
                    {
                        return false;
                    }
                }
                else if (taskReceive.IsCompleted == true)
                {
                    int start; // 受信済み位置の記録
                    if (taskReceive.Status == TaskStatus.RanToCompletion)
                    {
                        // Only the bytes the receive reported are copied, because the buffer may
                        // hold older data past Count.
                        byte[] total = new byte[taskReceive.Result.Count];
                        Array.Copy(buffer, 0, total, 0, taskReceive.Result.Count);

                        // 受信終了チェック
                        while (taskReceive.Result.EndOfMessage == false)
                        {
                            // A message larger than the buffer arrives in parts, and the rest is
                            // read synchronously and appended. For example, if a 200000-byte
                            // message fills the 131072-byte buffer first, a second read of 68928
                            // bytes follows and total grows to 200000.
                            Log.WriteLog("音声認識データ受信。バッファ超過", Log.TypeNLog.Info);

                            if ((rubyDictation.ReceiveDataSync(ref taskReceive, ref buffer)) == true)
                            {
                                // start keeps the length before growth, so the new part is copied
                                // after the bytes already collected.
                                start = total.Length;
                                Array.Resize(ref total, start + taskReceive.Result.Count);
                                Array.Copy(buffer, 0, total, start, taskReceive.Result.Count);

                                Log.WriteLog(String.Format("音声認識データ受信。バッファ超過分。{0}byte", taskReceive.Result.Count), Log.TypeNLog.Info);
                            }
                            else
                            {
                                // A failed follow-up read marks an error, but the partial data
                                // collected so far is still passed to ConvertText.
                                error = true;
                                break;
                            }
                        }

                        rubyDictation.ConvertText(total, total.Length);
                    }
                    else
                    {
                        // A canceled or faulted receive task counts as a receive failure.
                        error = true;
                        Log.WriteLog("音声認識失敗。受信タスク異常。", Log.TypeNLog.Warn);
                    }

                    // 後始末
                    taskReceive = null;
                }
            }
            catch(Exception ex)
            {
                // Any exception also clears the pending receive, so a later call can start a new
                // one.
                error = true;
                Log.WriteLog(String.Format("音声認識失敗。データ受信処理失敗。{0}", ex.Message), Log.TypeNLog.Error);
                taskReceive = null;
            }

           
            return !error;
        }

        /// <summary>
        /// 選択テキスト化リスト取得
        /// </summary>
        private static bool GetTranscriptionList(string dbPassword, ref List<long> list)
        {
            // Opens the database, fills list with the manual request ids through
            // SelectTranscriptionManual and always closes the connection; a non-zero code from
            // either step returns false.
            SQLiteDB sqliteDB = new SQLiteDB();
            Function func = new Function();

            // DB接続
            SQLiteDB.TypeSqliteErrorCode errSql = sqliteDB.ConnectionOpen("index_caltevex.db", dbPassword);

            // 取得
            if (errSql == 0)
            {
                errSql = sqliteDB.SelectTranscriptionManual(ref list);
            }

            // DB切断
            sqliteDB.ConnectionClose();

            if (errSql != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// テキスト化インデックス取得
        /// </summary>
        /// <param name="index">taskIndexDBWriteへ引き継いだIndexクラスオブジェクト</param>
        /// <param name="path">音声ファイル</param>
        private static bool GetTranscriptionIndex(string dbPassword, ref InfoIndex index, out string path)
        {
            // path stays null unless the row names a file that exists under the Voice folder of
            // VoicePath.
            path = null;

            SQLiteDB sqliteDB = new SQLiteDB();
            Function func = new Function();

            // DB接続
            SQLiteDB.TypeSqliteErrorCode errSql = sqliteDB.ConnectionOpen("index_caltevex.db", dbPassword);

            // 取得
            if (errSql == 0)
            {
                // SelectIndex receives the index that the caller prepared with only Id set.
                errSql = sqliteDB.SelectIndex(ref index);
            }

            // DB切断
            sqliteDB.ConnectionClose();

            if (errSql != 0)
            {
                return false;
            }

            // ファイル名指定なし
            if (index.FileName == null || index.FileName.Length == 0)
            {
                // A row with no file name still returns true; the caller sees the null path and
                // saves an Error result.
                Log.WriteLog(String.Format("選択テキスト化対象ファイルなし。{0}", index.FileName), Log.TypeNLog.Info);

                return true;
            }

            // 指定ファイルがサーバに存在しない場合、パスなし
            string dir = String.Format("{0}\\{1}\\{2}",
                ConfigData.Data.VoicePath,
                "Voice",
                index.FileName);

            if (func.FileExists(dir) == false)
            {
                Log.WriteLog(String.Format("選択テキスト化対象ファイルなし。{0}", dir), Log.TypeNLog.Info);

                return true;
            }
            else
            {
                path = dir;
                return true;
            }
        }

        /// <summary>
        /// 送信データサイズ計算
        /// </summary>
        /// <param name="path">音声ファイルパス</param>
        /// <param name="recordingMethod">音声フォーマット</param>
        private static long GetSendBufferSize(string path, InfoIndex.TypeRecordingMethod recordingMethod)
        {
            // The chunk size is ManualBuffer tenths of the GetVoiceSize1s value. For example, if
            // GetVoiceSize1s returns 16000 and ManualBuffer is 5, dataSize is 1600 and each chunk
            // is 8000 bytes. If either factor is not positive, the whole file length is used, so
            // the audio is read in a single chunk followed by the end marker.
            Function func = new Function();

            // 音声ファイルサイズを取得
            int dataSize = func.GetVoiceSize1s(recordingMethod) / TASK_CPU_SLEEP_RES;

            // 設定額が0以下の場合、1回当たりの送信処理に足りないため
            if (ConfigData.Data.RubyDictation.ManualBuffer > 0 && dataSize > 0)
            {
                return ConfigData.Data.RubyDictation.ManualBuffer * dataSize;
            }
            else
            {
                FileInfo fi = new FileInfo(path);
                return fi.Length;
            }
        }
        
        /// <summary>
        ///  未処理の音声認識対象インデックス取得
        /// </summary>
        /// <param name="dbPassword">DBパスワード</param>
        /// <param name="limit">結果最大格納数</param>
        /// <param name="listNotTranscribed">返却用リスト</param>
        /// <returns></returns>
        private static bool GetNotTranscribedIndex(string dbPassword, int limit, ref List<InfoIndex> listNotTranscribed)
        {
            // Scans every row returned for the fixed bounds and keeps those whose result is
            // neither Transcribed nor Error, appending them to the list passed in. Returns false
            // if the connection or the query fails, in which case nothing is added.
            bool result = true;
            SQLiteDB db;
            List<InfoIndex> dbData = new List<InfoIndex>();
            db = new SQLiteDB();

            if (db.ConnectionOpen("index_caltevex.db", dbPassword) == 0)
            {
                // 全データ取得
                if (db.SelectIndex(ref dbData, 20000101000000, 20991231000000) == 0)
                {
                    for (int i = 0; i < dbData.Count; i++)
                    {
                        if (dbData[i].TranscribeResult != InfoIndex.TypeTranscribeResult.Transcribed
                            && dbData[i].TranscribeResult != InfoIndex.TypeTranscribeResult.Error)
                        {
                            listNotTranscribed.Add(dbData[i]);
                        }
                        // The limit is checked after each row, so the scan ends once the cap is
                        // reached; with a limit of 500 and 800 pending rows, only the first 500 in
                        // query order are kept.
                        if (listNotTranscribed.Count >= limit) break;
                    }
                }
                else
                {
                    result = false;
                }

                // The connection is closed only when it was opened.
                db.ConnectionClose();
            }
            else
            {
                result = false;
            }

            if (result == true)
            {
                Log.WriteLog(string.Format("音声認識未完了インデックス取得。対象：{0}件", listNotTranscribed.Count), Log.TypeNLog.Info);
            }
            else
            {
                Log.WriteLog("音声認識未完了インデックス取得失敗。", Log.TypeNLog.Warn);
            }

            return result;
        }
    }
}
