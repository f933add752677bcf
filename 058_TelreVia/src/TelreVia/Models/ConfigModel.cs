/*
 * Describes the JSON configuration file that ConfigUtility.GetConfig deserializes: a list of
 * payment options and a settings block with authentication, Wi-Fi and mock switches. Each
 * JsonProperty gives the JSON key, so the file uses keys such as PaymentOptions, serviceProviders
 * or device_name_prefix while the C# properties keep their own names. Every class here carries
 * DataContract, so Json.NET reads and writes only the members marked DataMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TelreVia.Models
{
    [DataContract]
    public class ConfigModel
    {
        [DataMember, JsonProperty("PaymentOptions")]
        public List<PaymentOption> paymentOptions { get; set; }
        [DataMember, JsonProperty("Settings")]
        public SettingsModel settings { get; set; }
    }

    [DataContract]
    public class PaymentOption
    {

        [DataMember, JsonProperty("name")]
        public string name { get; set; }

        [DataMember, JsonProperty("code")]
        public string code { get; set; }

        /// <summary>
        /// Holds the option's purchase and refund values as whole numbers, read from its btc
        /// object.
        /// </summary>
        [DataMember, JsonProperty("btc")]
        public BtcModel btc { get; set; }

        /// <summary>
        /// ConfigUtility.GetPaymentOption checks a requested service provider against this array by
        /// exact, case-sensitive match.
        /// </summary>
        [DataMember, JsonProperty("serviceProviders")]
        public string[] serviceProviders { get; set; }

        /// <summary>
        /// Returns name, so anything that turns the option into text, such as string formatting,
        /// shows its name instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return this.name;
        }
    }

    [DataContract]
    public class BtcModel
    {
        [DataMember, JsonProperty("purchase")]
        public long purchase { get; set; }
        [DataMember, JsonProperty("refund")]
        public long refund { get; set; }
    }

    [DataContract]
    public class SettingsModel
    {
        [DataMember, JsonProperty("Authentication")]
        public AuthenticationSettingsModel authenticationSettings { get; set; }
        [DataMember, JsonProperty("Wifi")]
        public WifiSettingsModel wifiSettings { get; set; }
        [DataMember, JsonProperty("IsMockEnabled")]
        public bool isMockEnabled { get; set; }
    }

    [DataContract]
    public class AuthenticationSettingsModel
    {
        [DataMember, JsonProperty("username")]
        public string username { get; set; }
        [DataMember, JsonProperty("password")]
        public string password { get; set; }
    }
    [DataContract]
    public class WifiSettingsModel
    {
        [DataMember, JsonProperty("save_last_connected_device")]
        public bool saveLastConnectedDevice { get; set; }
        [DataMember, JsonProperty("device_name_prefix")]
        public string deviceNamePrefix { get; set; }
    }

}
