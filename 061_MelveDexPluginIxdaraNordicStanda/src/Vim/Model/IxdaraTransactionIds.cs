/*
 * Terminal-side identifiers of one transaction, serialized with Newtonsoft.Json into a single
 * string; null strings are left out of the JSON, while the non-nullable TimeStamp is always
 * written.
 */
using System;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Model
{
    internal class IxdaraTransactionIds
    {
        [JsonProperty("Id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("TimeStamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("TerminalId", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalId { get; set; }

        [JsonProperty("ServiceId", NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceId { get; set; }
    }
}
