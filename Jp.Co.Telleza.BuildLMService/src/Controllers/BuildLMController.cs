/*
 * Serves an HTTP API under the RubyDictationBuildLM route that lists, builds, installs and deletes
 * language models for each container. Each action logs when it enters and exits. Each action
 * checks the container and model names taken from the route or form with IsPlainName, and returns
 * 400 before any file lookup when a name fails. Models live in two places: the shared base
 * directory (LMPath.BaseLMDir) and the container's custom directory. Base models win when a name
 * exists in both, and they cannot be created over or deleted (403). The file work is delegated to
 * Impl, and most actions turn exceptions into a logged 500.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Jp.Co.Telleza.BuildLMService.Util;
using Jp.Co.Telleza.BuildLMService.Model;
using System.Net;

namespace Jp.Co.Telleza.BuildLMService.Controllers
{
    [Route("RubyDictationBuildLM")]
    [ApiController]
    public class BuildLMController : ControllerBase
    {
        /// <summary>
        /// Every action on this controller instance goes through this one Impl object.
        /// </summary>
        private BuildLMControllerImpl Impl { get; } = new BuildLMControllerImpl();

        [HttpGet("{containerName}")]
        [Produces("application/json")]
        public ActionResult<IEnumerable<AvailableModel>> GetAvailableModels(string containerName)
        {
            try
            {
                LMServiceLogger.Info(String.Format("Get(available, containerName = {0}) Enter.", containerName));

                // The check comes before any lookup because containerName is joined into file
                // paths.
                if (!IsPlainName(containerName))
                {
                    LMServiceLogger.Error(String.Format("Invalid container name. [containerName = {0}]", containerName));
                    return StatusCode(400);
                }

                return Impl.GetAvailableModelList(containerName);
            }
            catch (Exception ex)
            {
                LMServiceLogger.Error(ex,
                    String.Format("Available model list get failed. [containerName = {0}]", containerName)
                    );
                // On failure the client still gets an empty JSON list with a success status, so it
                // looks like a container without models; only the log holds the cause.
                return new List<AvailableModel>();
            }
            finally
            {
                LMServiceLogger.Info(String.Format("Get(available, containerName = {0}) Exit.", containerName));
            }
        }

        [HttpGet("{containerName}/Installed")]
        [Produces("application/json")]
        public ActionResult<IEnumerable<AvailableModel>> GetInstalledModel(string containerName)
        {
            // This action has no catch, so an exception from the listing leaves the method and the
            // Exit line is not logged.
            LMServiceLogger.Info(String.Format("Get(installed, containerName = {0}) Enter.", containerName));
            if (!IsPlainName(containerName))
            {
                LMServiceLogger.Error(String.Format("Invalid container name. [containerName = {0}]", containerName));
                LMServiceLogger.Info(String.Format("Get(installed, containerName = {0}) Exit.", containerName));
                return StatusCode(400);
            }
            // Lists the container's installed models, not the build directories used by the other
            // actions.
            var models = Impl.GetModelList(LMPath.InstallModelDir(containerName));
            LMServiceLogger.Info(String.Format("Get(installed, containerName = {0}) Exit.", containerName));
            return models;
        }

        [HttpGet("{containerName}/{modelName}/Status")]
        [Produces("application/json")]
        public ActionResult<ModelStatus> GetModelStatus(string containerName, string modelName)
        {
            LMServiceLogger.Info(String.Format("Get(modelName = {0}) Enter.", modelName));
            if (!IsPlainName(containerName) || !IsPlainName(modelName))
            {
                LMServiceLogger.Error(String.Format("Invalid name. [container = {0}, model = {1}]", containerName, modelName));
                LMServiceLogger.Info(String.Format("Get(modelName = {0}) Exit.", modelName));
                return StatusCode(400);
            }
            // The base directory is checked first, and the container's custom directory decides
            // only when the name is not available there, so a base model shadows a custom model of
            // the same name.
            var status = Impl.GetModelStatus(LMPath.BaseLMDir, modelName);
            if (!status.Available)
            {
                status = Impl.GetModelStatus(LMPath.CustomModelDir(containerName), modelName);
            }
            LMServiceLogger.Info(String.Format("Get(modelName = {0}) Exit.", modelName));
            return status;
        }

        [HttpPost("{containerName}")]
        [Consumes("multipart/form-data")]
        public IActionResult CreateModel(string containerName, [FromForm] BuildLMParam param)
        {
            try
            {
                LMServiceLogger.Info(String.Format("Post(baseModel = {0}, newModel = {1}) Enter.", param.BaseLanguageModel, param.NewLanguageModel));

                if (!IsPlainName(containerName))
                {
                    LMServiceLogger.Error(String.Format("Invalid container name. [containerName = {0}]", containerName));
                    return StatusCode(400);
                }

                // The custom directory is created before the form checks, so even a request
                // rejected below leaves it in place; Directory.CreateDirectory does nothing when
                // the directory already exists.
                Directory.CreateDirectory(LMPath.CustomModelDir(containerName));

                // Both names are required. Only the new name is checked for path characters,
                // because the base name is only compared against entries of the available list and
                // is never joined into a path here.
                if (String.IsNullOrEmpty(param.BaseLanguageModel) ||
                    String.IsNullOrEmpty(param.NewLanguageModel))
                {
                    LMServiceLogger.Error(String.Format("Model name not set. [baseModel = {0}, newModel = {1}]", param.BaseLanguageModel, param.NewLanguageModel));
                    return StatusCode(400);
                }

                if (!IsPlainName(param.NewLanguageModel))
                {
                    LMServiceLogger.Error(String.Format("Invalid model name. [newModel = {0}]", param.NewLanguageModel));
                    return StatusCode(400);
                }

                // ユーザ辞書ファイル、発声ファイルが未指定の場合は ERROR とする（無駄な処理は実施しない）
                if (param.Dictionary is null && param.Utterance is null)
                {
                    LMServiceLogger.Error("User dictionary file or utterance file does not set.");
                    return StatusCode(400);
                }

                // At this point at least one of Dictionary and Utterance is set; either one alone
                // is enough.
                LMServiceLogger.Debug(String.Format("baseModel = {0}, newModel = {1}, Dictionary = {2}, Utterance = {3}",
                    param.BaseLanguageModel, param.NewLanguageModel, param.Dictionary, param.Utterance));

                // A new model may not reuse a base model's name; such a model would be shadowed in
                // status lookups and protected from deletion, so the request gets 403.
                if (Impl.GetModelStatus(LMPath.BaseLMDir, param.NewLanguageModel).Available)
                {
                    return StatusCode((int)HttpStatusCode.Forbidden);
                }

                // The base model is found by Name among the container's available models, and the
                // first match supplies the Path passed to Impl.CreateModel. For example,
                // BaseLanguageModel "general" uses the Path of the entry named "general". No match
                // ends in 500, not 404.
                var list = Impl.GetAvailableModelList(containerName);
                foreach (var elm in list)
                {
                    if (elm.Name == param.BaseLanguageModel)
                    {
                        Impl.CreateModel(containerName, param, elm.Path);
                        return StatusCode(200);
                    }
                }
                LMServiceLogger.Error("Base model not found.");
                return StatusCode(500);
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                LMServiceLogger.Error(ex.Message);
                return StatusCode(500);
            }
            finally
            {
                LMServiceLogger.Info(String.Format("Post(baseModel = {0}, newModel = {1}) Exit.", param.BaseLanguageModel, param.NewLanguageModel));
            }
        }

        [HttpPut("{containerName}/{modelName}")]
        public IActionResult InstallModel(string containerName, string modelName)
        {
            LMServiceLogger.Info(String.Format("Put(model = {0}, container = {1}) Enter.", modelName, containerName));
            try
            {
                if (!IsPlainName(containerName) || !IsPlainName(modelName))
                {
                    LMServiceLogger.Error(String.Format("Invalid name. [model = {0}, container = {1}]", modelName, containerName));
                    return StatusCode(400);
                }

                string sourceDir = string.Empty;
                // The install source is the base directory when the model exists there, and the
                // container's custom directory otherwise.
                if (Impl.GetModelStatus(LMPath.BaseLMDir, modelName).Available)
                {
                    sourceDir = LMPath.BaseLMDir;
                }
                else
                {
                    sourceDir = LMPath.CustomModelDir(containerName);
                }
                Impl.InstallModel(sourceDir, modelName, containerName);
                return StatusCode(200);
            }
            catch(Exception ex)
            {
                LMServiceLogger.Error(ex.Message);
                return StatusCode(500);
            }
            finally
            {
                LMServiceLogger.Info(String.Format("Put(model = {0}, container = {1}) Exit.", modelName, containerName));
            }
        }

        [HttpDelete("{containerName}/{modelName}")]
        public IActionResult DeleteAvailableModel(string containerName, string modelName)
        {
            LMServiceLogger.Info(String.Format("Delete(available, container = {0}, model = {1}) Enter.", containerName, modelName));
            try
            {
                if (!IsPlainName(containerName) || !IsPlainName(modelName))
                {
                    LMServiceLogger.Error(String.Format("Invalid name. [container = {0}, model = {1}]", containerName, modelName));
                    return StatusCode(400);
                }

                // Base models are read-only through this API: a name found in the base directory
                // gets 403, even if the container also holds a custom model of that name.
                if(Impl.GetModelStatus(LMPath.BaseLMDir, modelName).Available)
                {
                    return StatusCode((int)HttpStatusCode.Forbidden);
                }

                // Only that model's folder under the container's custom directory is handed to
                // Impl.DeleteModel.
                Impl.DeleteModel(Path.Join(LMPath.CustomModelDir(containerName), modelName));
                return StatusCode(200);
            }
            catch(Exception ex)
            {
                LMServiceLogger.Error(ex.Message);
                return StatusCode(500);
            }
            finally
            {
                LMServiceLogger.Info(String.Format("Delete(available, container = {0}, model = {1}) Exit.", containerName, modelName));
            }
        }

        [HttpDelete("{containerName}/{modelName}/Installed")]
        public IActionResult DeleteInstalledModel(string containerName, string modelName)
        {
            LMServiceLogger.Info(String.Format("Delete(installed, container = {0}, model = {1}) Enter.", containerName, modelName));
            try
            {
                if (!IsPlainName(containerName) || !IsPlainName(modelName))
                {
                    LMServiceLogger.Error(String.Format("Invalid name. [container = {0}, model = {1}]", containerName, modelName));
                    return StatusCode(400);
                }

                // There is no base-model check here, so installed copies of base models can be
                // removed too.
                Impl.DeleteModel(Path.Join(LMPath.InstallModelDir(containerName), modelName));
                return StatusCode(200);
            }
            catch(Exception ex)
            {
                LMServiceLogger.Error(ex.Message);
                return StatusCode(500);
            }
            finally
            {
                LMServiceLogger.Info(String.Format("Delete(installed, container = {0}, model = {1}) Exit.", containerName, modelName));
            }
        }

        /// <summary>
        /// Accepts a single path segment only. Null, empty, "." and ".." fail, and so does any name
        /// whose file-name part differs from the whole name. For example, "../x" and "a/b" give "x"
        /// and "b" from Path.GetFileName and are rejected, while "model1" passes. This keeps joined
        /// paths inside their parent directory.
        /// </summary>
        private static bool IsPlainName(string? name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && Path.GetFileName(name) == name;
        }
    }
}
