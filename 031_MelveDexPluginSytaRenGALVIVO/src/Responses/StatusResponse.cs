/*
 * Maps a transactionId with its status text; the status string is not parsed or checked here.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal class StatusResponse
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("status")]
        internal string Status { get; set; }
    }
}
