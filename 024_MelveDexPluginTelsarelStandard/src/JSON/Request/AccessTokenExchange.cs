/*
 * Shapes the JSON body that trades a credential for an access token: Json.NET writes the two
 * properties under the names "dateTime" and "credential".
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class AccessTokenExchange
    {
        /// <summary>
        /// Unlike the other request bodies, this one holds a System.DateTime rather than a
        /// preformatted string, so Json.NET's date settings decide the text that is written.
        /// </summary>
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        /// <summary>
        /// No constructor fills this property, so it stays null until set and is then written as
        /// "credential": null.
        /// </summary>
        [JsonProperty("credential")]
        public Credential Credential { get; set; }
    }
}
