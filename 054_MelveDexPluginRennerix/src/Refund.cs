using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// This is the JSON body of a refund request. StartRefundTransaction sets only Amount and
    /// GatewayPaymentId, so TransactionId is serialized as null.
    /// </summary>
    internal class Refund
    {
        /// <summary>
        /// Represents the amount of a transaction.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public int Amount { get; set; }

        /// <summary>
        /// Represents the ID for the original transaction in <see href="https://developer.rennerix.com/reference/pos-linking">Rennerix's API reference guide.</see>
        /// </summary>
        [JsonProperty(PropertyName = "gateway_payment_id")]
        public string GatewayPaymentId { get; set; }

        /// <summary>
        /// Represents the ID of the original transaction.
        /// </summary>
        [JsonProperty(PropertyName = "transaction_id")]
        public string TransactionId { get; set; }
    }
}
