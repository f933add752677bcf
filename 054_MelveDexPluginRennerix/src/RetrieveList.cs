using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// Represents a request to retrieve a list of transactions.
    /// </summary>
    internal class RetrieveList
    {
        /// <summary>
        /// Gets or sets the status of the transactions to retrieve.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the ID of the store to retrieve transactions from.
        /// </summary>
        [JsonProperty(PropertyName = "store_id")]
        public string StoreId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the terminal to retrieve transactions from.
        /// </summary>
        [JsonProperty(PropertyName = "terminal_id")]
        public string TerminalId { get; set; }

        /// <summary>
        /// Gets or sets the type of transaction to retrieve.
        /// </summary>
        [JsonProperty(PropertyName = "transaction_type")]
        public string TransactionType { get; set; }

        /// <summary>
        /// Gets or sets the sorting order for the retrieved transactions.
        /// </summary>
        [JsonProperty(PropertyName = "sort")]
        public string Sort { get; set; }

        /// <summary>
        /// Gets or sets the offset for the retrieved transactions.
        /// </summary>
        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets the limit for the number of transactions to retrieve.
        /// </summary>
        [JsonProperty(PropertyName = "limit")]
        public int Limit { get; set; }
    }
}
