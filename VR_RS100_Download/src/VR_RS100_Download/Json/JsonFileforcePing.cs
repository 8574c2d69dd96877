/*
 * Holds the cloud service's health-check reply: the server time and status as strings, and the
 * client IP address it reports.
 */
using Newtonsoft.Json;

namespace VR_RS100_Download.Json
{
    class JsonFileforcePing
    {
        [JsonProperty("now")]
        public string Now { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("clientIpAddress")]
        public string ClientIpAddress { get; set; }
    }
}
