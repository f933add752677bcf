/*
 * Maps the start reply: a transactionId, an isStarted flag that reads false when the key is
 * absent, and a status string.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal class StartTransaction
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("isStarted")]
        internal bool IsStarted { get; set; }

        [JsonProperty("status")]
        internal string Status { get; set; }
    }
}
