/*
 * Builds the JSON body of a card refund, with its own amount and transaction shapes. The refund
 * amount has only total and tax, with no tip. The refund transaction can point back to the earlier
 * payment by invoice, by vendor reference or by both, and any of these left null is dropped from
 * the JSON.
 */
using System;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class Refund
    {
        public Refund()
        {
            // Uses RefundAmount, so no tip field can appear in a refund.
            Amount = new RefundAmount();
            Card = new Card();
            Clerk = new Clerk();
            Device = new Device();
            Transaction = new RefundTransaction();
        }
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }
        [JsonProperty("amount")]
        public RefundAmount Amount { get; set; }
        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public Card Card { get; set; }
        [JsonProperty("clerk", NullValueHandling = NullValueHandling.Ignore)]
        public Clerk Clerk { get; set; }
        [JsonProperty("device", NullValueHandling = NullValueHandling.Ignore)]
        public Device Device { get; set; }
        [JsonProperty("transaction")]
        public RefundTransaction Transaction { get; set; }
        [JsonProperty("receiptColumns")]
        public string ReceiptColumns { get; set; }
    }
    /// <summary>
    /// Both decimals are always written; an unset one serializes as 0.
    /// </summary>
    internal class RefundAmount
    {
        [JsonProperty("total")]
        public decimal Total { get; set; }
        [JsonProperty("tax")]
        public decimal Tax { get; set; }
    }
    /// <summary>
    /// When both fields are null, this block serializes as an empty object {}.
    /// </summary>
    internal class RefundTransaction
    {
        /// <summary>
        /// A null invoice is omitted rather than written as null.
        /// </summary>
        [JsonProperty("invoice", NullValueHandling = NullValueHandling.Ignore)]
        public string Invoice { get; set; }
        /// <summary>
        /// Omitted when null, like the invoice, so a caller can send only the field it has.
        /// </summary>
        [JsonProperty("vendorReference", NullValueHandling = NullValueHandling.Ignore)]
        public string VendorReference { get; set; }
    }
}
