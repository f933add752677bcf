/*
 * JSON body asking for the status of a pushed payment by its original request id.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorStatusRequest
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("origP2pRequestId")]
        public string OrigP2pRequestId { get; set; }
    }
}
