/*
 * JSON body carrying only a terminal serial number, under serialNumber.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.RapydCloudLink.Requests
{
    internal class RegisterRequest
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
    }
}
