/*
 * Two groups of string constants: key names for request parameters and the values naming each
 * transaction type. Being const, they are copied into any assembly that uses them at build time,
 * so a changed value only reaches callers once those are rebuilt.
 */
namespace MelveDex.Plugin.NetworkInternational.Communication.Objects
{
    public static class PEDParameter
    {
        public const string SourceId = "sourceid";
        public const string Amount = "amount";
        public const string OriginalSourceId = "originalsourceid";
        public const string ConfirmTransaction = "confirmtxn";
        public const string Confirm = "confirm";
        public const string RefundApprovalCode = "refundapprovalcode";
        public const string VoiceReferralCode = "voicereferralcode";
        public const string AliPayBarcode = "alipaybarcode";
        public const string Signature = "signature";
        public const string CheckCard = "checkcard";
        public const string MagStripeConfirm = "magstripeconfirm";
        /// <summary>
        /// OfflineMode is the only key here with an upper-case letter.
        /// </summary>
        public const string OfflineMode = "offlineMode";
        public const string AliPayId = "alipayid";
    }

    public static class PEDTransactionType
    {
        /// <summary>
        /// Every transaction type value starts with "epos".
        /// </summary>
        public const string Sale = "eposSale";
        public const string Refund = "eposRefund";
        public const string RefundVoid = "eposRefundVoid";
        public const string Void = "eposVoid";
        public const string AlipaySale = "eposAlipaySale";
        public const string AlipayVoid = "eposAlipayVoid";
        public const string AlipayRefund = "eposAlipayRefund";
    }
}
