/*
 * Reply to a start-transaction request: the envelope keeps Data as raw text, and ParsedData,
 * ignored by JSON, holds the TransactionData with the transaction number, message ID and terminal
 * online status.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    internal class StartTransaction
    {
        public string Code { get; set; }

        public string Data { get; set; }

        public string Msg { get; set; }

        public string Psn { get; set; }

        public string Sign { get; set; }
        [JsonIgnore]
        public TransactionData ParsedData { get; set; }
    }

    internal class TransactionData
    {
        [JsonProperty("trans_no")]
        public string TransNo { get; set; }

        [JsonProperty("message_id")]
        public string MessageId { get; set; }

        [JsonProperty("terminal_online_status")]
        public string TerminalOnlineStatus { get; set; }
    }
}
