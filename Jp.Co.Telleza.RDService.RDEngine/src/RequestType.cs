namespace Jp.Co.Telleza.RDService.RDEngine
{
    /// <summary>
    /// ASR request Type
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// Engine extension command
        /// </summary>
        ENGINE_EXT_COMMAND = -1,

        /// <summary>
        /// ASR request type
        /// </summary>
        RECOGNIZE = 0,

        /// <summary>
        /// ASR complete type
        /// </summary>
        COMPLETE = 1,

        /// <summary>
        /// ASR terminate type
        /// </summary>
        TERMINATE = 2,

        /// <summary>
        /// Get engine status
        /// </summary>
        STATUS = 3,

        /// <summary>
        /// Audio format change request
        /// </summary>
        FORMATCHANGED = 4,

        /// <summary>
        /// None
        /// </summary>
        NONE =  5,
    }
}
