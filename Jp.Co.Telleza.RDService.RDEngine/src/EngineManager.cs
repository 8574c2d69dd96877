/*
 * Keeps the engine configurations found as top-level JSON files in one user's model directory and
 * hands out plugin engines built from them. GetEngine finds a configuration by name, loads the
 * class its class path names, opens it and tracks it. ReleaseEngine and Stop close tracked
 * engines. The engine list and the active flag are used only under one lock. After Stop has run,
 * no engine is handed out again.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using System;
using System.Collections.Generic;
using System.IO;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    /// <summary>
    /// ASR Engine（プラグイン）を管理するクラス
    /// </summary>
    class EngineManager
    {
        /// <summary>
        /// ロック用のオブジェクト
        /// </summary>
        private object LockObj { get; } = new();
        /// <summary>
        /// 起動できるエンジンの状態
        /// </summary>
        private bool IsActive { get; set; }
        /// <summary>
        /// 起動してるエンジンのリスト
        /// </summary>
        private List<IAsrEngine> Engines { get; } = new();
        /// <summary>
        /// エンジンごとの設定ファイルを保持するリスト
        /// </summary>
        private List<EngineConfig> Configures { get; } = new();
        /// <summary>
        /// ユーザー情報を保持するオブジェクト
        /// </summary>
        public UserInfo User { get; }
        /// <summary>
        /// 既定のエンジン名
        /// </summary>
        public static string DefaultEngineName => "ja_telleza_draviria";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="user"></param>
        public EngineManager(UserInfo user)
        {
            User = user;

            try
            {
                RDLogger.Info("{0} Enter. [rootDir={1}]", RDLogger.CallerInfo(), User.AsrModelDir);
                // A file that fails to parse is logged and skipped, so one bad file does not stop
                // the others from loading.
                foreach (string configFile in Directory.EnumerateFiles(User.AsrModelDir, "*.json", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        Configures.Add(JsonIO.ReadFromFile<EngineConfig>(configFile));
                        RDLogger.Debug("{0} loaded.", configFile);
                    }
                    catch (Exception ex)
                    {
                        RDLogger.Error(ex, "{0} load failed.", configFile);
                    }
                }
                // The flag is set only when the directory could be enumerated. If enumeration
                // throws, the manager stays inactive and GetEngine always returns null.
                IsActive = true;
                RDLogger.Info("{0} Exit. [configFile={1}]", RDLogger.CallerInfo(), User.AsrModelDir);
            }
            catch (Exception ex)
            {
                RDLogger.Error(ex, "Config files enumerate failed.[rootDir={0}]", User.AsrModelDir);
            }
        }

        /// <summary>
        /// ASRエンジンを取得する
        /// </summary>
        /// <param name="engineName"></param>
        /// <returns></returns>
        public IAsrEngine GetEngine(string engineName)
        {
            RDLogger.Info("{0} Enter. [engineName={1}]", RDLogger.CallerInfo(), engineName);
            IAsrEngine engine = null;

            lock (LockObj)
            {
                if (!IsActive)
                {
                    return null;
                }

                var engineConfig = GetEngineConfig(engineName);
                if (engineConfig == null)
                {
                    RDLogger.Error("Engine config not found. [engineName={0}]", engineName);
                    return null;
                }

                // The shared configuration object is changed in place, so every engine opened
                // later from the same entry sees this user's N-best count.
                engineConfig.NBestNum = User.NbestNum;
                // If AssignEngine or Open throws, the exception leaves the lock and reaches the
                // caller, and the engine is not added to the list.
                engine = AssignEngine(engineConfig.ClassPath);
                engine.Open(User, engineConfig);
                Engines.Add(engine);
            }
            RDLogger.Info("{0} Exit. [engineName={1}]", RDLogger.CallerInfo(), engineName);

            return engine;
        }

        /// <summary>
        /// エンジンを解放する
        /// </summary>
        /// <param name="engine"></param>
        public void ReleaseEngine(IAsrEngine engine)
        {
            RDLogger.Info("{0} Enter. [Engine={1}]", RDLogger.CallerInfo(), engine);
            lock (LockObj)
            {
                // After Stop, this does nothing, because Stop has already closed and cleared every
                // tracked engine.
                if (IsActive && engine != null)
                {
                    Engines.Remove(engine);
                    engine.Close();
                }
            }
            RDLogger.Info("{0} Exit. [Engine={1}]", RDLogger.CallerInfo(), engine);
        }

        /// <summary>
        /// 管理対象を全てCloseする。
        /// </summary>
        public void Stop()
        {
            RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());
            lock (LockObj)
            {
                // The flag is cleared under the same lock first, so no GetEngine call can add an
                // engine between closing and clearing the list.
                IsActive = false;
                foreach (var engine in Engines)
                {
                    engine.Close();
                }
                Engines.Clear();
            }
            RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
        }

        private EngineConfig GetEngineConfig(string engineName)
        {
            foreach (var config in Configures)
            {
                // The comparison ignores case. With duplicate names, the first configuration in
                // directory enumeration order wins.
                if (string.Compare(config.Name, engineName, true) == 0)
                {
                    return config;
                }
            }
            return null;
        }

        private static IAsrEngine AssignEngine(string classPath)
        {
            // The DLL name is the text after the last dot: class path "A.B.Engine" loads from
            // "Engine.dll". A path with no dot uses the whole path.
            var className = classPath.Substring(classPath.LastIndexOf(".") + 1);
            return AssemblyLoader.GetClass<IAsrEngine>(classPath, $"{className}.dll");
        }
    }
}
