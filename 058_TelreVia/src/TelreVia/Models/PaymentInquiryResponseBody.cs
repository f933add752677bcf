/*
 * Carries the body of a payment inquiry response, serializable both as a DataContract and by
 * Json.NET, with receipt, discount and bnpl split data held in nested models.
 */
using TelreVia.Models.Bnpl;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class PaymentInquiryResponseBody
    {
        [DataMember]
        public ReciptInfoModel receiptInfo { get; set; }
        /// <summary>
        /// amount is nullable, so an unset amount is left out of the JSON rather than written as
        /// null.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? amount { get; set; }
        [DataMember]
        public string currency { get; set; }
        /// <summary>
        /// fees and tips are plain doubles that can never be null, so the Ignore setting never
        /// drops them and an unset value is written as 0.
        /// </summary>
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double fees { get; set; }
        [DataMember]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double tips { get; set; }
        [DataMember]
        public string btc { get; set; }
        [DataMember]
        public bool printReceipt { get; set; }
        [DataMember]
        public string telladorReference { get; set; }
        [DataMember]
        public string clientTerminalSequenceID { get; set; }
        [DataMember]
        public string paymentOption { get; set; }
        [DataMember]
        public string transactionType { get; set; }
        [DataMember]
        public string signature { get; set; }
        [DataMember]
        public DiscountModel discount { get; set; }
        [DataMember]
        public BnplInfo bnplInfo { get; set; }

        /// <summary>
        /// The null initializer makes the default explicit; the array stays null until a caller
        /// assigns it.
        /// </summary>
        [DataMember]
        public string[] extraBillInfo { get; set; } = null;
    }
}
