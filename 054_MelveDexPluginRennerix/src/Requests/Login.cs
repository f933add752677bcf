/*
 * Request body whose properties serialize to snake_case JSON names through Newtonsoft.Json
 * attributes. The client ID, secret, grant type and device code are sent together, and ToString
 * prints them with the secret masked.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix.Requests
{
    internal class Login
    {
        [JsonProperty(PropertyName = "client_id")]
        public string ClientId { get; set; }

        [JsonProperty(PropertyName = "client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty(PropertyName = "grant_type")]
        public string GrantType { get; set; }

        [JsonProperty(PropertyName = "device_code")]
        public string DeviceCode { get; set; }

        public override string ToString()
        {
            // Keeps the secret's length but replaces each character with an asterisk, so a
            // 6-character secret prints as ******.
            var clientSecretMask = new string('*', ClientSecret.Length);
            return "[Login: ClientId=" + ClientId + "; ClientSecret=" + clientSecretMask + "; GrantType=" + GrantType +
                   "; DeviceCode=" + DeviceCode + ";]";
        }
    }
}
