/*
 * Defines the message shapes for payment, refund, void and inquiry calls. They serialize either
 * through DataContractSerializer or through Newtonsoft.Json, which on a [DataContract] class
 * includes only the members marked [DataMember]. Each operation pairs a request Vm (a header plus
 * an operation-specific body) with a response Vm of ResponseHeader plus body, and the payment,
 * refund and void responses all share PaymentResponseBody. NullValueHandling.Ignore drops null
 * reference and nullable members from JSON, members without it are written as null, and value-type
 * members such as bool and double are always written.
 */
#region

using System.Runtime.Serialization;
using Newtonsoft.Json;

#endregion

namespace TelreVia.Models
{
    /// <summary>
    /// Flat request body in which every member carries Ignore, so only the string and object
    /// members drop out of JSON when null.
    /// </summary>
    [DataContract]
    public class RequestBody
    {
        /// <summary>
        /// signature is a plain string; nothing in this type computes or checks it.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string transactionFCRN { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore has no effect on a non-nullable bool. An unset value is written
        /// as false, so the receiver cannot tell an unset value from an explicit false, and the
        /// same holds for displayInvoice and autoConfirm.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool printReceipt { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string paymentOption { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string orderId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool displayInvoice { get; set; }

        /// <summary>
        /// A null extraInfo is omitted, while a non-null one is written as an empty object {}
        /// because ExtraInfo declares no members.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfo extraInfo { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string billingAccount { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool autoConfirm { get; set; }
    }

