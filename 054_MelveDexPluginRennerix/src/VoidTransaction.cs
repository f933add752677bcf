using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// Represents the request to void a transaction.
    /// </summary>
    internal class VoidTransaction
    {
        /// <summary>
        /// Gets or sets the status of the void transaction.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }
    }
}
