/*
 * Defines the JSON body that RequestHandler fills and serializes with JsonConvert for every
 * request to the terminal. Every field is a string and is left out of the JSON when null, so each
 * builder sets only the keys its request type needs.
 */
using System;
using Newtonsoft.Json;

namespace GlobalPayments.PAX.Standard.COM.Model
{
    internal class GPBaseRequest
    {
        [JsonProperty("merchant_id", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantId { get; set; }

        [JsonProperty("merchant_key", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantKey { get; set; }

        [JsonProperty("transaction_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionType { get; set; }

        /// <summary>
        /// Holds the total in minor units as an integer string produced by
        /// RequestHandler.ParseAmount, for example 12.34 becomes "1234".
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public string Amount { get; set; }

        [JsonProperty("pos_transaction_id", NullValueHandling = NullValueHandling.Ignore)]
        public string PosTransactionId { get; set; }

        [JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [JsonProperty("currency", NullValueHandling = NullValueHandling.Ignore)]
        public string Currency { get; set; }

        [JsonProperty("reference_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ReferenceId { get; set; }

        [JsonProperty("identifier", NullValueHandling = NullValueHandling.Ignore)]
        public string Identifier { get; set; }

        /// <summary>
        /// Set to "last" by the last-transaction builders in place of naming a transaction by
        /// identifier.
        /// </summary>
        [JsonProperty("scope", NullValueHandling = NullValueHandling.Ignore)]
        public string Scope { get; set; }

        [JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
        public string Action { get; set; }
    }
}
