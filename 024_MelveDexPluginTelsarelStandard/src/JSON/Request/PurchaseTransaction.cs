/*
 * Transaction block of a purchase request: an invoice plus a purchase card object that the
 * constructor creates ahead of time.
 */
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Request
{
    internal class PurchaseTransaction
    {
        public PurchaseTransaction()
        {
            PurchaseCard = new PurchaseCard();
        }
        /// <summary>
        /// Written even when null, since it has no ignore rule.
        /// </summary>
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
        [JsonProperty("purchaseCard")]
        public PurchaseCard PurchaseCard { get; set; }
    }
}
