/*
 * Holds the record of the last completed download, which InfoDownload reads from and writes back
 * to a JSON file with snake_case keys.
 */
using Newtonsoft.Json;

namespace VR_RS100_Download.Json
{
    /// <summary>
    /// InfoDownload sets all three values to "", 0 and 0 when it starts and whenever the file
    /// cannot be read.
    /// </summary>
    [JsonObject("")]
    public class JsonDownload
    {
        /// <summary>
        /// 最終ダウンロード日（yyyymmdd）
        /// 新規の場合は、""
        /// </summary>
        [JsonProperty("download_complete_date")]
        public string DownloadCompleteDate { get; set; }

        /// <summary>
        /// 携帯連携
        /// </summary>
        [JsonProperty("cooperation_usage")]
        public long CooperationUsage { get; set; }

        /// <summary>
        /// 機器の種類
        /// </summary>
        [JsonProperty("main_device_type")]
        public long MainDeviceType { get; set; }
    }
}
