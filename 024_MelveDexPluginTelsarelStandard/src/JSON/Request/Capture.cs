/*
 * Builds the JSON body that captures a card payment, together with its own amount and transaction
 * shapes. Capture carries only an invoice where a purchase carries a nested purchase card, and its
 * amount adds a tip that is left out when zero. The constructor pre-creates all nested objects
 * except ReceiptColumns, which stays null unless set.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Capture
    {
        public Capture()
        {
            // Uses CaptureAmount rather than the shared Amount type, so the tip handling below
            // applies only to captures.
            Amount = new CaptureAmount();
            Card = new Card();
            Clerk = new Clerk();
            Device = new Device();
            Transaction = new CaptureTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public CaptureAmount Amount { get; set; }
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public Card Card { get; set; }
        [JsonProperty("clerk", NullValueHandling = NullValueHandling.Ignore)]
        public Clerk Clerk { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public CaptureTransaction Transaction { get; set; }
        [JsonProperty("receiptColumns")]
        public string ReceiptColumns { get; set; }
    }
    /// <summary>
    /// Amount block of a capture; every value is a decimal, so an unset value serializes as 0.
    /// </summary>
    internal class CaptureAmount
    {
        /// <summary>
        /// DefaultValueHandling.Ignore leaves the tip out when it equals 0m: Tip = 0 writes no
        /// "tip" key, while Tip = 2.50m writes it. A decimal is never null, so the null setting has
        /// no effect here.
        /// </summary>
        [JsonProperty("tip", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal Tip { get; set; }
        /// <summary>
        /// Tax and total have no ignore rule, so they are always written, even as 0.
        /// </summary>
        [JsonProperty("tax")]
        public decimal Tax { get; set; }
        [JsonProperty("total")]
        public decimal Total { get; set; }
    }
    /// <summary>
    /// A capture's transaction identifies the earlier operation by invoice alone; a null invoice is
    /// written as "invoice": null.
    /// </summary>
    internal class CaptureTransaction
    {
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
    }
}
