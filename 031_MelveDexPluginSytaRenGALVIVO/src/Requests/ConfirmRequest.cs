/*
 * JSON body carrying secureString, transactionId and a confirm flag; CreateConfirmRequest returns
 * this type.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Requests
{
    internal class ConfirmRequest
    {
        [JsonProperty("secureString")]
        internal string SecureString { get; set; }

        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("confirm")]
        internal bool Confirm { get; set; }
    }
}
