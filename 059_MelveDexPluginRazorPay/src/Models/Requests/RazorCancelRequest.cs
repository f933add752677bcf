/*
 * JSON body for canceling a pushed payment, naming the original request id and the target device
 * through PushTo.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorCancelRequest
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("origP2pRequestId")]
        public string OrigP2pRequestId { get; set; }

        [JsonProperty("pushTo")]
        public PushTo PushTo { get; set; }
    }
}
