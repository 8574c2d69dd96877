using Jp.Co.Telleza.RDService.RDCommon;

namespace Jp.Co.Telleza.RDService.WebApi
{
    /// <summary>
    /// ジョブステータス
    /// </summary>
    public enum JobState
    {
        /// <summary>
        /// 待機中
        /// </summary>
        WAITING = 0,
        /// <summary>
        /// 処理中
        /// </summary>
        PROCESSING = 1,
        /// <summary>
        /// 中止中
        /// </summary>
        CANCELING = 2,
        /// <summary>
        /// 完了
        /// </summary>
        DONE = 3,
        /// <summary>
        /// 削除中
        /// </summary>
        DELETING = 4,
        /// <summary>
        /// 中止
        /// </summary>
        ABORTED = 5
    }
}
