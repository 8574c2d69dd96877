// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices (package not served here): runs an
// IWebHost as a Windows service through ServiceBase. Only reached with --service on Windows;
// on Linux the programs run the host directly.
using System.ServiceProcess;

namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public class WebHostService : ServiceBase
    {
        private readonly IWebHost _host;

        public WebHostService(IWebHost host) => _host = host;

        protected override void OnStart(string[] args) => _host.Start();

        protected override void OnStop() => _host.StopAsync().GetAwaiter().GetResult();
    }

    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host) => ServiceBase.Run(new WebHostService(host));
    }
}
