/*
 * JSON body for a DNA transaction request. Newtonsoft writes each property under the camelCase
 * name in its JsonProperty attribute, so renaming a C# property leaves the wire format unchanged.
 */
namespace MelveDex.Plugin.DNA.Requests
{
    using Newtonsoft.Json;

    internal class TransactionRequest
    {
        [JsonProperty("transType")]
        public string TransType { get; set; }

        /// <summary>
        /// Amounts are whole ints, so decimal values must be converted before they are set. With
        /// default serializer settings, an unset amount is sent as 0 rather than left out.
        /// </summary>
        [JsonProperty("amountTrans")]
        public int AmountTrans { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("amountGratuity")]
        public int AmountGratuity { get; set; }

        [JsonProperty("amountCashback")]
        public int AmountCashback { get; set; }

        [JsonProperty("amountPennies")]
        public int AmountPennies { get; set; }

        /// <summary>
        /// With default settings, a bool flag left unset is sent as false.
        /// </summary>
        [JsonProperty("enableTipPrompt")]
        public bool EnableTipPrompt { get; set; }

        [JsonProperty("enablePenniesPrompt")]
        public bool EnablePenniesPrompt { get; set; }

        [JsonProperty("releasePreAuthFunds")]
        public bool ReleasePreAuthFunds { get; set; }

        [JsonProperty("incrementalFailover")]
        public bool IncrementalFailover { get; set; }

        [JsonProperty("uti")]
        public string Uti { get; set; }
    }
}
