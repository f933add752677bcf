/*
 * Builds the JSON body of a gift card balance inquiry. It has no amount, and the constructor
 * pre-creates the card, device and transaction, so callers only fill in their fields.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Balance
    {
        public Balance()
        {
            Card = new GiftCard();
            Device = new Device();
            Transaction = new GiftCardTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        /// <summary>
        /// Omitted only when null; since the constructor fills it, a caller must clear it to drop
        /// it.
        /// </summary>
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public GiftCard Card { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public GiftCardTransaction Transaction { get; set; }
    }
}
