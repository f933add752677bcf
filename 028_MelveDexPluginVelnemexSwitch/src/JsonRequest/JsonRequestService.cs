/*
 * Declares the JSON request shapes sent to the payment terminal and the string constants for their
 * data keys and transaction type values. Every request carries version and message_type, and
 * TransactionRequest adds a free-form data dictionary keyed by DataKeys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.Velnemex.Switch.JsonRequest
{
    public class BaseRequest
    {
        public int version { get; set; }
        public string message_type { get; set; }
    }

    public class TransactionRequest : BaseRequest
    {
        public Dictionary<string, object> data { get; set; }
    }

    public static class Constants
    {
        /// <summary>
        /// Sent as version in the requests that RequestBuilder creates.
        /// </summary>
        public const int Version = 1;

    }

    public static class DataKeys
    {
        public const string AmountAuthorized = "amount_authorized";
        public const string AmountOther = "amount_other";
        public const string TransactionType = "transaction_type";
        public const string AmountSurcharge = "amount_surcharge";
        public const string TipAmount = "tip_amount";
        /// <summary>
        /// Tax goes out under vat_amount, the same key ResponseBuilder reads back into TaxAmount.
        /// </summary>
        public const string TaxAmount = "vat_amount";
        public const string AuthorizationCode = "authorization_code";
        public const string Recurring = "recurring";
        public const string PosRef = "posref";
        public const string P62 = "additional_data_p62";

    }

    public static class DataValues
    {
        public const string Purchase = "purchase";
        public const string Reversal = "reversal";
        public const string Refund = "refund";
        public const string Cancel = "cancel";
        public const string Cashback = "cashback";
        public const string Deposit = "deposit";
        public const string Activate = "activate";
        public const string Verify = "verify";
        public const string Balance = "balance";
        /// <summary>
        /// Deactivation travels as void_activate, and the gift card response mapper turns that
        /// string back into the Deactivate type.
        /// </summary>
        public const string Deactivate = "void_activate";
    }

}
