/*
 * Shared JSON envelope inherited by the request types: store, terminal, API token and transaction
 * type names.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard
{
    public class MonerisBaseRequest
    {
        [JsonProperty("storeId")]
        public string StoreId { get; set; }

        [JsonProperty("apiToken")]
        public string ApiToken { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }
        
        [JsonProperty("txnType")]
        public string TxnType { get; set; }
    }
}
