/*
 * JSON body for raising a pre-authorisation. A secureString wraps a nested request with the new
 * and original transaction ids, the increment amount, the invoice number and daughterCompanyId.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class PreAuthIncrementRequest
    {
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("request")]
        internal PreAuthIncrement Request { get; set; }
    }

    internal class PreAuthIncrement
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("originalTransactionId")]
        internal string OriginalTransactionId { get; set; }

        /// <summary>
        /// Carries the amount to add rather than a final total, unlike PreAuthRequest.FinalAmount.
        /// </summary>
        [JsonProperty("incrementAmount")]
        internal int IncrementAmount { get; set; }

        [JsonProperty("invoiceNumber")]
        internal string InvoiceNumber { get; set; }

        [JsonProperty("daughterCompanyId")]
        internal string DaughterCompanyId { get; set; }
    }
}
