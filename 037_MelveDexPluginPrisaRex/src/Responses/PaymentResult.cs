/*
 * Models the payment and refund result payload by extending the shared transaction fields with
 * request metadata, signature fields, store details and extra amounts. The overridden members
 * repeat the base JsonProperty keys, so a JSON field fills the same property whether it is read
 * through PaymentResult or through the base type. ToString renders a readable block for logs.
 * Details wraps a result together with a message for diagnostic output.
 */
using System.Text;
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    /// <summary>
    /// This class contains the fields used in the Payment Result and the Refund Result endpoints.
    /// </summary>
    public class PaymentResult : BaseTransactionResponse
    {
        [JsonProperty("appid")]
        public string AppId { get; set; }

        [JsonProperty("charset")]
        public string Charset { get; set; }

        /// <summary>
        /// The discount and amount fields are kept as raw strings as received, and nothing in this
        /// class parses or checks them.
        /// </summary>
        [JsonProperty("discount_bmopc")]
        public string DiscountBmopc { get; set; }

        [JsonProperty("discount_bpc")]
        public string DiscountBpc { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("httpRequestId")]
        public string HttpRequestId { get; set; }

        [JsonProperty("merchant_no")]
        public string MerchantNo { get; set; }

        [JsonProperty("merchant_order_no")]
        public string MerchantOrderNo { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("order_amount")]
        public string OrderAmount { get; set; }

        [JsonProperty("paid_amount")]
        public string PaidAmount { get; set; }

        /// <summary>
        /// The override repeats the base key pay_channel_transno, so the field maps to the same
        /// property whichever declaration is used.
        /// </summary>
        [JsonProperty("pay_channel_transno")]
        public override string PayChannelTransNo { get; set; }

        [JsonProperty("pay_method_id")]
        public override string PayMethodId { get; set; }

        [JsonProperty("pay_scenario")]
        public string PayScenario { get; set; }

        [JsonProperty("pay_user_accountid")]
        public override string PayUserAccountId { get; set; }

        [JsonProperty("price_currency")]
        public override string PriceCurrency { get; set; }

        /// <summary>
        /// Sign and SignType hold the signature fields exactly as received, and this class does not
        /// check them.
        /// </summary>
        [JsonProperty("sign")]
        public string Sign { get; set; }

        [JsonProperty("sign_type")]
        public string SignType { get; set; }

        [JsonProperty("store_no")]
        public string StoreNo { get; set; }

        [JsonProperty("terminal_sn")]
        public override string TerminalSn { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Nullable, so a missing trans_status stays null instead of being read as 0.
        /// </summary>
        [JsonProperty("trans_status")]
        public override int? TransStatus { get; set; }

        [JsonProperty("trans_amount")]
        public override string TransAmount { get; set; }

        [JsonProperty("trans_end_time")]
        public override string TransEndTime { get; set; }

        [JsonProperty("trans_fee_c")]
        public string TransFeeC { get; set; }

        [JsonProperty("trans_no")]
        public override string TransNo { get; set; }

        [JsonProperty("trans_type")]
        public override int? TransType { get; set; }

        [JsonProperty("vat_amount")]
        public string VatAmount { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Builds one "Name = value," line for each property between braces, with no comma on the
        /// last line. Null strings concatenate as empty text and the nullable ints interpolate as
        /// empty when null, so a partly filled result still prints without throwing. Example: when
        /// TransStatus is null, its line reads "    TransStatus = ,".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("PaymentResultModel");
            sb.AppendLine("{");
            sb.AppendLine("    AppId = " + this.AppId + ",");
            sb.AppendLine("    Charset = " + this.Charset + ",");
            sb.AppendLine("    DiscountBmopc = " + this.DiscountBmopc + ",");
            sb.AppendLine("    DiscountBpc = " + this.DiscountBpc + ",");
            sb.AppendLine("    Format = " + this.Format + ",");
            sb.AppendLine("    HttpRequestId = " + this.HttpRequestId + ",");
            sb.AppendLine("    MerchantNo = " + this.MerchantNo + ",");
            sb.AppendLine("    Method = " + this.Method + ",");
            sb.AppendLine("    OrderAmount = " + this.OrderAmount + ",");
            sb.AppendLine("    PaidAmount = " + this.PaidAmount + ",");
            sb.AppendLine("    PayChannelTransNo = " + this.PayChannelTransNo + ",");
            sb.AppendLine("    PayMethodId = " + this.PayMethodId + ",");
            sb.AppendLine("    PayScenario = " + this.PayScenario + ",");
            sb.AppendLine("    PayUserAccountId = " + this.PayUserAccountId + ",");
            sb.AppendLine("    PriceCurrency = " + this.PriceCurrency + ",");
            sb.AppendLine("    Sign = " + this.Sign + ",");
            sb.AppendLine("    SignType = " + this.SignType + ",");
            sb.AppendLine("    StoreNo = " + this.StoreNo + ",");
            sb.AppendLine("    TerminalSn = " + this.TerminalSn + ",");
            sb.AppendLine("    Timestamp = " + this.Timestamp + ",");
            sb.AppendLine($"    TransStatus = {this.TransStatus},");
            sb.AppendLine("    TransAmount = " + this.TransAmount + ",");
            sb.AppendLine("    TransEndTime = " + this.TransEndTime + ",");
            sb.AppendLine("    TransFeeC = " + this.TransFeeC + ",");
            sb.AppendLine("    TransNo = " + this.TransNo + ",");
            sb.AppendLine($"    TransType = {this.TransType},");
            sb.AppendLine("    VatAmount = " + this.VatAmount + ",");
            sb.AppendLine("    Version = " + this.Version);
            sb.AppendLine("}");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Pairs a PaymentResult with a free-text message for reporting.
    /// </summary>
    public class Details
    {
        public PaymentResult PaymentResult { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            // Because of the null-conditional call, a missing PaymentResult prints as an empty
            // line between the header and the message instead of throwing.
            return "[Details: \n" + this.PaymentResult?.ToString() + "\nmessage: " + Message + "\n]";
        }
    }
}
