/*
 * Defines the JSON shape shared by transaction, reprint and settlement requests: an outer object
 * whose Request field holds the payload, plus a nested purchase-analysis block. Every payload
 * field except Merchant ignores nulls, so each builder sends only what it sets. Amounts are cent
 * strings, not decimals.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MelveDex.Plugin.Linkly.Cloud.Model.Request
{


    public class TransactionRequest
    {
        /// <summary>
        /// A public field with no attribute, so Json.NET writes it under the key "Request".
        /// </summary>
        public TransactionChildRequest Request;
    }

    public class TransactionChildRequest
    {
        /// <summary>
        /// Merchant has no null handling, so a null merchant is sent as an explicit JSON null.
        /// </summary>
        [JsonProperty("Merchant")]
        public string Merchant { get; set; }
        [JsonProperty("TxnType", NullValueHandling = NullValueHandling.Ignore)]
        public string TxnType { get; set; }
        [JsonProperty("AmtPurchase", NullValueHandling = NullValueHandling.Ignore)]
        public string AmtPurchase { get; set; }
        [JsonProperty("AmtCash", NullValueHandling = NullValueHandling.Ignore)]
        public string AmtCash { get; set; }
        [JsonProperty("TxnRef", NullValueHandling = NullValueHandling.Ignore)]
        public string TxnRef { get; set; }
        [JsonProperty("Application", NullValueHandling = NullValueHandling.Ignore)]
        public string Application { get; set; }
        [JsonProperty("CurrencyCode", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyCode { get; set; }
        [JsonProperty("CutReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public string CutReceipt { get; set; }
        [JsonProperty("ReceiptAutoPrint", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptAutoPrint { get; set; }
        [JsonProperty("ReprintType", NullValueHandling = NullValueHandling.Ignore)]
        public string ReprintType { get; set; }
        [JsonProperty("OriginalTxnRef", NullValueHandling = NullValueHandling.Ignore)]
        public string OriginalTxnRef { get; set; }
        /// <summary>
        /// Nullable so it can be omitted. A plain bool would always be written, as false for
        /// refunds.
        /// </summary>
        [JsonProperty("EnableTip", NullValueHandling = NullValueHandling.Ignore)]
        public bool? EnableTip { get; set; }
        [JsonProperty("SettlementType", NullValueHandling = NullValueHandling.Ignore)]
        public string SettlementType { get; set; }
        [JsonProperty("PurchaseAnalysisData", NullValueHandling = NullValueHandling.Ignore)]
        public PurchaseAnalysisData PurchaseAnalysisData { get; set; }
    }

    /// <summary>
    /// Shares its name with the response-side PurchaseAnalysisData but lives in the Request
    /// namespace. Its three tags are strings such as "1" and "0".
    /// </summary>
    public class PurchaseAnalysisData
    {
        [JsonProperty("PLB", NullValueHandling = NullValueHandling.Ignore)]
        public string PLB { get; set; }
        [JsonProperty("RFN", NullValueHandling = NullValueHandling.Ignore)]
        public string RFN { get; set; }
        [JsonProperty("PAT", NullValueHandling = NullValueHandling.Ignore)]
        public string PAT { get; set; }
    }
}
