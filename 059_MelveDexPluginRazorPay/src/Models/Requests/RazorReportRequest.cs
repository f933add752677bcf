/*
 * Nested JSON body for a report: the app key and username outside, and a data block with a type
 * and a payload naming a user and a date range.
 */
namespace MelveDex.Plugin.RazorPay.Models.Requests
{
    using Newtonsoft.Json;

    internal class RazorReportRequest
    {
        [JsonProperty("data")]
        public ReportData Data { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("appKey")]
        public string AppKey { get; set; }
    }

    internal class ReportData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("payload")]
        public ReportPayload Payload { get; set; }
    }

    internal class ReportPayload
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Dates are plain strings, so their format is set wherever the payload is filled, not by
        /// this class.
        /// </summary>
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }
    }
}
