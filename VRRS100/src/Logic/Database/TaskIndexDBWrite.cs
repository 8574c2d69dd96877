/*
 * Runs a polling loop on a worker thread that drains two in-memory queues into the local SQLite
 * database: transcription results queued by EnqueueIndex and notifications queued by
 * EnqueueNotification. Each pass also services one pending client edit held in _rqUpdateIndex,
 * which SetClientRequest fills and GetClientResponse reads back once its Status is Complete. The
 * record-count and capacity checks only mark index rows through the delete path of UpdateIndex,
 * and FileDelete later removes the marked audio files and their rows in batches. Any step
 * returning false skips the remaining steps of that pass and counts toward the repeated-error
 * alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VRRS100.Logic.Sys;
using VRRS100.Json;
using VRRS100.Info;
using static VRRS100.Logic.Sys.Notification;

namespace VRRS100.Logic.Database
{
    /// <summary>
    /// All members are static, so the queues, the client request slot and the Notification list are
    /// shared between the worker loop in TaskDatabaseMain and any thread calling the public
    /// methods. ClearGlobal replaces the queues and the notification helper.
    /// </summary>
    public class TaskIndexDBWrite
    {
        #region Private Variable

        /// <summary>
        /// リングバッファ
        /// </summary>
        private static RingBuffer<InfoIndex> _queueIndex = new RingBuffer<InfoIndex>(RING_BUFFER_NAME_INDEX);
        
        /// <summary>
        /// Single-slot mailbox for one client update request, whose Status moves NoRequest, then
        /// Request in SetClientRequest, then Complete in ClientRQUpdateIndex. It is a struct, so
        /// the code writes its fields directly on the static field; a local copy would not see or
        /// publish changes.
        /// </summary>
        private static RequestUpdateIndex _rqUpdateIndex = new RequestUpdateIndex();

        /// <summary>
        /// Notification queue, built with no name and passed MAX_NOTIFICATION_DATA_SHOW;
        /// WriteNotification drains it into the database.
        /// </summary>
        private static RingBuffer<NotificationInfo> _queueNotification = new RingBuffer<NotificationInfo>(null, MAX_NOTIFICATION_DATA_SHOW);
        
        /// <summary>
        /// Helper through which failing steps raise coded notifications (WriteNotification), the
        /// loop builds the special database-error alert (SetSpecialNotification), and read
        /// notifications are cleared (ClearExistShowList).
        /// </summary>
        private static Notification _notificationData = new Notification();

        #endregion

        /// <summary>
        /// タスク実行回数
        /// </summary>
        public static ulong RunCounter { get; private set; } = 0;

        /// <summary>
        /// 通知情報
        /// </summary>
        public static List<JsonWebAPINotificationData> Notification { get; private set; } = new List<JsonWebAPINotificationData>();

        /// <summary>
        /// インデックス作成中
        /// </summary>
        private static bool WritingIndex { get; set; } = false;

        /// <summary>
        /// リングバッファ名インデックス
        /// </summary>
        private const string RING_BUFFER_NAME_INDEX = "データベース追加(インデックス情報)";

        /// <summary>
        /// Seconds between capacity and retention checks. lastTime starts at DateTime.MinValue, so
        /// the first pass always runs them. CheckCapacity advances lastTime only when it marked
        /// nothing, so the 10-minute wait counts from the last check that found capacity within
        /// limits.
        /// </summary>
        private const int FILE_DELETE_INTERVAL_SEC = 600;

        private const int FILE_DELETE_CYCLE = 10;

        /// <summary>
        /// Consecutive failed passes, about 100 ms apart, before the special database-error alert
        /// is raised. The test uses ==, so the alert fires once per failure streak, at the tenth
        /// failure.
        /// </summary>
        private const int DATABASE_ERROR_COUNT = 10;

        /// <summary>
        /// Consecutive failed file-existence checks before the database-missing request. The checks
        /// run every 50 passes, so three misses span roughly 150 passes.
        /// </summary>
        private const int DATABASE_ERROR_FILE_COUNT = 3;

        /// <summary>
        /// タスクのスリープ時間(ミリ秒)
        /// </summary>
        private const int TASK_CPU_SLEEP = 100;

        /// <summary>
        /// Limit on stored notifications with Show visibility, also the row limit for the list
        /// loaded into Notification.
        /// </summary>
        private const int MAX_NOTIFICATION_DATA_SHOW = 99;

        /// <summary>
        /// Same limit for Hide notifications, trimmed separately by DeleteNotification.
        /// </summary>
        private const int MAX_NOTIFICATION_DATA_HIDE = 99;

        /// <summary>
        /// Byte multipliers: VoiceCapacityLimit and the 100 MB warning margin are in megabytes, and
        /// StorageCapacity is in gigabytes.
        /// </summary>
        private const long SIZE_MEGA_BYTE = 1048576;
        private const long SIZE_GIGA_BYTE = 1073741824;
        /// <summary>
        /// データベースタスク
        /// </summary>
        /// <returns>エラーコード</returns>
        public static int TaskDatabaseMain(System.Threading.CancellationToken token, string dbPassword)
        {
            // Reset on every start so GetTaskCounter and the 50-pass file check start from zero.
            // WaitTaskStart keeps incrementing it while waiting, so the 50-pass schedule is not
            // aligned to the first loop pass.
            RunCounter = 0;
            // Drops any request object left from a previous run before ClearClientRequest sets the
            // NoRequest state.
            _rqUpdateIndex = new RequestUpdateIndex();

            bool sts;
            // delete starts true so the first pass runs FileDelete and clears rows that were
            // already marked before start. FileDelete sets it false once no marked rows remain.
            bool delete = true;
            // delLog lets FileDelete log only the first per-file failure. It is re-armed whenever
            // the marked list comes back empty.
            bool delLog = true;
            // Set by WriteIndex to the number of Success items it tried to insert this pass. The
            // record-count limit is checked only when it is above zero.
            int count = 0;
            int errorCount = 0;
            int errorFileCount = 0;
            
            // MinValue makes the first interval far exceed FILE_DELETE_INTERVAL_SEC, so capacity
            // and retention run on the first pass.
            DateTime lastTime = DateTime.MinValue;
            TimeSpan spanTime;

            Function func = new Function();

            // Called before the start wait, so a request set before the worker starts is discarded
            // rather than applied.
            ClearClientRequest();

            // Blocks, 100 ms per poll, until the main status reaches Start or CreateModel, or
            // cancellation is requested.
            WaitTaskStart(token, func);

            try
            {
                // Turns a cancellation received during the wait into OperationCanceledException,
                // which the catch below logs at Info level instead of Error.
                token.ThrowIfCancellationRequested();

                // Runs until cancellation or an unexpected exception. Every step's result flows
                // through sts, so a failing step skips all later steps in the same pass; the next
                // pass starts again from WriteIndex.
                while (true)
                {
                    // This counter drives the every-50-passes database file check below and is
                    // what GetTaskCounter reports.
                    RunCounter = func.IncrementCounter(RunCounter);

                    // A normal exit through this break returns 0, the same value as the exception
                    // paths.
                    if (token.IsCancellationRequested) { break; }


                    // インデックス追加
                    sts = WriteIndex(func, dbPassword, out count);

                    // クライアント要求
                    if (sts) { sts = ClientRQUpdateIndex(dbPassword, ref delete); }

                    // 件数オーバーチェック
                    if (sts && !delete)
                    {
                        // Skipped when a deletion is already pending or when no Success result was
                        // inserted this pass. A pass that only handled ErrorRetry or update items
                        // leaves count at 0.
                        if (count > 0)
                        {
                            // Can set delete to true after marking excess rows, which makes
                            // FileDelete run later in this same pass.
                            sts = CheckFileCount(dbPassword, ref delete);
                        }
                    }

                    // 一定間隔経過
                    spanTime = DateTime.Now - lastTime;
                    if (sts)
                    {
                        // Both checks mark rows; delete is then forced true so FileDelete picks up
                        // whatever they marked in this pass rather than waiting for another
                        // trigger.
                        if (spanTime.TotalSeconds >= FILE_DELETE_INTERVAL_SEC)
                        {
                            // 容量オーバーチェック
                            sts = CheckCapacity(dbPassword, ref lastTime);

                            // 保存期間オーバーチェック
                            if (sts) { sts = CheckFileSavePeriod(dbPassword); }

                            // 音声ファイル削除を高速化
                            delete = true;
                        }
                    }

                    // 音声ファイル削除
                    if (sts)
                    {
                        // delete stays true while marked rows remain. FileDelete then runs every
                        // 100 ms pass, removing up to 10 files each time, until its list comes
                        // back empty.
                        if (delete)
                        {
                            sts = FileDelete(dbPassword, ref delete, ref delLog);
                        }
                    }

                    // 通知追加
                    if (sts) { sts = WriteNotification(dbPassword); }

                    // エラー回数チェック
                    if (!sts)
                    {
                        // Pre-increment with == raises the alert exactly once, at the tenth
                        // consecutive failing pass; further failures keep counting without
                        // repeating it.
                        if (++errorCount == DATABASE_ERROR_COUNT)
                        {
                            // Empties the visible list first so the special alert is the only
                            // entry shown.
                            ClearNotification();
                            JsonWebAPINotificationData notice = _notificationData.SetSpecialNotification(TypeNotificationCode.SpecialDatabaseError);
                            // SetSpecialNotification may return null; the list is then left empty.
                            if (notice != null)
                            {
                                Notification.Add(notice);
                            }

                            Log.WriteLog("データベースエラー。", Log.TypeNLog.Error);
                        }
                    }
                    else
                    {
                        // Any fully successful pass resets the streak, so the alert can fire again
                        // after ten new consecutive failures.
                        errorCount = 0;
                    }

                    // データベースファイル確認
                    if (RunCounter % 50 == 0)
                    {
                        // A missing file increments the miss streak and finding both files resets
                        // it to zero.
                        if(!CheckDatabaseFile(func))
                        {
                            ++errorFileCount;
                        }
                        else
                        {
                            errorFileCount = 0;
                        }

                        // Equality fires the request once, at the third consecutive miss. Later
                        // misses do not repeat it until a successful check resets the count.
                        if (errorFileCount == DATABASE_ERROR_FILE_COUNT)
                        {
                            ClearNotification();
                            JsonWebAPINotificationData notice = _notificationData.SetSpecialNotification(TypeNotificationCode.SpecialDatabaseError);
                            if (notice != null)
                            {
                                Notification.Add(notice);
                            }

                            Log.WriteLog("データベースエラー。データベースファイルなし。", Log.TypeNLog.Error);
                            // Hands the missing-database condition to the main class; this loop
                            // keeps running afterwards.
                            VR_RS100.DatabaseNoneRequest();
                        }
                    }

                    // Fixed pause between passes, so one pass runs about every 100 ms plus the
                    // time its database work takes.
                    System.Threading.Thread.Sleep(TASK_CPU_SLEEP);
                }
            }
            catch (System.OperationCanceledException en)
            {
                // Cancellation, whether during the wait or thrown by a called step, ends the task
                // with an Info log.
                Log.WriteLog(string.Format("データベースタスクキャンセル。{0}", en.Message), Log.TypeNLog.Info);
            }
            catch (Exception e)
            {
                // Any other exception ends the loop for good; this method does not restart it.
                Log.WriteLog(string.Format("データベース異常。{0}", e.Message), Log.TypeNLog.Error);
            }

            // Always 0; the reason the task ended can only be read from the log.
            return 0;
        }

        /// <summary>
        /// タスク数取得
        /// </summary>
        /// <returns>タスク数</returns>
        public static ulong GetTaskCounter()
        {
            // Same value as RunCounter, which advances during the start wait as well as in the
            // main loop.
            return RunCounter;
        }

        /// <summary>
        /// タスク開始待ち
        /// </summary>
        private static void WaitTaskStart(System.Threading.CancellationToken token, Function func)
        {
            while (true)
            {
                // Counting during the wait lets GetTaskCounter show that the task is alive before
                // the main loop starts.
                RunCounter = func.IncrementCounter(RunCounter);

                // CreateModel also releases the wait, so database work runs both in normal
                // operation and in that status.
                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.Start
                    || VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel
                    || token.IsCancellationRequested)
                {
                    break;
                }

                System.Threading.Thread.Sleep(TASK_CPU_SLEEP);
            }
        }

        /// <summary>
        /// グローバル情報クリア
        /// </summary>
        public static void ClearGlobal()
        {
            // Replaces the queues instead of emptying them, so anything queued before this call is
            // dropped. The Notification list property is not touched here.
            _queueIndex = new RingBuffer<InfoIndex>(RING_BUFFER_NAME_INDEX);

            _rqUpdateIndex = new RequestUpdateIndex();

            _queueNotification = new RingBuffer<NotificationInfo>(null, MAX_NOTIFICATION_DATA_SHOW);
            _notificationData = new Notification();
        }

        /// <summary>
        /// インデックス列に音声認識結果を追加
        /// </summary>
        /// <param name="index">音声認識結果</param>
        public static void EnqueueIndex(InfoIndex index)
        {
            // Producer side; the worker drains this queue in WriteIndex on its next pass.
            _queueIndex.EnqueueData(index);
        }

        /// <summary>
        /// インデックス作成中かどうかチェック
        /// </summary>
        /// <returns>判定</returns>
        public static bool ExistWritingIndex()
        {
            // Reports true while results are queued or while WriteIndex is busy between dequeues,
            // so a caller can wait until every queued result has been stored. WritingIndex is
            // cleared in WriteIndex's finally block.
            if (_queueIndex.IsEmpty && !WritingIndex) { return false; }

            return true;
        }

        /// <summary>
        /// インデックス作成
        /// </summary>
        /// <returns>判定</returns>
        private static bool WriteIndex(Function func, string dbPassword, out int count)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            count = 0;

            // WritingIndex is raised only when there is work and is cleared in finally, even after
            // an exception.
            if (!_queueIndex.IsEmpty)
            {
                WritingIndex = true;

                try
                {
                    // 接続開始
                    res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // Drains the queue, including items added while it runs. Each item gets
                        // its own transaction, so a failure rolls back that item only and stops
                        // the drain, leaving the remaining items queued for the next pass.
                        while (!_queueIndex.IsEmpty)
                        {
                            // A false dequeue skips the iteration without opening a transaction.
                            if (_queueIndex.DequeueData(out InfoIndex info))
                            {
                                // トランザクション開始
                                res = sqlite.BeginTransaction();

                                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                                {
                                    if (info.TranscribeResult == InfoIndex.TypeTranscribeResult.ErrorRetry)
                                    {
                                        // id stays -1 when SelectIndex finds no matching row. That
                                        // path only logs a warning and leaves res Success, so the
                                        // empty transaction commits.
                                        long id = -1;
                                        sqlite.SelectIndex(ref id, info);

                                        if (id >= 0)
                                        {
                                            // Builds the same transcribeResult request a client
                                            // would send, so the retry goes through
                                            // InsertTranscriptionManual, followed by
                                            // ClientTranscribeRequest.
                                            JsonWebAPIUpdateIndex updateInfo = new JsonWebAPIUpdateIndex();
                                            updateInfo.Type = "transcribeResult";
                                            updateInfo.Id = new long[] { id };
                                            res = sqlite.InsertTranscriptionManual(updateInfo);

                                            Logic.Transcribe.TaskTranscribe.ClientTranscribeRequest();
                                        }
                                        else
                                        {
                                            Logic.Sys.Log.WriteLog("音声認識失敗。選択テキストリトライ失敗。", Logic.Sys.Log.TypeNLog.Warn);
                                        }
                                    }
                                    else if (info.TranscribeResult == InfoIndex.TypeTranscribeResult.NoTranscribe)
                                    {
                                        // インデックス情報挿入
                                        res = sqlite.InsertIndex(info);
                                        // Counted whatever the insert result, because a failed
                                        // insert stops the drain anyway and the pass fails before
                                        // count is used.
                                        count++;

                                        // The file at FileServerPath is deleted only after
                                        // InsertIndex succeeds and only when a path was given.
                                        // DeleteFile gets false as its second argument here, while
                                        // FileDelete passes true.
                                        if (res == SQLiteDB.TypeSqliteErrorCode.Success
                                            && info.FileServerPath != null
                                            && info.FileServerPath != string.Empty)
                                        {
                                            Logic.Sys.Log.WriteLog(string.Format("インデックス作成。{0}", info.FileServerPath), Log.TypeNLog.Info);

                                            func.DeleteFile(info.FileServerPath, false);
                                        }
                                    }
                                    else
                                    {
                                        // Any other result updates the existing row. When the row
                                        // id is known (Id >= 0), the pending manual retry entry
                                        // for it is removed in the same transaction.
                                        res = sqlite.UpdateIndex(info);

                                        // 音声認識情報リトライ削除
                                        if (res == SQLiteDB.TypeSqliteErrorCode.Success
                                            && info.Id >= 0)
                                        {
                                            res = sqlite.DeleteTranscriptionManual(info.Id);
                                        }
                                    }
                                }

                                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                                {
                                    // トランザクション終了
                                    res = sqlite.CommitTransaction();
                                }
                                else
                                {
                                    // break leaves later items queued, and res keeps the failure
                                    // so the notification and false return below still follow.
                                    sqlite.RollbackTransaction();
                                    break;
                                }
                            }
                        }
                    }
                    
                    // 接続終了
                    sqlite.ConnectionClose();

                    // Covers a failed open, begin, statement or commit. A failed open skips the
                    // loop but still reaches ConnectionClose before this check.
                    if (res != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // Raises the index-insert error notification; the false return also adds
                        // to the loop's error streak.
                        _notificationData.WriteNotification(TypeNotificationCode.DatabaseIndexInsertError);
                        Log.WriteLog("データベースエラー。インデックス追加失敗。", Log.TypeNLog.Error);

                        return false;
                    }

                }
                catch(Exception e)
                {
                    _notificationData.WriteNotification(TypeNotificationCode.DatabaseIndexInsertError);
                    Log.WriteLog(string.Format("データベースエラー。インデックス追加失敗。{0}",e.Message), Log.TypeNLog.Error);

                    return false;
                }
                finally
                {
                    WritingIndex = false;
                }
            }

            // An empty queue counts as success and opens no connection.
            return true;
        }

        /// <summary>
        /// クライアント要求結果
        /// </summary>
        /// <param name="result">結果</param>
        /// <returns>要求状態</returns>
        public static InfoIndex.TypeUpdateIndexStatus GetClientResponse(ref SQLiteDB.TypeSqliteErrorCode result)
        {
            // Result is copied out only when Status is Complete; until then the caller's variable
            // is left untouched. Status is not reset here, so a finished request stays Complete
            // until the next SetClientRequest or ClearClientRequest.
            if (_rqUpdateIndex.Status == InfoIndex.TypeUpdateIndexStatus.Complete)
            {
                result = _rqUpdateIndex.Result;
            }

            return _rqUpdateIndex.Status;
        }

        /// <summary>
        /// クライアント要求を設定
        /// </summary>
        /// <param name="index">インデックス情報</param>
        public static void SetClientRequest(JsonWebAPIUpdateIndex index)
        {
            // Overwrites any request not yet processed, because the slot holds one request at a
            // time. Result is reset to Success so a stale result from the previous request is not
            // reported.
            _rqUpdateIndex.UpdateIndex = index;
            _rqUpdateIndex.Result = SQLiteDB.TypeSqliteErrorCode.Success;
            _rqUpdateIndex.Status = InfoIndex.TypeUpdateIndexStatus.Request;
        }

        public static void ClearClientRequest()
        {
            // Returns the slot to NoRequest, so ClientRQUpdateIndex ignores it and
            // GetClientResponse reports NoRequest.
            _rqUpdateIndex.UpdateIndex = null;
            _rqUpdateIndex.Result = SQLiteDB.TypeSqliteErrorCode.Success;
            _rqUpdateIndex.Status = InfoIndex.TypeUpdateIndexStatus.NoRequest;
        }

        /// <summary>
        /// クライアントリクエスト情報更新インデックス
        /// </summary>
        /// <param name="delete">削除フラグ</param>
        /// <returns>判定</returns>
        private static bool ClientRQUpdateIndex(string dbPassword, ref bool delete)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;

            // Only the Request state is acted on; NoRequest and Complete leave the slot unchanged
            // and return at once.
            if (_rqUpdateIndex.Status == InfoIndex.TypeUpdateIndexStatus.Request)
            {
                bool transaction = false;

                // A request without a payload completes immediately with Success and never opens
                // the database.
                if(_rqUpdateIndex.UpdateIndex == null)
                {
                    _rqUpdateIndex.Result = SQLiteDB.TypeSqliteErrorCode.Success;
                    _rqUpdateIndex.Status = InfoIndex.TypeUpdateIndexStatus.Complete;

                    return true;
                }

                try
                {
                    // 接続開始
                    res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // トランザクション開始
                        res = sqlite.BeginTransaction();
                        transaction = res == SQLiteDB.TypeSqliteErrorCode.Success;

                        if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                // UpdateIndex applies the change for every Type inside this
                                // transaction. transcribeResult and delete then take the extra
                                // steps below.
                                res = UpdateIndex(sqlite, _rqUpdateIndex.UpdateIndex);
                            }

                            if (_rqUpdateIndex.UpdateIndex.Type == "transcribeResult")
                            {
                                // Queues a manual transcription entry for the listed ids, then
                                // signals the transcription task through ClientTranscribeRequest.
                                res = sqlite.InsertTranscriptionManual(_rqUpdateIndex.UpdateIndex);

                                Logic.Transcribe.TaskTranscribe.ClientTranscribeRequest();
                            }
                            else if (_rqUpdateIndex.UpdateIndex.Type == "delete")
                            {
                                // Raises the caller's flag only; UpdateIndex has already marked
                                // the rows. With delete true, the main loop skips the count check
                                // and runs FileDelete in this same pass.
                                delete = true;
                            }
                        }

                        if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            // トランザクション終了
                            res = sqlite.CommitTransaction();
                        }
                        else
                        {
                            sqlite.RollbackTransaction();
                        }
                    }

                    // 接続終了
                    transaction = false;
                    sqlite.ConnectionClose();
                }
                catch(Exception e)
                {
                    Log.WriteLog(string.Format("データベースエラー。クライアント要求失敗。{0}",e.Message), Log.TypeNLog.Error);

                    if (transaction)
                    {
                        sqlite.RollbackTransaction();
                    }
                    sqlite.ConnectionClose();

                    // Exceptions reach the client as ErrorException in Result rather than failing
                    // the worker pass.
                    res = SQLiteDB.TypeSqliteErrorCode.ErrorException;
                }
                finally
                {
                    // The finally block publishes the outcome on every path after a request is
                    // picked up, so a polling GetClientResponse caller always ends up seeing
                    // Complete.
                    _rqUpdateIndex.Result = res;
                    _rqUpdateIndex.Status = InfoIndex.TypeUpdateIndexStatus.Complete;
                }
            }

            // Always true: client request errors are reported through Result, not through the
            // loop's error streak.
            return true;
        }

        /// <summary>
        /// 通知情報列に通知情報を追加する
        /// </summary>
        /// <param name="notification">通知情報</param>
        public static void EnqueueNotification(NotificationInfo notification)
        {
            // Producer side; WriteNotification stores these on the worker's next pass.
            _queueNotification.EnqueueData(notification);
        }

        /// <summary>
        /// 通知情報書き込み
        /// </summary>
        /// <returns>判定</returns>
        private static bool WriteNotification(string dbPassword)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            // Records whether anything written changes the shown list, so ReloadNotification runs
            // only when needed.
            bool getStatus = false;

            if (!_queueNotification.IsEmpty)
            {
                try
                {
                    // 接続開始
                    res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // Each notification is written in its own transaction. The first failure
                        // rolls back and stops, leaving later notifications queued.
                        while (!_queueNotification.IsEmpty)
                        {
                            if (!_queueNotification.DequeueData(out NotificationInfo notification)) { break; }

                            // After any failure the loop has already broken, so at this point res
                            // is Success and a transaction is begun for every item.
                            if(res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                // トランザクション開始
                                res = sqlite.BeginTransaction();
                            }

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                // Insert adds a new notification; otherwise the stored one is
                                // updated, which is how a notification is marked read.
                                if (notification.Insert)
                                {
                                    res = sqlite.InsertNotification(notification);
                                }
                                else
                                {
                                    res = sqlite.UpdateNotification(notification);
                                }
                            }

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                // トランザクション終了
                                res = sqlite.CommitTransaction();
                            }
                            else
                            {
                                sqlite.RollbackTransaction();
                                break;
                            }

                            // 既読の場合
                            if(!notification.Insert && sqlite.SelectNotification(ref notification) == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                _notificationData.ClearExistShowList(notification.Code);
                            }

                            // Any update, or an insert with Show visibility, requires reloading
                            // the visible list; inserting a Hide notification does not.
                            if(!notification.Insert || notification.Show == TypeNotificationShow.Show)
                            {
                                getStatus = true;
                            }
                        }

                        // 件数チェック
                        if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            // Trimming runs once per drain, Show first and then Hide, each in its
                            // own transaction inside DeleteNotification. A failed Show trim skips
                            // the Hide trim.
                            res = DeleteNotification(sqlite, MAX_NOTIFICATION_DATA_SHOW, TypeNotificationShow.Show);
                        }

                        // 件数チェック
                        if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            res = DeleteNotification(sqlite, MAX_NOTIFICATION_DATA_HIDE, TypeNotificationShow.Hide);
                        }

                        if (getStatus)
                        {
                            // The reload's result is ignored; if it fails, Notification keeps its
                            // previous list.
                            ReloadNotification(sqlite);
                        }
                    }

                    // 接続終了
                    sqlite.ConnectionClose();

                    // A failure here returns false without raising a coded notification, unlike
                    // the other steps.
                    if (res != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        Log.WriteLog("データベースエラー。通知情報追加失敗。", Log.TypeNLog.Error);

                        return false;
                    }

                }
                catch (Exception e)
                {
                    Log.WriteLog(string.Format("データベースエラー。通知情報追加失敗。{0}", e.Message), Log.TypeNLog.Error);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes limit and show to SelectNotification, which fills info. If Id stays -1 nothing is
        /// deleted and the select result is returned; otherwise info.Id and show go to
        /// sqlite.DeleteNotification in one transaction. The caller must already hold an open
        /// connection.
        /// </summary>
        private static SQLiteDB.TypeSqliteErrorCode DeleteNotification(SQLiteDB sqlite, int limit, TypeNotificationShow show)
        {
            SQLiteDB.TypeSqliteErrorCode res;

            JsonWebAPINotificationData info = new JsonWebAPINotificationData();
            info.Id = -1;
            res = sqlite.SelectNotification(ref info, limit, show);

            if (res == SQLiteDB.TypeSqliteErrorCode.Success && info.Id >= 0)
            {
                res = sqlite.BeginTransaction();

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    res = sqlite.DeleteNotification(info.Id, show);
                }

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // トランザクション終了
                    res = sqlite.CommitTransaction();
                }
                else
                {
                    sqlite.RollbackTransaction();
                }
            }

            return res;
        }

        /// <summary>
        /// 通知再読込
        /// </summary>
        /// <param name="sqlite">SQLite</param>
        public static void ReloadNotification(SQLiteDB sqlite)
        {
            // Builds a fresh list and swaps in the reference, so code still holding the old list
            // keeps it unchanged. On failure the previous list stays in place.
            List<JsonWebAPINotificationData> list = new List<JsonWebAPINotificationData>();
            if (sqlite.SelectNotification(ref list, MAX_NOTIFICATION_DATA_SHOW, TypeNotificationShow.Show) == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Notification = list;
            }
        }

        /// <summary>
        /// 通知初期化
        /// </summary>
        public static void ClearNotification()
        {
            // Empties the current list in place; the next successful ReloadNotification replaces
            // it with a new list.
            Notification.Clear();
        }

        /// <summary>
        /// インデックスファイル件数確認
        /// </summary>
        /// <param name="delete">削除フラグ</param>
        /// <returns>判定</returns>
        private static bool CheckFileCount(string dbPassword, ref bool delete)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            long count = 0;
            List<long> idList = new List<long>();
            
            try
            {
                // 接続開始
                res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // Counts rows in the VoiceExist state and compares the total with the MaxIndex
                    // configuration value.
                    res = sqlite.SelectIndexCount(InfoIndex.TypeRecord.VoiceExist, ref count);

                    // 閾値を超えているかどうか
                    if (res == SQLiteDB.TypeSqliteErrorCode.Success && count > VR_RS100.ConfigData.Data.System.MaxIndex)
                    {
                        // 削除ID取得
                        res = sqlite.SelectIndex(ref idList, (count - VR_RS100.ConfigData.Data.System.MaxIndex));

                        // Example: count 10005 with MaxIndex 10000 asks SelectIndex for 5 ids. If
                        // any come back, they are marked through the same delete path a client
                        // delete uses.
                        if(res == SQLiteDB.TypeSqliteErrorCode.Success && idList.Count > 0)
                        {
                            JsonWebAPIUpdateIndex updateIndex = new JsonWebAPIUpdateIndex();
                            updateIndex.Type = "delete";
                            updateIndex.Id = idList.ToArray();

                            // トランザクション開始
                            res = sqlite.BeginTransaction();

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                res = UpdateIndex(sqlite, updateIndex);
                            }

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                // トランザクション終了
                                res = sqlite.CommitTransaction();

                                // delete is raised only after the commit succeeds, so a
                                // rolled-back marking does not start a deletion phase.
                                delete = true;
                            }
                            else
                            {
                                // トランザクションロールバック
                                sqlite.RollbackTransaction();
                            }
                        }
                    }
                }

                // 接続終了
                sqlite.ConnectionClose();

                // Staying within the limit leaves res Success and returns true without opening a
                // transaction.
                if (res != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckFileCountError);
                    Log.WriteLog("データベースエラー。検索削除失敗。", Log.TypeNLog.Error);

                    return false;
                }

            }
            catch (Exception e)
            {
                _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckFileCountError);
                Log.WriteLog(string.Format("データベースエラー。インデックス追加失敗。{0}", e.Message), Log.TypeNLog.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Retention cleanup: with the setting on and a positive period in days, everything older
        /// than now minus that period is handed to sqlite.UpdateIndex as a 14-digit yyyyMMddHHmmss
        /// number.
        /// </summary>
        private static bool CheckFileSavePeriod(string dbPassword)
        {
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;

            // A disabled setting, or a period of zero or less, skips the check entirely and opens
            // no connection.
            if (!VR_RS100.SettingData.FileSavePeriodUsage || VR_RS100.SettingData.FileSavePeriod_Period <= 0)
            {
                return true;
            }

            try
            {
                // The cutoff uses local time; the same value is logged and then converted for the
                // query.
                DateTime saveAgo = DateTime.Now.AddDays(-VR_RS100.SettingData.FileSavePeriod_Period);

                // 接続開始
                res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    res = sqlite.BeginTransaction();

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        Log.WriteLog(string.Format("保存期間によるファイル削除。{0} より古い通話", saveAgo.ToString("yyyy/MM/dd HH:mm:ss")), Log.TypeNLog.Info);

                        // The format produces only digits, so long.Parse always succeeds; the
                        // fixed field order keeps numeric order equal to time order.
                        res = sqlite.UpdateIndex(long.Parse(saveAgo.ToString("yyyyMMddHHmmss")));
                    }

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // トランザクション終了
                        res = sqlite.CommitTransaction();
                    }
                    else
                    {
                        sqlite.RollbackTransaction();
                    }
                }

                // 接続終了
                sqlite.ConnectionClose();

                // Failures raise the save-period notification and fail this pass.
                if (res != SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckFileSavePeriodError);
                    Log.WriteLog("データベースエラー。保存期間削除失敗。", Log.TypeNLog.Error);

                    return false;
                }

            }
            catch (Exception e)
            {
                _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckFileSavePeriodError);
                Log.WriteLog(string.Format("データベースエラー。保存期間削除失敗。{0}", e.Message), Log.TypeNLog.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// 空き容量、ファイル使用容量確認
        /// </summary>
        /// <param name="dbPassword"></param>
        /// <returns></returns>
        private static bool CheckCapacity(string dbPassword, ref DateTime oldTime)
        {
            // Handles two triggers, low free disk space and used storage above StorageCapacity, by
            // marking candidate rows for deletion. Its result controls when the next check runs
            // through oldTime.
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            Function func = new Function();

            List<long> delList = new List<long>();
            Dictionary<long, string> fileList = new Dictionary<long, string>();
            // del records whether either trigger fired. It decides whether oldTime advances, not
            // whether anything was marked.
            bool del = false;
            long free = 0;
            long use = 0;

            try
            {
                // 接続開始
                res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                // Candidates come from SelectIndex with argument 10. Both loops below take ids
                // only from this list, so one check cannot mark more entries than it returned.
                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // 音声ファイル情報リスト取得
                    res = sqlite.SelectIndex(ref fileList, 10);
                }

                // use is the total size of VoiceExist records as reported by the database plus the
                // size of the index database file itself.
                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // sqliteの容量取得
                    res = sqlite.SelectIndexFileSize(InfoIndex.TypeRecord.VoiceExist, ref use);

                    string filePath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "VoiceToc", "index_caltevex.db");

                    if (func.FileExists(filePath))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        use += fileInfo.Length;
                    }
                }

                // 空き容量取得
                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // 空き容量取得
                    if (func.GetDiskFreeSpace(VR_RS100.ConfigData.Data.VoicePath, out free))
                    {
                        // 空き容量が最低保証容量より少ないかどうか
                        if (free >= 0 && free < VR_RS100.ConfigData.Data.System.VoiceCapacityLimit * SIZE_MEGA_BYTE)
                        {
                            // Low free space: with VoiceCapacityLimit 500 the floor is 524,288,000
                            // bytes. Existing candidate files are marked and their sizes added to
                            // free until free reaches that floor.
                            del = true;
                            Log.WriteLog(string.Format("空き容量不足によるファイル削除。空き容量：{0:#,0}Bytes", free), Log.TypeNLog.Info);

                            // 削除情報取得
                            foreach (KeyValuePair<long, string> file in fileList)
                            {
                                string filePath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Voice", file.Value);

                                // ファイルが有るかどうか
                                if (func.FileExists(filePath))
                                {
                                    // ファイルサイズ取得
                                    var fileInfo = new FileInfo(filePath);

                                    // 容量が足りる分だけ古いものから削除リストに追加
                                    delList.Add(file.Key);
                                    // free becomes a projection: the files are only marked here,
                                    // and their sizes are added as if they had been deleted.
                                    free += fileInfo.Length;

                                    if (free >= VR_RS100.ConfigData.Data.System.VoiceCapacityLimit * SIZE_MEGA_BYTE)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // Missing files are marked without counting toward the target,
                                    // so FileDelete later clears their stale rows.
                                    delList.Add(file.Key);
                                }
                            }

                            // Raised whenever the low-space branch runs, even if no candidate was
                            // found.
                            _notificationData.WriteNotification(TypeNotificationCode.DatabaseInsufficientStorageDelete);
                        }
                    }
                    else
                    {
                        // A failed free-space read raises its own notification but leaves res
                        // Success, so the storage-usage check below can still run.
                        _notificationData.WriteNotification(TypeNotificationCode.DatabaseDiskFreeSpaceError);
                    }
                }

                // 空き容量不足時のファイル削除情報が取得できなく、使用容量超過した場合
                if (res == SQLiteDB.TypeSqliteErrorCode.Success
                    && delList.Count == 0
                    && VR_RS100.SettingData.StorageCapacity > 0
                    && use > (VR_RS100.SettingData.StorageCapacity * SIZE_GIGA_BYTE))
                {
                    // Runs only when the low-space branch marked nothing and StorageCapacity is
                    // set. Example: StorageCapacity 100 gives 107,374,182,400 bytes. With use at
                    // 107,500,000,000, one 200,000,000-byte file brings use to 107,300,000,000 and
                    // marking stops.
                    del = true;
                    Log.WriteLog(string.Format("使用容量超過によるファイル削除。使用容量：{0:#,0}Bytes 使用容量設定：{1}GBytes", use, VR_RS100.SettingData.StorageCapacity), Log.TypeNLog.Info);

                    // 筺体にある使用できる音声ファイル容量（GB）以上であり、削除リストが０件なら削除リスト作成
                    // 削除情報取得
                    foreach (KeyValuePair<long, string> file in fileList)
                    {
                        string filePath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Voice", file.Value);

                        // ファイルが有るかどうか
                        if (func.FileExists(filePath))
                        {
                            // ファイルサイズ取得
                            var fileInfo = new FileInfo(filePath);

                            // 容量が足りる分だけ古いものから削除リストに追加
                            delList.Add(file.Key);
                            // use is reduced by each marked file's size, a projection like free
                            // above.
                            use -= fileInfo.Length;

                            if (use > VR_RS100.SettingData.StorageCapacity * SIZE_GIGA_BYTE)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Missing files are marked and do not reduce use, so the loop goes on
                            // to the next candidate.
                            delList.Add(file.Key);
                        }
                    }
                }

                // 削除対象取得
                if (res == SQLiteDB.TypeSqliteErrorCode.Success && delList.Count > 0)
                {
                    // Both branches end in one transaction through the delete path of UpdateIndex.
                    // The main loop then forces delete true, so FileDelete removes these files in
                    // the same pass.
                    JsonWebAPIUpdateIndex updateIndex = new JsonWebAPIUpdateIndex();
                    updateIndex.Type = "delete";
                    updateIndex.Id = delList.ToArray();

                    // トランザクション開始
                    res = sqlite.BeginTransaction();

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        res = UpdateIndex(sqlite, updateIndex);
                    }

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // トランザクション終了
                        res = sqlite.CommitTransaction();
                    }
                    else
                    {
                        sqlite.RollbackTransaction();
                    }
                }

                // 接続終了
                sqlite.ConnectionClose();

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // lastTime advances only when neither trigger fired. After a deletion, the
                    // next pass repeats this check at once, until capacity is back within limits.
                    if (!del)
                    {
                        oldTime = DateTime.Now;
                    }

                    // Warns when the disk cannot hold the configured capacity plus a 100 MB
                    // margin. Example: use 40 GB, free 50 GB and StorageCapacity 100 GB give 90 GB
                    // - 0.1 GB - 100 GB < 0. Both values include the projections made above.
                    if(VR_RS100.SettingData.StorageCapacity > 0 && use + free - (100 * SIZE_MEGA_BYTE) - (VR_RS100.SettingData.StorageCapacity * SIZE_GIGA_BYTE) < 0)
                    {
                        _notificationData.WriteNotification(TypeNotificationCode.DatabaseInsufficientStorage);
                    }
                }
                else
                {
                    // Any database failure in this check raises the capacity error notification
                    // and fails the pass.
                    _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckCapacityError);
                    Log.WriteLog("データベースエラー。容量削除失敗。", Log.TypeNLog.Error);

                    return false;
                }
            }
            catch (Exception e)
            {
                _notificationData.WriteNotification(TypeNotificationCode.DatabaseCheckCapacityError);
                Log.WriteLog(string.Format("データベースエラー。容量削除失敗。{0}", e.Message), Log.TypeNLog.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="delete">削除フラグ</param>
        /// <param name="log">ログフラグ</param>
        /// <returns>判定</returns>
        private static bool FileDelete(string dbPassword, ref bool delete, ref bool log)
        {
            // Works through rows in the DeleteObject state: each audio file under VoicePath\Voice
            // is deleted, then its row. Up to 10 files per call.
            SQLiteDB sqlite = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            Function func = new Function();

            Dictionary<long, string> fileList = new Dictionary<long, string>();
            string path;
            int delCount = 0;
            try
            {
                // 接続開始
                res = sqlite.ConnectionOpen("index_caltevex.db", dbPassword);

                if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // 削除フラグ付きリスト取得
                    res = sqlite.SelectIndex(ref fileList, InfoIndex.TypeRecord.DeleteObject);

                    // An empty list ends the deletion phase: delete goes false so the main loop
                    // stops calling this method, and log is re-armed for the next phase.
                    if(fileList.Count == 0)
                    {
                        delete = false;
                        log = true;
                    }

                    // The row is removed only after DeleteFile reports success. A file that cannot
                    // be deleted keeps its row and is tried again on the next call.
                    foreach (KeyValuePair<long, string> file in fileList)
                    {
                        path = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Voice", file.Value);

                        // log is passed through, so DeleteFile also gets the once-per-phase
                        // logging flag.
                        if (func.DeleteFile(path, true, log))
                        {
                            res = sqlite.BeginTransaction();

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                res = sqlite.DeleteIndex(file.Key);
                            }

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                res = sqlite.CommitTransaction();
                            }
                            else
                            {
                                sqlite.RollbackTransaction();
                            }

                            if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                Log.WriteLog(string.Format("音声ファイル削除。{0}", path), Log.TypeNLog.Info);
                                delCount++;
                                // Caps each call at 10 successful deletions while delete stays
                                // true. Example: 25 marked files take three passes (10, 10, 5),
                                // and a fourth pass finds the list empty.
                                if (delCount < 10)
                                {
                                    continue;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // A row failure is logged only once until the marked list next
                                // becomes empty, and it does not make this method return false.
                                if (log)
                                {
                                    Log.WriteLog(string.Format("データベースエラー。インデックス削除失敗。{0}", path), Log.TypeNLog.Warn);
                                    log = false;
                                }
                            }
                        }
                        else
                        {
                            // A file that could not be deleted is logged once in the same way, and
                            // the loop moves on to the next file.
                            if (log)
                            {
                                Log.WriteLog(string.Format("音声ファイル削除失敗。{0}", path), Log.TypeNLog.Warn);
                                log = false;
                            }
                        }
                    }
                }
                else
                {
                    // Only a failed connection open, or an exception, counts as a failure of this
                    // step.
                    _notificationData.WriteNotification(TypeNotificationCode.DatabaseDeleteError);
                    Log.WriteLog("データベースエラー。ファイル削除失敗。", Log.TypeNLog.Error);

                    return false;
                }

                // 接続終了
                sqlite.ConnectionClose();
            }
            catch (Exception e)
            {
                _notificationData.WriteNotification(TypeNotificationCode.DatabaseDeleteError);
                Log.WriteLog(string.Format("データベースエラー。ファイル削除失敗。{0}", e.Message), Log.TypeNLog.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// インデックス更新
        /// </summary>
        /// <param name="sqlite">SQLite</param>
        /// <param name="updateIndex">更新内容</param>
        /// <returns>結果</returns>
        private static SQLiteDB.TypeSqliteErrorCode UpdateIndex(SQLiteDB sqlite, JsonWebAPIUpdateIndex updateIndex)
        {
            // Applies one request by its Type: textEdit rewrites a lattice word set and its
            // keywords, while transcribeResult and the column types apply to a comma-joined id
            // list. An unknown type changes nothing and returns Success. The caller opens and ends
            // the transaction.
            SQLiteDB.TypeSqliteErrorCode res = SQLiteDB.TypeSqliteErrorCode.Success;
            object ud = null;
            string str = null;
            StringBuilder strId;

            if (updateIndex.Type == "textEdit")
            {
                bool ret;
                Function func = new Function();
                InfoIndex info = new InfoIndex();
                JsonWebAPITextEdit textEdit = new JsonWebAPITextEdit();
                JsonLattice lattice = new JsonLattice();
                Transcribe.TranscribeProc transcribe = new Transcribe.TranscribeProc();

                // Only the first id is used for textEdit. An empty Id array does nothing and
                // returns Success.
                if (updateIndex.Id.Length > 0)
                {
                    info.Id = updateIndex.Id[0];
                    res = sqlite.SelectIndex(ref info);

                    // Value holds the edit as JSON. It is parsed before the select result is
                    // checked, and a parse failure skips the edit while still returning the select
                    // result.
                    ret = func.JsonConvertDeserialize(updateIndex.Value.ToString(), ref textEdit);

                    if (res == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // ラティス情報の単語置換
                        if (ret)
                        {
                            ret = func.JsonConvertDeserialize(info.Lattice.ToString(), ref lattice);
                            if (ret
                                && lattice.LatticeWords != null
                                && lattice.LatticeWords.ContainsKey((int)textEdit.Id))
                            {
                                // Replaces the Words of the lattice entry keyed by textEdit.Id. An
                                // id not present leaves the row unchanged with res Success.
                                lattice.LatticeWords[(int)textEdit.Id].Words = textEdit.Words;

                                // JSONコンバート
                                info.Lattice = func.JsonConvertSerialize(lattice, false);

                                // For these three recording methods, Keywords2 comes from
                                // GetKeywords with index 1. For every other method, Keywords2
                                // copies Keywords1.
                                if (info.RecordingMethod == InfoIndex.TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste
                                    || info.RecordingMethod == InfoIndex.TypeRecordingMethod.PCM_8K_16Bit_Ste
                                    || info.RecordingMethod == InfoIndex.TypeRecordingMethod.PCM_16K_16Bit_Ste)
                                {
                                    info.Keywords1 = transcribe.GetKeywords(lattice, 0);
                                    info.Keywords2 = transcribe.GetKeywords(lattice, 1);
                                }
                                else
                                {
                                    info.Keywords1 = transcribe.GetKeywords(lattice, 0);
                                    info.Keywords2 = info.Keywords1;
                                }

                                // 更新
                                res = sqlite.UpdateIndex(info.Id, info.Lattice, info.Keywords1, info.Keywords2);
                            }
                        }
                    }
                }
            }
            else if (updateIndex.Type == "transcribeResult")
            {
                // Example: Id {12, 15, 20} becomes "12,15,20", with no trailing comma. An empty
                // array leaves strId empty and skips the update.
                strId = new StringBuilder();
                for (int i = 0; i < updateIndex.Id.Length; i++)
                {
                    strId.Append(updateIndex.Id[i]);
                    if (i < updateIndex.Id.Length - 1)
                    {
                        strId.Append(",");
                    }
                }

                if (res == SQLiteDB.TypeSqliteErrorCode.Success && strId.Length > 0)
                {
                    res = sqlite.UpdateIndex(strId.ToString());
                }
            }
            else
            {
                strId = new StringBuilder();
                for (int i = 0; i < updateIndex.Id.Length; i++)
                {
                    strId.Append(updateIndex.Id[i]);
                    if (i < updateIndex.Id.Length - 1)
                    {
                        strId.Append(",");
                    }
                }

                // Maps the request type to a column name. delete writes -1L into Record rather
                // than removing the row.
                switch (updateIndex.Type)
                {
                    case "playFlag":
                        str = "PlayFlag";
                        ud = updateIndex.Value;
                        break;
                    case "callReason":
                        str = "CallReason";
                        ud = updateIndex.Value;
                        break;
                    case "memo":
                        str = "Memo";
                        ud = updateIndex.Value;
                        break;
                    case "customerId":
                        str = "CustomerId";
                        ud = updateIndex.Value;
                        break;
                    case "customerName":
                        str = "CustomerName";
                        ud = updateIndex.Value;
                        break;
                    case "delete":
                        str = "Record";
                        ud = -1L;
                        break;
                }

                // A type not in the switch leaves str null, and a null Value leaves ud null;
                // either way nothing is written and Success is returned.
                if (res == SQLiteDB.TypeSqliteErrorCode.Success
                    && str != null && strId.Length > 0 && ud != null)
                {
                    res = sqlite.UpdateIndex(strId.ToString(), str, ud);
                }
            }

            // Returns the select or update result; parse failures and missing lattice entries
            // never turn it into an error.
            return res;
        }

        /// <summary>
        /// データベースファイル確認
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        private static bool CheckDatabaseFile(Function func)
        {
            // Both the settings database and the index database must exist under VoicePath. The
            // first missing file returns false.
            string filePath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "Setting", "setting_caltevex.db");
            if (!func.FileExists(filePath))
            {
                return false;
            }

            filePath = string.Format("{0}\\{1}\\{2}", VR_RS100.ConfigData.Data.VoicePath, "VoiceToc", "index_caltevex.db");
            if (!func.FileExists(filePath))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// リクエスト情報記憶構造体
        /// </summary>
        public struct RequestUpdateIndex
        {
            /// <summary>
            /// 状態情報
            /// </summary>
            public JsonWebAPIUpdateIndex UpdateIndex;

            /// <summary>
            /// Moves NoRequest, then Request, then Complete. Only ClientRQUpdateIndex sets
            /// Complete, and only SetClientRequest sets Request.
            /// </summary>
            public InfoIndex.TypeUpdateIndexStatus Status;

            /// <summary>
            /// Meaningful only once Status is Complete. It is reset to Success whenever a request
            /// is placed or cleared.
            /// </summary>
            public SQLiteDB.TypeSqliteErrorCode Result;
        }
    }
}
