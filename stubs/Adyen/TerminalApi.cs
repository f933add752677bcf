// Replacement for the Adyen library's Terminal API (nexo) message models: the classes, members and enum values that
// the Adyen plugins call. Property names are the wire names of the nexo JSON messages.
using System;
using System.Collections.Generic;
using Adyen.Model.Terminal;

namespace Adyen.Model.TerminalApi
{
    public enum MessageCategoryType { Abort, Admin, BalanceInquiry, Batch, CardAcquisition, CardReaderAPDU, CardReaderInit, CardReaderPowerOff, Diagnosis, Display, EnableService, Event, GetTotals, Input, InputUpdate, Login, Logout, Loyalty, Payment, PIN, Print, Reconciliation, Reversal, Sound, StoredValue, TransactionStatus, Transmit }
    public enum MessageClassType { Service, Device, Event }
    public enum MessageType { Request, Response, Notification }
    public enum ResultType { Success, Failure, Partial }
    public enum ErrorConditionType { Aborted, Busy, Cancel, DeviceOut, InProgress, InsertedCard, InvalidCard, LoggedOut, MessageFormat, NotAllowed, NotFound, PaymentRestriction, Refusal, UnavailableDevice, UnavailableService, UnreachableHost, WrongPIN }
    public enum AlignmentType { Left, Right, Centred, Justified }
    public enum BarcodeType { EAN8, EAN13, UPCA, Code25, Code128, PDF417, QRCode }
    public enum CharacterHeightType { SingleHeight, DoubleHeight, HalfHeight }
    public enum CharacterStyleType { Normal, Bold, Italic, Underline }
    public enum CharacterWidthType { SingleWidth, DoubleWidth }
    public enum DocumentQualifierType { SaleReceipt, CashierReceipt, CustomerReceipt, Document, Voucher, Journal }
    public enum EntryModeType { RFID, Keyed, Manual, File, Scanned, MagStripe, ICC, SynchronousICC, Tapped, Contactless, Mobile }
    public enum EventToNotifyType { BeginMaintenance, EndMaintenance, Shutdown, Initialised, OutOfOrder, Completed, Abort, SaleWakeUp, SaleAdmin, CustomerLanguage, KeyPressed, SecurityAlarm, StopAssistance, CardInserted, CardRemoved, Reject }
    public enum GlobalStatusType { OK, Busy, Maintenance, Unreachable }
    public enum IdentificationType { PAN, ISOTrack2, BarCode, AccountNumber, PhoneNumber, Barcode }
    public enum OutputFormatType { MessageRef, Text, XHTML, BarCode, Barcode }
    public enum PaymentInstrumentType { Card, Check, Mobile, StoredValue, Cash }
    public enum PaymentType { Normal, Refund, OneTimeReservation, FirstReservation, UpdateReservation, Completion, CashAdvance, CashDeposit, Recurring, Instalment, IssuerInstalment, PaidOut }
    public enum PeriodUnitType { Daily, Weekly, Monthly, Annual, Calendar_Monthly }
    public enum ReconciliationType { SaleReconciliation, AcquirerSynchronisation, AcquirerReconciliation, PreviousReconciliation }
    public enum ResponseModeType { NotRequired, Immediate, PrintEnd, SoundEnd }
    public enum ReversalReasonType { CustCancel, MerchantCancel, Malfunction, Unable2Compl }
    public enum StoredValueAccountType { GiftCard, PhoneCard, Other, Loyalty }
    public enum StoredValueTransactionType { Reserve, Activate, Load, Unload, Reverse, Duplicate }
    public enum TokenRequestedType { Transaction, Customer }
    public enum TotalsTransactionType { Debit, Credit, ReverseDebit, ReverseCredit, OneTimeReservation, CompletedDeffered, FirstReservation, UpdateReservation, CompletedReservation, CashAdvance, IssuerInstalment, Declined, Failed, Award, ReverseAward, Redemption, ReverseRedemption, Rebate, ReverseRebate }

    public class MessageHeader
    {
        public string ProtocolVersion { get; set; }
        public MessageClassType MessageClass { get; set; }
        public MessageCategoryType MessageCategory { get; set; }
        public MessageType MessageType { get; set; }
        public string ServiceID { get; set; }
        public string DeviceID { get; set; }
        public string SaleID { get; set; }
        public string POIID { get; set; }
    }

    public class SaleToPOIMessage
    {
        public MessageHeader MessageHeader { get; set; }
        /// <summary>The request body: one of the *Request classes, named on the wire by its class name.</summary>
        public dynamic MessagePayload { get; set; }
    }

    public class SaleToPOIResponse
    {
        public MessageHeader MessageHeader { get; set; }
        /// <summary>The response body: one of the *Response classes (or EventNotification).</summary>
        public object MessagePayload { get; set; }

