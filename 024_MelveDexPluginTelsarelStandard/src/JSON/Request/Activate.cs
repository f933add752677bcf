/*
 * Builds the JSON body of a gift card activation request. The constructor creates every nested
 * object, so callers can fill fields such as Amount or Card directly without null checks before
 * Json.NET serializes the whole graph.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Activate
    {
        public Activate()
        {
            Amount = new Amount();
            Card = new GiftCard();
            Device = new Device(); ;
            Transaction = new GiftCardTransaction();
        }

        /// <summary>
        /// Kept as a string, so the caller must format the timestamp in the form the service
        /// expects.
        /// </summary>
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("card")]
        public GiftCard Card { get; set; }
        /// <summary>
        /// Json.NET leaves this property out only when it is null, and the constructor fills it, so
        /// it is written unless a caller clears it.
        /// </summary>
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public GiftCardTransaction Transaction { get; set; }
    }
}
