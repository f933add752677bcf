/*
 * JSON body returned by CreateVoidRequest. A secureString wraps a nested object naming this
 * transaction, the original one and daughterCompanyId, and no amount is sent.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class ReverseRequest
    {
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("request")]
        internal Request1 Request { get; set; }
    }

    internal class Request1
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("originalTransactionId")]
        internal string OriginalTransactionId { get; set; }

        [JsonProperty("daughterCompanyId")]
        internal string DaughterCompanyId { get; set;}

    }
}
