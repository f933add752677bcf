/*
 * Carries the username, password and pairing code as a JSON body, with lower-case keys set by the
 * JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Request
{
    public class LinklyPairRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("paircode")]
        public string PairCode { get; set; }
    }
}
