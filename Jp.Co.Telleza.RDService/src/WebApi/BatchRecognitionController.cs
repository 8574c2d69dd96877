/*
 * Provides an HTTP API for batch recognition jobs. POST stores the uploaded audio and a settings
 * JSON file in a new job directory and registers the job with BatchRecognizer. GET result reports
 * a single job, GET summary reports per container and user, and DELETE unregisters a job. A job is
 * identified by container, user, model and session. Register takes the first three from request
 * headers, falling back to defaults, and creates the session as a new GUID; the other actions take
 * all parts from the route. Every response body is a JSON string built by JsonIO, and errors are
 * wrapped in ApiErrorResponse.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.WebApi
{
    /// <summary>
    /// 集約音声認識API
    /// </summary>
    [Route("RubyDictationService/recognition")]
    [ApiController]
    public class BatchRecognitionController : ControllerBase
    {
        /// <summary>
        /// RequestID採番&RequestID返却
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="data"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        [HttpPost]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        public async Task<ActionResult<string>> Register([FromForm] string settings, [FromForm] IEnumerable<IFormFile> data, CancellationToken ct)
        {
            // jobDir stays null until the job id is complete, so a failure before that point makes
            // DeleteJobDir skip the cleanup.
            string jobDir = null;
            try
            {
                RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());

                // A missing or empty file list is rejected with 400 before any directory is
                // created.
                if (data == null || data.Count() == 0)
                {
                    return ErrorJsonResponse(StatusCodes.Status400BadRequest, "Audio file not attached.");
                }

                // settings のパース処理
                BatchAsrSetting jobSetting = ParseSetting(settings);
                // Null means the settings JSON failed to parse; absent settings yield a default
                // object instead.
                if (jobSetting == null)
                {
                    return ErrorJsonResponse(StatusCodes.Status400BadRequest, "ASR setting json string parse failed.");
                }
                // The N-best count comes from the request and overrides any value given in the
                // settings JSON.
                jobSetting.NBest = RequestParam.GetNBestNum(HttpContext);

                var jobId = new BatchAsrJobId();
                jobId.ContainerName = RequestParam.GetHeaderValue(HttpContext, RequestParam.HeaderContainerName) ?? BatchAsrJobId.DefaultContainerName;   // ヘッダに無い時は「-」
                jobId.ModelName = RequestParam.GetHeaderValue(HttpContext, RequestParam.HeaderModelName) ?? BatchAsrJobId.DefaultModelName;   // ヘッダに無い時は「ja_telleza_draviria」
                jobId.UserId = RequestParam.GetHeaderValue(HttpContext, RequestParam.HeaderUserID) ?? BatchAsrJobId.DefaultUserId;    // ヘッダに無い時は「-」
                // A new GUID per request gives every job its own session and therefore its own
                // directory.
                jobId.SessionId = Guid.NewGuid().ToString();
                // The directory path is derived from the id, so all four parts must be set before
                // this call.
                jobDir = jobId.GetJobDir();

                // 処理ディレクトリ作成 & 音声&音声認識パラメータ設定 保存
                // 処理失敗時はジョブディレクトリ削除
                await SaveRequestData(jobDir, jobSetting, data, ct);

                // Jobの登録
                (bool isSuccess, RegisterApiResponse response) = BatchRecognizer.Register(jobId);
                // A rejected registration removes the saved files and returns 500 with the
                // recognizer's description.
                if (!isSuccess)
                {
                    DeleteJobDir(jobDir);
                    return ErrorJsonResponse(StatusCodes.Status500InternalServerError, response.Desc);
                }

                return JsonResponse(StatusCodes.Status201Created, response);
            }
            catch (Exception e)
            {
                // Any exception lands here and only its message is logged, including a
                // cancellation via ct or a failure while saving files. Partially written files are
                // then removed.
                RDLogger.Error("{0} caught exception '{1}'.", RDLogger.CallerInfo(), e.Message);
                DeleteJobDir(jobDir);
                return ErrorJsonResponse(StatusCodes.Status500InternalServerError, "An error occurred during request processing.");
            }
            finally
            {
                RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
            }
        }

        /// <summary>
        /// 認識結果返却
        /// </summary>
        /// <param name="containerName"></param>
        /// <param name="userName"></param>
        /// <param name="modelName"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        [HttpGet("result/{containerName}/{userName}/{modelName}/{uuid}")]
        [Produces("application/json")]
        public ActionResult<string> GetResult(string containerName, string userName, string modelName, string uuid)
        {
            try
            {
                RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());

                // The route segments are used as given to rebuild the same job id that Register
                // produced.
                var jobId = new BatchAsrJobId()
                {
                    SessionId = uuid,
                    UserId = userName,
                    ModelName = modelName,
                    ContainerName = containerName
                };

                (bool isSuccess, ResultApiResponse response) = BatchRecognizer.GetStatus(jobId);
                // Every failure reported by GetStatus is mapped to 404.
                if (!isSuccess)
                {
                    return ErrorJsonResponse(StatusCodes.Status404NotFound, response.Desc);
                }

                return JsonResponse(StatusCodes.Status200OK, response);
            }
            catch (Exception e)
            {
                RDLogger.Error("{0} caught exception '{1}'.", RDLogger.CallerInfo(), e.Message);
                return ErrorJsonResponse(StatusCodes.Status500InternalServerError, "An error occurred during request processing.");
            }
            finally
            {
                RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
            }
        }

        /// <summary>
        /// ジョブサマリ情報返却
        /// </summary>
        /// <param name="containerName">ユーザが所属するコンテナ名</param>
        /// <param name="userName">ユーザID</param>
        /// <returns></returns>
        [HttpGet("summary/{containerName}/{userName}")]
        [Produces("application/json")]
        public ActionResult<string> GetSummary(string containerName, string userName)
        {
            try
            {
                RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());

                // The summary is keyed only by container and user, so the model and session parts
                // are left empty.
                var jobId = new BatchAsrJobId()
                {
                    ContainerName = containerName,
                    ModelName = string.Empty,
                    UserId = userName,
                    SessionId = string.Empty
                };

                // GetSummary returns no success flag, so only an exception leads to an error
                // response here.
                SummaryApiResponse response = BatchRecognizer.GetSummary(jobId);
                return JsonResponse(StatusCodes.Status200OK, response);
            }
            catch (Exception e)
            {
                RDLogger.Error("{0} caught exception '{1}'.", RDLogger.CallerInfo(), e.Message);
                return ErrorJsonResponse(StatusCodes.Status500InternalServerError, "An error occurred during request processing.");
            }
            finally
            {
                RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
            }
        }

        /// <summary>
        /// ジョブ削除
        /// </summary>
        /// <param name="containerName"></param>
        /// <param name="userName"></param>
        /// <param name="modelName"></param>
        /// <param name="uuid"></param>
        /// <returns></returns>
        [HttpDelete("{containerName}/{userName}/{modelName}/{uuid}")]
        [Produces("application/json")]
        public ActionResult<string> Unregister(string containerName, string userName, string modelName, string uuid)
        {
            try
            {
                RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());

                var jobId = new BatchAsrJobId()
                {
                    SessionId = uuid,
                    UserId = userName,
                    ModelName = modelName,
                    ContainerName = containerName
                };

                (bool isSuccess, UnregisterApiResponse response) = BatchRecognizer.Unregister(jobId);

                // Every failure reported by Unregister is mapped to 404.
                if (!isSuccess)
                {
                    return ErrorJsonResponse(StatusCodes.Status404NotFound, response.Desc);
                }

                return JsonResponse(StatusCodes.Status200OK, response);
            }
            catch (Exception e)
            {
                RDLogger.Error("{0} caught exception '{1}'.", RDLogger.CallerInfo(), e.Message);
                return ErrorJsonResponse(StatusCodes.Status500InternalServerError, "An error occurred during request processing.");
            }
            finally
            {
                RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
            }
        }

        /// <summary>
        /// Creates the job directory and copies the uploads into it concurrently under generated
        /// names. It waits for all copies, then writes the settings, so the settings file lists
        /// every original name. A failure in any copy surfaces from WaitAll, and Register's catch
        /// then deletes the directory.
        /// </summary>
        private async Task SaveRequestData(string jobDir, BatchAsrSetting jobSetting, IEnumerable<IFormFile> data, CancellationToken ct)
        {
            RDLogger.Debug("Create Job Directory : {0}", jobDir);
            Directory.CreateDirectory(jobDir);

            var taskList = new List<Task>();
            foreach (var file in data)
            {
                // The index is read before the Add. With an initially empty list, three uploads
                // get indices 0, 1 and 2, and the list ends up holding the three client file names
                // in upload order.
                string newFileName = BatchAsrSetting.GetAudioFileName(jobSetting.OriginalFileNameList.Count);
                jobSetting.OriginalFileNameList.Add(file.FileName);
                string filePath = Path.Join(jobDir, newFileName);

                // Each task captures its own file and filePath because the foreach variable is
                // scoped per iteration.
                taskList.Add(Task.Run(async () =>
                {
                    RDLogger.Debug("Save Audio File '{0}' to {1}", file.FileName, filePath);
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        await file.CopyToAsync(fileStream, ct);
                        RDLogger.Debug("Save Audio File '{0}' to {1} done.", file.FileName, filePath);
                    }
                }, ct));
            }
            // This call blocks the request thread until every copy finishes. A failed copy is
            // thrown as an AggregateException, and a cancelled ct throws an
            // OperationCanceledException.
            Task.WaitAll(taskList.ToArray(), ct);

            var settingFilePath = Path.Join(jobDir, BatchAsrJob.SettingFileName);
            RDLogger.Debug("Save Setting File to {0}", settingFilePath);
            // The serialized settings include the original names and the N-best count set in
            // Register.
            await System.IO.File.WriteAllTextAsync(settingFilePath, JsonIO.ObjectToJson(jobSetting), ct);
        }

        private ActionResult<string> ErrorJsonResponse(int statusCode, string message)
        {
            // Every error response is logged at error level with its method, path and status.
            RDLogger.Error("{0} {1} : {2} {3}", HttpContext.Request.Method, HttpContext.Request.Path, statusCode, message);

            var response = new ApiErrorResponse();
            response.ErrorMessage = message;

            return this.JsonResponse(statusCode, response);
        }

        private ActionResult<string> JsonResponse<T>(int statusCode, T result) where T : ResponseBase
        {
            RDLogger.Debug("{0} {1} : {2}", HttpContext.Request.Method, HttpContext.Request.Path, statusCode);
            // The body is already a JSON string, so the content type is set explicitly on the
            // response.
            Response.Headers["Content-Type"] = "application/json";
            return StatusCode(statusCode, JsonIO.ObjectToJson(result));
        }

        /// <summary>
        /// settings文字列のJsonパース
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private BatchAsrSetting ParseSetting(string settings)
        {
            try
            {
                // A null settings value gives defaults, while malformed JSON throws and becomes
                // null below.
                return settings == null ? new BatchAsrSetting() :JsonIO.JsonToObject<BatchAsrSetting>(settings);
            }
            catch
            {
                return null;
            }
        }

        private void DeleteJobDir(string jobDir)
        {
            try
            {
                if (string.IsNullOrEmpty(jobDir) == false)
                {
                    // The delete is recursive, and its errors are swallowed so that cleanup never
                    // replaces the error response already being returned.
                    Directory.Delete(jobDir, true);
                }
            }
            catch
            {
            }
        }
    }
}
