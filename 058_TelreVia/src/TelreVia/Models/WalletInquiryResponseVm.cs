/*
 * Wallet inquiry response: a ResponseHeader plus a body with receipt details, amount, currency and
 * fees, transaction references, payment option, transaction type, a signature and any discount.
 */
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class WalletInquiryResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }
        [DataMember]
        public WalletInquiryResponseBody body { get; set; }
    }
    [DataContract]
    public class WalletInquiryResponseBody
    {
        [DataMember]
        public ReciptInfoModel receiptInfo { get; set; }
        [DataMember]
        public double amount { get; set; }
        [DataMember]
        public string currency { get; set; }
        [DataMember]
        public double fees { get; set; }
        /// <summary>
        /// btc arrives as text here, whereas the payment options in config hold their purchase and
        /// refund btc values as long.
        /// </summary>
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

    }
}
