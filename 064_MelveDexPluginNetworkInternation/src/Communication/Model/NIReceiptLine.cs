/*
 * One receipt line from the terminal, with a style tag and text fields; any key missing from the
 * JSON leaves its property null.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.NetworkInternational.Communication.Model
{
    public class NIReceiptLine
    {
        [JsonProperty("style", NullValueHandling = NullValueHandling.Ignore)]
        public string Style { get; set; }

        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty("textLeft", NullValueHandling = NullValueHandling.Ignore)]
        public string TextLeft { get; set; }

        [JsonProperty("textRight", NullValueHandling = NullValueHandling.Ignore)]
        public string TextRight { get; set; }
    }
}
