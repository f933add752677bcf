/*
 * Holds the JSON reply to a refund call as read by Newtonsoft.Json. Each property carries a
 * JsonProperty key, so the serializer fills it from that exact JSON name, whatever the C# name.
 * Keys missing from the reply leave strings and lists null and value types at their defaults, so
 * an absent success reads as false and an absent amount as 0. The nested setting object is bound
 * to the Setting type. Most fields repeat the transaction record seen in the status reply,
 * followed by the same message and error fields that the other replies carry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MelveDex.Plugin.RazorPay.Models.Responses
{
  /// <summary>
  /// Internal, so only code in this assembly can build or read it. It holds no constructor or
  /// logic, so any check on the reply's contents is left to the caller.
  /// </summary>
  internal class RazorRefundResponse
  {
    /// <summary>
    /// Because a bool cannot be null, a reply that omits this key gives false, the same as an
    /// explicit failure. A JSON null here makes Newtonsoft throw rather than give false.
    /// </summary>
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("sessionKey")]
    public string SessionKey { get; set; }

    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("setting")]
    public Setting Setting { get; set; }

    /// <summary>
    /// The element type is object, so Newtonsoft hands back JSON objects and arrays as JToken
    /// instances and plain values as CLR primitives. Callers must check each element's runtime type
    /// before using it.
    /// </summary>
    [JsonProperty("apps")]
    public List<object> Apps { get; set; }

    [JsonProperty("enableRki")]
    public bool EnableRki { get; set; }

    /// <summary>
    /// Decimal keeps a value such as 10.10 exactly, where a double would store the nearest binary
    /// fraction. AmountAdditional, AmountOriginal and AmountCashBack below use the same type.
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

    [JsonProperty("customerReceiptUrl")]
    public string CustomerReceiptUrl { get; set; }

    [JsonProperty("deviceSerial")]
    public string DeviceSerial { get; set; }

    [JsonProperty("externalRefNumber")]
    public string ExternalRefNumber { get; set; }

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
    /// Read as a 64-bit integer, not as a date, and nothing here converts it. SettlementTime and
    /// CreatedTime below arrive the same way.
    /// </summary>
    [JsonProperty("postingDate")]
    public long PostingDate { get; set; }

    [JsonProperty("processCode")]
    public string ProcessCode { get; set; }

    [JsonProperty("rrNumber")]
    public string RrNumber { get; set; }

    [JsonProperty("settlementStatus")]
    public string SettlementStatus { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    /// <summary>
    /// Null when the key is absent and empty when the reply sends an empty array, so a loop over it
    /// needs a null check first.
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
    /// The status reply keeps chargeSlipDate as text, but here it is a DateTime, so the JSON value
    /// must be something Newtonsoft can convert to a date or deserialization fails.
    /// ReadableChargeSlipDate stays a plain string.
    /// </summary>
    [JsonProperty("chargeSlipDate")]
    public DateTime ChargeSlipDate { get; set; }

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

    [JsonProperty("settlementTime")]
    public long SettlementTime { get; set; }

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

    [JsonProperty("shouldRoundOffExchangeRate")]
    public bool ShouldRoundOffExchangeRate { get; set; }

    [JsonProperty("shouldRoundOffConvertedAmount")]
    public bool ShouldRoundOffConvertedAmount { get; set; }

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
    /// As with Apps, each element comes back as a JToken or a primitive, since the element type is
    /// object.
    /// </summary>
    [JsonProperty("txnMetadata")]
    public List<object> TxnMetadata { get; set; }

    [JsonProperty("middlewareStanNumber")]
    public int MiddlewareStanNumber { get; set; }

    [JsonProperty("otpRequired")]
    public bool OtpRequired { get; set; }

    [JsonProperty("reload")]
    public bool Reload { get; set; }

    [JsonProperty("twoStepConfirmPreAuth")]
    public bool TwoStepConfirmPreAuth { get; set; }

    [JsonProperty("redirect")]
    public bool Redirect { get; set; }

    /// <summary>
    /// Message, ErrorCode, ErrorMessage and RealCode stay null whenever the reply omits them. Code
    /// that reports an error must cope with any of them being null even when Success is false.
    /// </summary>
    [JsonProperty("message")]
    public string Message { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("errorMessage")]
    public string ErrorMessage { get; set; }

    [JsonProperty("realCode")]
    public string RealCode { get; set; }
  }
}
