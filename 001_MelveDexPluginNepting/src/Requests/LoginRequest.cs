/*
 * Describes the login message. The constructor copies the five shared header fields from a
 * NeptingBaseRequest and starts WebServiceURL empty. Message type, merchant code, credentials and
 * the update flag are left for the caller to set, and FieldName attributes give the wire name of
 * each property.
 */
using System.Collections.Generic;
using static MelveDex.Plugin.Nepting.Requests.NeptingBaseRequest;

namespace MelveDex.Plugin.Nepting.Requests
{
    class LoginRequest : INeptingBaseRequest
    {
        public LoginRequest(NeptingBaseRequest baseRequest) 
        {
            MessageName = baseRequest.MessageName;
            MessageId = baseRequest.MessageId;
            POSEditor = baseRequest.POSEditor;
            POSSolution = baseRequest.POSSolution;
            POSVersion = baseRequest.POSVersion;
            // Starting with an empty list rather than null lets callers add URLs directly;
            // WebServiceURL is the only list-valued field of this request.
            WebServiceURL = new List<string>();
        }

        [FieldName("MESSAGE_NAME")]
        public string MessageName { get; set; }
        [FieldName("MESSAGE_ID")]
        public string MessageId { get; set; }
        [FieldName("POS_EDITOR")]
        public string POSEditor { get; set; }
        [FieldName("POS_SOLUTION")]
        public string POSSolution { get; set; }
        [FieldName("POS_VERSION")]
        public string POSVersion { get; set; }
        [FieldName("MESSAGE_TYPE")]
        public string MessageType { get; set; }
        [FieldName("WEB_SERVICE_URL")]
        public List<string> WebServiceURL { get; set; }
        [FieldName("MERCHANT_CODE")]
        public string MerchantCode { get; set; }
        [FieldName("USER")]
        public string User { get; set; }
        [FieldName("PASSWORD")]
        public string Password { get; set; }
        [FieldName("UPDATE_ACTIVATED")]
        public string UpdateActivated { get; set; }
    }
}
