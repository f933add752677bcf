/*
 * Header-and-body envelope for a split payment request, pairing a RequestHeader with a
 * PaymentRequestBody.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class SplitPaymentRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }
        [DataMember]
        public PaymentRequestBody body { get; set; }

    }
}
