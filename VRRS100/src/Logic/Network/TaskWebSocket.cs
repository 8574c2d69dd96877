/*
 * Runs a long-lived loop that opens a WebSocket to the configured URL and sends the notification
 * count as JSON. A send happens when CheckNotificationCount returns true or after about five
 * seconds of idle passes. Connect, send and close calls are started asynchronously with their own
 * timeouts, and the loop polls the socket state and the last started task instead of awaiting
 * them. When the socket is neither Open nor Connecting, the loop closes it, writes a disconnect
 * notification, builds a new socket and reconnects. Once the socket is Open again, it repairs that
 * notification.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VRRS100.Logic.Sys;
using VRRS100.Json;

namespace VRRS100.Logic.Network
{
    public class TaskWebSocket
    {
        //定数
        private const int CONNECT_TIMEOUT = 10000;		    //接続実行中のタイムアウト
        private const int SEND_TIMEOUT = 5000;				//送信実行中のタイムアウト
        private const int DISCONNECT_TIMEOUT = 5000;		//切断実行中のタイムアウト
        private const int TASK_CPU_SLEEP = 10;				//タスクのCPU開放時間[mSec]
        /// <summary>
        /// Compared with sendInterval, which grows only by TASK_CPU_SLEEP per idle pass, so it
        /// counts accumulated sleep rather than wall-clock time.
        /// </summary>
        private const int INTERVAL_SEC = 5000;          //送信間隔[msec]
        private const string NOTIFICATION_LOG_ADD_NOTIFICATION = "通知情報";		//ログ出力言語用


        //変数
        private static Notification _notificationData = new Notification();
        /// <summary>
        /// Shared helper used for the run counter and for JSON serialization.
        /// </summary>
        private static Function _func = new Function();

        //プロパティ
        public static ulong RunCounter { get; private set; } = 0;


        #region [public func]
        /// <summary>
        /// Blocks the calling thread until cancelled and always returns 0; whether it ends by
        /// cancellation or by an unexpected exception, the socket is closed on the way out.
        /// RunCounter changes on every pass of both the start wait and the main loop.
        /// </summary>
        public static int TaskWebSocketMain(CancellationToken token)
        {
            RunCounter = 0;

            // Connected on the first loop pass; every later socket is created in the reconnect
            // path.
            ClientWebSocket clientWebSocket = new ClientWebSocket();
            CancellationTokenSource cts = null;
            // Holds whatever async operation was last started (connect, send or close); a send is
            // only started once it is null or completed.
            Task task = null;

            Info.InfoMonitor infoMonitor = new Info.InfoMonitor();
            // Milliseconds of idle sleep since the last send.
            int sendInterval = 0;

            bool sendResult;

            bool isSocketOpen = false;

            // Set after a disconnect notification is written, cleared once the socket is Open
            // again.
            bool notificationConnect = false;

            //スレッド開始待機
            WaitTaskStart(token, _func);

            try
            {
                // Throws at once if cancellation arrived during the start wait, going straight to
                // the cancel log and the close.
                token.ThrowIfCancellationRequested();

                //タスク関数メイン部分
                while (true)
                {
                    //タスクカウンタ加算
                    RunCounter = _func.IncrementCounter(RunCounter);

                    //キャンセル指令検出
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    //サーバ接続
                    if (!isSocketOpen)
                    {
                        //接続
                        OpenWebVoicePlayer(ref clientWebSocket, ref cts, ref task);
                        // Set even if the first connect failed; from then on reconnects happen
                        // only through the fall-through path below.
                        isSocketOpen = true;
                    }

                    //ソケット状態チェック
                    switch (clientWebSocket.State)
                    {
                        case WebSocketState.Open:

                            // Reset on each pass so an earlier send does not skip this pass's
                            // sleep.
                            sendResult = false;

                            //WebSocket送信（送信中でない時）
                            if (task == null || task.IsCompleted)
                            {
                                //送信データ編集
                                if (!sendResult)
                                {
                                    // Short-circuits: when CheckNotificationCount returns true the
                                    // interval is not checked. Example: with no change, 501 idle
                                    // passes give 5010 ms, which is over 5000, so that pass sends.
                                    if (infoMonitor.CheckNotificationCount(Database.TaskIndexDBWrite.Notification)
                                        || CheckSendInterval(sendInterval))
                                    {
                                        //送信
                                        sendResult = SendNotificationCount(infoMonitor.NotificationCount, ref clientWebSocket, ref cts, ref task);
                                        // Reset after every send, so a change-triggered send also
                                        // restarts the five-second wait.
                                        sendInterval = 0;
                                    }
                                }
                            }

                            //送信なし？
                            if (!sendResult)
                            {
                                //送信なし時
                                Thread.Sleep(TASK_CPU_SLEEP);
                                sendInterval += TASK_CPU_SLEEP;
                            }

                            //ネットワークエラーからの回復時
                            if (notificationConnect)
                            {
                                //ネットワークエラー回復置き換え
                                _notificationData.RepairNotification(Sys.Notification.TypeNotificationCode.WebSocketConnect,
                                    Sys.Notification.TypeNotificationCode.WebSocketDisconnect);
                                // Cleared so RepairNotification runs once per recovery, not on
                                // every Open pass.
                                notificationConnect = false;
                            }
                            continue;

                        //接続中
                        case WebSocketState.Connecting:

                            //待機
                            Thread.Sleep(TASK_CPU_SLEEP);
                            // While connecting nothing is sent and sendInterval does not grow.
                            continue;
                    }

                    //切断時
                    if (clientWebSocket.State != WebSocketState.Closed)
                    {
                        //WebSocket切断
                        CloseWebVoicePlayer(ref clientWebSocket, ref task);
                    }
                    //ネットワークエラー通知
                    _notificationData.WriteNotification(Sys.Notification.TypeNotificationCode.WebSocketDisconnect, null);

                    //ネットワークエラー中状態
                    notificationConnect = true;

                    //接続やり直し
                    clientWebSocket = new ClientWebSocket();
                    // Reached for any other state, such as Closed or Aborted; the new socket
                    // starts connecting without waiting, so the next pass sees Connecting or the
                    // outcome.
                    OpenWebVoicePlayer(ref clientWebSocket, ref cts, ref task);
                }
            }
            catch (OperationCanceledException ex)
            {
                //指令キャンセル時
                Logic.Sys.Log.WriteLog(string.Format("WebSocketタスクキャンセル。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Info);
            }
            catch (Exception ex)
            {
                //予期せぬエラー時
                Logic.Sys.Log.WriteLog(string.Format("WebSocket異常。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Error);
            }
            //WebSocket切断
            CloseWebVoicePlayer(ref clientWebSocket, ref task);

            // Reached only after cancellation or an unexpected exception, and in both cases the
            // socket has been closed and set to null.
            return 0;
        }

        public static ulong GetTaskCounter() { return RunCounter; }

        #endregion

        /// <summary>
        /// Replaces the static notification writer and helper; RunCounter is reset at the start of
        /// TaskWebSocketMain, not here.
        /// </summary>
        public static void ClearGlobal()
        {
            _notificationData = new Notification();
            _func = new Function();
        }

        #region [private func]

        /// <summary>
        /// 開始まで待機
        /// </summary>
        private static void WaitTaskStart(CancellationToken token, Function func)
        {
            while (true)
            {
                //タスクカウンタ加算
                RunCounter = func.IncrementCounter(RunCounter);

                // Start and CreateModel both release the wait. Cancellation does too, and then the
                // main loop's ThrowIfCancellationRequested ends the task.
                if (VR_RS100.MainStatus == VR_RS100.TypeMainStatus.Start
                    || VR_RS100.MainStatus == VR_RS100.TypeMainStatus.CreateModel
                    || token.IsCancellationRequested)

                {
                    break;
                }
                Thread.Sleep(TASK_CPU_SLEEP);
            }
        }


        /// <summary>
        /// WebSocket送信要否判定
        /// </summary>
        /// <param name="interval">WebSocket送信間隔[mSec]</param>
        private static bool CheckSendInterval(int interval)
        {
            //前回送信から規定時間
            if (interval > INTERVAL_SEC)
            {
                // Strictly greater, so exactly 5000 ms does not yet trigger a send.
                return true;
            }

            //送信なし
            return false;
        }

        /// <summary>
        /// WebSocket接続
        /// </summary>
        /// <param name="socket">オープン時のゆるUなどWebSocketを直接書き換える際に使用する（ソケット以外に利用不可）</param>
        /// <param name="cts">キャンセルトークン</param>
        /// <param name="task">送信中判定</param>
        private static void OpenWebVoicePlayer(ref ClientWebSocket socket, ref CancellationTokenSource cts, ref Task task)
        {
            try
            {
                // The token cancels the connect if it has not finished within CONNECT_TIMEOUT; if
                // building the Uri or starting the connect throws, the error is logged and task
                // keeps its previous value.
                cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(CONNECT_TIMEOUT));
                Uri uri = new Uri(VR_RS100.ConfigData.Data.NetWork.UrlWebSocket);
                task = socket.ConnectAsync(uri, cts.Token);
            }
            catch (Exception ex)
            {
                //予期せぬエラー時
                Logic.Sys.Log.WriteLog(string.Format("WebSocket接続失敗。{0}", ex.Message), Logic.Sys.Log.TypeNLog.Error);
            }
        }

        /// <summary>
        /// WebSocket終了
        /// </summary>
        /// <param name="socket">オープン時のゆるUなどWebSocketを直接書き換える際に使用する（ソケット以外に利用不可）</param>
        /// <param name="task">送信中判定</param>
        private static void CloseWebVoicePlayer(ref ClientWebSocket socket, ref Task task)
        {
            try
            {
                //WebSocketオープン時は切断（切断失敗時解放時に失敗する為）
                if (socket != null && socket.State == WebSocketState.Open)
                {
                    // Closing is attempted only on an Open socket; the wait is bounded by
                    // DISCONNECT_TIMEOUT and any exception is swallowed.
                    task = socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "close", CancellationToken.None);
                    task.Wait(DISCONNECT_TIMEOUT);
                }
            }
            catch
            {
                //何もしない
            }
            finally
            {
                //解放
                task = null;
                // Both references are nulled for the caller, so a new ClientWebSocket must be
                // assigned before the socket is used again.
                socket = null;
            }
        }

        /// <summary>
        /// Starts the send and returns without waiting. A true result makes the main loop skip that
        /// pass's sleep, so sendInterval stays at 0.
        /// </summary>
        private static bool SendNotificationCount(WebSocketNotificationCount notificationCount, ref ClientWebSocket socket, ref CancellationTokenSource cts, ref Task task)
        {
            try
            {
                //送信JSON整形
                string json = _func.JsonConvertSerialize(notificationCount, false);

                //送信タスク実行
                //キャンセルトークン定義
                cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(SEND_TIMEOUT));

                // The JSON is sent as one complete UTF-8 text message, with endOfMessage true,
                // under a SEND_TIMEOUT token.
                var segment = new ArraySegment<byte>(Encoding.UTF8.GetBytes(json));

                //送信
                task = socket.SendAsync(segment, WebSocketMessageType.Text, true, cts.Token);
            }
            catch (Exception ex)
            {
                //予期せぬエラー時
                Logic.Sys.Log.WriteLog(string.Format("WebSocket送信失敗。{0}。{1}", NOTIFICATION_LOG_ADD_NOTIFICATION,ex.Message), Logic.Sys.Log.TypeNLog.Error);
            }

            return true;
        }
        #endregion
    }
}
