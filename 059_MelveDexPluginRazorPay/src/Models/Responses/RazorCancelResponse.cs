/*
 * Maps a cancel call's JSON body onto properties named by Newtonsoft JsonProperty keys; the
 * deserializer service reads only Success from it, and the remaining message and error fields are
 * carried through untouched.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.RazorPay.Models.Responses
{
    public class RazorCancelResponse
    {
        /// <summary>
        /// An absent success key leaves this false, which the cancel deserializer reports as not
        /// cancellable.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("messageCode")]
        public string MessageCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("errorCode")] 
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("realCode")]
        public string RealCode { get; set; }

        [JsonProperty("apiMessageTitle")]
        public string ApiMessageTitle { get; set; }

        [JsonProperty("apiMessage")]
        public string ApiMessage { get; set; }

        [JsonProperty("apiMessageText")]
        public string ApiMessageText { get; set; }

        [JsonProperty("apiWarning")]
        public string ApiWarning { get; set; }

        [JsonProperty("p2pRequestId")]
        public string P2pRequestId { get; set; }
    }
}
