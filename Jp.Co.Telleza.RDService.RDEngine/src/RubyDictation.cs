/*
 * Front end for one user's recognition. It builds that user's EngineManager, hands out engines by
 * name with a default, runs recognition of a buffer on a given engine, and passes engines back for
 * release. Failures while getting an engine or recognizing are logged and swallowed, not thrown to
 * the caller.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    public class RubyDictation
    {
        /// <summary>
        /// ASRエンジン管理クラス
        /// </summary>
        private EngineManager Manager { get; }
        /// <summary>
        /// ユーザー情報クラス
        /// </summary>
        public UserInfo User => Manager.User;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="containerName">各ユーザーのデータを保管するフォルダ名</param>
        public RubyDictation(string containerName, string userID, int nbestNum)
        {
            Manager = new EngineManager(new UserInfo(containerName, userID, nbestNum));
        }

        /// <summary>
        /// ASRエンジンを取得する
        /// </summary>
        /// <param name="engineName">エンジン名</param>
        /// <returns></returns>
        public IAsrEngine GetEngine(string engineName)
        {
            RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());
            var name = engineName;
            // A null or empty name falls back to the default engine name. That name must still
            // match a configuration's explicit or derived Name to succeed.
            if (string.IsNullOrEmpty(name))
            {
                name = EngineManager.DefaultEngineName;
            }

            IAsrEngine engine = null;
            try
            {
                engine = Manager.GetEngine(name);
            }
            catch (System.Exception ex)
            {
                RDLogger.Error(ex, "GetEngine failed.");
                return null;
            }

            RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
            return engine;
        }

        /// <summary>
        /// 音声認識を実行する
        /// </summary>
        /// <param name="buffer">認識の対象となる音声データ</param>
        /// <param name="engine">ASRエンジン</param>
        public void DoRecognize(IAsrBuffer buffer, IAsrEngine engine)
        {
            RDLogger.Info("{0} Enter. [BufferID={1}]", RDLogger.CallerInfo(), buffer.Id);

            try
            {
                // Exceptions from the engine are logged and not rethrown, so the caller cannot
                // tell from this method whether recognition succeeded.
                engine.Recognize(buffer);
            }
            catch (System.Exception ex)
            {
                RDLogger.Error(ex, "Recognize failed. [BufferID = {0}]", buffer.Id);
            }

            RDLogger.Info("{0} Exit. [BufferID={1}]", RDLogger.CallerInfo(), buffer.Id);
        }

        /// <summary>
        /// エンジンを解放する
        /// </summary>
        /// <param name="engine">ASRエンジン</param>
        public void ReleaseEngine(IAsrEngine engine)
        {
            RDLogger.Info("{0} Enter.", RDLogger.CallerInfo());
            Manager.ReleaseEngine(engine);
            RDLogger.Info("{0} Exit.", RDLogger.CallerInfo());
        }
    }
}