        /// <summary>The message as the terminal sent it: header and body as nexo JSON.</summary>
        public override string ToString() => Json.Write(new System.Collections.Generic.Dictionary<string, object>
        {
            ["MessageHeader"] = MessageHeader,
            [MessagePayload?.GetType().Name ?? "Body"] = MessagePayload,
        });
    }

    public class MessageReference
    {
        public MessageCategoryType? MessageCategory { get; set; }
        public string ServiceID { get; set; }
        public string DeviceID { get; set; }
        public string SaleID { get; set; }
        public string POIID { get; set; }
    }

    public class Response
    {
        public ResultType Result { get; set; }
        public ErrorConditionType? ErrorCondition { get; set; }
        public string AdditionalResponse { get; set; }
    }

    public class TransactionIdentification
    {
        public string TransactionID { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class SaleData
    {
        public TransactionIdentification SaleTransactionID { get; set; }
        public string SaleReferenceID { get; set; }
        public string SaleToPOIData { get; set; }
        /// <summary>
        /// This stub has no converter for this property, so the shared JSON settings write it as a
        /// nested JSON object. The Adyen library sends SaleToAcquirerData as a base64-encoded
        /// string.
        /// </summary>
        public SaleToAcquirerData SaleToAcquirerData { get; set; }
        public TokenRequestedType? TokenRequestedType { get; set; }
    }

    public class POIData
    {
        public TransactionIdentification POITransactionID { get; set; }
    }

    public class AmountsReq
    {
        public string Currency { get; set; }
        public decimal? RequestedAmount { get; set; }
        public decimal? CashBackAmount { get; set; }
        public decimal? TipAmount { get; set; }
    }

    public class AmountsResp
    {
        public string Currency { get; set; }
        public decimal? AuthorizedAmount { get; set; }
        public decimal? CashBackAmount { get; set; }
        public decimal? TipAmount { get; set; }
    }

    public class TransactionConditions
    {
        public bool? DebitPreferredFlag { get; set; }
    }

    /// <summary>
    /// This holds only the requested amounts and the transaction conditions. The Adyen library's
    /// class also carries sale items and an original-transaction reference.
    /// </summary>
    public class PaymentTransaction
    {
        public AmountsReq AmountsReq { get; set; }
        public TransactionConditions TransactionConditions { get; set; }
    }

    public class Instalment
    {
        public string InstalmentType { get; set; }
        public int? SequenceNumber { get; set; }
        public string PlanID { get; set; }
        public int? Period { get; set; }
        public PeriodUnitType PeriodUnit { get; set; }
        public string FirstPaymentDate { get; set; }
        public int? TotalNbOfPayments { get; set; }
        public decimal? CumulativeAmount { get; set; }
        public bool? CumulativeAmountSpecified { get; set; }
        public decimal? FirstAmount { get; set; }
        public bool? FirstAmountSpecified { get; set; }
        public decimal? Charges { get; set; }
        public bool? ChargesSpecified { get; set; }
    }

    /// <summary>
    /// Only the expiry date is modelled here. The Adyen library's SensitiveCardData also has fields
    /// for the PAN, the card sequence number and track data.
    /// </summary>
    public class SensitiveCardData
    {
        public string ExpiryDate { get; set; }
    }

    public class PaymentToken
    {
        public string TokenValue { get; set; }
    }

    /// <summary>
    /// This is a subset of the library's CardData: fields such as the card country code and
    /// protected card data are absent, so Newtonsoft.Json drops them when it reads a response that
    /// holds them.
    /// </summary>
    public class CardData
    {
        public string PaymentBrand { get; set; }
        public string MaskedPAN { get; set; }
        public EntryModeType[] EntryMode { get; set; }
        public SensitiveCardData SensitiveCardData { get; set; }
        public PaymentToken PaymentToken { get; set; }
    }

    public class StoredValueAccountID
    {
        public StoredValueAccountType StoredValueAccountType { get; set; }
        public string StoredValueProvider { get; set; }
        public EntryModeType[] EntryMode { get; set; }
        public IdentificationType IdentificationType { get; set; }
        public string StoredValueID { get; set; }
        public string ExpiryDate { get; set; }
    }

    public class PaymentInstrumentData
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public CardData CardData { get; set; }
        public StoredValueAccountID StoredValueAccountID { get; set; }
    }

    public class PaymentData
    {
        public PaymentType PaymentType { get; set; }
        public PaymentInstrumentData PaymentInstrumentData { get; set; }
        public Instalment Instalment { get; set; }
    }

    public class PaymentRequest
    {
        public SaleData SaleData { get; set; }
        public PaymentTransaction PaymentTransaction { get; set; }
        public PaymentData PaymentData { get; set; }
    }

    public class PaymentAcquirerData
    {
        public string ApprovalCode { get; set; }
        public TransactionIdentification AcquirerTransactionID { get; set; }
    }

