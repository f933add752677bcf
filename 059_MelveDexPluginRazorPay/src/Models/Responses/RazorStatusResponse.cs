/*
 * Holds the JSON reply to a status request as read by Newtonsoft.Json, with each property mapped
 * to its exact JSON key by JsonProperty. It joins the start-pay message fields with the full
 * transaction record that the refund reply also carries. It adds further keys such as
 * customerEmail, the numbered external references, orderNumber and abstractPaymentStatus. Absent
 * keys leave strings and lists null and numbers and flags at zero or false, so a missing flag
 * cannot be told apart from an explicit false. The nested setting object is bound to the Setting
 * type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MelveDex.Plugin.RazorPay.Models.Responses
{
  internal class RazorStatusResponse
  {
    /// <summary>
    /// A bool, so both a failed call and a reply with no success key read as false. A JSON null for
    /// it makes Newtonsoft throw.
    /// </summary>
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("messageCode")]
    public string MessageCode { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }

    [JsonProperty("realCode")]
    public string RealCode { get; set; }

    [JsonProperty("apiMessageTitle")]
    public string ApiMessageTitle { get; set; }

    [JsonProperty("apiMessage")]
    public string ApiMessage { get; set; }

    [JsonProperty("apiMessageText")]
    public string ApiMessageText { get; set; }

    [JsonProperty("apiWarning")]
    public string ApiWarning { get; set; }

    [JsonProperty("sessionKey")]
    public string SessionKey { get; set; }

    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("setting")]
    public Setting Setting { get; set; }

    /// <summary>
    /// Elements are typed object, so JSON objects come back as JToken values and plain values as
    /// primitives.
    /// </summary>
    [JsonProperty("apps")]
    public List<object> Apps { get; set; }

    [JsonProperty("enableRki")]
    public bool EnableRki { get; set; }

    /// <summary>
    /// Amounts are decimal, which keeps values such as 10.10 exact. AdditionalAmount and
    /// TotalAmount further down come from different keys and are filled independently of
    /// AmountAdditional.
    /// </summary>
    [JsonProperty("amount")]
    public decimal Amount { get; set; }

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

    [JsonProperty("cardLastFourDigit")]
    public string CardLastFourDigit { get; set; }

    [JsonProperty("currencyCode")]
    public string CurrencyCode { get; set; }

    [JsonProperty("customerName")]
    public string CustomerName { get; set; }

    [JsonProperty("customerEmail")]
    public string CustomerEmail { get; set; }

    [JsonProperty("customerReceiptUrl")]
    public string CustomerReceiptUrl { get; set; }

    [JsonProperty("deviceSerial")]
    public string DeviceSerial { get; set; }

    [JsonProperty("externalRefNumber")]
    public string ExternalRefNumber { get; set; }

    /// <summary>
    /// Each numbered reference maps its own key, so one that the reply leaves out is null even when
    /// ExternalRefNumber is set.
    /// </summary>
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
    /// Taken as a 64-bit integer with no date conversion, as is CreatedTime below.
    /// </summary>
    [JsonProperty("postingDate")]
    public long PostingDate { get; set; }

    [JsonProperty("processCode")]
    public string ProcessCode { get; set; }

    [JsonProperty("rrNumber")]
    public string RrNumber { get; set; }

    [JsonProperty("settlementStatus")]
    public string SettlementStatus { get; set; }

    /// <summary>
    /// Status is free text and States is a list, while AbstractPaymentStatus further down is a
    /// separate string. None of them is checked or converted here, so comparing them is up to the
    /// caller.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }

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

    [JsonProperty("cardHolderCurrencyExponent")]
    public int CardHolderCurrencyExponent { get; set; }

    [JsonProperty("userAgreement")]
    public string UserAgreement { get; set; }

    [JsonProperty("signable")]
    public bool Signable { get; set; }

    [JsonProperty("voidable")]
    public bool Voidable { get; set; }

    [JsonProperty("refundable")]
    public bool Refundable { get; set; }

    /// <summary>
    /// Kept as text here, while the refund reply reads the same key as a DateTime, so no date
    /// parsing happens for status replies.
    /// </summary>
    [JsonProperty("chargeSlipDate")]
    public string ChargeSlipDate { get; set; }

    [JsonProperty("readableChargeSlipDate")]
    public string ReadableChargeSlipDate { get; set; }

    [JsonProperty("cardTxnTypeDesc")]
    public string CardTxnTypeDesc { get; set; }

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

    [JsonProperty("createdTime")]
    public long CreatedTime { get; set; }

    [JsonProperty("customerNameAvailable")]
    public bool CustomerNameAvailable { get; set; }

    [JsonProperty("callbackEnabled")]
    public bool CallbackEnabled { get; set; }

    [JsonProperty("onlineRefundable")]
    public bool OnlineRefundable { get; set; }

    [JsonProperty("manualRefund")]
    public bool ManualRefund { get; set; }

    /// <summary>
    /// An int here but a string in the report's TxnShiftSummary, so the JSON value must convert to
    /// an integer for this type to load.
    /// </summary>
    [JsonProperty("shiftNo")]
    public int ShiftNo { get; set; }

    [JsonProperty("shouldRoundOffExchangeRate")]
    public bool ShouldRoundOffExchangeRate { get; set; }

    [JsonProperty("shouldRoundOffConvertedAmount")]
    public bool ShouldRoundOffConvertedAmount { get; set; }

    /// <summary>
    /// Mapped from additionalAmount, a different key from amountAdditional near the top, so the two
    /// properties can hold different values.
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
    /// DisplayPAN and FormattedPan come from separate keys and are filled independently; nothing
    /// here derives one from the other.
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
    /// Each element is a JToken or a primitive, since the list's element type is object.
    /// </summary>
    [JsonProperty("txnMetadata")]
    public List<object> TxnMetadata { get; set; }

    [JsonProperty("middlewareStanNumber")]
    public int MiddlewareStanNumber { get; set; }

    [JsonProperty("otpRequired")]
    public bool OtpRequired { get; set; }

    /// <summary>
    /// Separate from Status near the top; both are raw strings with no mapping to an enum.
    /// </summary>
    [JsonProperty("abstractPaymentStatus")]
    public string AbstractPaymentStatus { get; set; }

    /// <summary>
    /// Uses the same key as RazorStartPayResponse.P2pRequestId, so both types read their value from
    /// p2pRequestId.
    /// </summary>
    [JsonProperty("p2pRequestId")]
    public string P2pRequestId { get; set; }

    [JsonProperty("twoStepConfirmPreAuth")]
    public bool TwoStepConfirmPreAuth { get; set; }

    [JsonProperty("redirect")]
    public bool Redirect { get; set; }

    [JsonProperty("reload")]
    public bool Reload { get; set; }

  }
}
