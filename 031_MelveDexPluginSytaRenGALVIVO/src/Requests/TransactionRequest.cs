/*
 * JSON body returned by both CreatePurchaseRequest and CreateRefundRequest. A secureString wraps a
 * request holding the transaction id, amount, numeric currency code, invoice number and
 * daughterCompanyId.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class TransactionRequest
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft.Json serialize these internal properties, which it
        /// otherwise skips.
        /// </summary>
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("request")]
        internal Request Request { get; set; }
    }

    internal class Request
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("amount")]
        internal int Amount { get; set; }

        [JsonProperty("currencyCode")]
        internal int CurrencyCode { get; set; }

        [JsonProperty("invoiceNumber")]
        internal string InvoiceNumber { get; set; }

        [JsonProperty("daughterCompanyId")]
        internal string DaughterCompanyId { get; set; }
    }
}
