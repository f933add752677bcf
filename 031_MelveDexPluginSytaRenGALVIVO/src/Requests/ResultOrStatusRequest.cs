/*
 * Flat JSON body holding transactionId and secureString, with no nested request object.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class ResultOrStatusRequest
    {
        [JsonProperty("transactionId")]

        internal string TransactionId { get; set; }

        [JsonProperty("secureString")]

        internal string SecureString { get; set; }
    }
}
