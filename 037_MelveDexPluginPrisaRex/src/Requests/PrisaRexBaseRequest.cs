/*
 * Holds only the shared envelope values; the QueryOrder, Report and StartTransaction request
 * constructors copy all seven of its fields, so one instance serves as the starting template for
 * each specific request.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Requests
{
    internal class PrisaRexBaseRequest:IPrisaRexBaseRequest
    {
        [JsonProperty("app_id")]
        public string AppId { get; set; }

        [JsonProperty("charset")]
        public string Charset { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("sign_type")]
        public string SignType { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }
    }
}
