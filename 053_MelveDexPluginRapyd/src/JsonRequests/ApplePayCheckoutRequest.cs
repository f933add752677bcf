// Body of POST /v1/payments for an Apple Pay token, written from RequestHandler's use: the
// Rapyd envelope in snake_case, the Apple Pay token inside it in Apple's own camelCase names.
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonRequests.ApplePay
{
    /// <summary>
    /// Root of the object graph Newtonsoft serializes; each class below is one JSON object level,
    /// so the encrypted data sits at payment_method.digital_wallet.details.token.paymentData.data.
    /// </summary>
    public class ApplePayCheckoutRequest
    {
        /// <summary>
        /// Written as a JSON number exactly as the decimal holds it, e.g. 12.50m becomes 12.50.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("payment_method")]
        public PaymentMethod PaymentMethod { get; set; }
    }

    /// <summary>
    /// The GooglePay namespace declares a class of the same name; code that uses both must qualify
    /// them.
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
    /// Mirrors the token object an Apple Pay payment produces; its paymentMethod uses
    /// PaymentMethod2 because PaymentMethod already names the envelope class here.
    /// </summary>
    public class Token
    {
        [JsonProperty("paymentData")]
        public PaymentData PaymentData { get; set; }

        [JsonProperty("transactionIdentifier")]
        public string TransactionIdentifier { get; set; }

        [JsonProperty("paymentMethod")]
        public PaymentMethod2 PaymentMethod { get; set; }
    }

    /// <summary>
    /// The fields are passed on as the wallet gave them; nothing here decrypts or checks them.
    /// </summary>
    public class PaymentData
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("header")]
        public Header Header { get; set; }
    }

    /// <summary>
    /// Header values are kept as strings and sent unchanged.
    /// </summary>
    public class Header
    {
        [JsonProperty("ephemeralPublicKey")]
        public string EphemeralPublicKey { get; set; }

        [JsonProperty("publicKeyHash")]
        public string PublicKeyHash { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
    }

    /// <summary>The card the wallet paid with, as Apple Pay names it.</summary>
    public class PaymentMethod2
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("network")]
        public string Network { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
