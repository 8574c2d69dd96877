/*
 * Json shapes the tool reads that no other file declares: the administrator row of t_User as
 * SQLiteDB.SelectTableJsonList writes it (frmLogin), and port.config, the operator software's port
 * file (frmMain). VR_RS100.config is read with the service's own VRRS100.Json.JsonConfig.
 */
using System;
using Newtonsoft.Json;

namespace PortChangeTool
{
    /// <summary>
    /// t_User の行（UserId, UserPassword）
    /// </summary>
    internal class JsonUser
    {
        [JsonProperty("UserId")]
        public String userid { get; set; }

        /// <summary>
        /// Function.GetSHA256Password の形式（小文字16進64文字）
        /// </summary>
        [JsonProperty("UserPassword")]
        public String userpassword { get; set; }
    }

    /// <summary>
    /// port.config（オペレーターソフトの待受ポート）
    /// </summary>
    internal class JsonRS100port
    {
        [JsonProperty("port")]
        public String Port { get; set; }
    }
}
