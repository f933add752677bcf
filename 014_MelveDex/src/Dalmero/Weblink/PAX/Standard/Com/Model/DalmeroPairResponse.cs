/*
 * Describes a pairing reply holding a serial number and an auth token; absent keys leave either
 * one null.
 */
using Newtonsoft.Json;

namespace Dalmero.Weblink.PAX.Standard.Com.Model {
    internal class DalmeroPairResponse {
        [JsonProperty("serialNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }

        [JsonProperty("authToken", NullValueHandling = NullValueHandling.Ignore)]
        public string AuthToken { get; set; }
    }
}
