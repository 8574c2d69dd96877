/*
 * Starts the service. It appends the build tool's folder to PATH, prints product info, and moves
 * the current directory to the executable's folder. It then runs the web host either as a Windows
 * service or as a console host. The mode is fixed once in IsService, which SetRootDir and Execute
 * both read, so it must be set before they run. Startup binds Kestrel from the Kestrel section,
 * enables MVC with classic routing and a custom invalid-model response, and opens CORS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Linq;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Jp.Co.Telleza.BuildLMService.Util;
using Jp.Co.Telleza.BuildLMService.Controllers;

namespace Jp.Co.Telleza.BuildLMService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Service mode needs all three conditions: the --service argument, Windows, and no
            // attached debugger. For example, running with --service under a debugger stays a
            // console host.
            IsService = args.Contains("--service")
              && OperatingSystem.IsWindows()
              && !Debugger.IsAttached;
            try
            {
                string key = "PATH";
                // Appending LMBuildToolDir lets processes started later find the build tool's
                // programs by name. Reading the property runs the registry or rpm lookup in
                // FileUtil.GetExtDir.
                Environment.SetEnvironmentVariable(key,
                    string.Join(Path.PathSeparator, new List<string> { Environment.GetEnvironmentVariable(key), Model.ExecPath.LMBuildToolDir }));
                LMServiceLogger.Debug(key + "= " + Environment.GetEnvironmentVariable(key));

                Console.WriteLine(GetProductInfo());
                SetRootDir();

                Execute(CreateWebHostBuilder(args).Build());
            }
            catch(Exception ex)
            {
                // Any startup or host failure ends here with only its message logged, and Main
                // then returns.
                LMServiceLogger.Error(ex.Message);
            }
        }

        private static void SetRootDir()
        {
            string pathToContentRoot;
            if (IsService)
            {
                // A service uses its main module's executable file, and a console run uses the
                // assembly location. Either way, the current directory becomes that file's folder,
                // which ExtRunner later uses as the working directory.
                pathToContentRoot = Process.GetCurrentProcess().MainModule.FileName;
            }
            else
            {
                pathToContentRoot = Assembly.GetExecutingAssembly().Location;
            }
            Directory.SetCurrentDirectory(Path.GetDirectoryName(pathToContentRoot));
        }

        private static void Execute(IWebHost host)
        {
            if (IsService)
            {
                LMServiceLogger.Debug("{0} Start BuildLMService as Windows service.", LMServiceLogger.CallerInfo());
                // Both calls block until the host shuts down.
                host.RunAsService();
            }
            else
            {
                LMServiceLogger.Debug("{0} Start BuildLMService as Web host.", LMServiceLogger.CallerInfo());
                host.Run();
            }
        }

        /// <summary>
        /// Set once at the top of Main, before SetRootDir and Execute read it.
        /// </summary>
        private static bool IsService { get; set; }        

        private static string GetProductInfo()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return String.Format("{0} {1}\n{2}", version.ProductName, version.ProductVersion, version.LegalCopyright);
        }

        /// <summary>
        /// Host settings come from an optional appsettings.json and then the command-line
        /// arguments; as the later source, a command-line value overrides the file.
        /// </summary>
        public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseConfiguration(new ConfigurationBuilder()
                                    .AddJsonFile("appsettings.json", optional: true)
                                    .AddCommandLine(args)
                                    .Build())
                .UseStartup<Startup>();
    }

    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Kestrel server options, such as endpoints, are bound from the Kestrel configuration
            // section.
            services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(Configuration.GetSection("Kestrel"));

            services.AddMvc(options =>
            {
                // UseMvc in Configure requires endpoint routing to be switched off.
                options.EnableEndpointRouting = false;
            })
            .ConfigureApiBehaviorOptions(opt => {
                // Requests that fail model validation are answered by
                // InvalidModelStateResponse.Create instead of the default validation problem
                // response.
                opt.InvalidModelStateResponseFactory = InvalidModelStateResponse.Create;
            });
            services.AddCors();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // HSTS is added only outside the Development environment.
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            // CORS allows any origin, method and header, and is registered before UseMvc so that
            // it applies to controller responses.
            app.UseCors(builder =>
            {
                builder
                    .AllowAnyOrigin()
                    .AllowAnyMethod()
                    .AllowAnyHeader();
            });

            app.UseMvc();
        }
    }
}
