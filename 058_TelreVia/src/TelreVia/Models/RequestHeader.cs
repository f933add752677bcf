/*
 * Describes the header sent with each request: credentials, a client timestamp, a message code, a
 * per-request UUID, a message type, optional custom properties, and merchant, branch and POS
 * identifiers.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace TelreVia.Models
{
    [DataContract]
    public class RequestHeader
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves username, password and customProperties out of the JSON
        /// when they are null; the other members are written even when null.
        /// </summary>
        [DataMember, JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string username { get; set; }
        [DataMember, JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string password { get; set; }
        [DataMember]
        public string clientTimestamp { get; set; }
        [DataMember]
        public string messageCode { get; set; }
        [DataMember]
        public Guid requestUuid { get; set; }
        [DataMember]
        public string type { get; set; }
        [DataMember, JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CustomPropertiesModel customProperties { get; set; }

        [DataMember]
        public String merchantCode { get; set; }
        [DataMember]
        public String merchantBranchCode { get; set; }
        [DataMember]
        public String posSerialNumber { get; set; }

    }
}
