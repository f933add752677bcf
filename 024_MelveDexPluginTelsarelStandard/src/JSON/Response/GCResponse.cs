/*
 * Wraps the JSON "result" array as a list of GiftCardResult entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class GCResponse
    {
        [JsonProperty("result")]
        public List<GiftCardResult> Result { get; set; }
    }
}
