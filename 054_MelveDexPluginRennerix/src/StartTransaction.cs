using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// Represents a request to start a transaction.
    /// </summary>
    internal class StartTransaction
    {
        /// <summary>
        /// Gets or sets the store ID.
        /// </summary>
        [JsonProperty(PropertyName = "store_id")]
        public string StoreId { get; set; }

        /// <summary>
        /// Gets or sets the terminal ID.
        /// </summary>
        [JsonProperty(PropertyName = "terminal_id")]
        public string TerminalId { get; set; }

        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        [JsonProperty(PropertyName = "transaction_type")]
        public string TransactionType { get; set; }

        /// <summary>
        /// Gets or sets the requested amount.
        /// </summary>
        [JsonProperty(PropertyName = "requested_amount")]
        public RequestedAmount RequestedAmount { get; set; }

        /// <summary>
        /// Gets or sets the merchant reference.
        /// </summary>
        [JsonProperty(PropertyName = "merchant_reference")]
        public string MerchantReference { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the ID of the EPOS instance.
        /// </summary>
        [JsonProperty(PropertyName = "epos_instance_id")]
        public string EposInstanceId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the requested amount for a transaction.
    /// </summary>
    internal class RequestedAmount
    {
        /// <summary>
        /// Gets or sets the amount of the requested transaction.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public int Amount { get; set; }

        /// <summary>
        /// Gets or sets the currency of the requested amount.
        /// </summary>
        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets the tip amount.
        /// </summary>
        [JsonProperty(PropertyName = "tip")]
        public int Tip { get; set; }
    }
}