    /// <summary>
    /// Every member carries Ignore, so a header serializes only the fields that are actually set.
    /// GenericResponse relies on this to send a header that contains just the status block.
    /// </summary>
    [DataContract]
    public class ResponseHeader
    {
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string requestUuid { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string messageCode { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string userName { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string password { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string serverTimestamp { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string type { get; set; }

        /// <summary>
        /// When a reply has no status key, this stays null after deserialization, so readers must
        /// check it before reading statusCode.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public StatusModel status { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string merchantCode { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string merchantBranchCode { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string posSerialNumber { get; set; }
    }

    /// <summary>
    /// statusCode and statusDesc lack Ignore, so they are always written, as null when unset,
    /// whereas the two host fields disappear from JSON when null. The codes are long?, so a missing
    /// or null code deserializes to null rather than 0.
    /// </summary>
    [DataContract]
    public class StatusModel
    {
        [DataMember] public long? statusCode { get; set; }

        [DataMember] public string statusDesc { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? hostStatusCode { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string hostStatusDesc { get; set; }
    }

    /// <summary>
    /// The JsonProperty name applies only to Newtonsoft output, where the member appears as
    /// PAYMENT_SDK_DOT_NET_VERSION. DataContractSerializer reads a DataMember that has no Name and
    /// so uses the C# member name. Without Ignore, a null version is written as null.
    /// </summary>
    [DataContract]
    public class CustomPropertiesModel
    {
        [DataMember]
        [JsonProperty(PropertyName = "PAYMENT_SDK_DOT_NET_VERSION")]
        public string paymentSdkDotNetVersion { get; set; }
    }

    /// <summary>
    /// With no members, any instance serializes as an empty object, and Newtonsoft by default skips
    /// whatever keys an incoming object holds.
    /// </summary>
    [DataContract]
    public class ExtraInfo
    {
    }

    /// <summary>
    /// Receipt details nested in PaymentResponseBody. No member has Ignore, so null nested objects
    /// such as cardInfo or installmentPlan are written as null. convenienceFees and tips read as 0
    /// when they are absent from the input.
    /// </summary>
    [DataContract]
    public class ReciptInfoModel
    {
        [DataMember] public string authId { get; set; }
        /// <summary>
        /// effDt is held as a string, so parsing it into a date is left to callers.
        /// </summary>
        [DataMember] public string effDt { get; set; }
        [DataMember] public string receiptNumber { get; set; }
        [DataMember] public string rrn { get; set; }
        [DataMember] public string merchantId { get; set; }
        [DataMember] public string terminalId { get; set; }
        [DataMember] public string acquirerBankId { get; set; }
        [DataMember] public string pinMode { get; set; }
        [DataMember] public string authMethod { get; set; }
        [DataMember] public string transactionType { get; set; }
        [DataMember] public CardInfoModel cardInfo { get; set; }
        [DataMember] public InstallmentPlanModel installmentPlan { get; set; }
        [DataMember] public double convenienceFees { get; set; }
        [DataMember] public string paymentNetwork { get; set; }
        [DataMember] public string senderNumber { get; set; }
        [DataMember] public double tips { get; set; }
    }

    [DataContract]
    public class CardInfoModel
    {
        [DataMember] public string cardHolderName { get; set; }
        [DataMember] public string cardAcctId { get; set; }
        [DataMember] public string cardScheme { get; set; }
        [DataMember] public string issuerBankId { get; set; }
        [DataMember] public string appID { get; set; }
        [DataMember] public string appName { get; set; }
        [DataMember] public string cardNumber { get; set; }
    }

    /// <summary>
    /// rate and period are strings while totalAmount and monthlyAmount are doubles, so any
    /// arithmetic that mixes them needs the first two parsed.
    /// </summary>
    [DataContract]
    public class InstallmentPlanModel
    {
        [DataMember] public string code { get; set; }
        [DataMember] public string rate { get; set; }
        [DataMember] public string period { get; set; }
        [DataMember] public double totalAmount { get; set; }
        [DataMember] public double monthlyAmount { get; set; }
        [DataMember] public MerchantModel merchant { get; set; }
    }

    [DataContract]
    public class MerchantModel
    {
        [DataMember] public string merchantId { get; set; }
        [DataMember] public string terminalId { get; set; }
        [DataMember] public string acquirerId { get; set; }
    }

    [DataContract]
    public class PromoModel
    {
        [DataMember] public string code { get; set; }
        [DataMember] public string description { get; set; }
    }

    /// <summary>
    /// amount is a string here, unlike the double amounts elsewhere, so callers must convert it
    /// before any calculation.
    /// </summary>
    [DataContract]
    public class DiscountModel
    {
        [DataMember] public string amount { get; set; }
        [DataMember] public string usedCode { get; set; }
        [DataMember] public string description { get; set; }
    }

    [DataContract]
    public class BillingAccount
    {
        [DataMember] public string account { get; set; }
        [DataMember] public ExtraKeys extraKeys { get; set; }
        /// <summary>
        /// The constructor creates extraKeys, so a BillingAccount built in code serializes an
        /// extraKeys object rather than null unless a caller later clears it.
        /// DataContractSerializer does not run constructors when deserializing, so on that path
        /// extraKeys is null if the input lacks it.
        /// </summary>
        public BillingAccount()
        {
            this.extraKeys = new ExtraKeys();
        }
    }

    [DataContract]
    public class InstallmentDetails
    {
        [DataMember] public int installmentPlan { get; set; }
        [DataMember] public double installmentValue { get; set; }
        /// <summary>
        /// firstInstallmentDate is a plain string, and no date format is enforced by this type.
        /// </summary>
        [DataMember] public string firstInstallmentDate { get; set; }
    }

    [DataContract]
    public class ProductDetail
    {
        [DataMember] public string purchaseRefcode { get; set; }
        [DataMember] public string name { get; set; }
        [DataMember] public double price { get; set; }
        [DataMember] public double downPayment { get; set; }
        [DataMember] public double adminFees { get; set; }
        [DataMember] public InstallmentDetails installmentDetails { get; set; }
    }

    [DataContract]
    public class GenericRequest
    {
        [DataMember]
        public RequestHeader header { get; set; }
    }

    [DataContract]
    public class GenericResponse
    {
        /// <summary>
        /// Parameterless constructor used when deserializing. header stays null until it is set or
        /// read from input.
        /// </summary>
        public GenericResponse()
        {
        }

        /// <summary>
        /// Builds a reply that carries only a status, and the int? code widens implicitly to the
        /// long? statusCode. Example: new GenericResponse(404, "Not found") serializes with
        /// Newtonsoft as {"header":{"status":{"statusCode":404,"statusDesc":"Not found"}}}, because
        /// every other header member and both host fields are null and ignored. Passing a null code
        /// yields "statusCode":null instead of dropping the key.
        /// </summary>
        public GenericResponse(int? statusCode, string statusDesc)
        {
            // merchantCode and merchantBranchCode are not listed here but default to null, so they
            // are omitted from the output as well.
            this.header = new ResponseHeader()
            {
                requestUuid = null,
                messageCode = null,
                status = new StatusModel()
                {
                    statusCode = statusCode,
                    statusDesc = statusDesc,
                    hostStatusCode = null,
                    hostStatusDesc = null
                },
                userName = null,
                password = null,
                serverTimestamp = null,
                type = null,
                posSerialNumber = null,
            };
        }

        [DataMember]
        public ResponseHeader header { get; set; }
    }

    [DataContract]
    public class PaymentRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }

        [DataMember]
        public PaymentRequestBody body { get; set; }
    }

    /// <summary>
    /// autoConfirm, displayInvoice and printReceipt are bools without Ignore, so all three are
    /// always sent. A billingAccount, when present, carries the extraKeys object created by its
    /// constructor.
    /// </summary>
    [DataContract]
    public class PaymentRequestBody
    {
        [DataMember]
        public bool autoConfirm { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BillingAccount billingAccount { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string walletNumber { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string promoCode { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string termsAction { get; set; }

        /// <summary>
        /// double?, so an unset amount is omitted rather than sent as 0. An amount set explicitly
        /// to 0 is sent as 0.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? amount { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string serviceProvider { get; set; }

        /// <summary>
        /// btc is long? here but a string in PaymentResponseBody, so a value read from a response
        /// must be parsed before it is reused in a request.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? btc { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string currency { get; set; }

        [DataMember]
        public bool displayInvoice { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string operationModel { get; set; }

        [DataMember]
        public bool printReceipt { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string orderId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string groupReferenceNumber { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string paymentOption { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string loyaltyAuthMethod { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string loyaltyId { get; set; }

        /// <summary>
        /// consumedPoints is a string, so it is sent as a JSON string rather than a number.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string consumedPoints { get; set; }
    }

    /// <summary>
    /// Has the same header-plus-body layout as the refund and void responses. All three reuse
    /// PaymentResponseBody, so changing that body changes all three wire formats.
    /// </summary>
    [DataContract]
    public class PaymentResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }

        [DataMember]
        public PaymentResponseBody body { get; set; }
    }

    [DataContract]
    public class PaymentResponseBody
    {
        /// <summary>
        /// telladorReference, currency and the other members without Ignore are written as null when
        /// unset.
        /// </summary>
        [DataMember]
        public string telladorReference { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? amount { get; set; }

        [DataMember]
        public string currency { get; set; }

        /// <summary>
        /// fees and tips are non-nullable doubles, so Ignore never drops them: they are written as
        /// 0 when unset. An absent key reads back as 0, which cannot be told apart from a real zero
        /// fee, while amount, being double?, stays null when absent.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double fees { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double tips { get; set; }

        [DataMember]
        public string serviceProvider { get; set; }

        [DataMember]
        public string btc { get; set; }

        [DataMember]
        public string paymentOption { get; set; }

        [DataMember]
        public string clientTerminalSequenceID { get; set; }

        [DataMember]
        public string signature { get; set; }

        [DataMember]
        public string transactionType { get; set; }

        [DataMember]
        public bool printReceipt { get; set; }

        /// <summary>
        /// balance has no Ignore and is always written, as 0 by default.
        /// </summary>
        [DataMember]
        public double balance { get; set; }

        [DataMember]
        public string groupReferenceNumber { get; set; }

        /// <summary>
        /// receiptInfo, bnplInfo, discount and promo lack Ignore, so each is written as null when
        /// unset.
        /// </summary>
        [DataMember]
        public ReciptInfoModel receiptInfo { get; set; }

        [DataMember]
        public Bnpl.BnplInfo bnplInfo { get; set; }

        /// <summary>
        /// extraBillInfo is null when the reply carries none, so check it for null before
        /// iterating.
        /// </summary>
        [DataMember]
        public string[] extraBillInfo { get; set; }

        [DataMember]
        public DiscountModel discount { get; set; }

        [DataMember]
        public PromoModel promo { get; set; }
    }

    [DataContract]
    public class RefundRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }

        [DataMember]
        public RefundRequestBody body { get; set; }
    }

    [DataContract]
    public class RefundRequestBody
    {
        /// <summary>
        /// amount is optional: when null it is left out, so the receiver sees no amount key at all.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? amount { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string transactionFCRN { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string walletNumber { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string serviceProvider { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? btc { get; set; }

        [DataMember] public bool printReceipt { get; set; }

        [DataMember] public bool displayInvoice { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string paymentOption { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string orderId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string purchaseOrderId { get; set; }

        /// <summary>
        /// Unlike the extraInfo in RequestBody, this one has no Ignore, so a null extraInfo is
        /// written as "extraInfo":null rather than omitted.
        /// </summary>
        [DataMember] public ExtraInfo extraInfo { get; set; }

        [DataMember]
        public bool autoConfirm { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string operationModel { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public BillingAccount billingAccount { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string termsAction { get; set; }
    }

    [DataContract]
    public class RefundResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }

        [DataMember]
        public PaymentResponseBody body { get; set; }
    }

    [DataContract]
    public class VoidRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }

        [DataMember]
        public VoidRequestBody body { get; set; }
    }

    /// <summary>
    /// The three bools are always written and the string fields drop out when null. For example, a
    /// void that sets only orderId sends no transactionFCRN or purchaseOrderId key.
    /// </summary>
    [DataContract]
    public class VoidRequestBody
    {
        [DataMember]
        public bool autoConfirm { get; set; }

        [DataMember]
        public bool displayInvoice { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string orderId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string purchaseOrderId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string paymentOption { get; set; }

        [DataMember]
        public bool printReceipt { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string transactionFCRN { get; set; }
    }

    [DataContract]
    public class VoidResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }

        [DataMember]
        public PaymentResponseBody body { get; set; }
    }

    [DataContract]
    public class PaymentInquiryRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }

        [DataMember]
        public PaymentInquiryRequestBody body { get; set; }
    }

    /// <summary>
    /// extraInfo is a string here, not the ExtraInfo type used by other bodies, so values cannot be
    /// assigned from one to the other. fromDate and toDate are strings with no format enforced by
    /// this class.
    /// </summary>
    [DataContract]
    public class PaymentInquiryRequestBody
    {
        [DataMember]
        public bool displayInvoice { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string idType { get; set; }

        [DataMember]
        public bool printReceipt { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string transactionId { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string signature { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string fromDate { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string toDate { get; set; }

        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string extraInfo { get; set; }

        [DataMember]
        public bool autoConfirm { get; set; }
    }

    /// <summary>
    /// The inquiry reply pairs the common ResponseHeader with its own body type instead of
    /// PaymentResponseBody.
    /// </summary>
    [DataContract]
    public class PaymentInquiryResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }

        [DataMember]
        public PaymentInquiryResponseBody body { get; set; }
    }
}
