/*
 * Starts the service: it prints product info, builds configuration from an optional
 * appsettings.json in the executable's directory plus command-line arguments, then builds a web
 * host with Startup and runs it as either a Windows service or a console web host. IsService is
 * shared state: Main sets it first, and both SetRootDir and Execute read it later, so it must be
 * assigned before BuildConfiguration runs. Any exception escaping setup or the run is logged as
 * fatal, and the exit log entry is written in every case.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.IO;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Configuration;

using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService
{
    public static class Program
    {
        private static IConfigurationRoot Configuration { get; set; }
        private static bool IsService { get; set; }

        public static void Main(string[] args)
        {
            // Service mode needs all three conditions, so passing --service while a debugger is
            // attached still runs the plain web host.
            IsService = args.Contains("--service") && OperatingSystem.IsWindows() && Debugger.IsAttached == false;

            try
            {
                Console.WriteLine(GetProductInfo());

                RDLogger.Info("{0} Enter. [args=[{1}]]", RDLogger.CallerInfo(), string.Join(", ", args));

                // BuildConfiguration changes the process working directory through SetRootDir, so
                // later relative paths resolve next to the executable.
                Configuration = BuildConfiguration(args);
                Execute(BuildWebHost(Configuration, args));
            }
            catch (Exception e)
            {
                RDLogger.Fatal(e, "{0} caught exception. aborted.", RDLogger.CallerInfo());
            }
            finally
            {
                RDLogger.Info("{0} Exit. ", RDLogger.CallerInfo());
            }
        }

        private static IConfigurationRoot BuildConfiguration(string[] args)
        {
            // The command line is added after the JSON file, so a key set in both takes its
            // command-line value; a missing appsettings.json is not an error.
            var builder = new ConfigurationBuilder()
                .SetBasePath(SetRootDir())
                .AddJsonFile("appsettings.json", optional: true)
                .AddCommandLine(args);

            return builder.Build();
        }

        private static IWebHost BuildWebHost(IConfigurationRoot config, string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseConfiguration(config)
                .UseStartup<Startup>()
                .Build();

        /// <summary>
        /// The return value comes from the working directory after it is changed, so this call is
        /// needed for its side effect as well as its result. Service mode takes the host process's
        /// main module path, and console mode takes the executing assembly's location.
        /// </summary>
        private static string SetRootDir()
        {
            string dllFilePath;
            if (IsService)
            {
                dllFilePath = Process.GetCurrentProcess().MainModule.FileName;
            }
            else
            {
                dllFilePath = Assembly.GetExecutingAssembly().Location;
            }

            Directory.SetCurrentDirectory(Path.GetDirectoryName(dllFilePath));
            return Directory.GetCurrentDirectory();
        }

        private static void Execute(IWebHost host)
        {
            if (IsService)
            {
                RDLogger.Debug("{0} Start RDService as Windows service.", RDLogger.CallerInfo());
                host.RunAsService();
            }
            else
            {
                RDLogger.Debug("{0} Start RDService as Web host.", RDLogger.CallerInfo());
                host.Run();
            }
        }

        /// <summary>
        /// Reads the version resource of the executing assembly; any field that is absent prints as
        /// an empty string in the interpolation.
        /// </summary>
        private static string GetProductInfo()
        {
            var fi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return $"{fi.ProductName} {fi.ProductVersion}\n{fi.LegalCopyright}";
        }
    }
}
