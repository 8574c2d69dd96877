namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.Vad.Impl
{
    /// <summary>
    /// Vad 状態
    /// </summary>
    enum VadState
    {
        /// <summary>
        /// 無音
        /// </summary>
        Silence,
        /// <summary>
        /// アクティブ（有音区間中）
        /// </summary>
        Active
    }
}
