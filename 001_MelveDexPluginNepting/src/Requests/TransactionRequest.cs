/*
 * Carries a transaction request as properties, each tagged with the field name it takes in a
 * native message. The constructor copies the five header values from a NeptingBaseRequest. The
 * remaining fields are nullable and stay null until a request builder sets them. Every value,
 * amounts included, is a string, so any numeric formatting has to happen before assignment.
 */
namespace MelveDex.Plugin.Nepting.Requests
{
    internal class TransactionRequest : INeptingBaseRequest
    {
        /// <summary>
        /// The header values are copied once at construction, so later changes to the base request
        /// do not reach this object. baseRequest is not checked for null, so passing null throws
        /// when its first property is read.
        /// </summary>
        public TransactionRequest(NeptingBaseRequest baseRequest)
        {
            MessageName = baseRequest.MessageName;
            MessageId = baseRequest.MessageId;
            POSEditor = baseRequest.POSEditor;
            POSSolution = baseRequest.POSSolution;
            POSVersion = baseRequest.POSVersion;
        }

        /// <summary>
        /// Attributes on interface members are not inherited by the properties that implement them,
        /// so each header tag is repeated here for anything that reads this class's own properties.
        /// </summary>
        [NeptingBaseRequest.FieldName("MESSAGE_NAME")]
        public string MessageName { get; set; }

        [NeptingBaseRequest.FieldName("MESSAGE_ID")]
        public string MessageId { get; set; }

        [NeptingBaseRequest.FieldName("POS_EDITOR")]
        public string POSEditor { get; set; }

        [NeptingBaseRequest.FieldName("POS_SOLUTION")]
        public string POSSolution { get; set; }

        [NeptingBaseRequest.FieldName("POS_VERSION")]
        public string POSVersion { get; set; }

        /// <summary>
        /// From here on the fields are optional: they are nullable and the constructor leaves them
        /// unset.
        /// </summary>
        [NeptingBaseRequest.FieldName("MESSAGE_TYPE")]
        public string? MessageType { get; set; }

        [NeptingBaseRequest.FieldName("TOKEN")]
        public string? Token { get; set; }

        [NeptingBaseRequest.FieldName("MEAN_OF_PAYMENT")]
        public string? MeanOfPayment { get; set; }

        /// <summary>
        /// Held as text with no parsing or validation here, so the value must already be in the
        /// form the message expects.
        /// </summary>
        [NeptingBaseRequest.FieldName("AMOUNT")]
        public string? Amount { get; set; }

        [NeptingBaseRequest.FieldName("LUNCH_VOUCHER_ELIGIBLE_AMOUNT")]
        public string? LunchVoucherEligibleAmount { get; set; }

        [NeptingBaseRequest.FieldName("TIPS_AMOUNT")]
        public string? TipsAmount { get; set; }

        [NeptingBaseRequest.FieldName("CURRENCY_CODE")]
        public string? CurrencyCode { get; set; }

        [NeptingBaseRequest.FieldName("CURRENCY_FRACTION")]
        public string? CurrencyFraction { get; set; }

        [NeptingBaseRequest.FieldName("CURRENCY_ALPHA")]
        public string? CurrencyAlpha { get; set; }

        [NeptingBaseRequest.FieldName("MERCHANT_TRS_ID")]
        public string? MerchantTRSId { get; set; }

        [NeptingBaseRequest.FieldName("MERCHANT_PRIVATE_DATA")]
        public string? MerchantPrivateData { get; set; }

        [NeptingBaseRequest.FieldName("TRS_ADVICE_IDENTIFIER")]
        public string? TRSAdviceIdentifier { get; set; }

        [NeptingBaseRequest.FieldName("REF_MERCHANT_TRS_ID")]
        public string? RefMerchantTRSId { get; set; }

        [NeptingBaseRequest.FieldName("RESERVATION_ID")]
        public string? ReservationId { get; set; }

        [NeptingBaseRequest.FieldName("POS_NUMBER")]
        public string? POSNumber { get; set; }

        [NeptingBaseRequest.FieldName("EFT_NUMBER")]
        public string? EFTNumber { get; set; }

        [NeptingBaseRequest.FieldName("CASHIER_ID")]
        public string? CashierId { get; set; }

        [NeptingBaseRequest.FieldName("CHQ_RLMC")]
        public string? CHQRLMC { get; set; }

        [NeptingBaseRequest.FieldName("CHQ_TRACK")]
        public string? CHQTrack { get; set; }

        [NeptingBaseRequest.FieldName("POS_CAPABILITIES")]
        public string? POSCapabilities { get; set; }

        [NeptingBaseRequest.FieldName("TICKET_TYPE")]
        public string? TicketType { get; set; }

        [NeptingBaseRequest.FieldName("TICKET_FORMAT")]
        public string? TicketFormat { get; set; }

        [NeptingBaseRequest.FieldName("USER_LANGUAGE")]
        public string? UserLanguage { get; set; }

        [NeptingBaseRequest.FieldName("AUTHENT_ID1")]
        public string? AuthentId1 { get; set; }

        [NeptingBaseRequest.FieldName("AUTHENT_ID2")]
        public string? AuthentId2 { get; set; }

        [NeptingBaseRequest.FieldName("WALLET_DATA")]
        public string? WalletData { get; set; }

        [NeptingBaseRequest.FieldName("SERVICE_LABEL")]
        public string? ServiceLable { get; set; }

        /// <summary>
        /// This is the only field in the class typed as a list, so it holds several values under
        /// one tag rather than a single string.
        /// </summary>
        [NeptingBaseRequest.FieldName("ENTRY_MODE_DEACTIVATED")]
        public List<string>? EntryModeActivated { get; set; }

        [NeptingBaseRequest.FieldName("IS_CARD_REMOVAL_BEFORE_RESPONSE")]
        public string? IsCardRemovalBeforeResponse { get; set; }

        [NeptingBaseRequest.FieldName("IS_OFFLINE_FORCED")]
        public string? IsOffilineForced { get; set; }

        [NeptingBaseRequest.FieldName("IS_FORCED_CALL")]
        public string? IsForcedCall { get; set; }

        [NeptingBaseRequest.FieldName("LAST_DUE_DATE")]
        public string? LastDueDate { get; set; }

        [NeptingBaseRequest.FieldName("PAYMENT_OPTION_ACTIVATED")]
        public string? PaymentOptionsActivated { get; set; }

    }
}
