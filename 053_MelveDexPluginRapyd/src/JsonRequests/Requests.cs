// Request bodies sent to the Rapyd API (customers, hosted card collect, payments, refunds),
// written from RequestHandler's use; JSON names are the API's snake_case ones.
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonRequests
{
    /// <summary>Body of POST /v1/customers.</summary>
    public class CustomerRequest
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>Body of POST /v1/hosted/collect/card.</summary>
    public class CardTokenRequest
    {
        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("cancel_url")]
        public string CancelUrl { get; set; }

        [JsonProperty("complete_url")]
        public string CompleteUrl { get; set; }
    }

    /// <summary>Body of POST /v1/payments for a saved card.</summary>
    public class CheckoutRequest
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }

        [JsonProperty("cancel_checkout_url")]
        public string CancelCheckoutUrl { get; set; }

        [JsonProperty("error_payment_url")]
        public string ErrorPaymentUrl { get; set; }

        [JsonProperty("complete_payment_url")]
        public string CompletePaymentUrl { get; set; }

        [JsonProperty("complete_checkout_url")]
        public string CompleteCheckoutUrl { get; set; }

        [JsonProperty("initiation_type", NullValueHandling = NullValueHandling.Ignore)]
        public string InitiationType { get; set; }
    }

    /// <summary>Body of POST /v1/refunds.</summary>
    public class RefundRequest
    {
        [JsonProperty("payment")]
        public string payment { get; set; }
    }
}
