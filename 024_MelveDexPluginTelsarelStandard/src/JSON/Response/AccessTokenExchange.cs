/*
 * Maps the reply to an access token exchange. The reply's "result" array becomes a list of
 * entries, each holding the timestamp, a credential with the access token, and server data.
 * Json.NET leaves members that are missing from the JSON at null or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class AccessTokenExchange
    {
        [JsonProperty("result")]
        public List<ATEResult> Result { get; set; }
    }
    /// <summary>
    /// This reply-side credential holds only the access token string.
    /// </summary>
    internal class Credential
    {
        /// <summary>
        /// Null when the reply has no "accessToken" key.
        /// </summary>
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
    internal class ATEResult
    {
        /// <summary>
        /// Parsed into a DateTime by Json.NET; if the key is missing the value stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        [JsonProperty("credential")]
        public Credential Credential { get; set; }
        [JsonProperty("server")]
        public Server Server { get; set; }
    }
}
