/*
 * Header-and-body envelope for a wallet inquiry request, pairing a RequestHeader with a
 * RequestBody.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class WalletInquiryRequestVm
    {
        [DataMember]
        public RequestHeader header { get; set; }
        [DataMember]
        public RequestBody body { get; set; }

    }
}
