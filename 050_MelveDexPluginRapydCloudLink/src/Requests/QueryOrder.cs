/*
 * Request body for polling a transaction's result, serialised as a JSON object holding only
 * pollId.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.RapydCloudLink.Requests
{
    internal class QueryOrder:ICloudLinkRequest
    {
        [JsonProperty("pollId")]
        public string PollId { get; set; }

        public QueryOrder(string referenceId)
        {
            PollId = referenceId;
        }
    }
}
