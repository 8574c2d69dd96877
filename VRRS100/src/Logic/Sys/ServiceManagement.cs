/*
 * Coordinates the WVP and VC services and two dictation services, using one ServiceControl for
 * each. A start, stop or restart request sets ServiceRequest and sends the first commands.
 * CheckServiceRequestComplete must then be called repeatedly; each call polls the services and
 * finishes the request once every service has reached its state or used up its retries.
 * HealthCheck is called regularly with the elapsed interval and rechecks WVP and VC once 30000
 * units have accumulated. It restarts them through CheckService, raises a stop notice after six
 * retries and a recovery notice once the service runs again.
 */
using VRRS100.Json;
using VRRS100.Logic.Database;
using static VRRS100.Logic.Database.TaskIndexDBWrite;
using static VRRS100.Logic.Sys.Notification;

namespace VRRS100.Logic.Sys
{
    public class ServiceManagement
    {
        /// <summary>
        /// ヘルスチェック間隔
        /// </summary>
        private const int HEALTH_CHECK_INTERVAL = 30000;

        /// <summary>
        /// リトライ回数
        /// </summary>
        private const int RETRY_COUNT = 6;

        /// <summary>
        /// 서비스 명 체크 개수
        /// </summary>
        private const int SERVICE_CHECK_COUNT = 2;

        /// <summary>
        /// 서비스 명 색인 WVP
        /// </summary>
        private const int SERVICE_INDEX_WVP = 0;

        /// <summary>
        /// 서비스 명 색인 VC
        /// </summary>
        private const int SERVICE_INDEX_VC = 1;

        /// <summary>
        /// WVP 서비스 명
        /// </summary>
        private const string SERVICE_NAME_WVP = "VR-RS100-Web";

        /// <summary>
        /// VC 서비스 명
        /// </summary>
        private const string SERVICE_NAME_VC = "VoiceConverter";

        /// <summary>
        /// Ruby辞書生成サービス
        /// </summary>
        public const string SERVICE_NAME_RUBY_DICTATION = "RDService";

        /// <summary>
        /// Ruby辞書更新用モデル生成サービス
        /// </summary>
        private const string SERVICE_NAME_RUBY_DICTATION_BUILD_LM = "BuildLMService";

        /// <summary>
        /// 서비스 컨트롤
        /// </summary>
        private ServiceControl[] _service;

        /// <summary>
        /// 서비스 타임아웃
        /// </summary>
        private bool[] _timeout;

        /// <summary>
        /// ヘルスチェック間隔の計算
        /// </summary>
        private int _intervalHealthCheck;

        /// <summary>
        /// サービス依頼種別定義
        /// </summary>
        public enum TypeServiceRequest : long
        {
            /// <summary>
            /// 없음
            /// </summary>
            None = 0x0000000000000000,

            /// <summary>
            /// 정지 실행 중
            /// </summary>
            Stop = 0x0000000000000001,

            /// <summary>
            /// 실행 중
            /// </summary>
            Start = 0x0000000000000002,

            /// <summary>
            /// 재실행 중
            /// </summary>
            ReStart = 0x0000000000000003,

            /// <summary>
            /// 서비스 완료 완료
            /// </summary>
            Complete = 0x0000000000000004,
        }

        /// <summary>
        /// サービス依頼の取得
        /// </summary>
        public TypeServiceRequest ServiceRequest
        {
            get; private set;
        }

        /// <summary>
        /// 生成子
        /// </summary>
        public ServiceManagement()
        {
            // Both arrays are indexed by SERVICE_INDEX_WVP and SERVICE_INDEX_VC, so another
            // managed service would need its own index and longer arrays.
            _service = new ServiceControl[2];
            _timeout = new bool[2];

            _service[SERVICE_INDEX_WVP] = new ServiceControl(SERVICE_NAME_WVP);
            _service[SERVICE_INDEX_VC] = new ServiceControl(SERVICE_NAME_VC);

            _timeout[SERVICE_INDEX_WVP] = false;
            _timeout[SERVICE_INDEX_VC] = false;

            ServiceRequest = TypeServiceRequest.None;
            _intervalHealthCheck = 0;

            rubyDictation = new ServiceControl(SERVICE_NAME_RUBY_DICTATION);
            rubyDictationModel = new ServiceControl(SERVICE_NAME_RUBY_DICTATION_BUILD_LM);
        }

