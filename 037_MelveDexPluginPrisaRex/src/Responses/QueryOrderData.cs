/*
 * Payload of a query-order reply and the type of ParsedData in Responses.QueryOrder. It extends
 * BaseTransactionResponse, overriding the properties it shares so each gets the matching
 * snake_case JSON key, and adds fields of its own. Amounts, fees and the exchange rate stay
 * strings as received, so any arithmetic needs parsing first.
 */
using Newtonsoft.Json;
using System.Text;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    internal class QueryOrderData : BaseTransactionResponse
    {
        [JsonProperty("trans_no")]
        public override string TransNo { get; set; }

        [JsonProperty("store_no")]
        public string StoreNo { get; set; }

        [JsonProperty("order_amount")]
        public string OrderAmount { get; set; }

        [JsonProperty("trans_amount")]
        public override string TransAmount { get; set; }

        /// <summary>
        /// Nullable so a reply without trans_status leaves null rather than 0;
        /// IResponseHandler.ParseTransactionStatus accepts this int? directly.
        /// </summary>
        [JsonProperty("trans_status")]
        public override int? TransStatus { get; set; }

        [JsonProperty("merchant_order_no")]
        public string MerchantOrderNo { get; set; }

        [JsonProperty("price_currency")]
        public override string PriceCurrency { get; set; }

        [JsonProperty("terminal_sn")]
        public override string TerminalSn { get; set; }

        /// <summary>
        /// Nullable for the same reason, while the request side sends TransType as a plain int.
        /// </summary>
        [JsonProperty("trans_type")]
        public override int? TransType { get; set; }

        [JsonProperty("tip_amount")]
        public string TipAmount { get; set; }

        [JsonProperty("trans_fee_c")]
        public string TransFeeC { get; set; }

        [JsonProperty("attach")]
        public string Attach { get; set; }

        [JsonProperty("pay_scenario")]
        public string PayScenario { get; set; }

        /// <summary>
        /// Kept as the raw string; no date parsing happens here.
        /// </summary>
        [JsonProperty("trans_end_time")]
        public override string TransEndTime { get; set; }

        [JsonProperty("discount_bmopc")]
        public string DiscountBmopc { get; set; }

        [JsonProperty("discount_bpc")]
        public string DiscountBpc { get; set; }

        [JsonProperty("paid_amount")]
        public string PaidAmount { get; set; }

        [JsonProperty("pay_channel_trans_no")]
        public override string PayChannelTransNo { get; set; }

        [JsonProperty("pay_method_id")]
        public override string PayMethodId { get; set; }

        [JsonProperty("pay_user_account_id")]
        public override string PayUserAccountId { get; set; }

        [JsonProperty("vat_amount")]
        public string VatAmount { get; set; }

        [JsonProperty("exchange_rate")]
        public string ExchangeRate { get; set; }

        [JsonProperty("ref_no")]
        public string RefNo { get; set; }

        [JsonProperty("pay_platforms_trans_no")]
        public string PayPlatformsTransNo { get; set; }

        /// <summary>
        /// Prints ten fields under the heading "QueryOrder"; tip, fee, discount, paid and VAT
        /// amounts, exchange rate, end time, attach, pay scenario, payer and method IDs and the
        /// reference numbers are left out. A null TransStatus or TransType prints as empty.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("QueryOrder");
            sb.AppendLine("{");
            sb.AppendLine("    TransNo: " + TransNo);
            sb.AppendLine("    StoreNo: " + StoreNo);
            sb.AppendLine("    OrderAmount: " + OrderAmount);
            sb.AppendLine("    TransAmount: " + TransAmount);
            sb.AppendLine($"    TransStatus: {TransStatus}");
            sb.AppendLine("    MerchantOrderNo: " + MerchantOrderNo);
            sb.AppendLine("    PriceCurrency: " + PriceCurrency);
            sb.AppendLine("    TerminalSn: " + TerminalSn);
            sb.AppendLine($"    TransType: {TransType}");
            sb.AppendLine("    PayChannelTransNo: " + PayChannelTransNo);
            sb.AppendLine("}");
            return sb.ToString();
        }
    }

}
