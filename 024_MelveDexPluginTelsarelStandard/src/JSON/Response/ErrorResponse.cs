/*
 * Maps the error body the service returns: a "result" list whose entries each wrap an error with
 * numeric codes and short and long texts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class ErrorResult
    {
        [JsonProperty("result")]
        public List<ErrorResponse> Result { get; set; }
    }
    internal class ErrorResponse
    {
        [JsonProperty("error")]
        public Error Error { get; set; }
    }
    internal class Error
    {
        [JsonProperty("longText")]
        public string LongText { get; set; }
        /// <summary>
        /// An int that stays 0 if the key is missing, so a 0 cannot be told apart from an absent
        /// code.
        /// </summary>
        [JsonProperty("primaryCode")]
        public int PrimaryCode { get; set; }
        [JsonProperty("secondaryCode")]
        public int SecondaryCode { get; set; }
        /// <summary>
        /// Brief text next to LongText; both stay null when absent.
        /// </summary>
        [JsonProperty("shortText")]
        public string ShortText { get; set; }
    }
}
