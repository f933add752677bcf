/*
 * Deserialised reply whose only field is the deviceToken string.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.RapydCloudLink.Responses
{
    internal class TokenResponse
    {
        [JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }
    }
}
