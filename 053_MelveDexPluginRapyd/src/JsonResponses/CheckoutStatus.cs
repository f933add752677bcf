using Newtonsoft.Json;

namespace MelveDex.Plugin.Rapyd.JsonResponses
{
    /// <summary>
    /// Status block of a Rapyd reply. Callers compare Status with the literal "ERROR" to detect
    /// failure, and Message is shown to the user.
    /// </summary>
    public class CheckoutStatus
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [JsonProperty("status")]
        public string Status { get; set; }

         /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the response code.
        /// </summary>
        /// <value>
        /// The response code.
        /// </value>
        [JsonProperty("response_code")]
        public string ResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the operation id.
        /// </summary>
        /// <value>
        /// The operation id.
        /// </value>
        [JsonProperty("operation_id")]
        public string OperationId { get; set; }
    }
}
