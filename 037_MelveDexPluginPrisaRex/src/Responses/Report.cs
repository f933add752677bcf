/*
 * Report reply types: the envelope Report carries Data as a raw string, ReportData models its
 * payload, and each ReportItem is one row of totals. Unlike the other reply envelopes, these are
 * public and ParsedData has no JsonIgnore.
 */
using System.Collections.Generic;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    public class Report
    {
        public string Code { get; set; }
        public string Data { get; set; }
        public string Msg { get; set; }
        public string Psn { get; set; }
        public string Sign { get; set; }
        /// <summary>
        /// Without JsonIgnore this property is also a deserialization target, so a reply key
        /// matching ParsedData would fill it; otherwise it stays null until set from Data.
        /// </summary>
        public ReportData ParsedData { get; set; }
    }

    public class ReportData
    {
        [Newtonsoft.Json.JsonProperty("total")]
        public string Total { get; set; }

        [Newtonsoft.Json.JsonProperty("list")]
        public List<ReportItem> ReportItems { get; set; }
    }

    /// <summary>
    /// Every count and amount is a string, so totals must be parsed before summing.
    /// </summary>
    public class ReportItem
    {
        [Newtonsoft.Json.JsonProperty("pay_method_id")]
        public string PayMethodId { get; set; }

        [Newtonsoft.Json.JsonProperty("trans_type")]
        public string TransType { get; set; }

        [Newtonsoft.Json.JsonProperty("total_num")]
        public string TotalNum { get; set; }

        [Newtonsoft.Json.JsonProperty("total_order_amount")]
        public string TotalOrderAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("total_tip_amount")]
        public string TotalTipAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("total_vat_amount")]
        public string TotalVatAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("total_receiveable_amount")]
        public string TotalReceiveableAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("total_trans_amount")]
        public string TotalTransAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("total_trans_fee_m")]
        public string TotalTransFeeM { get; set; }

        [Newtonsoft.Json.JsonProperty("total_cashback_amount")]
        public string TotalCashbackAmount { get; set; }
    }

}
