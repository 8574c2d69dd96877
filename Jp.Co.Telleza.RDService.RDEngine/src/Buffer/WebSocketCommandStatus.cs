/*
 * Supplies the fixed text replies a buffer sends back for commands, status and format changes.
 * FORMAT_OK and STATUS_OK return COMMAND_OK ("OK") and STATUS_NG returns COMMAND_NG ("NG"), so
 * changing a base value changes every alias.
 */
namespace Jp.Co.Telleza.RDService.RDEngine.Buffer
{
    /// <summary>
    /// Command Status Message
    /// </summary>
    public static class WebSocketCommandStatus
    {
        /// <summary>
        /// Format change ok
        /// </summary>
        public static string FORMAT_OK
        {
            get
            {
                return COMMAND_OK;
            }
        }

        /// <summary>
        /// Format change ng
        /// </summary>
        public static string FORMAT_NG
        {
            get
            {
                // A failed format change replies "ERROR", not COMMAND_NG, so it differs from the
                // general failure text.
                return "ERROR";
            }
        }

        /// <summary>
        /// Command ok
        /// </summary>
        public static string COMMAND_OK { get; } = "OK";

        /// <summary>
        /// Command ng
        /// </summary>
        public static string COMMAND_NG { get; } = "NG";

        /// <summary>
        /// Command ignore
        /// </summary>
        public static string COMMAND_IGNORE { get; } = "IGNORE";

        /// <summary>
        /// Format Unchange
        /// </summary>
        public static string FORMAT_UNCHANGE { get; } = "UNCHANGED";

        /// <summary>
        /// Status OK
        /// </summary>
        public static string STATUS_OK
        {
            get
            {
                // As a getter, this reads COMMAND_OK on every call rather than keeping its own
                // value.
                return COMMAND_OK;
            }
        }

        /// <summary>
        /// Status NG
        /// </summary>
        public static string STATUS_NG
        {
            get
            {
                return COMMAND_NG;
            }
        }

        /// <summary>
        /// Status Init
        /// </summary>
        public static string STATUS_INIT { get; } = "INIT";
    }
}
