namespace Jp.Co.Telleza.RDService.RDEngine
{
    /// <summary>
    /// ASRエンジンのステータス
    /// </summary>
    public enum EngineStatus
    {
        /// <summary>
        /// 不明
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// 起動中
        /// </summary>
        STARTING,

        /// <summary>
        /// 動作中
        /// </summary>
        RUNNING,

        /// <summary>
        /// 終了要求中
        /// </summary>
        STOPPING,

        /// <summary>
        /// 終了
        /// </summary>
        TERMINATED,

        /// <summary>
        /// エラー終了
        /// </summary>
        ERROR
    }
}
