/*
 * Holds an RRN and an invoice id that round-trip through a JSON string: the string constructor
 * parses one, ToString writes one back, and null properties are left out of the output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveDex.Plugin.Apex.COM
{
    internal class ApexAdditionalId
    {
        [JsonProperty("RRN", NullValueHandling = NullValueHandling.Ignore)]
        public string RRN{ get; set; }
        
        [JsonProperty("InvoiceId", NullValueHandling = NullValueHandling.Ignore)]
        public string InvoiceId { get; set; }

        public ApexAdditionalId() : this(null) { }

        public ApexAdditionalId(string json)
        {
            // A null or empty string sets both fields to empty strings rather than null, so
            // ToString on a default instance still writes both keys.
            if (!string.IsNullOrEmpty(json))
            {
                var apexAdditionalId = JsonConvert.DeserializeObject<ApexAdditionalId>(json);
                RRN = apexAdditionalId.RRN;
                InvoiceId = apexAdditionalId.InvoiceId;
            }
            else
            {
                RRN = "";
                InvoiceId = "";
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
