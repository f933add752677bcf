/*
 * JSON body for voiding a transaction, named by its transaction id.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorVoidRequest
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("txnId")]
        public string TxnId { get; set; }
    }
}
