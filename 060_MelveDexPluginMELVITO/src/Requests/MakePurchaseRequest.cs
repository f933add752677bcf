/*
 * Data for a card sale: reference and POS ids, purchase, tip, surcharge and cashout amounts, and
 * whether to prompt for cashout.
 */
namespace MelveDex.Plugin.MELVITO.Requests
{
    internal class MakePurchaseRequest
    {
        public string posRefId { get; set; }
        public int purchaseAmount { get; set; }
        public int tipAmount { get; set; }
        public int surchargeAmount { get; set; }
        public int cashoutAmount { get; set; }
        public bool promptForCashout { get; set; }
        public string posId { get; set; }
        
        public MakePurchaseRequest()
        {

        }
    }
}
