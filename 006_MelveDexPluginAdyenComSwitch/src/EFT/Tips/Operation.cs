/*
 * Shapes the JSON object {"operation":[{"type":…,"tipOptions":{…}}]} that TipService serializes.
 * Both constructors create the nested object and the list, so callers can fill them without null
 * checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Tips
{ 
    internal class Operation
    {
        public Operation()
        {
            TipOptions = new TipOptions();
        }

        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("tipOptions")]
        public TipOptions TipOptions { get; set; }
    }

    internal class OperationRoot
    {
        public OperationRoot()
        {
            Operation = new List<Operation>();
        }
        [JsonProperty("operation")]
        public List<Operation> Operation { get; set; }
    }
}
