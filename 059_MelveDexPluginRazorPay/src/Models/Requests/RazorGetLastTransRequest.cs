/*
 * JSON body asking for a past transaction by its external reference number, together with the app
 * key and username.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorGetLastTransRequest
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("externalRefNumber")]
        public string ExternalRefNumber { get; set; }
    }
}