    public class SignaturePoint
    {
        public string X { get; set; }
        public string Y { get; set; }
    }

    public class CapturedSignature
    {
        public SignaturePoint[] SignaturePoint { get; set; }
    }

    public class PaymentResult
    {
        public PaymentType PaymentType { get; set; }
        public PaymentInstrumentData PaymentInstrumentData { get; set; }
        public AmountsResp AmountsResp { get; set; }
        public Instalment Instalment { get; set; }
        public bool? OnlineFlag { get; set; }
        public PaymentAcquirerData PaymentAcquirerData { get; set; }
        public CapturedSignature CapturedSignature { get; set; }
    }

    public class PaymentReceipt
    {
        public DocumentQualifierType DocumentQualifier { get; set; }
        public OutputContent OutputContent { get; set; }
    }

    public class PaymentResponse
    {
        public Response Response { get; set; }
        public SaleData SaleData { get; set; }
        public POIData POIData { get; set; }
        public PaymentResult PaymentResult { get; set; }
        public PaymentReceipt[] PaymentReceipt { get; set; }
    }

    public class OriginalPOITransaction
    {
        public TransactionIdentification POITransactionID { get; set; }
    }

    public class ReversalRequest
    {
        public OriginalPOITransaction OriginalPOITransaction { get; set; }
        public ReversalReasonType ReversalReason { get; set; }
        public decimal? ReversedAmount { get; set; }
        public SaleData SaleData { get; set; }
    }

    public class ReversalResponse
    {
        public Response Response { get; set; }
        public POIData POIData { get; set; }
        public PaymentReceipt[] PaymentReceipt { get; set; }
    }

    public class AbortRequest
    {
        public MessageReference MessageReference { get; set; }
        public string AbortReason { get; set; }
    }

    public class TransactionStatusRequest
    {
        public MessageReference MessageReference { get; set; }
        public bool? ReceiptReprintFlag { get; set; }
        public DocumentQualifierType[] DocumentQualifier { get; set; }
    }

    public partial class RepeatedResponseMessageBody
    {
        /// <summary>The repeated response body: a PaymentResponse, ReversalResponse …, named on the wire by its class name.</summary>
        public dynamic MessagePayload { get; set; }
    }

    public class RepeatedMessageResponse
    {
        public MessageHeader MessageHeader { get; set; }
        public RepeatedResponseMessageBody RepeatedResponseMessageBody { get; set; }
    }

    public class TransactionStatusResponse
    {
        public Response Response { get; set; }
        public RepeatedMessageResponse RepeatedMessageResponse { get; set; }
    }

    public class DiagnosisRequest
    {
        public bool? HostDiagnosisFlag { get; set; }
    }

    public class HostStatus
    {
        public string AcquirerID { get; set; }
        public bool? IsReachableFlag { get; set; }
    }

    public class POIStatus
    {
        public GlobalStatusType GlobalStatus { get; set; }
        public bool? CommunicationOKFlag { get; set; }
    }

    public class DiagnosisResponse
    {
        public Response Response { get; set; }
        public POIStatus POIStatus { get; set; }
        public HostStatus[] HostStatus { get; set; }
    }

    public class EventNotification
    {
        public EventToNotifyType EventToNotify { get; set; }
        public string EventDetails { get; set; }
    }

    public class TotalFilter
    {
        public string POIID { get; set; }
    }

    public class GetTotalsRequest
    {
        public TotalFilter TotalFilter { get; set; }
    }

    public class PaymentTotals
    {
        public TotalsTransactionType TransactionType { get; set; }
        public int? TransactionCount { get; set; }
        public decimal? TransactionAmount { get; set; }
    }

    public class TransactionTotals
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public string CardBrand { get; set; }
        public string PaymentCurrency { get; set; }
        public PaymentTotals[] PaymentTotals { get; set; }
    }

    public class GetTotalsResponse
    {
        public Response Response { get; set; }
        public TransactionTotals[] TransactionTotals { get; set; }
    }

    public class ReconciliationRequest
    {
        public ReconciliationType ReconciliationType { get; set; }
    }

    public class ReconciliationResponse
    {
        public Response Response { get; set; }
        public ReconciliationType ReconciliationType { get; set; }
        public TransactionTotals[] TransactionTotals { get; set; }
    }

    public class SaleSoftware
    {
        public string ManufacturerID { get; set; }
        public string ApplicationName { get; set; }
        public string SoftwareVersion { get; set; }
        public string CertificationCode { get; set; }
    }

    public class LoginRequest
    {
        public DateTime DateTime { get; set; }
        public SaleSoftware SaleSoftware { get; set; }
        public string OperatorLanguage { get; set; }
    }

    public class LoginResponse
    {
        public Response Response { get; set; }
    }

