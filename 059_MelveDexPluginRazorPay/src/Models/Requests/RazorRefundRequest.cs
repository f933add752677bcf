/*
 * JSON body for a refund of an earlier transaction; amount is a decimal, so it is written as a
 * JSON number.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorRefundRequest
    {
        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("originalTransactionId")]
        public string OriginalTransactionId { get; set; }
    }
}
