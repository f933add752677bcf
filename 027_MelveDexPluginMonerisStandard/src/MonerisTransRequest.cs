/*
 * A transaction request body: the inherited credentials plus a nested object holding the order id,
 * amounts as strings, and an optional entry method and transaction number.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard
{
    public class MonerisTransRequest : MonerisBaseRequest
    {
        [JsonProperty("request")]
        public MonerisTransChildRequest Request { get; set; }
    }

    public class MonerisTransChildRequest
    {
        /// <summary>
        /// The order id and both amounts have no ignore setting, so a null value is written as JSON
        /// null.
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("subtotalAmount")]
        public string SubtotalAmount { get; set; }

        [JsonProperty("entryMethod", NullValueHandling = NullValueHandling.Ignore)]
        public string EntryMethod { get; set; }

        [JsonProperty("txnNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string TxnNumber { get; set; }
    }
}
