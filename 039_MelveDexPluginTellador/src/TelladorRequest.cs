/*
 * Holds the fields that the Dal passes positionally into the handler's payment, refund, void and
 * inquiry calls, and each call reads only its own subset.
 */
using GarvoTo.Enum;
using TelreVia.Models;
using System.Collections.Generic;

namespace MelveDex.Plugin.Tellador
{
    internal class TelladorRequest
    {
        public double Amount { get; set; }
        public string Currency { get; set; }
        public string PaymentOption { get; set; }
        /// <summary>
        /// Defaults apply to any field left unset: invoice display and receipt are on, the terms
        /// action is None, and the date range is empty strings, not null.
        /// </summary>
        public bool DisplayInvoice { get; set; } = true;
        public string ServiceProvider { get; set; }
        public string Fcrn { get; set; }
        public string OrderId { get; set; }
        public string PromoCode { get; set; }
        public BillingAccount BillingAccount { get; set; }
        public TermsAction TermsAction { get; set; } = TermsAction.None;
        public bool Receipt { get; set; } = true;
        public string PurchaseOrderId { get; set; }
        public bool AutoConfirm { get; set; }
        public string ConsumedPoints { get; set; }
        public LoyaltyAuthMethod LoyaltyAuthMethod { get; set; }
        public string LoyaltyId { get; set; }
        public string WalletNumber { get; set; }
        public string GroupReferenceNumber { get; set; }
        public string FromDate { get; set; } = "";
        public string ToDate { get; set; } = "";
        public string Username { get; set; }
        public string Password { get; set; }
        public Dictionary<string, object> ExtraParameters { get; set; }
    }
}
