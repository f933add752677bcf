/*
 * Serializes to secureString plus a nested request object holding transactionId and
 * daughterCompanyId. EFTService.ZReportAsync posts it to the closing endpoint and reuses its
 * SecureString for the status and result requests that follow.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class ClosingRequest
    {
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("request")]
        internal Closing Request { get; set; }
        internal class Closing
        {
            [JsonProperty("transactionId")]
            internal string TransactionId { get; set; }

            [JsonProperty("daughterCompanyId")]
            internal string DaughterCompanyId { get; set; }
        }
    }
}
