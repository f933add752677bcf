/*
 * Describes a payment message as Newtonsoft.Json reads it, mapping each snake_case key to a
 * property through JsonProperty attributes. Keys absent from the message leave strings null and
 * the numeric Amount and Expiration at 0. Card details reuse the PaymentMethodData class, so they
 * format and mask the same way as in the failure payloads. No ToString is overridden, so
 * formatting an instance yields only its type name.
 */
using Newtonsoft.Json;
namespace MelraRen.Controllers
{
    public class RapydPaymentSucceeded
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("mid")]
        public string Mid { get; set; }

        /// <summary>
        /// Decimal, so a fractional amount in the message is kept exactly as sent.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("invoice")]
        public string Invoice { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Unlike most fields here it is an int, so the JSON value must be a number that fits in 32
        /// bits.
        /// </summary>
        [JsonProperty("expiration")]
        public int Expiration { get; set; }

        [JsonProperty("fixed_side")]
        public string FixedSide { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("next_action")]
        public string NextAction { get; set; }

        [JsonProperty("country_code")]
        public string CountryCode { get; set; }

        [JsonProperty("failure_code")]
        public string FailureCode { get; set; }

        [JsonProperty("redirect_url")]
        public string RedirectUrl { get; set; }

        [JsonProperty("currency_code")]
        public string CurrencyCode { get; set; }

        [JsonProperty("receipt_email")]
        public string ReceiptEmail { get; set; }

        /// <summary>
        /// Kept unmasked in the model; masking happens only in the ToString methods of the other
        /// payload classes.
        /// </summary>
        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }

        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }

        [JsonProperty("receipt_number")]
        public string ReceiptNumber { get; set; }

        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty("failure_message")]
        public string FailureMessage { get; set; }

        [JsonProperty("error_payment_url")]
        public string ErrorPaymentUrl { get; set; }

        /// <summary>
        /// A nested object, not a string like PaymentMethod beside it; it stays null when the key
        /// is missing.
        /// </summary>
        [JsonProperty("payment_method_data")]
        public PaymentMethodData PaymentMethodData { get; set; }

        [JsonProperty("payment_method_type")]
        public string PaymentMethodType { get; set; }

        [JsonProperty("complete_payment_url")]
        public string CompletePaymentUrl { get; set; }

        [JsonProperty("merchant_reference_id")]
        public string MerchantReferenceId { get; set; }
    }
}
