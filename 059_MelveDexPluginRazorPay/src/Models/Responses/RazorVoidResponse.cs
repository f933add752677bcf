/*
 * Holds the data that Newtonsoft.Json fills when a JSON reply describing a card transaction and
 * its terminal settings is deserialized. Each property is bound to a JSON key by its JsonProperty
 * attribute, so renaming a C# property is harmless but changing the attribute string breaks the
 * mapping. Data flows one way: from the JSON text into RazorVoidResponse, then into Setting, and
 * from there into OmsSettings and into UserAppOptions, Preferences and its two value holders. The
 * classes hold no logic and no shared state. Keys absent from the reply leave members at their
 * defaults, so a bare error reply yields a mostly empty object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.RazorPay.Models.Responses
{
    /// <summary>
    /// Carries both the transaction payload and the error fields in one flat type. With
    /// Newtonsoft's default settings, JSON keys that match no property are skipped rather than
    /// rejected. Absent keys leave bools false, numbers zero and references null, so a zero Amount
    /// can mean either a real zero or a missing key.
    /// </summary>
    internal class RazorVoidResponse
    {
        /// <summary>
        /// Read this flag before trusting payload members. On a reply that carries only error
        /// details, every other bool here stays false and every decimal stays 0, which looks the
        /// same as real false or zero values.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("sessionKey")]
        public string SessionKey { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Nested settings object deserialized into the internal Setting type below. It is null
        /// when the reply has no setting key or sends JSON null, so dereference it only after a
        /// check.
        /// </summary>
        [JsonProperty("setting")]
        public Setting Setting { get; set; }

        /// <summary>
        /// Typed as List&lt;object&gt;, so Newtonsoft builds each element from whatever JSON
        /// appears: nested objects arrive as JObject instances and plain values as boxed
        /// primitives. Callers must inspect element types at run time, and the list is null when
        /// the key is missing.
        /// </summary>
        [JsonProperty("apps")]
        public List<object> Apps { get; set; }

        [JsonProperty("enableRki")]
        public bool EnableRki { get; set; }

        /// <summary>
        /// Amounts bind to decimal, which Newtonsoft parses from the JSON number text, so a value
        /// like 100.50 arrives as exactly 100.50m. A JSON null cannot fit the non-nullable decimal
        /// and makes deserialization throw under default settings.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("amountAdditional")]
        public decimal AmountAdditional { get; set; }

        /// <summary>
        /// amountOriginal, amountCashBack and the totalAmount key further down are each bound
        /// independently. Nothing in this class checks that they add up, so any relation between
        /// them depends on the sender.
        /// </summary>
        [JsonProperty("amountOriginal")]
        public decimal AmountOriginal { get; set; }

        [JsonProperty("amountCashBack")]
        public decimal AmountCashBack { get; set; }

        [JsonProperty("authCode")]
        public string AuthCode { get; set; }

        [JsonProperty("batchNumber")]
        public string BatchNumber { get; set; }

        /// <summary>
        /// Card fields such as this one, formattedPan, paymentCardBin and displayPAN are plain
        /// strings copied verbatim from the reply. The class applies no masking or length check of
        /// its own.
        /// </summary>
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

        /// <summary>
        /// The four externalRefNumber keys are stored side by side with no ordering or fallback
        /// between them. An absent key leaves its property null.
        /// </summary>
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
        /// postingDate, settlementTime and createdTime are kept as raw 64-bit integers, with no
        /// conversion to DateTime in this class. A JSON null for any of them fails deserialization.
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
        /// An empty JSON array gives an empty list, while a missing key or JSON null leaves the
        /// property null, so callers must handle both cases.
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

        /// <summary>
        /// signable, voidable and refundable are plain flags copied from the reply. The class does
        /// not act on them.
        /// </summary>
        [JsonProperty("signable")]
        public bool Signable { get; set; }

        [JsonProperty("voidable")]
        public bool Voidable { get; set; }

        [JsonProperty("refundable")]
        public bool Refundable { get; set; }

        /// <summary>
        /// Unlike the long timestamps, this key is parsed as a DateTime, so the reply must send a
        /// string Newtonsoft recognises as a date. An unparseable string or JSON null throws during
        /// deserialization. readableChargeSlipDate below keeps its own text untouched.
        /// </summary>
        [JsonProperty("chargeSlipDate")]
        public System.DateTime ChargeSlipDate { get; set; }

        [JsonProperty("readableChargeSlipDate")]
        public string ReadableChargeSlipDate { get; set; }

        [JsonProperty("cardTxnTypeDesc")]
        public string CardTxnTypeDesc { get; set; }

        /// <summary>
        /// Plain int: a JSON number outside the Int32 range, or null, fails deserialization instead
        /// of wrapping. The same holds for the other int members such as shiftNo and
        /// middlewareStanNumber.
        /// </summary>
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
        /// additionalAmount is a different key from amountAdditional above. Both are kept, and
        /// reading the wrong one silently yields 0 when only the other is sent. For example, a
        /// reply with amountAdditional 5 and no additionalAmount gives AmountAdditional 5m and
        /// AdditionalAmount 0m.
        /// </summary>
        [JsonProperty("additionalAmount")]
        public decimal AdditionalAmount { get; set; }

        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }

        [JsonProperty("reverseReferenceNumber")]
        public string ReverseReferenceNumber { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("tcMode")]
        public string TcMode { get; set; }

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
        /// Elements are handled the same untyped way as Apps: each may be a JObject or a boxed
        /// primitive, so code reading them must cast or convert per element.
        /// </summary>
        [JsonProperty("txnMetadata")]
        public List<object> TxnMetadata { get; set; }

        [JsonProperty("middlewareStanNumber")]
        public int MiddlewareStanNumber { get; set; }

        [JsonProperty("otpRequired")]
        public bool OtpRequired { get; set; }

        [JsonProperty("redirect")]
        public bool Redirect { get; set; }

        [JsonProperty("twoStepConfirmPreAuth")]
        public bool TwoStepConfirmPreAuth { get; set; }

        [JsonProperty("reload")]
        public bool Reload { get; set; }

        /// <summary>
        /// message, errorCode, errorMessage and realCode hold the failure details. All are strings
        /// that stay null when absent, so compare them with null-aware checks.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Last of the error keys. It is independent of ErrorCode, and nothing here copies one into
        /// the other.
        /// </summary>
        [JsonProperty("realCode")]
        public string RealCode { get; set; }
    }

    /// <summary>
    /// Internal settings bag reached only through RazorVoidResponse.Setting. Many numeric-looking
    /// settings, such as limits, intervals and counts, are declared as string. Callers must parse
    /// them before arithmetic and handle null or non-numeric text themselves.
    /// </summary>
    internal class Setting
    {
        [JsonProperty("aggregatePaymentModesEnabled")]
        public bool AggregatePaymentModesEnabled { get; set; }

        [JsonProperty("signatureForCard")]
        public string SignatureForCard { get; set; }

        /// <summary>
        /// Kept as text, so comparing MaxTxnAmount with a decimal amount needs an explicit parse.
        /// An ordinal string comparison would put "1000" before "200".
        /// </summary>
        [JsonProperty("maxTxnAmount")]
        public string MaxTxnAmount { get; set; }

        [JsonProperty("notificationEnabled")]
        public bool NotificationEnabled { get; set; }

        [JsonProperty("cnpEnabled")]
        public bool CnpEnabled { get; set; }

        [JsonProperty("eSignatureForWalletEnabled")]
        public bool ESignatureForWalletEnabled { get; set; }

        [JsonProperty("p2pEnabled")]
        public bool P2pEnabled { get; set; }

        [JsonProperty("configFlowEnabled")]
        public bool ConfigFlowEnabled { get; set; }

        [JsonProperty("addlAuthReqdForCash")]
        public bool AddlAuthReqdForCash { get; set; }

        [JsonProperty("twoFactorAuthenticationEnabled")]
        public bool TwoFactorAuthenticationEnabled { get; set; }

        [JsonProperty("minTxnAmount")]
        public string MinTxnAmount { get; set; }

        /// <summary>
        /// This is the setting-level tipEnabled, separate from RazorVoidResponse.TipEnabled on the
        /// transaction. The two are filled from different JSON objects and can disagree.
        /// </summary>
        [JsonProperty("tipEnabled")]
        public bool TipEnabled { get; set; }

        [JsonProperty("tipPercentage")]
        public string TipPercentage { get; set; }

        [JsonProperty("remotePaymentEnabled")]
        public bool RemotePaymentEnabled { get; set; }

        [JsonProperty("soundBoxEnabled")]
        public bool SoundBoxEnabled { get; set; }

        [JsonProperty("btReceiptEnabled")]
        public bool BtReceiptEnabled { get; set; }

        [JsonProperty("cashBackOption")]
        public string CashBackOption { get; set; }

        [JsonProperty("enableMultilingualForApp")]
        public bool EnableMultilingualForApp { get; set; }

        [JsonProperty("deviceTimeout")]
        public string DeviceTimeout { get; set; }

        [JsonProperty("autoSyncOfflineInterval")]
        public string AutoSyncOfflineInterval { get; set; }

        /// <summary>
        /// Nested object deserialized into OmsSettings. It is null when the key is absent or null.
        /// </summary>
        [JsonProperty("omsSettings")]
        public OmsSettings OmsSettings { get; set; }

        [JsonProperty("refundEnabled")]
        public bool RefundEnabled { get; set; }

        [JsonProperty("collectMobileEmailUpfront")]
        public bool CollectMobileEmailUpfront { get; set; }

        [JsonProperty("notificationForcedTimeGap")]
        public string NotificationForcedTimeGap { get; set; }

        [JsonProperty("smsReceiptEnabledForUpi")]
        public bool SmsReceiptEnabledForUpi { get; set; }

        [JsonProperty("merchantBusinessHoursStart")]
        public string MerchantBusinessHoursStart { get; set; }

        [JsonProperty("minCashBackAmount")]
        public string MinCashBackAmount { get; set; }

        [JsonProperty("clearCardDetailsEnabled")]
        public bool ClearCardDetailsEnabled { get; set; }

        [JsonProperty("autoReturnToParentAppOnFailure")]
        public bool AutoReturnToParentAppOnFailure { get; set; }

        [JsonProperty("communicationRoute")]
        public string CommunicationRoute { get; set; }

        [JsonProperty("orderNumberInputEnabled")]
        public bool OrderNumberInputEnabled { get; set; }

        [JsonProperty("smsReceiptEnabledForCheque")]
        public bool SmsReceiptEnabledForCheque { get; set; }

        /// <summary>
        /// The pattern arrives as a plain string, and nothing in this class compiles or validates
        /// it. passRegexErrorDisplay further down is a separate key and is not tied to it here.
        /// </summary>
        [JsonProperty("passRegex")]
        public string PassRegex { get; set; }

        [JsonProperty("minCheckStatusAttempts")]
        public string MinCheckStatusAttempts { get; set; }

        [JsonProperty("smsReceiptEnabled")]
        public bool SmsReceiptEnabled { get; set; }

        [JsonProperty("cashBackEnabled")]
        public bool CashBackEnabled { get; set; }

        [JsonProperty("barcodeScanningEnabled")]
        public bool BarcodeScanningEnabled { get; set; }

        [JsonProperty("maxCashBackAmount")]
        public string MaxCashBackAmount { get; set; }

        [JsonProperty("tipAdjustmentEnabled")]
        public bool TipAdjustmentEnabled { get; set; }

        [JsonProperty("preAuthOption")]
        public string PreAuthOption { get; set; }

        [JsonProperty("smsReceiptEnabledForWallet")]
        public bool SmsReceiptEnabledForWallet { get; set; }

        /// <summary>
        /// This setting-level catalogEnabled is a bool, while OmsSettings has its own
        /// catalogEnabled typed object. The two keys live in different JSON objects and map
        /// independently.
        /// </summary>
        [JsonProperty("catalogEnabled")]
        public bool CatalogEnabled { get; set; }

        [JsonProperty("supportPhoneNumber")]
        public string SupportPhoneNumber { get; set; }

        [JsonProperty("smsReceiptEnabledForDD")]
        public bool SmsReceiptEnabledForDD { get; set; }

        [JsonProperty("offeringEmiCashback")]
        public string OfferingEmiCashback { get; set; }

        [JsonProperty("eSignatureForNonCardEnabled")]
        public bool ESignatureForNonCardEnabled { get; set; }

        [JsonProperty("printMerchantCopy")]
        public bool PrintMerchantCopy { get; set; }

        [JsonProperty("customWebFlowEnabled")]
        public bool CustomWebFlowEnabled { get; set; }

        [JsonProperty("notificationCentreLimit")]
        public string NotificationCentreLimit { get; set; }

        [JsonProperty("sessionTimeOutForReversal")]
        public string SessionTimeOutForReversal { get; set; }

        [JsonProperty("cardLastFourDigitsRequired")]
        public bool CardLastFourDigitsRequired { get; set; }

        [JsonProperty("chequePaymentEnabled")]
        public bool ChequePaymentEnabled { get; set; }

        [JsonProperty("walletRefundEnabled")]
        public bool WalletRefundEnabled { get; set; }

        [JsonProperty("sodexoEnabled")]
        public bool SodexoEnabled { get; set; }

        [JsonProperty("zestRegistrationSmsEnabled")]
        public bool ZestRegistrationSmsEnabled { get; set; }

        [JsonProperty("merchantBusinessHoursEnd")]
        public string MerchantBusinessHoursEnd { get; set; }

        [JsonProperty("upiEnabled")]
        public bool UpiEnabled { get; set; }

        [JsonProperty("emailReceiptEnabled")]
        public bool EmailReceiptEnabled { get; set; }

        [JsonProperty("automaticEmailPaymentLinkEnabled")]
        public bool AutomaticEmailPaymentLinkEnabled { get; set; }

        [JsonProperty("smsReceiptEnabledForCnp")]
        public bool SmsReceiptEnabledForCnp { get; set; }

        /// <summary>
        /// Declared long, so a settingVer larger than the Int32 range still binds. A JSON null
        /// fails deserialization, as with the other value types.
        /// </summary>
        [JsonProperty("settingVer")]
        public long SettingVer { get; set; }

        [JsonProperty("firmwareCheckInterval")]
        public string FirmwareCheckInterval { get; set; }

        [JsonProperty("autoReturnToParentAppOnSuccess")]
        public bool AutoReturnToParentAppOnSuccess { get; set; }

        [JsonProperty("pogEnabled")]
        public bool PogEnabled { get; set; }

        [JsonProperty("upiEnabledInCnp")]
        public bool UpiEnabledInCnp { get; set; }

        [JsonProperty("autoLoginByTokenEnabled")]
        public bool AutoLoginByTokenEnabled { get; set; }

        [JsonProperty("cashPaymentEnabled")]
        public bool CashPaymentEnabled { get; set; }

        /// <summary>
        /// Entry point to the UserAppOptions, Preferences, DqrLangPref or Language chain. Any link
        /// may be null, so reading a language value needs a null check at each level.
        /// </summary>
        [JsonProperty("userAppOptions")]
        public UserAppOptions UserAppOptions { get; set; }

        [JsonProperty("primaryLanguageForApp")]
        public string PrimaryLanguageForApp { get; set; }

        [JsonProperty("autoSyncOfflineEnabled")]
        public bool AutoSyncOfflineEnabled { get; set; }

        [JsonProperty("passRegexErrorDisplay")]
        public string PassRegexErrorDisplay { get; set; }

        [JsonProperty("cardPaymentEnabled")]
        public bool CardPaymentEnabled { get; set; }

        [JsonProperty("orderNumberLabel")]
        public string OrderNumberLabel { get; set; }

        [JsonProperty("rmpayWalletEnabled")]
        public bool RmpayWalletEnabled { get; set; }

        [JsonProperty("emiEnabled")]
        public bool EmiEnabled { get; set; }

        [JsonProperty("zeroValueTransactionAllowed")]
        public bool ZeroValueTransactionAllowed { get; set; }

        [JsonProperty("languagesForApp")]
        public string LanguagesForApp { get; set; }

        [JsonProperty("keyPadRandomization")]
        public bool KeyPadRandomization { get; set; }

        [JsonProperty("smsReceiptEnabledForBharatQR")]
        public bool SmsReceiptEnabledForBharatQR { get; set; }

        [JsonProperty("preFillUsernameOnSessionTimeOut")]
        public bool PreFillUsernameOnSessionTimeOut { get; set; }

        [JsonProperty("customerNameEntryEnabled")]
        public bool CustomerNameEntryEnabled { get; set; }

        [JsonProperty("eSignatureEnabled")]
        public bool ESignatureEnabled { get; set; }

        [JsonProperty("prepaidVoucherPaymentEnabled")]
        public bool PrepaidVoucherPaymentEnabled { get; set; }

        [JsonProperty("paperReceiptEnabled")]
        public bool PaperReceiptEnabled { get; set; }

        [JsonProperty("automaticSMSPaymentLinkEnabled")]
        public bool AutomaticSMSPaymentLinkEnabled { get; set; }

        [JsonProperty("emiEnabledForClient")]
        public bool EmiEnabledForClient { get; set; }

        [JsonProperty("clientBaseURL")]
        public string ClientBaseURL { get; set; }

        [JsonProperty("saleOption")]
        public string SaleOption { get; set; }

        [JsonProperty("smsReceiptEnabledForUpiBqrRefundPending")]
        public bool SmsReceiptEnabledForUpiBqrRefundPending { get; set; }

        [JsonProperty("dukptMultiTidEnabled")]
        public bool DukptMultiTidEnabled { get; set; }

        [JsonProperty("smsReceiptEnabledForCash")]
        public bool SmsReceiptEnabledForCash { get; set; }

        /// <summary>
        /// Typed object, so any JSON shape is accepted and kept unconverted: an object becomes a
        /// JObject and null stays null.
        /// </summary>
        [JsonProperty("pogSettings")]
        public object PogSettings { get; set; }

        [JsonProperty("allowAmountOverride")]
        public bool AllowAmountOverride { get; set; }

        [JsonProperty("biEventEmail")]
        public string BiEventEmail { get; set; }

        [JsonProperty("maxBTAttempts")]
        public string MaxBTAttempts { get; set; }

        [JsonProperty("offlineAPIEnabled")]
        public bool OfflineAPIEnabled { get; set; }

        [JsonProperty("crateBasedSearchEnabled")]
        public bool CrateBasedSearchEnabled { get; set; }

        [JsonProperty("brandEmiEnabled")]
        public bool BrandEmiEnabled { get; set; }

        [JsonProperty("devicePairingRequiredForNonCardPaymentModes")]
        public bool DevicePairingRequiredForNonCardPaymentModes { get; set; }

        [JsonProperty("customConfigCode")]
        public string CustomConfigCode { get; set; }

        [JsonProperty("merchantAddress")]
        public string MerchantAddress { get; set; }
    }

    /// <summary>
    /// Public, unlike the two classes above, so it is visible outside the assembly even though here
    /// it is only reached through the internal Setting type.
    /// </summary>
    public class UserAppOptions
    {
        [JsonProperty("preferences")]
        public Preferences Preferences { get; set; }
    }

    /// <summary>
    /// Holds two preference wrappers. Each is a separate JSON object with a single value key, and
    /// either is null when its key is missing.
    /// </summary>
    public class Preferences
    {
        [JsonProperty("dqrLangPref")]
        public DqrLangPref DqrLangPref { get; set; }

        [JsonProperty("language")]
        public Language Language { get; set; }
    }

    /// <summary>
    /// DqrLangPref and Language have the same single Value member but are distinct types, so one
    /// cannot be assigned to the other without copying Value.
    /// </summary>
    public class DqrLangPref
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class Language
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Mixes typed and object members. omsEnabled, maxOrderItems and dataWindow must be JSON
    /// booleans or numbers, while the four object members accept any shape, including null, without
    /// failing.
    /// </summary>
    public class OmsSettings
    {
        [JsonProperty("omsEnabled")]
        public bool OmsEnabled { get; set; }

        [JsonProperty("catalogEnabled")]
        public object CatalogEnabled { get; set; }

        [JsonProperty("catalogType")]
        public object CatalogType { get; set; }

        /// <summary>
        /// Non-nullable ints default to 0 when absent, so 0 cannot be told apart from a missing
        /// key. A JSON null here throws under default settings.
        /// </summary>
        [JsonProperty("maxOrderItems")]
        public int MaxOrderItems { get; set; }

        [JsonProperty("dataWindow")]
        public int DataWindow { get; set; }

        /// <summary>
        /// Because orderListMaxRecords is object, a JSON integer arrives as a boxed long and a JSON
        /// string as a string. Callers must check the runtime type before converting.
        /// </summary>
        [JsonProperty("orderListMaxRecords")]
        public object OrderListMaxRecords { get; set; }

        [JsonProperty("fieldsToIndex")]
        public object FieldsToIndex { get; set; }
    }
}
