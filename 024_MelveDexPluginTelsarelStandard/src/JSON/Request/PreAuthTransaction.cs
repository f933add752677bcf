/*
 * Transaction block of a pre-authorization request; the constructor creates PurchaseCard so
 * callers can set its fields directly.
 */
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class PreAuthTransaction
    {
        public PreAuthTransaction()
        {
            PurchaseCard = new PurchaseCard();
        }
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
        /// <summary>
        /// No null-ignore rule, so this nested object is always written, as null if a caller clears
        /// it.
        /// </summary>
        [JsonProperty("purchaseCard")]
        public PurchaseCard PurchaseCard { get; set; }
    }
}
