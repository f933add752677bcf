/*
 * Receives the terminal's JSON reply, which ResponseHandler deserializes and checks by status code
 * before it reads the nested processor data. Any key absent from the JSON leaves the matching
 * property null.
 */
using Newtonsoft.Json;

namespace GlobalPayments.PAX.Standard.COM.Model
{
    internal class GPBaseResponse
    {
        [JsonProperty("error_message", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        [JsonProperty("pos_transaction_id", NullValueHandling = NullValueHandling.Ignore)]
        public string PosTransactionId { get; set; }

        [JsonProperty("processor_response_data", NullValueHandling = NullValueHandling.Ignore)]
        public ProcessorResponseData ProcessorResponseData { get; set; }

        [JsonProperty("processor_raw_data", NullValueHandling = NullValueHandling.Ignore)]
        public string ProcessorResponseRawData { get; set; }

        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; set; }

        /// <summary>
        /// Kept as text and matched by ResponseHandler against strings such as "200". ErrorMessage
        /// is the text that is logged and thrown when this code maps to an error.
        /// </summary>
        [JsonProperty("status_code", NullValueHandling = NullValueHandling.Ignore)]
        public string StatusCode { get; set; }

        [JsonProperty("transaction_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionType { get; set; }
    }
}