    public class OutputText
    {
        public string Text { get; set; }
        public CharacterStyleType CharacterStyle { get; set; }
        public AlignmentType Alignment { get; set; }
        public CharacterHeightType CharacterHeight { get; set; }
        public CharacterWidthType CharacterWidth { get; set; }
    }

    public class OutputBarcode
    {
        public BarcodeType BarcodeType { get; set; }
        public string BarcodeValue { get; set; }
    }

    public class PredefinedContent
    {
        public string ReferenceID { get; set; }
    }

    public class OutputContent
    {
        public OutputFormatType OutputFormat { get; set; }
        public PredefinedContent PredefinedContent { get; set; }
        public OutputText[] OutputText { get; set; }
        public OutputBarcode OutputBarcode { get; set; }
    }

    public class PrintOutput
    {
        public DocumentQualifierType DocumentQualifier { get; set; }
        public ResponseModeType ResponseMode { get; set; }
        public OutputContent OutputContent { get; set; }
    }

    public class PrintRequest
    {
        public PrintOutput PrintOutput { get; set; }
    }

    public class PrintResponse
    {
        public Response Response { get; set; }
        public DocumentQualifierType DocumentQualifier { get; set; }
    }

    public class DisplayOutput
    {
        public OutputContent OutputContent { get; set; }
    }

    public class DisplayRequest
    {
        public DisplayOutput[] DisplayOutput { get; set; }
    }

    public class StoredValueData
    {
        public StoredValueTransactionType StoredValueTransactionType { get; set; }
        public StoredValueAccountID StoredValueAccountID { get; set; }
        public decimal? ItemAmount { get; set; }
        public string Currency { get; set; }
    }

    public class StoredValueRequest
    {
        public SaleData SaleData { get; set; }
        public StoredValueData[] StoredValueData { get; set; }
    }

    public class StoredValueAccountStatus
    {
        public StoredValueAccountID StoredValueAccountID { get; set; }
        public decimal? CurrentBalance { get; set; }
    }

    public class StoredValueResult
    {
        public StoredValueTransactionType StoredValueTransactionType { get; set; }
        public StoredValueAccountStatus StoredValueAccountStatus { get; set; }
        public decimal? ItemAmount { get; set; }
        public string Currency { get; set; }
    }

    public class StoredValueResponse
    {
        public Response Response { get; set; }
        public SaleData SaleData { get; set; }
        public POIData POIData { get; set; }
        public StoredValueResult[] StoredValueResult { get; set; }
        public PaymentReceipt[] PaymentReceipt { get; set; }
    }

    public class PaymentAccountReq
    {
        public PaymentInstrumentData PaymentInstrumentData { get; set; }
    }

    public class PaymentAccountStatus
    {
        public PaymentInstrumentData PaymentInstrumentData { get; set; }
        public decimal? CurrentBalance { get; set; }
        public string Currency { get; set; }
    }

    public class BalanceInquiryRequest
    {
        public PaymentAccountReq PaymentAccountReq { get; set; }
    }

    public class BalanceInquiryResponse
    {
        public Response Response { get; set; }
        public PaymentAccountStatus PaymentAccountStatus { get; set; }
    }

    public class CardAcquisitionTransaction
    {
        public decimal? TotalAmount { get; set; }
    }

    public class CardAcquisitionRequest
    {
        public SaleData SaleData { get; set; }
        public CardAcquisitionTransaction CardAcquisitionTransaction { get; set; }
    }

    public class CardAcquisitionResponse
    {
        public Response Response { get; set; }
        public SaleData SaleData { get; set; }
        public POIData POIData { get; set; }
        public string[] PaymentBrand { get; set; }
        public PaymentInstrumentData PaymentInstrumentData { get; set; }
    }
}

namespace Adyen.Model.TerminalApi.Message
{
    /// <summary>A request to the terminal: header plus one *Request body.</summary>
    public class SaleToPOIRequest : SaleToPOIMessage
    {
    }
}

namespace Adyen.Model.Terminal
{
    using Adyen.Model.ApplicationInformation;

    /// <summary>Data for the acquirer, sent base64-encoded JSON in SaleData.SaleToAcquirerData.</summary>
    public class SaleToAcquirerData
    {
        public Dictionary<string, string> AdditionalData { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public string AuthorisationType { get; set; }
        public string Currency { get; set; }
        public SortedDictionary<string, string> Metadata { get; set; }
        public string RecurringProcessingModel { get; set; }
        public string ShopperReference { get; set; }
        public string TenderOption { get; set; }
    }
}

namespace Adyen.Model.ApplicationInformation
{
    public class ExternalPlatform
    {
        public string Integrator { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
    }

    public class ApplicationInfo
    {
        public ExternalPlatform ExternalPlatform { get; set; }
    }
}
