/*
 * Declares the seven envelope fields, with their JSON key names, that PrisaRexBaseRequest,
 * QueryOrder, Report and StartTransaction all implement, letting IDAL.MakePostRequest and
 * IEncryptionService handle any of them alike.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Requests
{
    internal interface IPrisaRexBaseRequest
    {
        [JsonProperty("app_id")]
        string AppId { get; set; }
        [JsonProperty("charset")]
        string Charset { get; set; }
        [JsonProperty("format")]
        string Format { get; set; }
        [JsonProperty("sign_type")]
        string SignType { get; set; }
        [JsonProperty("timestamp")]
        string Timestamp { get; set; }
        [JsonProperty("version")]
        string Version { get; set; }
        [JsonProperty("sign")]
        string Sign { get; set; }
    }
}
