/*
 * Manages language models kept as files on disk. It lists models from a shared base directory and
 * a per-container custom directory, and it reports a model's state from whether a .json file or a
 * numeric .status file exists beside it. It also deletes and copies model files and starts new
 * builds. A build copies the uploaded files into a fresh temporary directory and runs an external
 * BuildLM script on a background task. The script's "Progress:" output is written to the .status
 * file that GetModelStatus reads, and one static lock guards both the writes and the reads. A
 * separate helper turns invalid request state into a 413 response when the body was too large, and
 * a 400 response otherwise.
 */
using Jp.Co.Telleza.BuildLMService.Util;
using Jp.Co.Telleza.BuildLMService.Model;
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Jp.Co.Telleza.BuildLMService.Controllers
{
    public class BuildLMControllerImpl
    {
        // ディレクトリに対する排他制御のロックオブジェクト
        private static object StatusFileLock { get; } = new object();

        // モデル一覧を取得する処理
        public List<AvailableModel> GetAvailableModelList(string containerName)
        {
            // ベースモデルのリストを取得
            var list = GetModelList(LMPath.BaseLMDir);

            // ユーザーのリストを取得
            list.AddRange(GetModelList(LMPath.CustomModelDir(containerName)));

            // 返却
            return list;
        }

        // モデルリストを取得 モデルpathを与える
        public List<AvailableModel> GetModelList(string targetDir)
        {
            // Any exception is logged and swallowed, so a missing directory gives an empty list,
            // and a failure partway through returns the entries collected so far.
            var list = new List<AvailableModel>();

            try
            {
                LMServiceLogger.Debug($"Get(Retleave model dir: {targetDir})");

                // パスからトップディレクトリにあるjsonファイルのファイル名を取得する
                foreach (var file in Directory.EnumerateFiles(targetDir, "*.json", SearchOption.TopDirectoryOnly))
                {
                    // A model is identified by its .json file, and its Path is the same name
                    // without the extension, pointing at the model's directory next to that file.
                    var name = Path.GetFileNameWithoutExtension(file);

                    // モデル一つ分の名称とpathを追加
                    list.Add(new AvailableModel
                    {
                        Name = name,
                        Path = Path.Join(targetDir, name)
                    });
                }
            }
            catch (Exception ex)
            {
                LMServiceLogger.Error(ex.Message);
            }

            // 返却
            return list;
        }

        // モデルの状態を取得
        public ModelStatus GetModelStatus(string modelDir, string modelName)
        {
            try
            {
                // The .json file is checked first, so a finished model reports "available" even if
                // a leftover .status file still exists.
                var modelPath = Path.Join(modelDir, modelName + ".json");
                var statusPath = Path.Join(modelDir, modelName + ".status");

                if (File.Exists(modelPath))
                {
                    // 構築済みもデル
                    return new ModelStatus
                    {
                        Model = modelName,
                        Available = true,
                        Progress = 100,
                        Status = "available"
                    };
                }
                else if (File.Exists(statusPath))
                {
                    // モデルのステータスファイルから状況を取得
                    int progress = 0;

                    lock (StatusFileLock)
                    {
                        // The lock is shared with BuildLM.WriteStatus, so the file is not read
                        // while a write from this process is in progress. If the text is not an
                        // integer, int.Parse throws, and the outer catch returns "internal error".
                        progress = int.Parse(File.ReadAllText(statusPath));
                    }

                    // -1 is the marker that BuildLM.Build writes when the build throws. Any other
                    // number, such as 42, is reported as building with that progress.
                    if (progress == -1)
                    {
                        // モデルの生成に失敗
                        return new ModelStatus
                        {
                            Model = modelName,
                            Available = false,
                            Progress = -1,
                            Status = "error"
                        };
                    }
                    else
                    {
                        // モデルの生成中
                        return new ModelStatus
                        {
                            Model = modelName,
                            Available = false,
                            Progress = progress,
                            Status = "building"
                        };
                    }
                }
                else
                {
                    // 未構築モデル
                    return new ModelStatus
                    {
                        Model = modelName,
                        Available = false,
                        Progress = 0,
                        Status = "not available"
                    };
                }
            }
            catch (Exception ex)
            {
                LMServiceLogger.Error(ex.Message);

                // 内部処理エラー
                return new ModelStatus
                {
                    Model = modelName,
                    Available = false,
                    Progress = -1,
                    Status = "internal error"
                };
            }
        }

        //指定したモデルを削除する
        public void DeleteModel(string targetDir)
        {
            // targetDir is the model path without an extension, so the model's directory, .json
            // file and .status file all share that stem.
            var json = targetDir + ".json";
            var status = targetDir + ".status";

            // モデルディレクトリ
            LMServiceLogger.Debug($"Delete(Delete {targetDir})");
            LMServiceLogger.Debug($"Delete(run delete {targetDir})");
            // The existence check is needed because Directory.Delete throws on a missing
            // directory, while File.Delete below does not throw when the file is absent.
            if (Directory.Exists(targetDir))
            {
                Directory.Delete(targetDir, true);
            }
            LMServiceLogger.Debug($"Delete(done delete {targetDir})");

            // jsonファイル
            LMServiceLogger.Debug($"Delete(run delete {json})");
            File.Delete(json);
            LMServiceLogger.Debug($"Delete(done delete {json})");

            // ステータスファイル
            LMServiceLogger.Debug($"Delete(run delete {status})");
            File.Delete(status);
            LMServiceLogger.Debug($"Delete(done delete {status})");
        }

        // モデルファイルを設置用ディレクトリに配置する
        public void InstallModel(string baseDir, string modelName, string containerName)
        {
            var modelPath = Path.Join(baseDir, modelName);
            var modelJson = modelPath + ".json";

            // The destination sits under the container's install directory, so repeated installs
            // of the same model name land in the same place.
            var destDir = Path.Join(LMPath.InstallModelDir(containerName), modelName);
            var destJson = destDir + ".json";

            LMServiceLogger.Debug($"Put(Copy {modelPath} to {destDir})");

            // Only these three subfolders are copied, so any other content of the model directory
            // stays behind.
            foreach (var folder in new string[] { "am", "conf", "wfst" })
            {
                LMServiceLogger.Debug($"Put(run (copy {modelPath} {destDir}");
                FileUtil.CopyDirectory(Path.Join(modelPath, folder), Path.Join(destDir, folder));
                LMServiceLogger.Debug($"Put(done (copy {modelPath} {destDir}");
            }

            LMServiceLogger.Debug($"Put(run (copy {modelJson} {destDir}");
            // The .json file is copied after the folders, and the overwrite flag lets an existing
            // install be replaced.
            File.Copy(modelJson, destJson, true);
            LMServiceLogger.Debug($"Put(done (copy {modelPath}.json {destDir}");
        }

        // 新規モデル作成処理
        public Task CreateModel(string containerName, BuildLMParam param, string baseModelDir)
        {
            // 作業用ディレクトリの生成
            var inputDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            LMServiceLogger.Debug($"Post(InputDir = {inputDir})");
            // GetRandomFileName gives each request its own temporary input directory, so
            // concurrent builds do not share input files.
            Directory.CreateDirectory(inputDir);

            // ファイルのコピー
            CopyUploadFile(param.Dictionary, inputDir, "dictionary.txt");
            // Missing uploads are skipped rather than rejected, so the build can start with only
            // one of the two files, or with none.
            CopyUploadFile(param.Utterance, inputDir, "utterance.txt");

            // モデル生成の実行（非同期実行）
            return Task.Run(() =>
            {
                // The returned task runs the build in the background. Build catches its own
                // exceptions and records them in the .status file, so callers learn the outcome
                // through GetModelStatus.
                BuildLM.Build(containerName, param.NewLanguageModel, inputDir, baseModelDir);
            });
        }
        
        // ファイルアップロードされファイルを指定したフォルダにコピー
        private void CopyUploadFile(IFormFile file, string inputDir, string fileName)
        {
            // ファイルが送信されていない場合は無視（ファイルなしでもBuildLM.exeが実行できてしまう）
            if (file == null || file.Length <= 0)
                return;
            // FileMode.Create truncates a file that already exists with the same name.
            var filePath = Path.Join(inputDir, fileName);
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                LMServiceLogger.Debug($"Post(Copy {file.FileName} to {filePath})");
                file.CopyTo(fs);
            }
        }

        // LM構築処理
        private class BuildLM
        {
            /// <summary>
            /// All status writes go through the same lock that GetModelStatus uses when reading.
            /// </summary>
            private static void WriteStatus(string path, string status)
            {
                lock (StatusFileLock)
                {
                    File.WriteAllText(path, status);
                }
            }

            public static void Build(string containerName, string newModelName, string inputDir, string baseModelDir)
            {
                LMServiceLogger.Debug($"Post(Run BuildLM)");

                var extRunner = new ExtRunner();
                var outputDir = LMPath.CustomModelDir(containerName);
                // The .status file is written into the custom model directory, the same place
                // GetAvailableModelList reads .json files from.
                var statusPath = Path.Join(outputDir, newModelName + ".status");

                try
                {
                    // "0" is written before the script starts, so GetModelStatus reports
                    // "building" at 0% immediately instead of "not available".
                    WriteStatus(statusPath, "0");

                    extRunner.Run(OperatingSystem.IsWindows() ? "BuildLM.exe" : "BuildLM.sh",
                        new string[] { newModelName, inputDir, outputDir, baseModelDir },
                        (obj, eventArg) =>
                        {
                            if (!string.IsNullOrEmpty(eventArg.Data))
                            {
                                // For an output line "Progress:42", the text after the prefix,
                                // "42", becomes the file content. int.Parse in GetModelStatus also
                                // accepts surrounding spaces, such as " 42".
                                if (eventArg.Data.StartsWith("Progress:"))
                                {
                                    WriteStatus(statusPath, eventArg.Data.Substring("Progress:".Length));
                                }
                                LMServiceLogger.Debug("BuildLM :" + eventArg.Data);
                            }
                        },
                        null
                    );
                }
                catch (Exception ex)
                {
                    // On failure, -1 is written so GetModelStatus reports "error", and the
                    // external process is stopped.
                    LMServiceLogger.Debug("BuildLM :" + ex.Message);

                    // エラーステータスを書き込む
                    WriteStatus(statusPath, "-1");
                    extRunner.Stop();
                }
                finally
                {
                    // 入力ディレクトリ削除
                    if (!string.IsNullOrEmpty(inputDir))
                    {
                        LMServiceLogger.Debug($"Post(Delete input dir = {inputDir})");
                        // The finally block deletes the temporary input directory whether the
                        // build succeeded or failed.
                        Directory.Delete(inputDir, true);
                    }

                    LMServiceLogger.Debug($"Post(Done BuildLM)");
                }
            }
        }
    }

    public static class InvalidModelStateResponse
    {
        /// <summary>
        /// Builds the response for a request whose model binding failed, by scanning every error of
        /// every key in ModelState.
        /// </summary>
        public static IActionResult Create(ActionContext context)
        {
            // ModelState 内のすべてのプロパティのエラーを確認
            foreach (var key in context.ModelState.Keys)
            {
                foreach (var error in context.ModelState[key].Errors)
                {
                    // An oversized body is recognised only by this text in the error message. The
                    // first match returns 413.
                    if (error.ErrorMessage.Contains("Request body too large."))
                    {
                        return new ObjectResult(value: null) { StatusCode = StatusCodes.Status413PayloadTooLarge };
                    }
                }
            }

            // Any other binding error becomes a 400 response with no body.
            return new ObjectResult(value: null) { StatusCode = StatusCodes.Status400BadRequest };
        }

    }
}
