/*
 * Holds one user's identity and N-best setting for engine work, and derives that user's log and
 * model directories from the container name.
 */
using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.RDEngine
{
    /// <summary>
    /// エンジン動作時のユーザー情報を保持するクラス
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// コンテナフォルダ名
        /// </summary>
        public string ContainerName { get; } = string.Empty;
        /// <summary>
        /// ユーザーID
        /// </summary>
        public string UserID { get; } = "default";
        /// <summary>
        /// 認識結果のデフォルトのN-Best数
        /// </summary>
        public int NbestNum { get; }
        /// <summary>
        /// ログファイル出力用のフォルダパス
        /// </summary>
        public string LogDir => FilePath.LogDir(ContainerName);
        /// <summary>
        /// エンジンごとの設定ファイルを保存するフォルダパス
        /// </summary>
        public string AsrModelDir => FilePath.AsrModelRootDir(ContainerName);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="containerName"></param>
        /// <param name="userID"></param>
        /// <param name="nbestNum"></param>
        public UserInfo(
            string containerName = null,
            string userID = null,
            int nbestNum = 1)
        {
            // Null or empty arguments keep the defaults: an empty container name and the user ID
            // "default".
            if (!string.IsNullOrEmpty(containerName))
            {
                this.ContainerName = containerName;
            }

            if (!string.IsNullOrEmpty(userID))
            {
                this.UserID = userID;
            }

            // The N-best count is stored as given, with no range check. EngineManager copies it
            // into every configuration it opens an engine from.
            this.NbestNum = nbestNum;
        }
    }
}
