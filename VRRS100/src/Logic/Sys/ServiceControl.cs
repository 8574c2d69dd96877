/*
 * Tracks one Windows service by name and steers it toward a wanted state by polling.
 * CheckService(bool) reads the current status; if the service is not yet running or stopped as
 * asked, it counts a retry and sends one start, continue or stop command without waiting. Callers
 * call it repeatedly and read RetryCount to decide when to give up, and the count returns to 0
 * whenever the wanted state is seen. CheckService() only reports whether the service is up.
 */
using System.Linq;
using System.ServiceProcess;

namespace VRRS100.Logic.Sys
{
    public class ServiceControl
    {
        /// <summary>
        /// 서비스 상태 열거체 정의
        /// </summary>
        private enum ServiceStatus : long
        {
            /// <summary>
            /// 取得失敗
            /// </summary>
            None = 0x0000000000000000,

            /// <summary>
            /// 停止又は一時停止
            /// </summary>
            StopOrPause = 0x0000000000000001,

            /// <summary>
            /// 起動中
            /// </summary>
            Pending = 0x0000000000000002,

            /// <summary>
            /// 開始
            /// </summary>
            Start = 0x0000000000000003,
        }
        /// <summary>
        /// 生成子
        /// </summary>
        /// <param name="name">서비스 이름</param>
        public ServiceControl(string name)
        {
            _name = name;
            RetryCount = 0;
        }

        /// <summary>
        /// 名前
        /// </summary>
        private string _name;

        /// <summary>
        /// 재시도 카운트
        /// </summary>
        public int RetryCount
        {
            get;
            private set;
        }

        /// <summary>
        /// 서비스 상태를 취득
        /// </summary>
        /// <param name="name">서비스 이름</param>
        /// <returns></returns>
        private ServiceStatus GetServiceStatus(string name)
        {
            ServiceStatus status = ServiceStatus.None;

            try
            {
                // A service missing from the installed list yields None, and any exception while
                // reading status is reported as StopOrPause. Running maps to Start, Stopped or
                // Paused to StopOrPause, and every pending state to Pending.
                if (ServiceController.GetServices().Any(s => s.ServiceName == name))
                {
                    using (ServiceController service = new ServiceController(name))
                    {
                        service.Refresh();

                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            status = ServiceStatus.Start;
                        }
                        else if (service.Status == ServiceControllerStatus.Stopped ||
                            service.Status == ServiceControllerStatus.Paused)
                        {
                            status = ServiceStatus.StopOrPause;
                        }
                        else
                        {
                            status = ServiceStatus.Pending;
                        }
                    }
                }
            }
            catch
            {
                status = ServiceStatus.StopOrPause;
            }

            return status;
        }

        /// <summary>
        /// 서비스 정지
        /// </summary>
        /// <returns>true 정상</returns>
        private bool StopService()
        {
            try
            {
                // Stop is sent only when the service is fully running. In any other state nothing
                // is sent and true is still returned, so true means no exception was raised, not
                // that the service stopped.
                if (GetServiceStatus(_name) == ServiceStatus.Start)
                {
                    using (ServiceController service = new ServiceController(_name))
                    {
                        service.Refresh();
                        service.Stop();
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 서비스 기동
        /// </summary>
        /// <returns>true 정상</returns>
        private bool StartService()
        {
            try
            {
                // Start is sent for Stopped and Continue for Paused; neither call waits for the
                // change, so the next poll may see a pending state.
                if (GetServiceStatus(_name) == ServiceStatus.StopOrPause)
                {
                    using (ServiceController service = new ServiceController(_name))
                    {
                        service.Refresh();

                        if (service.Status == ServiceControllerStatus.Stopped)
                        {
                            service.Start();
                        }
                        else if (service.Status == ServiceControllerStatus.Paused)
                        {
                            service.Continue();
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 체크
        /// </summary>
        /// <param name="start">--- true:기동 체크, false:정지 체크 ---</param>
        /// <returns>true 정상</returns>
        public bool CheckService(bool start)
        {
            bool ret = false;

            ServiceStatus status;
            status = GetServiceStatus(_name);

            switch (status)
            {
                // While a transition is pending, the check returns false and leaves RetryCount
                // unchanged, so time spent starting or stopping uses no retries.
                case ServiceStatus.Pending:
                    break;

                default:
                    if (start)
                    {
                        if (status == ServiceStatus.Start)
                        {
                            RetryCount = 0;
                            ret = true;
                        }
                        else
                        {
                            // A missing service (None) also lands here: the count goes up, but
                            // StartService sends nothing, so it runs out of retries after enough
                            // polls. Example with a stopped service: the first poll sets the count
                            // to 1 and sends Start, the next sees Pending and leaves 1, then
                            // Running resets it to 0 and returns true.
                            RetryCount++;
                            StartService();
                        }
                    }
                    else
                    {
                        if (status == ServiceStatus.StopOrPause)
                        {
                            RetryCount = 0;
                            ret = true;
                        }
                        else
                        {
                            RetryCount++;
                            StopService();
                        }
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 상태 체크
        /// </summary>
        /// <returns>true 정상</returns>
        public bool CheckService()
        {
            bool ret = false;

            ServiceStatus status;
            status = GetServiceStatus(_name);

            // Pending counts as up here, so a service in the middle of starting or stopping
            // reports true.
            switch (status)
            {
                case ServiceStatus.None:
                case ServiceStatus.StopOrPause:
                    break;

                default:
                    ret = true;
                    break;
            }

            return ret;
        }
    }
}
