/*
 * Request body that starts a terminal transaction; IRequestHandler builds purchase, refund and
 * void requests as this one type, so what sets them apart lies in the field values the handler
 * writes. The constructor seeds the envelope from a PrisaRexBaseRequest, the caller then fills the
 * transaction fields, and ToString renders a multi-line text dump.
 */
using System.Text;
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Requests
{
    internal class StartTransaction : IPrisaRexBaseRequest
    {
        [JsonProperty("api_version")]
        public string ApiVersion { get; set; }

        [JsonProperty("app_id")]
        public string AppId { get; set; }

        [JsonProperty("charset")]
        public string Charset { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so a request can leave it unset; with Newtonsoft's default null handling an
        /// unset value is still written as "expires": null.
        /// </summary>
        [JsonProperty("expires")]
        public int? Expires { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("merchant_no")]
        public string MerchantNo { get; set; }

        [JsonProperty("merchant_order_no")]
        public string MerchantOrderNo { get; set; }

        [JsonProperty("message_receiving_application")]
        public string MessageReceivingApplication { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("notify_url")]
        public string NotifyUrl { get; set; }

        /// <summary>
        /// Serialized as a JSON number from the decimal, so 12.50m goes out as 12.50 regardless of
        /// the machine's culture.
        /// </summary>
        [JsonProperty("order_amount")]
        public decimal OrderAmount { get; set; }

        [JsonProperty("order_queue_mode")]
        public string OrderQueueMode { get; set; }

        [JsonProperty("orig_merchant_order_no")]
        public string OrigMerchantOrderNo { get; set; }

        [JsonProperty("pay_method_category")]
        public string PayMethodCategory { get; set; }

        [JsonProperty("price_currency")]
        public string PriceCurrency { get; set; }

        [JsonProperty("sign_type")]
        public string SignType { get; set; }

        [JsonProperty("store_no")]
        public string StoreNo { get; set; }

        [JsonProperty("terminal_sn")]
        public string TerminalSn { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Non-nullable int, so a request whose TransType is never set is sent with 0.
        /// </summary>
        [JsonProperty("trans_type")]
        public int TransType { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Copies the envelope fields and nothing else: ApiVersion, Expires and every transaction
        /// field start at their defaults (null, 0 for TransType, 0m for OrderAmount) until set.
        /// </summary>
        public StartTransaction(PrisaRexBaseRequest baseRequest)
        {
            AppId = baseRequest.AppId;
            Charset = baseRequest.Charset;
            Format = baseRequest.Format;
            SignType = baseRequest.SignType;
            Timestamp = baseRequest.Timestamp;
            Version = baseRequest.Version;
            Sign = baseRequest.Sign;
        }

        /// <summary>
        /// Writes one "Name = value" line per field between braces, each ending with a comma except
        /// Sign; a null string prints as nothing after "=". ApiVersion and Expires are not listed.
        /// OrderAmount and TransType go through interpolation, which uses the current culture, so
        /// 12.5m may appear as 12,5 on a comma-decimal system.
        /// </summary>
        public override string ToString()
        {

            var sb = new StringBuilder();
            sb.AppendLine("StartTransaction");
            sb.AppendLine("{");
            sb.AppendLine("    AppId = " + AppId + ",");
            sb.AppendLine("    Charset = " + Charset + ",");
            sb.AppendLine("    Description = " + Description + ",");
            sb.AppendLine("    Format = " + Format + ",");
            sb.AppendLine("    MerchantNo = " + MerchantNo + ",");
            sb.AppendLine("    MerchantOrderNo = " + MerchantOrderNo + ",");
            sb.AppendLine("    MessageReceivingApplication = " + MessageReceivingApplication + ",");
            sb.AppendLine("    Method = " + Method + ",");
            sb.AppendLine("    NotifyUrl = " + NotifyUrl + ",");
            sb.AppendLine($"    {nameof(OrderAmount)} = {OrderAmount},");
            sb.AppendLine("    OrderQueueMode = " + OrderQueueMode + ",");
            sb.AppendLine("    OrigMerchantOrderNo = " + OrigMerchantOrderNo + ",");
            sb.AppendLine("    PayMethodCategory = " + PayMethodCategory + ",");
            sb.AppendLine("    PriceCurrency = " + PriceCurrency + ",");
            sb.AppendLine("    SignType = " + SignType + ",");
            sb.AppendLine("    StoreNo = " + StoreNo + ",");
            sb.AppendLine("    TerminalSn = " + TerminalSn + ",");
            sb.AppendLine("    Timestamp = " + Timestamp + ",");
            sb.AppendLine($"    {nameof(TransType)} = {TransType},");
            sb.AppendLine("    Version = " + Version + ",");
            sb.AppendLine("    Sign = " + Sign);
            sb.AppendLine("}");
            return sb.ToString();
        }

    }
}
