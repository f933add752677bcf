/*
 * Builds the JSON body of a card pre-authorization request. The constructor creates the amount,
 * option list, card, clerk, device and transaction objects, so callers can set nested values
 * directly. Card, clerk and device are left out of the JSON only if a caller sets them to null;
 * every other property is always written, including nulls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Authorization
    {
        public Authorization()
        {
            Amount = new Amount();
            // Starts empty, so a request with no options added is sent as "apiOptions": [].
            ApiOptions = new List<string>();
            // The namespace is written out in full here, pinning the nested card to the
            // CommonObjects type.
            Card = new JSON.CommonObjects.Card();
            Clerk = new Clerk();
            Device = new Device();
            Transaction = new PreAuthTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("apiOptions")]
        public List<string> ApiOptions { get; set; }
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public Card Card { get; set; }
        [JsonProperty("clerk", NullValueHandling = NullValueHandling.Ignore)]
        public Clerk Clerk { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public PreAuthTransaction Transaction { get; set; }
        /// <summary>
        /// The constructor does not set this property, so it is written as "receiptColumns": null
        /// unless a caller fills it.
        /// </summary>
        [JsonProperty("receiptColumns")]
        public string ReceiptColumns { get; set; }
    }
}
