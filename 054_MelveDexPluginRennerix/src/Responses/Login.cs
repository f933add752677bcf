/*
 * Holds the device-code response, binding its JSON fields to properties, including the user code,
 * device code, QR code and completed verification addresses.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix.Responses
{
    internal class Login
    {
        [JsonProperty(PropertyName = "verification_uri_complete")]
        public string VerificationUriComplete { get; set; }

        [JsonProperty(PropertyName = "user_code")]
        public string UserCode { get; set; }

        [JsonProperty(PropertyName = "device_code")]
        public string DeviceCode { get; set; }

        [JsonProperty(PropertyName = "qr_code")]
        public string QrCode { get; set; }

        /// <summary>
        /// Mapped apart from verification_uri_complete, so each property is filled only when the
        /// response uses its exact field name.
        /// </summary>
        [JsonProperty(PropertyName = "verification_url_complete")]
        public string VerificationUrlComplete { get; set; }
    }
}
