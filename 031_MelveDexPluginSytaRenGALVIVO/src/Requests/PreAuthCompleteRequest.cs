/*
 * JSON body for completing a pre-authorisation. A secureString wraps a nested request naming the
 * new and original transaction ids, the final amount, the invoice number and daughterCompanyId.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class PreAuthCompleteRequest
    {
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("request")]
        internal PreAuthRequest Request { get; set; }
    }

    internal class PreAuthRequest
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("originalTransactionId")]
        internal string OriginalTransactionId { get; set; }

        /// <summary>
        /// Declared as int, so it serializes as a JSON integer and cannot carry a fractional part.
        /// </summary>
        [JsonProperty("finalAmount")]
        internal int FinalAmount { get; set; }

        [JsonProperty("invoiceNumber")]
        internal string InvoiceNumber { get; set; }

        [JsonProperty("daughterCompanyId")]
        internal string DaughterCompanyId { get; set; }
    }
}
