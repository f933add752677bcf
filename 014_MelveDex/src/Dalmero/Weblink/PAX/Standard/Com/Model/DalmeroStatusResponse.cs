/*
 * Describes a status reply with a numeric statusValue and a description; a missing statusValue
 * reads as 0.
 */
using Newtonsoft.Json;

namespace Dalmero.Weblink.PAX.Standard.Com.Model {
    internal class DalmeroStatusResponse {
        [JsonProperty("statusValue", NullValueHandling = NullValueHandling.Ignore)]
        public int statusValue { get; set; }

        [JsonProperty("statusDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string StatusDescription { get; set; }
    }
}
