/*
 * Maps the application's JSON configuration file onto classes that Newtonsoft.Json fills by key.
 * The root holds the voice data path and the startup flag, with nested objects for the network
 * addresses and for the cooperation send intervals. InfoConfig reads the file into JsonConfig and
 * accepts it only when VoicePath is non-empty.
 */
using Newtonsoft.Json;
namespace VR_RS100_Download.Json
{
    /// <summary>
    /// The string given to JsonObject is an identifier for the contract, not a key in the file.
    /// Fields are matched only through the JsonProperty names, here and in the nested classes.
    /// </summary>
    [JsonObject("")]
    public class JsonConfig
    {
        /// <summary>
        /// 音声データパス
        /// </summary>
        [JsonProperty("voicePath")]
        public string VoicePath { get; set; }

        /// <summary>
        /// スタートアップフォルダ追加のチェック（true/false）
        /// </summary>
        [JsonProperty("startup")]
        public bool Startup { get; set; }

        /// <summary>
        /// ネットワーク構成
        /// </summary>
        [JsonProperty("netWork")]
        public ConfigNetWork NetWork { get; set; }

        /// <summary>
        /// 携帯連携設定
        /// </summary>
        [JsonProperty("caltevexCooperation")]
        public ConfigCaltevexCooperation CaltevexCooperation { get; set; }
    }

    /// <summary>
    /// Read from the root's "netWork" key. Holds the service URLs as strings, the converter port as
    /// a long and the multi-client flag.
    /// </summary>
    [JsonObject("netWork")]
    public class ConfigNetWork
    {
        /// <summary>
        /// WVP URL
        /// </summary>
        [JsonProperty("urlApiWVP")]
        public string UrlApiWVP { get; set; }

        /// <summary>
        /// CTI URL
        /// </summary>
        [JsonProperty("urlApiCTI")]
        public string UrlApiCTI { get; set; }

        /// <summary>
        /// WebSocket URL
        /// </summary>
        [JsonProperty("urlWebSocket")]
        public string UrlWebSocket { get; set; }

        /// <summary>
        /// Ruby Voice Converter URL
        /// </summary>
        [JsonProperty("urlRubyDictation")]
        public string UrlRubyDictation { get; set; }

        /// <summary>
        /// Ruby Voice Converter モデル情報取得URL
        /// </summary>
        [JsonProperty("urlRubyDictationModel")]
        public string UrlRubyDictationModel { get; set; }

        /// <summary>
        /// Ruby Voice Converter Port
        /// </summary>
        [JsonProperty("portVoiceConverter")]
        public long PortVoiceConverter { get; set; }

        /// <summary>
        /// マルチクライアント（true/false）
        /// </summary>
        [JsonProperty("multiClient")]
        public bool MultiClient { get; set; }
    }

    /// <summary>
    /// Both intervals are long counts of seconds. InfoConfig does not check them, so zero or
    /// negative values reach the caller unchanged.
    /// </summary>
    [JsonObject("caltevexCooperation")]
    public class ConfigCaltevexCooperation
    {
        /// <summary>
        /// 2回目以降の設定値を送信する間隔（秒）
        /// </summary>
        [JsonProperty("interval")]
        public long Interval { get; set; }

        /// <summary>
        /// 開始直後に設定値を送信する間隔（秒）
        /// </summary>
        [JsonProperty("intervalFirst")]
        public long IntervalFirst { get; set; }
    }
}
