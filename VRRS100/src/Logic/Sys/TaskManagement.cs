/*
 * Runs four long-lived background workers (main and sub transcription, database write, WebSocket),
 * each through Task.Run with its own CancellationTokenSource, and supervises them from a caller
 * that polls with an elapsed interval. StartTask launches them, and CheckTaskStart is then polled
 * until every worker's static run counter is nonzero. HealthCheck restarts any worker that has
 * completed or whose counter stops changing. StopTask only requests cancellation, so CheckTaskStop
 * must be polled until all tasks finish or a stop limit passes, and only then are the tasks and
 * token sources released.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VRRS100.Logic.Database;
using VRRS100.Logic.Network;
using VRRS100.Logic.Transcribe;

namespace VRRS100.Logic.Sys
{
    public class TaskManagement : IDisposable
    {
        /// <summary>
        /// Each worker's running task. It is null before StartTask and after TaskDispose releases
        /// it, and the stop checks treat null as already finished.
        /// </summary>
        private Task<int> _taskTranscribeMain;
        private Task<int> _taskTranscribeSub;
        private Task<int> _taskDatabase;
        private Task<int> _taskWebSocket;

        /// <summary>
        /// Token sources paired one-to-one with the tasks above, replaced on every start or
        /// restart. The worker lambdas read these fields when they run, so each must be assigned
        /// before its Task.Run.
        /// </summary>
        private CancellationTokenSource _cancelTranscribeMain;
        private CancellationTokenSource _cancelTranscribeSub;
        private CancellationTokenSource _cancelDatabase;
        private CancellationTokenSource _cancelWebSocket;

        /// <summary>
        /// Last run counter seen from each worker, which CheckTaskTimeout compares against to
        /// detect progress. It is indexed by the TASK_INDEX constants.
        /// </summary>
        private ulong[] _taskCounter;
        /// <summary>
        /// Time accumulated per worker, in the unit of the interval argument. CheckTaskStart,
        /// CheckTaskStop and HealthCheck all share it, and only the constructor, HealthCheck and
        /// CheckTaskTimeout set it back to zero.
        /// </summary>
        private int[] _taskTimeout;

        private string _dbPassword;

        /// <summary>
        /// Limits compared against _taskTimeout. The start and stop limits are crossed only when
        /// strictly exceeded, while the liveness limit is reached at greater-or-equal.
        /// </summary>
        private const int TASK_START_TIMEOUT = 20000;
        private const int TASK_STOP_TIMEOUT = 10000;
        private const int TASK_TIMEOUT = 60000;

        /// <summary>
        /// Array length and slot numbers for the four supervised workers.
        /// </summary>
        private const int TASK_CHECK_COUNT = 4;
        private const int TASK_INDEX_TRM_MAIN = 0;
        private const int TASK_INDEX_TRM_SUB = 1;
        private const int TASK_INDEX_DB = 2;
        private const int TASK_INDEX_WEB_SOCKET = 3;

        private const string TASK_NAME_TRM_MAIN = "音声認識(メイン)タスク";
        private const string TASK_NAME_TRM_SUB = "音声認識(サブ)タスク";
        private const string TASK_NAME_DB = "データベースタスク";
        private const string TASK_NAME_WEB_SOCKET = "Web通信タスク";

        // タスク状態
        public enum TypeTaskStatus : long
        {
            /// <summary>
            /// None is the initial value, and Create is set once StartTask has launched the tasks.
            /// Start comes from CheckTaskStart, Timeout from a start that ran too long, Aborting
            /// from StopTask and Stop from CheckTaskStop.
            /// </summary>
            None = 0,
            Create = 1,
            Start = 2,
            Timeout = 10,
            Aborting = 20,
            Stop = 30,
        }
        public TypeTaskStatus TaskStatus { get; private set; }

        /// <summary>
        /// The password is kept for every later start and restart of the transcription and database
        /// workers; no task runs until StartTask.
        /// </summary>
        public TaskManagement(string dbPassword)
        {
            _taskTranscribeMain = null;
            _taskTranscribeSub = null;
            _taskDatabase = null;
            _taskWebSocket = null;

            _cancelTranscribeMain = null;
            _cancelTranscribeSub = null;
            _cancelDatabase = null;
            _cancelWebSocket = null;

            // Both arrays start at zero, so a worker whose first counter reading is nonzero counts
            // as progress in CheckTaskTimeout.
            _taskCounter = new ulong[TASK_CHECK_COUNT];
            _taskTimeout = new int[TASK_CHECK_COUNT];
            for (int i = 0; i < TASK_CHECK_COUNT; i++)
            {
                _taskCounter[i] = 0;
                _taskTimeout[i] = 0;
            }
            TaskStatus = TypeTaskStatus.None;

            _dbPassword = dbPassword;
        }

        // 破棄
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~TaskManagement()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only the token sources are released here; the tasks are neither waited on nor disposed,
        /// and any exception is swallowed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // CancellationTokenSource解放
                if(_cancelTranscribeMain != null) { _cancelTranscribeMain.Dispose(); }
                if(_cancelTranscribeSub != null) { _cancelTranscribeSub.Dispose(); }
                if(_cancelDatabase != null) { _cancelDatabase.Dispose(); }
                if(_cancelWebSocket != null) { _cancelWebSocket.Dispose(); }
            }
            catch { }
        }

        // タスク開始
        public bool StartTask()
        {

            // If a later launch throws, the workers already started keep running, and false is
            // returned with TaskStatus unchanged.
            try
            {
                // 音声認識(メイン)タスク起動
                _cancelTranscribeMain = new CancellationTokenSource();
                _taskTranscribeMain = Task.Run(() => TaskTranscribe.TaskTranscribeMain(_cancelTranscribeMain.Token, _dbPassword));
                // 音声認識(サブ)タスク起動
                _cancelTranscribeSub = new CancellationTokenSource();
                _taskTranscribeSub = Task.Run(() => TaskTranscribe.TaskTranscribeSub(_cancelTranscribeSub.Token, _dbPassword));
                // データベースタスク起動
                _cancelDatabase = new CancellationTokenSource();
                _taskDatabase = Task.Run(() => TaskIndexDBWrite.TaskDatabaseMain(_cancelDatabase.Token, _dbPassword));
                // Webソケットタスク起動
                _cancelWebSocket = new CancellationTokenSource();
                _taskWebSocket = Task.Run(() => TaskWebSocket.TaskWebSocketMain(_cancelWebSocket.Token));
            }
            catch(Exception e)
            {
                Log.WriteLog(string.Format("タスク起動失敗。{0}", e.Message), Log.TypeNLog.Error);
                return false;
            }

            // Create only means the tasks were launched; CheckTaskStart promotes it to Start once
            // all workers report activity.
            TaskStatus = TypeTaskStatus.Create;

            return true;
        }

        // タスク停止
        public void StopTask()
        {
            // 音声認識(メイン)タスク中止
            if (_taskTranscribeMain != null && !(_taskTranscribeMain.IsCompleted))
            {
                // Cancellation is requested only for tasks still running; completed or
                // never-started ones are left for CheckTaskStop to release.
                TaskCancel(_cancelTranscribeMain);
            }
            // 音声認識(サブ)タスク中止
            if (_taskTranscribeSub != null && !(_taskTranscribeSub.IsCompleted))
            {
                TaskCancel(_cancelTranscribeSub);
            }
            // データベースタスク中止
            if (_taskDatabase != null && !(_taskDatabase.IsCompleted))
            {
                TaskCancel(_cancelDatabase);
            }
            // Webソケットタスク中止
            if (_taskWebSocket != null && !(_taskWebSocket.IsCompleted))
            {
                TaskCancel(_cancelWebSocket);
            }

            // Tasks and token sources stay in place until CheckTaskStop releases them.
            TaskStatus = TypeTaskStatus.Aborting;

        }

        // タスク中止
        private void TaskCancel(CancellationTokenSource token)
        {
            // Exceptions from Cancel, such as on an already disposed source, are ignored so the
            // remaining workers still get cancelled.
            try
            {
                token.Cancel();
            }
            catch { }
        }

        // タスク開始確認
        public void CheckTaskStart(int interval)
        {
            // Readiness is judged from each worker's static counter rather than from the task
            // objects. The info log is written only on the first transition to Start.
            if (TaskTranscribe.RunCounterMain > 0 && TaskTranscribe.RunCounterSub > 0
                && TaskIndexDBWrite.GetTaskCounter() > 0 && TaskWebSocket.GetTaskCounter() > 0)
            {
                if (TaskStatus != TypeTaskStatus.Start)
                {
                    Log.WriteLog("タスク起動。", Log.TypeNLog.Info);
                    TaskStatus = TypeTaskStatus.Start;
                }
            }
            else
            {
                // 全タスクタイムアウト
                if(_taskTimeout[TASK_INDEX_TRM_MAIN] > TASK_START_TIMEOUT
                    || _taskTimeout[TASK_INDEX_TRM_SUB] > TASK_START_TIMEOUT
                    || _taskTimeout[TASK_INDEX_DB] > TASK_START_TIMEOUT
                    || _taskTimeout[TASK_INDEX_WEB_SOCKET] > TASK_START_TIMEOUT)
                {
                    // The limit is checked before this call's interval is added. With interval
                    // 1000, a worker that never counts holds 21000 after 21 calls, and Timeout is
                    // set on the 22nd. It is set and logged again on every later call until all
                    // counters become nonzero.
                    Log.WriteLog("タスク起動タイムアウト。", Log.TypeNLog.Error);
                    TaskStatus = TypeTaskStatus.Timeout;
                }
                // Only workers still at zero accumulate time, so one slow worker alone can trigger
                // the timeout.
                if (TaskTranscribe.RunCounterMain == 0) { _taskTimeout[TASK_INDEX_TRM_MAIN] = _taskTimeout[TASK_INDEX_TRM_MAIN] + interval; }
                if (TaskTranscribe.RunCounterSub == 0) { _taskTimeout[TASK_INDEX_TRM_SUB] = _taskTimeout[TASK_INDEX_TRM_SUB] + interval; }
                if (TaskIndexDBWrite.GetTaskCounter() == 0) { _taskTimeout[TASK_INDEX_DB] = _taskTimeout[TASK_INDEX_DB] + interval; }
                if (TaskWebSocket.GetTaskCounter() == 0) { _taskTimeout[TASK_INDEX_WEB_SOCKET] = _taskTimeout[TASK_INDEX_WEB_SOCKET] + interval; }
            }
        }


        // タスク停止確認
        public void CheckTaskStop(int interval)
        {
            // Once Stop is reached, further calls do nothing.
            if (TaskStatus != TypeTaskStatus.Stop)
            {
                // A null task counts as finished, which covers workers never started or already
                // released.
                if ((_taskTranscribeMain == null || _taskTranscribeMain.IsCompleted)
                    && (_taskTranscribeSub == null || _taskTranscribeSub.IsCompleted)
                    && (_taskDatabase == null || _taskDatabase.IsCompleted)
                    && (_taskWebSocket == null || _taskWebSocket.IsCompleted))
                {
                    // 解放
                    TaskDispose(ref _taskTranscribeMain, ref _cancelTranscribeMain);
                    TaskDispose(ref _taskTranscribeSub, ref _cancelTranscribeSub);
                    TaskDispose(ref _taskDatabase, ref _cancelDatabase);
                    TaskDispose(ref _taskWebSocket, ref _cancelWebSocket);
                    // 停止
                    Log.WriteLog("タスク停止。", Log.TypeNLog.Info);
                    TaskStatus = TypeTaskStatus.Stop;
                }
                else
                {
                    // 全タスクタイムアウト
                    if (_taskTimeout[TASK_INDEX_TRM_MAIN] > TASK_STOP_TIMEOUT
                        || _taskTimeout[TASK_INDEX_TRM_SUB] > TASK_STOP_TIMEOUT
                        || _taskTimeout[TASK_INDEX_DB] > TASK_STOP_TIMEOUT
                        || _taskTimeout[TASK_INDEX_WEB_SOCKET] > TASK_STOP_TIMEOUT)
                    {
                        // 解放
                        TaskDispose(ref _taskTranscribeMain, ref _cancelTranscribeMain);
                        // The count continues from whatever _taskTimeout already held, because
                        // StopTask does not reset it. Tasks still running here are cancelled
                        // inside TaskDispose; Task.Dispose on an unfinished task throws, which is
                        // logged, and the fields are still nulled.
                        TaskDispose(ref _taskTranscribeSub, ref _cancelTranscribeSub);
                        TaskDispose(ref _taskDatabase, ref _cancelDatabase);
                        TaskDispose(ref _taskWebSocket, ref _cancelWebSocket);
                        // 停止
                        Log.WriteLog("タスク停止タイムアウト。", Log.TypeNLog.Error);
                        TaskStatus = TypeTaskStatus.Stop;
                    }
                    // After the timeout branch all fields are null, so these additions are
                    // skipped.
                    if (_taskTranscribeMain != null && !(_taskTranscribeMain.IsCompleted))
                    {
                        _taskTimeout[TASK_INDEX_TRM_MAIN] = _taskTimeout[TASK_INDEX_TRM_MAIN] + interval;
                    }
                    if (_taskTranscribeSub != null && !(_taskTranscribeSub.IsCompleted))
                    {
                        _taskTimeout[TASK_INDEX_TRM_SUB] = _taskTimeout[TASK_INDEX_TRM_SUB] + interval;
                    }
                    if (_taskDatabase != null && !(_taskDatabase.IsCompleted))
                    {
                        _taskTimeout[TASK_INDEX_DB] = _taskTimeout[TASK_INDEX_DB] + interval;
                    }
                    if (_taskWebSocket != null && !(_taskWebSocket.IsCompleted))
                    {
                        _taskTimeout[TASK_INDEX_WEB_SOCKET] = _taskTimeout[TASK_INDEX_WEB_SOCKET] + interval;
                    }
                }
            }
        }

        // タスク解放
        private void TaskDispose(ref Task<int> task, ref CancellationTokenSource tokenSource)
        {
            // Releases one task and its token source through ref parameters, so the caller's own
            // fields are cleared.
            try
            {
                // Cancel must come before disposing the source, since a disposed source can no
                // longer be cancelled.
                if (task != null)
                {
                    if (tokenSource != null)
                    {
                        // task停止確認
                        if (!(task.IsCompleted))
                        {
                            tokenSource.Cancel();
                        }
                        tokenSource.Dispose();
                    }
                    task.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(string.Format("タスク解放失敗。{0}", e.Message), Log.TypeNLog.Error);
            }
            finally
            {
                // Clearing in finally guarantees the fields are null even when disposal throws, so
                // callers can assign fresh instances right after.
                tokenSource = null;
                task = null;
            }
        }

        // タスク応答確認
        public void HealthCheck(int interval, Notification notificationData)
        {
            // タスク応答なしの場合タスクを再起動する

            // 音声認識(メイン)タスク確認
            if (_taskTranscribeMain.IsCompleted
                || !CheckTaskTimeout(interval, _taskTranscribeMain, TaskTranscribe.RunCounterMain, ref _taskCounter[TASK_INDEX_TRM_MAIN], ref _taskTimeout[TASK_INDEX_TRM_MAIN]))
            {
                // 通知登録
                notificationData.WriteNotification(Notification.TypeNotificationCode.MainTaskError, string.Format("({0})", TASK_NAME_TRM_MAIN));

                // Every task field must be non-null on entry, because each check reads IsCompleted
                // first. A worker that has completed, or whose counter stayed still for
                // TASK_TIMEOUT, gets a notification and a log entry. Its old pair is released, its
                // elapsed time is zeroed, and it is relaunched with a new token source.
                Log.WriteLog(string.Format("タスク応答なし。{0}", TASK_NAME_TRM_MAIN), Log.TypeNLog.Error);
                TaskDispose(ref _taskTranscribeMain, ref _cancelTranscribeMain);
                // _taskCounter is kept, so the restarted worker is judged against the last counter
                // value seen before the restart.
                _taskTimeout[TASK_INDEX_TRM_MAIN] = 0;
                try
                {
                    // 音声認識(メイン)タスク再起動
                    _cancelTranscribeMain = new CancellationTokenSource();
                    _taskTranscribeMain = Task.Run(() => TaskTranscribe.TaskTranscribeMain(_cancelTranscribeMain.Token, _dbPassword));
                }
                catch
                {
                    // A failed launch leaves the field null.
                    _taskTranscribeMain = null;
                }
            }
            // 音声認識(サブ)タスク確認
            if (_taskTranscribeSub.IsCompleted
                || !CheckTaskTimeout(interval, _taskTranscribeSub, TaskTranscribe.RunCounterSub, ref _taskCounter[TASK_INDEX_TRM_SUB], ref _taskTimeout[TASK_INDEX_TRM_SUB]))
            {
                // 通知登録
                notificationData.WriteNotification(Notification.TypeNotificationCode.MainTaskError, string.Format("({0})", TASK_NAME_TRM_SUB));

                Log.WriteLog(string.Format("タスク応答なし。{0}", TASK_NAME_TRM_SUB), Log.TypeNLog.Error);
                TaskDispose(ref _taskTranscribeSub, ref _cancelTranscribeSub);
                _taskTimeout[TASK_INDEX_TRM_SUB] = 0;
                try
                {
                    // 音声認識(サブ)タスク再起動
                    _cancelTranscribeSub = new CancellationTokenSource();
                    _taskTranscribeSub = Task.Run(() => TaskTranscribe.TaskTranscribeSub(_cancelTranscribeSub.Token, _dbPassword));
                }
                catch
                {
                    _taskTranscribeSub = null;
                }
            }
            // データベースタスク確認
            if (_taskDatabase.IsCompleted
                || !CheckTaskTimeout(interval, _taskDatabase, TaskIndexDBWrite.RunCounter, ref _taskCounter[TASK_INDEX_DB], ref _taskTimeout[TASK_INDEX_DB]))
            {
                // 通知登録
                notificationData.WriteNotification(Notification.TypeNotificationCode.MainTaskError, string.Format("({0})", TASK_NAME_DB));

                // Liveness here reads RunCounter, whereas CheckTaskStart reads GetTaskCounter()
                // for the same worker.
                Log.WriteLog(string.Format("タスク応答なし。{0}", TASK_NAME_DB), Log.TypeNLog.Error);
                TaskDispose(ref _taskDatabase, ref _cancelDatabase);
                _taskTimeout[TASK_INDEX_DB] = 0;
                try
                {
                    // データベースタスク再起動
                    _cancelDatabase = new CancellationTokenSource();
                    _taskDatabase = Task.Run(() => TaskIndexDBWrite.TaskDatabaseMain(_cancelDatabase.Token, _dbPassword));
                }
                catch
                {
                    _taskDatabase = null;
                }
            }
            // Webソケットタスク確認
            if (_taskWebSocket.IsCompleted
                || !CheckTaskTimeout(interval, _taskWebSocket, TaskWebSocket.RunCounter, ref _taskCounter[TASK_INDEX_WEB_SOCKET], ref _taskTimeout[TASK_INDEX_WEB_SOCKET]))
            {
                // 通知登録
                notificationData.WriteNotification(Notification.TypeNotificationCode.MainTaskError, string.Format("({0})", TASK_NAME_WEB_SOCKET));

                Log.WriteLog(string.Format("タスク応答なし。{0}", TASK_NAME_WEB_SOCKET), Log.TypeNLog.Error);
                TaskDispose(ref _taskWebSocket, ref _cancelWebSocket);
                _taskTimeout[TASK_INDEX_WEB_SOCKET] = 0;
                try
                {
                    // Webソケットタスク再起動
                    _cancelWebSocket = new CancellationTokenSource();
                    _taskWebSocket = Task.Run(() => TaskWebSocket.TaskWebSocketMain(_cancelWebSocket.Token));
                }
                catch
                {
                    _taskWebSocket = null;
                }
            }
        }

        // タスク験死確認
        private bool CheckTaskTimeout(int interval, Task<int> task, ulong newCounter, ref ulong counter, ref int timeout)
        {
            // With interval 1000, sixty consecutive unchanged readings bring timeout to 60000, and
            // false marks the worker unresponsive. Any change, up or down, stores the new value
            // and restarts the count at zero.
            if (newCounter == counter)
            {
                timeout = timeout + interval;
                if(timeout >= TASK_TIMEOUT)
                {
                    return false;
                }
            }
            else
            {
                counter = newCounter;
                timeout = 0;
            }

            return true;
        }
    }
}
