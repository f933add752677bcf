/*
 * Split payment response: a ResponseHeader plus a body holding the transaction type, total and
 * remaining amounts, a signature and one entry per purchase that pairs its details with its
 * status.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class SplitPaymentResponseVm
    {
        [DataMember]
        public ResponseHeader header { get; set; }
        [DataMember]
        public SplitPaymentResponseBody body { get; set; }
    }
    [DataContract]
    public class SplitPaymentResponseBody
    {

        [DataMember]
        public string transactionType { get; set; }
        /// <summary>
        /// Both amounts are taken as received; nothing here derives remainingAmount from
        /// totalAmount or the purchases.
        /// </summary>
        [DataMember]
        public double totalAmount { get; set; }
        [DataMember]
        public double remainingAmount { get; set; }
        [DataMember]
        public string signature { get; set; }
        [DataMember]
        public List<SplitPaymentItem> purchases { get; set; }

    }
    public class SplitPaymentItem
    {
        [DataMember]
        public PaymentResponseBody purchaseDetails { get; set; }
        [DataMember]
        public StatusModel status { get; set; }
    }

}
