/*
 * Holds the amount a tip is calculated on, serialized under the key amountToTipOn.
 */
using Newtonsoft.Json;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Tips
{
    internal class TipOptions
    {
        public TipOptions()
        {
        }

        [JsonProperty("amountToTipOn")]
        public decimal AmountToTipOn { get; set; }
    }
}
