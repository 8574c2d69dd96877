/*
 * Describes the registered-settings JSON file as a chain of nested objects. Product name, version
 * and registration type sit at the root. Below them come system_settings, network and
 * caltevex_cooperation, and at the bottom the business-phone connection details and a list of cloud
 * endpoints. InfoSetting deserializes the whole file into JsonSetting and reports only whether
 * reading and parsing succeeded; none of these values is validated there.
 */
using Newtonsoft.Json;

namespace VR_RS100_Download.Json
{
    [JsonObject("")]
    public class JsonSetting
    {
        /// <summary>
        /// 製品名
        /// </summary>
        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        /// <summary>
        /// 製品バージョン
        /// </summary>
        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// 登録種別
        /// </summary>
        [JsonProperty("registration_type")]
        public long RegistrationType { get; set; }

        /// <summary>
        /// システム設定
        /// </summary>
        [JsonProperty("system_settings")]
        public SettingSystemSettings SystemSettings { get; set; }
    }

    /// <summary>
    /// Wrapper for the system_settings key; it contains only the network section.
    /// </summary>
    [JsonObject("system_settings")]
    public class SettingSystemSettings
    {
        /// <summary>
        /// ネットワーク設定
        /// </summary>
        [JsonProperty("network")]
        public SettingSystemNetwork Network { get; set; }
    }

    /// <summary>
    /// Network section: the extension number and name, both read as strings, plus the cooperation
    /// settings.
    /// </summary>
    [JsonObject("network")]
    public class SettingSystemNetwork
    {
        /// <summary>
        /// 内線番号
        /// </summary>
        [JsonProperty("extension_number")]
        public string ExtensionNumber { get; set; }

        /// <summary>
        /// 内線名
        /// </summary>
        [JsonProperty("extension_name")]
        public string ExtensionName { get; set; }

        /// <summary>
        /// 携帯連携設定
        /// </summary>
        [JsonProperty("caltevex_cooperation")]
        public SettingCALTEVEXCooperation NTTcooperation { get; set; }
    }

    /// <summary>
    /// Usage and StartDate are plain longs with no range check in InfoSetting, so their meaning is
    /// set entirely by the code that reads Data.
    /// </summary>
    [JsonObject("caltevex_cooperation")]
    public class SettingCALTEVEXCooperation
    {
        [JsonProperty("usage")]
        public long Usage { get; set; }

        [JsonProperty("start_date")]
        public long StartDate { get; set; }

        [JsonProperty("business_phone_cooperation")]
        public SettingBusinessPhoneCooperation BusinessPhoneCooperation { get; set; }

        [JsonProperty("cloud_cooperation")]
        public SettingCloudCooperation CloudCooperation { get; set; }
    }

    /// <summary>
    /// Connection details for the business phone: an address string, the port as a long, and a user
    /// name and password read as strings from the file.
    /// </summary>
    [JsonObject("business_phone_cooperation")]
    public class SettingBusinessPhoneCooperation
    {
        [JsonProperty("ip_address")]
        public string IpAddress { get; set; }

        [JsonProperty("port")]
        public long Port { get; set; }

        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    [JsonObject("cloud_cooperation")]
    public class SettingCloudCooperation
    {
        [JsonProperty("endpoint_kind")]
        public long EndpointKind { get; set; }

        /// <summary>
        /// Because EndPoint is an array, the file can list several endpoints, each with its own
        /// name and addresses. These classes do not choose one of them.
        /// </summary>
        [JsonProperty("endpoint")]
        public SettingEndPoint[] EndPoint { get; set; }
    }

    /// <summary>
    /// One endpoint entry: the authentication API and file API addresses, the client and OEM
    /// identifiers, and a Path string.
    /// </summary>
    [JsonObject("endpoint")]
    public class SettingEndPoint
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("authentication_api")]
        public string AuthenticationApi { get; set; }

        [JsonProperty("fileforce_api")]
        public string FileforceApi { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("oem_id")]
        public string OemId { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
