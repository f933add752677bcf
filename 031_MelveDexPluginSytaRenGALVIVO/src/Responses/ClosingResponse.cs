/*
 * Maps the terminal's closing reply: ClosingResponse carries the server and terminal timestamps,
 * response code and message, transaction type and a batch-totals value, while BatchTotals lists
 * amounts and counts for credits, debits and adjustments along with the batch and shift numbers.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal class ClosingResponse
    {
        [JsonProperty("batchTotals")]
        internal object BatchTotals { get; set; }

        [JsonProperty("dateTimeServer")]
        internal string DateTimeServer { get; set; }

        [JsonProperty("dateTimeTerminal")]
        internal string DateTimeTerminal { get; set; }

        /// <summary>
        /// Kept as a string, so any leading zeros in the code survive deserialization.
        /// </summary>
        [JsonProperty("responseCode")]
        internal string ResponseCode { get; set; }

        [JsonProperty("responseMessage")]
        internal string ResponseMessage { get; set; }

        [JsonProperty("transactionType")]
        internal string TransactionType { get; set; }
    }
    internal class BatchTotals
    {
        /// <summary>
        /// Missing keys leave these int properties at 0, so an absent total reads the same as a
        /// real zero total.
        /// </summary>
        [JsonProperty("adjsAmount")]
        internal int AdjsAmount { get; set; }

        [JsonProperty("adjsCount")]
        internal int AdjsCount { get; set; }

        [JsonProperty("batchNumber")]
        internal int BatchNumber { get; set; }

        [JsonProperty("creditsAmount")]
        internal int CreditsAmount { get; set; }

        [JsonProperty("creditsCount")]
        internal int CreditsCount { get; set; }

        [JsonProperty("debitsAmount")]
        internal int DebitsAmount { get; set; }

        [JsonProperty("debitsCount")]
        internal int DebitsCount { get; set; }

        [JsonProperty("shiftNumber")]
        internal int ShiftNumber { get; set; }
    }
}
