/*
 * Maps a transactionId and an isConfirmed flag; a missing isConfirmed key leaves the flag false.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal class ConfirmResponse
    {
        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("isConfirmed")]
        internal bool IsConfirmed { get; set; }
    }
}
