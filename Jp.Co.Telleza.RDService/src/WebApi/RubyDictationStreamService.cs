/*
 * Middleware that turns WebSocket requests for the stream-recognition route into a speech
 * recognition session and passes every other request to the next middleware. For a matching
 * request, it reads the parameters through RequestParam and builds a RubyDictation. It then gets
 * an engine for the model, accepts the socket and wraps it in a WebSocketAsrBuffer before running
 * recognition. Afterwards it closes the socket output, closes the buffer and releases the engine.
 * Exceptions are logged and not rethrown.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDEngine;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Jp.Co.Telleza.RDService.WebApi
{
    internal class RubyDictationStreamService
    {
        public string Route { get => "/RubyDictationService/streamrecognition"; }

        /// <summary>
        /// UseWebSockets must come before the handler so that context.WebSockets can accept
        /// upgrades. The handler then runs for every request in the pipeline, not only for the
        /// route.
        /// </summary>
        public void Map(IApplicationBuilder app)
        {
            RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());
            app.UseWebSockets();
            app.Use(OnStreamRecognition);
            RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
        }

        /// <summary>
        /// Because next() runs inside the try, exceptions from later middleware are also logged and
        /// swallowed here.
        /// </summary>
        private async Task OnStreamRecognition(HttpContext context, Func<Task> next)
        {
            string clientAddr = string.Empty;
            try
            {
                clientAddr = string.Format("{0}:{1}", context.Connection.RemoteIpAddress.ToString(), context.Connection.RemotePort);
                RDLogger.Info("{0} Enter. [ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                if (context.WebSockets.IsWebSocketRequest)
                {
                    // The match is a substring test on PathBase, so any path base that contains
                    // the route string is accepted.
                    if (context.Request.PathBase.Value.Contains(this.Route))
                    {
                        await DoRecognize(context, clientAddr);
                        RDLogger.Info("{0} Exit. [ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                        return;
                    }
                }
                RDLogger.Debug("{0} Unknown websocket request. [ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                await next();
                RDLogger.Info("{0} Exit. [ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                return;
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "{0} Error occured, Stream recognition abort.[ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
            }
        }

        private async Task DoRecognize(HttpContext context, string clientAddr)
        {
            string container = RequestParam.GetHeaderValue(context, RequestParam.HeaderContainerName);
            string modelID = RequestParam.GetHeaderValue(context, RequestParam.HeaderModelName);
            string userID = RequestParam.GetHeaderValue(context, RequestParam.HeaderUserID);
            int nbestNum = RequestParam.GetNBestNum(context);
            // Any header that is absent arrives here as null; only the N-best count has a default,
            // which is 1.
            RubyDictation dictation = new RubyDictation(container, userID, nbestNum);

            // The engine is taken before the upgrade, so a failure gives a plain HTTP 500 instead
            // of an opened socket. Returning at this point skips ReleaseEngine, because no engine
            // was obtained.
            IAsrEngine? engine = dictation.GetEngine(modelID);
            if(engine is null)
            {
                RDLogger.Error("{0} Engine get failed. Stream recognition abort.[ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                return;
            }

            IAsrBuffer? buffer = null;
            try
            {
                using (WebSocket websocket = await context.WebSockets.AcceptWebSocketAsync())
                {
                    RDLogger.Debug("{0} Starting stream recognition. [ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
                    buffer = new WebSocketAsrBuffer(context, websocket, engine.Format, dictation.User);
                    // This call is not awaited, so the request waits here until recognition
                    // returns, and only then does the close below run.
                    dictation.DoRecognize(buffer, engine);
                    // Answer or start the close handshake before the socket is disposed.
                    if (websocket.State == WebSocketState.Open || websocket.State == WebSocketState.CloseReceived)
                    {
                        await websocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "close", CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "{0} Error occured, Stream recognition abort.[ClientIPAddr={1}]", RDLogger.CallerInfo(), clientAddr);
            }
            finally
            {
                // This runs on success and on error. The buffer is null only if accepting the
                // socket threw, and the engine is released in every path that got one.
                if(buffer is not null) buffer.Close();
                dictation.ReleaseEngine(engine);
            }
        }
    }
}
