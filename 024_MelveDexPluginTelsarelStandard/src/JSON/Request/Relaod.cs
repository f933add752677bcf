/*
 * Builds the JSON body that reloads value onto a gift card. The constructor pre-creates the
 * amount, transaction, device and card.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Relaod
    {
        public Relaod()
        {
            Amount = new Amount();
            Transaction = new GiftCardTransaction();
            Device = new Device();
            Card = new GiftCard();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        /// <summary>
        /// Left out only when a caller sets it to null.
        /// </summary>
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public GiftCard Card { get; set; }
        /// <summary>
        /// Unlike the other gift card bodies, device has no null-ignore rule, so a cleared device
        /// is written as "device": null.
        /// </summary>
        [JsonProperty("device")]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public GiftCardTransaction Transaction { get; set; }
    }
}