        // Ruby Dictation서비스 구축
		ServiceControl rubyDictation;

        // Ruby Dictation 모델 생성 서비스 구축
		ServiceControl rubyDictationModel;

        /// <summary>
        /// 起動依頼
        /// </summary>
        public void ServiceStartRequest()
        {
            ServiceRequest = TypeServiceRequest.Start;

            // Sends the first start commands at once; later CheckServiceRequestComplete calls
            // track completion.
            _service[SERVICE_INDEX_WVP].CheckService(true);
            _service[SERVICE_INDEX_VC].CheckService(true);
        }

        /// <summary>
        /// 停止依頼
        /// </summary>
        public void ServiceStopRequest()
        {
            ServiceRequest = TypeServiceRequest.Stop;

            _service[SERVICE_INDEX_WVP].CheckService(false);
            _service[SERVICE_INDEX_VC].CheckService(false);
        }

        /// <summary>
        /// 再起動依頼
        /// </summary>
        public void ServiceReStartRequest()
        {
            ServiceRequest = TypeServiceRequest.ReStart;

            // A restart begins with the stop half only; CheckServiceRequestComplete starts the
            // services again after both have stopped.
            _service[SERVICE_INDEX_WVP].CheckService(false);
            _service[SERVICE_INDEX_VC].CheckService(false);
        }

        /// <summary>
        /// サービス依頼完了チェック
        /// </summary>
        public void CheckServiceRequestComplete()
        {
            switch (ServiceRequest)
            {
                case TypeServiceRequest.Start:
                    // Each clause calls CheckService first and reads RetryCount only when that
                    // returns false. Because && stops on a false left side, VC is not polled on a
                    // call where WVP is short of its state with retries left. The request
                    // completes when each service is in place or has reached 6 retries, and an
                    // exhausted service is logged without blocking completion.
                    if ((_service[SERVICE_INDEX_WVP].CheckService(true) ||
                        _service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT) &&
                        (_service[SERVICE_INDEX_VC].CheckService(true) ||
                        _service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT))
                    {
                        if (_service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT)
                        {
                            Log.WriteLog(string.Format("サービス開始リトライ超過。{0}", SERVICE_NAME_WVP), Log.TypeNLog.Error);
                        }

                        if (_service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT)
                        {
                            Log.WriteLog(string.Format("サービス開始リトライ超過。{0}", SERVICE_NAME_VC), Log.TypeNLog.Error);
                        }

                        ServiceRequest = TypeServiceRequest.Complete;
                    }
                    break;

                case TypeServiceRequest.Stop:
                    if ((_service[SERVICE_INDEX_WVP].CheckService(false) ||
                        _service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT) &&
                        (_service[SERVICE_INDEX_VC].CheckService(false) ||
                        _service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT))
                    {
                        if (_service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT)
                        {
                            Log.WriteLog(string.Format("サービス停止リトライ超過。{0}", SERVICE_NAME_WVP), Log.TypeNLog.Error);
                        }

                        if (_service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT)
                        {
                            Log.WriteLog(string.Format("サービス停止リトライ超過。{0}", SERVICE_NAME_VC), Log.TypeNLog.Error);
                        }

                        ServiceRequest = TypeServiceRequest.Complete;
                    }
                    break;

                case TypeServiceRequest.ReStart:
                    // The nesting polls VC only after WVP has stopped or run out of retries. When
                    // both are done, the request becomes Start rather than Complete, and the Start
                    // branch on the next call sends the start commands.
                    if (_service[SERVICE_INDEX_WVP].CheckService(false) ||
						_service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT)
                    {
                        if (_service[SERVICE_INDEX_VC].CheckService(false) ||
						_service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT)
                        {
                            if (_service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT)
                            {
                                Log.WriteLog(string.Format("サービス再起動リトライ超過。{0}", SERVICE_NAME_WVP), Log.TypeNLog.Error);
                            }

                            if (_service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT)
                            {
                                Log.WriteLog(string.Format("サービス再起動リトライ超過。{0}", SERVICE_NAME_VC), Log.TypeNLog.Error);
                            }

                            ServiceRequest = TypeServiceRequest.Start;
                        }
                    }
                    break;
            }
        }

