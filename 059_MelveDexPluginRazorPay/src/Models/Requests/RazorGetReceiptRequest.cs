/*
 * Nested JSON body for fetching a receipt. The outer object carries the app key and username and a
 * data block, whose type is sent as given and whose payload gives a short code and the copy
 * wanted.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorGetReceiptRequest
    {
        [JsonProperty("data")]
        public ReceiptData Data { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("appKey")]
        public string AppKey { get; set; }
    }

    internal class ReceiptData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public ReceiptPayload Payload { get; set; }
    }

    internal class ReceiptPayload
    {
        [JsonProperty("shortCode")]
        public string ShortCode { get; set; }

        /// <summary>
        /// When true, the merchant copy is asked for; when false, the customer copy.
        /// </summary>
        [JsonProperty("isMerchantCopy")]
        public bool IsMerchantCopy { get; set; }
    }
}
