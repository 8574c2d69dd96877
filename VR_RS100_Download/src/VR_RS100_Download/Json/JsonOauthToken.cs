/*
 * Holds an OAuth token response under the standard snake_case names. ExpiresIn is a long count of
 * seconds, as OAuth 2.0 defines expires_in.
 */
using Newtonsoft.Json;

namespace VR_RS100_Download.Json
{
    class JsonOauthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
