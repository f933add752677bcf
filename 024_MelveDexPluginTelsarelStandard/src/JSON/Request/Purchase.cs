/*
 * Builds the JSON body of a card purchase request and has the same shape as the pre-authorization
 * body except for its transaction type. The constructor creates every nested object and an empty
 * option list, so callers can fill values without null checks. ReceiptColumns is the one property
 * left null until set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Purchase
    {
        public Purchase()
        {
            Amount = new Amount();
            // An empty list is sent as "apiOptions": [] when no option is added.
            ApiOptions = new List<string>();
            Card = new Card();
            Clerk = new Clerk();
            Device = new Device();
            Transaction = new PurchaseTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("apiOptions")]
        public List<string> ApiOptions { get; set; }
        /// <summary>
        /// Card, clerk and device are left out only when set to null after construction.
        /// </summary>
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public Card Card { get; set; }
        [JsonProperty("clerk", NullValueHandling = NullValueHandling.Ignore)]
        public Clerk Clerk { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public PurchaseTransaction Transaction { get; set; }
        [JsonProperty("receiptColumns")]
        public string ReceiptColumns { get; set; }
    }
}
