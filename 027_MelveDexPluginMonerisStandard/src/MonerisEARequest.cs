/*
 * A request body that puts terminal settings in a child object under the "request" key, next to
 * the inherited credentials and transaction type. Every child property is a string and is left out
 * of the JSON when null, so a caller sets only the settings one call needs and nothing else is
 * sent.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// The inherited fields stay at the top level of the JSON, next to the nested "request" object.
    /// </summary>
    public class MonerisEARequest : MonerisBaseRequest
    {
        [JsonProperty("request")]
        public MonerisEAChildRequest Request { get; set; }
    }

    /// <summary>
    /// Unlike the base class, where a null is written as JSON null, a null property here removes
    /// its key altogether.
    /// </summary>
    public class MonerisEAChildRequest
    {
        /// <summary>
        /// This terminalId sits inside the nested object, separate from the envelope's terminalId;
        /// the two are set on their own and nothing links them.
        /// </summary>
        [JsonProperty("terminalId", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalId { get; set; }
        
        [JsonProperty("merchantId", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantId { get; set; }
        
        [JsonProperty("pairingToken", NullValueHandling = NullValueHandling.Ignore)]
        public string PairingToken { get; set; }
        
        [JsonProperty("receiptType", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptType { get; set; }

        /// <summary>
        /// Flags such as this one are strings, not booleans, so whatever text the caller supplies
        /// is sent exactly as given.
        /// </summary>
        [JsonProperty("enableCashback", NullValueHandling = NullValueHandling.Ignore)]
        public string EnableCashback { get; set; }
        
        /// <summary>
        /// A separate cashback limit is kept for Interac, Visa and Mastercard, each sent only when
        /// set.
        /// </summary>
        [JsonProperty("interacCashbackLimit", NullValueHandling = NullValueHandling.Ignore)]
        public string InteracCashbackLimit { get; set; }
        
        [JsonProperty("visaCashbackLimit", NullValueHandling = NullValueHandling.Ignore)]
        public string VisaCashbackLimit { get; set; }

        [JsonProperty("mastercardCashbackLimit", NullValueHandling = NullValueHandling.Ignore)]
        public string MastercardCashbackLimit { get; set; }

        [JsonProperty("allowCashbackCustomEntry", NullValueHandling = NullValueHandling.Ignore)]
        public string AllowCashbackCustomEntry { get; set; }

        /// <summary>
        /// Three preset amounts follow, then three preset percentages, each numbered 1 to 3 and
        /// each sent only when it is set.
        /// </summary>
        [JsonProperty("predefinedAmount1", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedAmount1 { get; set; }

        [JsonProperty("predefinedAmount2", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedAmount2 { get; set; }
        
        [JsonProperty("predefinedAmount3", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedAmount3 { get; set; }

        [JsonProperty("predefinedPercentage1", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedPercentage1 { get; set; }

        [JsonProperty("predefinedPercentage2", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedPercentage2 { get; set; }

        [JsonProperty("predefinedPercentage3", NullValueHandling = NullValueHandling.Ignore)]
        public string PredefinedPercentage3 { get; set; }

        /// <summary>
        /// The surcharge settings sit in the same flat object as cashback and tip, not in a nested
        /// group.
        /// </summary>
        [JsonProperty("enableSurcharge", NullValueHandling = NullValueHandling.Ignore)]
        public string EnableSurcharge { get; set; }
        
        [JsonProperty("surchargeFeeOnInterac", NullValueHandling = NullValueHandling.Ignore)]
        public string SurchargeFeeOnInterac { get; set; }
        
        [JsonProperty("surchargeFeeOnInteracCashback", NullValueHandling = NullValueHandling.Ignore)]
        public string SurchargeFeeOnInteracCashback { get; set; }
        
        [JsonProperty("thresholdLimit", NullValueHandling = NullValueHandling.Ignore)]
        public string ThresholdLimit { get; set; }
        
        /// <summary>
        /// Locality, address, port and ssl are also plain strings, so the caller must turn a port
        /// number into text first.
        /// </summary>
        [JsonProperty("locality", NullValueHandling = NullValueHandling.Ignore)]
        public string Locality { get; set; }
        
        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public string Address { get; set; }
        
        [JsonProperty("port", NullValueHandling = NullValueHandling.Ignore)]
        public string Port { get; set; }

        [JsonProperty("ssl", NullValueHandling = NullValueHandling.Ignore)]
        public string Ssl { get; set; }
        
        /// <summary>
        /// The tip settings come last; like the rest, each is omitted when null.
        /// </summary>
        [JsonProperty("enableTip", NullValueHandling = NullValueHandling.Ignore)]
        public string EnableTip { get; set; }
        
        [JsonProperty("displayPercentageSelection", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayPercentageSelection { get; set; }
        
        [JsonProperty("displayAmountSelection", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayAmountSelection { get; set; }
        
        [JsonProperty("tipWarningThreshold", NullValueHandling = NullValueHandling.Ignore)]
        public string TipWarningThreshold { get; set; }
        
        [JsonProperty("tipOnSubtotal", NullValueHandling = NullValueHandling.Ignore)]
        public string TipOnSubtotal { get; set; }
    }
}
