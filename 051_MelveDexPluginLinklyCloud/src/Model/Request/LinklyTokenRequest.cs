/*
 * Holds the secret and the point-of-sale name, version, id and vendor id sent to get a token. The
 * attributes fix the camel-case JSON keys, and null values are written as JSON null.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Request
{
    public class LinklyTokenRequest
    {
        [JsonProperty("secret")]
        public string Secret { get; set; }
        [JsonProperty("posName")]
        public string PosName { get; set; }
        [JsonProperty("posVersion")]
        public string PosVersion { get; set; }
        [JsonProperty("posId")]
        public string PosId { get; set; }
        [JsonProperty("posVendorId")]
        public string PosVendorId { get; set; }
    }
}
