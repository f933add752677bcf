/*
 * Builds the JSON body that deactivates a gift card. The constructor pre-creates the card, device
 * and transaction, and the body has no amount.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Deactivate
    {
        public Deactivate()
        {
            Card = new GiftCard();
            Device = new Device();
            Transaction = new GiftCardTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        /// <summary>
        /// Written unless a caller sets it to null, because the constructor fills it.
        /// </summary>
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public GiftCard Card { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public GiftCardTransaction Transaction { get; set; }
    }
}
