/*
 * Request body for looking up one order, identified by TransNo and MerchantOrderNo, serialized
 * with the snake_case keys given by its JsonProperty attributes.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.PrisaRex.Requests
{
    internal class QueryOrder: IPrisaRexBaseRequest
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

        [JsonProperty("sign_type")]
        public string SignType { get; set; }

        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("trans_no")]
        public string TransNo { get; set; }

        [JsonProperty("merchant_order_no")]
        public string MerchantOrderNo { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }

        /// <summary>
        /// Copies only the seven envelope fields from the template, including whatever Sign it
        /// holds. MerchantNo, Method, TransNo and MerchantOrderNo stay null until the caller sets
        /// them, and a null baseRequest throws NullReferenceException.
        /// </summary>
        public QueryOrder(PrisaRexBaseRequest baseRequest)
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
