/*
 * Holds the fields shared by replies from the payment terminal, each bound to its JSON key by a
 * JsonProperty attribute for Newtonsoft.Json; the transaction reply model derives from it. Every
 * property sets NullValueHandling.Ignore, so a JSON null leaves the property at its default, and a
 * null string is left out when serializing.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.NetworkInternational.Communication.Model
{
    public class NIBaseResponse
    {
        /// <summary>
        /// Amount stays as the raw text sent on the wire; this model does no numeric parsing or
        /// checking of it.
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public string Amount { get; set; }

        [JsonProperty("authCode", NullValueHandling = NullValueHandling.Ignore)]
        public string AuthCode { get; set; }

        [JsonProperty("cardType", NullValueHandling = NullValueHandling.Ignore)]
        public string CardType { get; set; }

        [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency { get; set; }

        [JsonProperty("displayText", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayText { get; set; }

        [JsonProperty("panMasked", NullValueHandling = NullValueHandling.Ignore)]
        public string PanMasked { get; set; }

        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }

        [JsonProperty("resultCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ResultCode { get; set; }

        [JsonProperty("rrn", NullValueHandling = NullValueHandling.Ignore)]
        public string RRN { get; set; }

        [JsonProperty("sourceid", NullValueHandling = NullValueHandling.Ignore)]
        public string SourceId { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("parameter", NullValueHandling = NullValueHandling.Ignore)]
        public string Parameter { get; set; }

        /// <summary>
        /// These three flags read false when the key is absent or null, so false can't be told
        /// apart from missing; being bool, they are always written on serialization.
        /// </summary>
        [JsonProperty("complete", NullValueHandling = NullValueHandling.Ignore)]
        public bool Complete { get; set; }

        [JsonProperty("inProgress", NullValueHandling = NullValueHandling.Ignore)]
        public bool InProgress { get; set; }

        [JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }
    }
}
