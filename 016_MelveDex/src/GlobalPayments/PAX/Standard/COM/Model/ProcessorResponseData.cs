/*
 * Holds the processor details nested in a successful reply. ResponseHandler copies them into the
 * amount breakdown, transaction ids, card details and status fields of its TransactionResponse.
 * Every value arrives as a string, and any key the JSON omits stays null.
 */
using System;
using Newtonsoft.Json;

namespace GlobalPayments.PAX.Standard.COM.Model
{
    internal class ProcessorResponseData
    {
        [JsonProperty("accountNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Minor units as text. ResponseHandler parses it and divides by 100 to restore the
        /// major-unit total, and it does the same for TipAmount.
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public string Amount { get; set; }

        [JsonProperty("authorizationCode", NullValueHandling = NullValueHandling.Ignore)]
        public string AuthorizationCode { get; set; }

        /// <summary>
        /// Joined with ExpiryYear by a backslash into CardExpiryDate, so month "07" and year "26"
        /// give 07\26.
        /// </summary>
        [JsonProperty("expiryMonth", NullValueHandling = NullValueHandling.Ignore)]
        public string ExpiryMonth { get; set; }

        [JsonProperty("expiryYear", NullValueHandling = NullValueHandling.Ignore)]
        public string ExpiryYear { get; set; }

        [JsonProperty("cardHolderName", NullValueHandling = NullValueHandling.Ignore)]
        public string CardHolderName { get; set; }

        [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency { get; set; }

        [JsonProperty("verificationMethod", NullValueHandling = NullValueHandling.Ignore)]
        public string VerificationMethod { get; set; }

        [JsonProperty("dateTime", NullValueHandling = NullValueHandling.Ignore)]
        public string DateTime { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        /// <summary>
        /// Becomes EFTTransactionId, the same field the request builders send as Identifier in
        /// refund, void and inquiry requests.
        /// </summary>
        [JsonProperty("identifier", NullValueHandling = NullValueHandling.Ignore)]
        public string Identifier { get; set; }

        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string Mode { get; set; }

        /// <summary>
        /// ResponseHandler reads this with ToUpper, as it does Status and VerificationMethod.
        /// Matching therefore ignores case, but a missing value makes the call throw.
        /// </summary>
        [JsonProperty("paymentType", NullValueHandling = NullValueHandling.Ignore)]
        public string PaymentType { get; set; }

        /// <summary>
        /// This key and tip_amount use underscores while the other keys here are camelCase. Each
        /// key must match the reply exactly.
        /// </summary>
        [JsonProperty("reference_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ReferenceId { get; set; }

        [JsonProperty("scheme", NullValueHandling = NullValueHandling.Ignore)]
        public string Scheme { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }

        [JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [JsonProperty("tip_amount", NullValueHandling = NullValueHandling.Ignore)]
        public string TipAmount { get; set; }
    }
}
