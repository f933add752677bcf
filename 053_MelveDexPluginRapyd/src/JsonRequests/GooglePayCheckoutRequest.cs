// Body of POST /v1/payments for a Google Pay token, written from RequestHandler's use: the
// Rapyd envelope in snake_case, the Google Pay token inside it in Google's own camelCase names.
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonRequests.GooglePay
{
    /// <summary>
    /// Same envelope as the Apple Pay request up to token, but it sends country where that one
    /// sends description; the token string sits at
    /// payment_method.digital_wallet.details.token.paymentMethodData.tokenizationData.token.
    /// </summary>
    public class GooglePayCheckoutRequest
    {
        /// <summary>
        /// Written as a JSON number exactly as the decimal holds it.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("payment_method")]
        public PaymentMethod PaymentMethod { get; set; }
    }

    /// <summary>
    /// The ApplePay namespace uses the same class names; only the namespace tells them apart.
    /// </summary>
    public class PaymentMethod
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("digital_wallet")]
        public DigitalWallet DigitalWallet { get; set; }
    }

    public class DigitalWallet
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("details")]
        public Details Details { get; set; }
    }

    public class Details
    {
        [JsonProperty("token")]
        public Token Token { get; set; }
    }

    /// <summary>
    /// Google Pay's version pair is typed as int, so it is written as JSON numbers rather than
    /// strings.
    /// </summary>
    public class Token
    {
        [JsonProperty("apiVersionMinor")]
        public int ApiVersionMinor { get; set; }

        [JsonProperty("apiVersion")]
        public int ApiVersion { get; set; }

        [JsonProperty("paymentMethodData")]
        public PaymentMethodData PaymentMethodData { get; set; }
    }

    /// <summary>
    /// The payment method data as the wallet returns it; every field is passed on unchanged.
    /// </summary>
    public class PaymentMethodData
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("tokenizationData")]
        public TokenizationData TokenizationData { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("info")]
        public Info Info { get; set; }
    }

    /// <summary>
    /// Token here is the gateway payload string itself, whereas the outer Token class holds the
    /// version pair and method data.
    /// </summary>
    public class TokenizationData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// cardDetails is kept as a string, exactly as received.
    /// </summary>
    public class Info
    {
        [JsonProperty("cardNetwork")]
        public string CardNetwork { get; set; }

        [JsonProperty("cardDetails")]
        public string CardDetails { get; set; }
    }
}
