/*
 * Request body for a report over a time window, TimeStart to TimeEnd, for one merchant, terminal
 * and currency, sent with the same envelope fields as the other request types.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Requests
{
    internal class Report: IPrisaRexBaseRequest
    {
        [JsonProperty("app_id")]
        public string AppId { get; set; }

        [JsonProperty("charset")]
        public string Charset { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("merchant_no")]
        public string MerchantNo { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("price_currency")]
        public string PriceCurrency { get; set; }

        [JsonProperty("sign_type")]
        public string SignType { get; set; }

        [JsonProperty("terminal_sn")]
        public string TerminalSn { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("time_start")]
        public string TimeStart { get; set; }

        [JsonProperty("time_end")]
        public string TimeEnd { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Fills just the envelope fields, Sign included, from the template. MerchantNo, Method,
        /// PriceCurrency, TerminalSn, TimeStart and TimeEnd are left null for the caller, and a
        /// null baseRequest throws NullReferenceException.
        /// </summary>
        public Report(PrisaRexBaseRequest baseRequest)
        {
            AppId = baseRequest.AppId;
            Charset = baseRequest.Charset;
            Format = baseRequest.Format;
            SignType = baseRequest.SignType;
            Timestamp = baseRequest.Timestamp;
            Version = baseRequest.Version;
            Sign = baseRequest.Sign;
        }
    }
}
