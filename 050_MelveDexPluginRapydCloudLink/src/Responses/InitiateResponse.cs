/*
 * Reply to a transaction initiation, using the field names of an RFC 7807 problem-details body
 * plus traceId.
 */
using System.Net;
using Newtonsoft.Json;

namespace MelveDex.Plugin.RapydCloudLink.Responses
{
    internal class InitiateResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// The JSON number is read straight into HttpStatusCode, so 400 becomes BadRequest; a code
        /// with no named member still keeps its numeric value.
        /// </summary>
        [JsonProperty("status")]
        public HttpStatusCode Status { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("traceId")]
        public string TraceId { get; set; }
    }
}
