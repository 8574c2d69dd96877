/*
 * Configures the ASP.NET Core host. It registers Kestrel options from the "Kestrel" section, MVC
 * with a custom JSON output formatter and a custom invalid-model response, and CORS. The request
 * pipeline runs in this order: the developer exception page or HSTS, then HTTPS redirection, then
 * a branch for the streaming service route, then CORS and MVC. Lifetime callbacks complete the
 * setup. Once the host has started, the thread pool minimums are raised and BatchRecognizer is
 * started with the configured settings. When the host begins stopping, BatchRecognizer is shut
 * down.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.WebApi;
using System;
using System.Threading;

namespace Jp.Co.Telleza.RDService
{
    class Startup
    {
        /// <summary>
        /// A single stream service instance is created with Startup and supplies both the branch
        /// path and the branch pipeline used in Configure.
        /// </summary>
        private readonly RubyDictationStreamService webSocketServer = new RubyDictationStreamService();
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(Configuration.GetSection("Kestrel"));

            services.AddMvc(options =>
            {
                // Endpoint routing must be off for the app.UseMvc call in Configure to be
                // accepted.
                options.EnableEndpointRouting = false;

                // Json出力の制限解除
                options.OutputFormatters.RemoveType<SystemTextJsonOutputFormatter>();
                // With the System.Text.Json formatter removed, JSON results are written by
                // EncodedJsonStringOutputFormatter instead.
                options.OutputFormatters.Add(new EncodedJsonStringOutputFormatter());
            })
            .ConfigureApiBehaviorOptions(opt =>
            {
                // When [ApiController] model validation fails, the response is built by
                // InvalidModelStateResponse.Create instead of the default problem-details body.
                opt.InvalidModelStateResponseFactory = InvalidModelStateResponse.Create;
            });

            // Cross-Origin Requests を受け入れる
            services.AddCors();
        }
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHostApplicationLifetime appLifetime)
        {
            RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());

            if (env.IsDevelopment())
            {
                RDLogger.Debug("{0} Development.", RDLogger.CallerInfo());
                app.UseDeveloperExceptionPage();
            }
            else
            {
                RDLogger.Debug("{0} HSTS.", RDLogger.CallerInfo());
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            // Requests whose path starts with Route are handled entirely by the branch and never
            // reach the CORS or MVC middleware registered after it.
            app.Map(webSocketServer.Route, webSocketServer.Map);
            // This CORS policy allows any origin, method and header, but it only applies to
            // requests that reach MVC.
            app.UseCors(builder =>
            {
                builder.AllowAnyOrigin()
                    .AllowAnyMethod()
                    .AllowAnyHeader();
            });
            app.UseMvc();

            // These callbacks run outside any request, so the batch recognizer starts only after
            // the host has fully started.
            appLifetime.ApplicationStarted.Register(OnAppStarted);
            appLifetime.ApplicationStopping.Register(OnAppStopping);

            RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
        }

        private void OnAppStarted()
        {
            ConfigureThreadPool();

            // Get returns null when the section is absent, which is why the defaults of one worker
            // and 100 queued jobs are used as a fallback.
            BatchRecognitionAppSettings appSettings = Configuration.GetSection("BatchRecognitionAppSettings").Get<BatchRecognitionAppSettings>();
            BatchRecognizer.Startup(appSettings ?? new BatchRecognitionAppSettings());
        }

        private void OnAppStopping()
        {
            BatchRecognizer.Shutdown();
        }
        
        // スレッドプールの設定
        private void ConfigureThreadPool()
        {
            // The built-in minimums of 1024 worker and 128 I/O threads are applied first. A
            // ThreadSettings section, if present, then replaces them, and any key it omits keeps
            // the same default through the property initializers. A rejected configured pair is
            // logged rather than rethrown, so the first minimums stay in effect.
            try
            {
                // 初期値を設定
                ThreadPool.SetMinThreads(ThreadSettings.MIN_WORKER_THREAD_NUM, ThreadSettings.MIN_ASYNC_IO_THREAD_NUM);

                // appsettings.json に設定が存在すれば使用する
                ThreadSettings threadSettings = Configuration.GetSection("ThreadSettings").Get<ThreadSettings>();
                if (threadSettings != null)
                {
                    if (!ThreadPool.SetMinThreads(threadSettings.MinWorkerThreads, threadSettings.MinCompletionPortThreads))
                    {
                        // 設定に失敗
                        throw new ArgumentException("SetMinThreads() failed.");
                    }
                }
            }
            catch (Exception e)
            {
                // The current maxima are logged because SetMinThreads rejects minimums above them.
                ThreadPool.GetMaxThreads(out int maxW, out int maxIO);
                RDLogger.Error(e, "{0} ThreadSettings set failed." +
                    "MinWorkerThreads supports up to {1}," +
                    "MinCompletionPortThreads supports up to {2}.", RDLogger.CallerInfo(), maxW, maxIO);
            }
            finally
            {
                // The effective minimums are logged on both the success and failure paths.
                ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionPortThreads);
                RDLogger.Debug("{0} ThreadPoolNum(WorkerThreads: {1}, CompletionPortThreads:{2}).", RDLogger.CallerInfo(), minWorkerThreads, minCompletionPortThreads);
            }
        }
    }
}
