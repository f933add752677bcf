/*
 * Maps a report reply: its receipt lines and the report kind.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.NetworkInternational.Communication.Model
{
    public class NIReportResponse
    {
        [JsonProperty("receipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<NIReceiptLine> Receipt { get; set; }

        /// <summary>
        /// Type reads the JSON key reportType, not the key type used by the base reply.
        /// </summary>
        [JsonProperty("reportType", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
    }
}
