// Replies of the Rapyd API (customers, hosted card collect, payments, refunds), written from
// the handlers' use; each carries the status block and a data block, in the API's snake_case.
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonResponses
{
    /// <summary>Reply of POST /v1/customers.</summary>
    public class CustomerResponse
    {
        [JsonProperty("status")]
        public CheckoutStatus Status { get; set; }

        [JsonProperty("data")]
        public CustomerData Data { get; set; }

        /// <summary>
        /// Data is created here, because a known customer only sets its id.
        /// </summary>
        public CustomerResponse()
        {
            Data = new CustomerData();
        }
    }

    public class CustomerData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    /// <summary>Reply of POST /v1/hosted/collect/card.</summary>
    public class CustomerTokenResponse
    {
        [JsonProperty("status")]
        public CheckoutStatus Status { get; set; }

        [JsonProperty("data")]
        public CustomerTokenData Data { get; set; }
    }

    public class CustomerTokenData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("redirect_url")]
        public string RedirectUrl { get; set; }
    }

    /// <summary>Reply of POST /v1/payments and GET /v1/payments/{id}.</summary>
    public class CheckoutResponse
    {
        [JsonProperty("status")]
        public CheckoutStatus Status { get; set; }

        [JsonProperty("data")]
        public CheckoutData Data { get; set; }
    }

    public class CheckoutData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("next_action")]
        public string NextAction { get; set; }

        [JsonProperty("redirect_url")]
        public string RedirectUrl { get; set; }

        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency_code")]
        public string CurrencyCode { get; set; }

        [JsonProperty("payment_method_data")]
        public PaymentMethodData PaymentMethodData { get; set; }
    }

    /// <summary>Reply of POST /v1/refunds.</summary>
    public class RefundResponse
    {
        [JsonProperty("status")]
        public CheckoutStatus Status { get; set; }

        [JsonProperty("data")]
        public RefundData Data { get; set; }
    }

    public class RefundData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
