/*
 * JSON body that starts a payment on a device: amount, mode, customer contact details, up to four
 * external reference numbers and the target device in PushTo. Amount is a decimal, so it is
 * written as a JSON number, not a string.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorStartPayRequest
    {
        [JsonProperty("accountLabel")]
        public string AccountLabel { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("appKey")]
        public string AppKey { get; set; }

        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }

        [JsonProperty("customerMobileNumber")]
        public string CustomerMobileNumber { get; set; }

        [JsonProperty("externalRefNumber")]
        public string ExternalRefNumber { get; set; }

        [JsonProperty("externalRefNumber2")]
        public string ExternalRefNumber2 { get; set; }

        [JsonProperty("externalRefNumber3")]
        public string ExternalRefNumber3 { get; set; }

        [JsonProperty("externalRefNumber4")]
        public string ExternalRefNumber4 { get; set; }

        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("pushTo")]
        public PushTo PushTo { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    /// <summary>
    /// Target device for a pushed request. The cancel request uses this type too, so a change here
    /// alters both bodies.
    /// </summary>
    internal class PushTo
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
    }
}
