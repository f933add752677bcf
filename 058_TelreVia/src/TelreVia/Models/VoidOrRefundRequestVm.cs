/*
 * Defines the void-or-refund request envelope, a header plus body, and its response envelope,
 * whose body reuses PaymentResponseBody. Most optional body fields are nullable or references
 * marked to be left out of JSON when null, while the bool flags and extraInfo carry no such
 * setting and are written even when false or null under default serializer settings.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class VoidOrRefundRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }
        [DataMember]
        public VoidOrRefundRequestBody body { get; set; }
    }

    [DataContract]
    public class VoidOrRefundRequestBody
    {
        /// <summary>
        /// Nullable so that, when no amount is set, no amount property is sent at all.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? amount { get; set; }
        /// <summary>
        /// btc is a long here, whereas PaymentInquiryResponseBody holds it as a string, so values
        /// passed between the two need converting.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? btc { get; set; }
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string serviceProvider { get; set; }
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string walletNumber { get; set; }
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string transactionFCRN { get; set; }
        /// <summary>
        /// printReceipt, displayInvoice and autoConfirm default to false and are always present in
        /// the output.
        /// </summary>
        [DataMember]
        public bool printReceipt { get; set; }
        [DataMember]
        public bool displayInvoice { get; set; }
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
        public ExtraInfo extraInfo { get; set; }
        [DataMember]
        public bool autoConfirm { get; set; }
        /// <summary>
        /// operationModel and termsAction are plain strings, so no enum check applies and any text
        /// set here is sent as given.
        /// </summary>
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
    public class VoidOrRefundResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }
        [DataMember]
        public PaymentResponseBody body { get; set; }
    }
}
