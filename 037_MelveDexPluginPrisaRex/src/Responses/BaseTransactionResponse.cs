/*
 * Shared JSON model for fields that appear in transaction responses, with each property mapped to
 * a snake_case key through JsonProperty. Every member is virtual, so PaymentResult can override it
 * and declare the same key again. Amounts stay strings for callers to parse, while status and type
 * are int? and stay null when their key is absent.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    /// <summary>
    /// This model contains the common response parameters used in all
    /// transaction APIs.
    /// </summary>
    public class BaseTransactionResponse
    {
        [JsonProperty("pay_channel_transno")]
        public virtual string PayChannelTransNo { get; set; }

        [JsonProperty("pay_method_id")]
        public virtual string PayMethodId { get; set; }

        [JsonProperty("pay_user_accountid")]
        public virtual string PayUserAccountId { get; set; }

        [JsonProperty("price_currency")]
        public virtual string PriceCurrency { get; set; }

        [JsonProperty("terminal_sn")]
        public virtual string TerminalSn { get; set; }

        [JsonProperty("trans_amount")]
        public virtual string TransAmount { get; set; }

        [JsonProperty("trans_end_time")]
        public virtual string TransEndTime { get; set; }

        [JsonProperty("trans_no")]
        public virtual string TransNo { get; set; }

        [JsonProperty("trans_status")]
        public virtual int? TransStatus { get; set; }

        [JsonProperty("trans_type")]
        public virtual int? TransType { get; set; }
    }
}
