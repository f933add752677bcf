/*
 * One entry of a gift card reply, mapped from JSON by Newtonsoft.Json. Amount, device, merchant
 * and server reuse the shared shapes. A reply with no "dateTime" leaves DateTime at
 * DateTime.MinValue, and a missing object key leaves its property null.
 */
using System;
using Newtonsoft.Json;

using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class GiftCardResult
    {
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("amount")]
        public Amount Amount { get; set; }

        [JsonProperty("card")]
        public CaptureCard Card { get; set; }

        [JsonProperty("device")]
        public Device Device { get; set; }

        [JsonProperty("merchant")]
        public Merchant Merchant { get; set; }

        [JsonProperty("server")]
        public Server Server { get; set; }

        [JsonProperty("transaction")]
        public Transaction Transaction { get; set; }
    }
}