        public bool CheckRubyDictationComplete()
        {
            // Uses the same pattern for the two dictation services, but keeps no request state. It
            // returns true when both are running or out of retries, and each call also sends a
            // start to any that are down, so it must be polled until it returns true.
            if (rubyDictation.CheckService(true) ||
					rubyDictation.RetryCount >= RETRY_COUNT)
            {
                if (rubyDictationModel.CheckService(true) ||
						rubyDictationModel.RetryCount >= RETRY_COUNT)
                {
                    if (rubyDictation.RetryCount >= RETRY_COUNT)
                    {
                        Log.WriteLog(string.Format("サービス起動リトライ超過。{0}", SERVICE_NAME_RUBY_DICTATION), Log.TypeNLog.Error);
                    }

                    if (rubyDictationModel.RetryCount >= RETRY_COUNT)
                    {
                        Log.WriteLog(string.Format("サービス起動リトライ超過。{0}", SERVICE_NAME_RUBY_DICTATION_BUILD_LM), Log.TypeNLog.Error);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ヘルスチェック
        /// </summary>
        /// <param name="interval">呼出し間隔</param>
        /// <param name="notificationData">通知処理情報</param>
		public void HealthCheck(int interval, Notification notificationData)
        {
            // The interval adds up across calls, so with an interval of 1000 the checks run on
            // every 30th call. The counter is then set to 0, which drops any excess over 30000.
            _intervalHealthCheck += interval;
            if (_intervalHealthCheck >= HEALTH_CHECK_INTERVAL)
            {
                _intervalHealthCheck = 0;

                // CheckService(true) here also sends a start to a stopped service and counts a
                // retry. A service counts as failed only when it is not running and RetryCount has
                // reached 6. A pending service keeps its count, so once failed it stays in this
                // branch until it runs.
                if (!_service[SERVICE_INDEX_WVP].CheckService(true) &&
						_service[SERVICE_INDEX_WVP].RetryCount >= RETRY_COUNT)
                {
                    // The stop notice and the log entry are attempted on every check while the
                    // service stays failed, though WriteNotification may skip repeats under
                    // OneTime. _timeout marks that a recovery must be reported later.
                    notificationData.WriteNotification(TypeNotificationCode.MainStopErrorWVP, null);
                    Log.WriteLog(string.Format("サービス停止。{0}", SERVICE_NAME_WVP), Log.TypeNLog.Error);
                    _timeout[SERVICE_INDEX_WVP] = true;
                }
                else
                {
                    // With _timeout set, reaching here means CheckService saw the service running,
                    // since only that brings RetryCount back below 6. RepairNotification writes
                    // MainStartWVP only if MainStopErrorWVP is still on the show list.
                    if (_timeout[SERVICE_INDEX_WVP])
                    {
                        notificationData.RepairNotification(TypeNotificationCode.MainStartWVP, TypeNotificationCode.MainStopErrorWVP);
                        Log.WriteLog(string.Format("サービス復旧。{0}", SERVICE_NAME_WVP), Log.TypeNLog.Info);
						_timeout[SERVICE_INDEX_WVP] = false;

                    }
                }

                if (!_service[SERVICE_INDEX_VC].CheckService(true) &&
						_service[SERVICE_INDEX_VC].RetryCount >= RETRY_COUNT)
                {
                    notificationData.WriteNotification(TypeNotificationCode.MainStopErrorVC, null);
                    Log.WriteLog(string.Format("サービス停止。{0}", SERVICE_NAME_VC), Log.TypeNLog.Error);
                    _timeout[SERVICE_INDEX_VC] = true;
                }
                else
                {
                    // The VC service follows the same rule, pairing MainStartVC with
                    // MainStopErrorVC.
                    if (_timeout[SERVICE_INDEX_VC])
                    {
                        notificationData.RepairNotification(TypeNotificationCode.MainStartVC, TypeNotificationCode.MainStopErrorVC);
                        Log.WriteLog(string.Format("サービス復旧。{0}", SERVICE_NAME_VC), Log.TypeNLog.Info);
                        _timeout[SERVICE_INDEX_VC] = false;
                    }
                }
            }
        }
    }
}
