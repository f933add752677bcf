/*
 * Binds a large JSON object describing one card transaction onto typed properties, each tied to
 * its JSON key by a Newtonsoft JsonProperty attribute rather than by its C# name. Keys absent from
 * the body leave defaults: null for strings, lists and the nested Setting, false for flags, zero
 * for numbers. The deserializer service turns a non-empty ErrorCode into an exception and returns
 * everything else unchanged, so a body with no error code reaches the caller whatever its other
 * fields say.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.RazorPay.Models.Responses
{
    /// <summary>
    /// Internal, so only code inside the plugin assembly can see it, unlike the public cancel and
    /// receipt response types.
    /// </summary>
    internal class RazorGetLastTransResponse
    {
        /// <summary>
        /// A missing success key gives false; the deserializer never checks this flag, so an
        /// instance with Success false but no error code is still returned.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("sessionKey")]
        public string SessionKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Bound to the nested Setting type; null when the key is absent.
        /// </summary>
        [JsonProperty("setting")]
        public Setting Setting { get; set; }

        /// <summary>
        /// With element type object, Newtonsoft fills the list with its own token objects such as
        /// JObject or JValue, so readers must query or cast them rather than expect typed models.
        /// </summary>
        [JsonProperty("apps")]
        public List<object> Apps { get; set; }

        [JsonProperty("enableRki")]
        public bool EnableRki { get; set; }

        /// <summary>
        /// Amounts are decimal, so a value such as 10.50 is held exactly rather than as a binary
        /// approximation; a missing key reads as 0.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Bound to amountAdditional; the additionalAmount key further down binds to a separate
        /// AdditionalAmount property, and nothing here links the two.
        /// </summary>
        [JsonProperty("amountAdditional")]
        public decimal AmountAdditional { get; set; }

        [JsonProperty("amountOriginal")]
        public decimal AmountOriginal { get; set; }

        [JsonProperty("amountCashBack")]
        public decimal AmountCashBack { get; set; }

        [JsonProperty("authCode")]
        public string AuthCode { get; set; }

        [JsonProperty("batchNumber")]
        public string BatchNumber { get; set; }

        /// <summary>
        /// Held as text, so a value sent as the string "0042" keeps its leading zeros, whereas a
        /// bare JSON number 42 would arrive as "42".
        /// </summary>
        [JsonProperty("cardLastFourDigit")]
        public string CardLastFourDigit { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("customerName")]
        public string CustomerName { get; set; }

        [JsonProperty("customerEmail")]
        public string CustomerEmail { get; set; }

        /// <summary>
        /// customerReceiptUrl and receiptUrl are separate keys with separate properties.
        /// </summary>
        [JsonProperty("customerReceiptUrl")]
        public string CustomerReceiptUrl { get; set; }

        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("externalRefNumber")]
        public string ExternalRefNumber { get; set; }

        [JsonProperty("externalRefNumber2")]
        public string ExternalRefNumber2 { get; set; }

        [JsonProperty("externalRefNumber3")]
        public string ExternalRefNumber3 { get; set; }

        [JsonProperty("externalRefNumber4")]
        public string ExternalRefNumber4 { get; set; }

        [JsonProperty("formattedPan")]
        public string FormattedPan { get; set; }

        [JsonProperty("txnId")]
        public string TxnId { get; set; }

        [JsonProperty("merchantName")]
        public string MerchantName { get; set; }

        [JsonProperty("mid")]
        public string Mid { get; set; }

        [JsonProperty("nonceStatus")]
        public string NonceStatus { get; set; }

        [JsonProperty("orgCode")]
        public string OrgCode { get; set; }

        [JsonProperty("merchantCode")]
        public string MerchantCode { get; set; }

        [JsonProperty("payerName")]
        public string PayerName { get; set; }

        [JsonProperty("paymentCardBin")]
        public string PaymentCardBin { get; set; }

        [JsonProperty("paymentCardBrand")]
        public string PaymentCardBrand { get; set; }

        [JsonProperty("paymentCardType")]
        public string PaymentCardType { get; set; }

        [JsonProperty("paymentMode")]
        public string PaymentMode { get; set; }

        [JsonProperty("pgInvoiceNumber")]
        public string PgInvoiceNumber { get; set; }

        /// <summary>
        /// Kept as a raw long; no conversion to a date happens here, while ChargeSlipDate and
        /// ReadableChargeSlipDate further down stay as text.
        /// </summary>
        [JsonProperty("postingDate")]
        public long PostingDate { get; set; }

        [JsonProperty("processCode")]
        public string ProcessCode { get; set; }

        [JsonProperty("rrNumber")]
        public string RrNumber { get; set; }

        [JsonProperty("settlementStatus")]
        public string SettlementStatus { get; set; }

        [JsonProperty("signatureId")]
        public string SignatureId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Null when the key is absent, so code that iterates it must check first.
        /// </summary>
        [JsonProperty("states")]
        public List<string> States { get; set; }

        [JsonProperty("tid")]
        public string Tid { get; set; }

        [JsonProperty("userMobile")]
        public string UserMobile { get; set; }

        [JsonProperty("txnType")]
        public string TxnType { get; set; }

        [JsonProperty("dccOpted")]
        public bool DccOpted { get; set; }

        /// <summary>
        /// A JSON value outside the Int32 range makes deserialization fail instead of wrapping
        /// around.
        /// </summary>
        [JsonProperty("cardHolderCurrencyExponent")]
        public int CardHolderCurrencyExponent { get; set; }

        [JsonProperty("userAgreement")]
        public string UserAgreement { get; set; }

        [JsonProperty("signable")]
        public bool Signable { get; set; }

        /// <summary>
        /// voidable, refundable, onlineRefundable and manualRefund arrive as independent flags;
        /// this class does not derive one from another.
        /// </summary>
        [JsonProperty("voidable")]
        public bool Voidable { get; set; }

        [JsonProperty("refundable")]
        public bool Refundable { get; set; }

        [JsonProperty("chargeSlipDate")]
        public string ChargeSlipDate { get; set; }

        [JsonProperty("readableChargeSlipDate")]
        public string ReadableChargeSlipDate { get; set; }

        [JsonProperty("cardTxnTypeDesc")]
        public string CardTxnTypeDesc { get; set; }

        /// <summary>
        /// Count fields default to 0 when the key is missing, which cannot be told apart from an
        /// explicit 0.
        /// </summary>
        [JsonProperty("maximumPayAttemptsAllowed")]
        public int MaximumPayAttemptsAllowed { get; set; }

        [JsonProperty("maximumSuccessfulPaymentAllowed")]
        public int MaximumSuccessfulPaymentAllowed { get; set; }

        [JsonProperty("noExpiryFlag")]
        public bool NoExpiryFlag { get; set; }

        [JsonProperty("dxMode")]
        public string DxMode { get; set; }

        [JsonProperty("receiptUrl")]
        public string ReceiptUrl { get; set; }

        [JsonProperty("signReqd")]
        public bool SignReqd { get; set; }

        [JsonProperty("txnTypeDesc")]
        public string TxnTypeDesc { get; set; }

        [JsonProperty("paymentGateway")]
        public string PaymentGateway { get; set; }

        [JsonProperty("acquirerCode")]
        public string AcquirerCode { get; set; }

        /// <summary>
        /// Another raw long, bound like PostingDate without any date handling.
        /// </summary>
        [JsonProperty("createdTime")]
        public long CreatedTime { get; set; }

        [JsonProperty("customerNameAvailable")]
        public bool CustomerNameAvailable { get; set; }

        [JsonProperty("callbackEnabled")]
        public bool CallbackEnabled { get; set; }

        [JsonProperty("onlineRefundable")]
        public bool OnlineRefundable { get; set; }

        [JsonProperty("cardClassification")]
        public string CardClassification { get; set; }

        [JsonProperty("manualRefund")]
        public bool ManualRefund { get; set; }

        [JsonProperty("shiftNo")]
        public int ShiftNo { get; set; }

        [JsonProperty("shouldRoundOffExchangeRate")]
        public bool ShouldRoundOffExchangeRate { get; set; }

        [JsonProperty("shouldRoundOffConvertedAmount")]
        public bool ShouldRoundOffConvertedAmount { get; set; }

        /// <summary>
        /// Distinct from AmountAdditional above; each reads only its own key.
        /// </summary>
        [JsonProperty("additionalAmount")]
        public decimal AdditionalAmount { get; set; }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("reverseReferenceNumber")]
        public string ReverseReferenceNumber { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// displayPAN, formattedPan and cardLastFourDigit are bound independently; no one of them
        /// is computed from another.
        /// </summary>
        [JsonProperty("displayPAN")]
        public string DisplayPAN { get; set; }

        [JsonProperty("nameOnCard")]
        public string NameOnCard { get; set; }

        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        [JsonProperty("tipEnabled")]
        public bool TipEnabled { get; set; }

        [JsonProperty("callTC")]
        public bool CallTC { get; set; }

        [JsonProperty("acquisitionId")]
        public string AcquisitionId { get; set; }

        [JsonProperty("acquisitionKey")]
        public string AcquisitionKey { get; set; }

        [JsonProperty("processCronOutput")]
        public bool ProcessCronOutput { get; set; }

        [JsonProperty("externalDevice")]
        public bool ExternalDevice { get; set; }

        [JsonProperty("tipAdjusted")]
        public bool TipAdjusted { get; set; }

        /// <summary>
        /// Same object-list binding as Apps: elements stay as Newtonsoft tokens.
        /// </summary>
        [JsonProperty("txnMetadata")]
        public List<object> TxnMetadata { get; set; }

        [JsonProperty("middlewareStanNumber")]
        public int MiddlewareStanNumber { get; set; }

        [JsonProperty("otpRequired")]
        public bool OtpRequired { get; set; }

        [JsonProperty("abstractPaymentStatus")]
        public string AbstractPaymentStatus { get; set; }

        [JsonProperty("reload")]
        public bool Reload { get; set; }

        [JsonProperty("twoStepConfirmPreAuth")]
        public bool TwoStepConfirmPreAuth { get; set; }

        [JsonProperty("redirect")]
        public bool Redirect { get; set; }

        /// <summary>
        /// The trailing message and error fields share their key names with the other Razor
        /// response models.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// DeserializeRazorGetLastTransResponse throws an EFTException carrying "ErrorCode:
        /// ErrorMessage" whenever this is non-empty, so any instance it returns has this null or
        /// empty.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Not read by the deserializer; only ErrorCode decides whether it throws.
        /// </summary>
        [JsonProperty("realCode")]
        public string RealCode { get; set; }
    }
}
