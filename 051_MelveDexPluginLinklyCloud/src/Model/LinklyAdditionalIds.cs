namespace MelveDex.Plugin.Linkly.Cloud.Model
{
    using Newtonsoft.Json;

    /// <summary>
    /// Model for the additional id's sendt to Linkly.
    /// </summary>
    internal class LinklyAdditionalIds
    {
        /// <summary>
        /// Transaction reference number.
        /// </summary>
        [JsonProperty("Stan", NullValueHandling = NullValueHandling.Ignore)]
        public string Stan { get; set; }

        /// <summary>
        /// Merchants id.
        /// </summary>
        [JsonProperty("Caid", NullValueHandling = NullValueHandling.Ignore)]
        public string Caid { get; set; }

        /// <summary>
        /// Terminal id.
        /// </summary>
        [JsonProperty("Catid", NullValueHandling = NullValueHandling.Ignore)]
        public string Catid { get; set; }
    }
}
