/*
 * Entry point: hands the service to the service control manager (mono-service under Mono).
 */
using System.ServiceProcess;

namespace VRRS100
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new VR_RS100());
        }
    }
}
