/*
 * Holds a token response, mapping the token_type, access_token and refresh_token JSON fields onto
 * properties through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix.Responses
{
    public class Authentication
    {
        [JsonProperty(PropertyName = "token_type")]
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "refresh_token")]
        public string RefreshToken { get; set; }
    }
}
