/*
 * Data for a MOTO sale: reference and POS ids, purchase and surcharge amounts, and a
 * merchant-password suppression flag.
 */
namespace MelveDex.Plugin.MELVITO.Requests
{
    internal class MakeMOTORequest
    {
        public string posRefId { get; set; }
        public int purchaseAmount { get; set; }
        public int surchargeAmount { get; set; }
        public bool supressMerchantPassword { get; set; }
        public string posId { get; set; }

        public MakeMOTORequest()
        {

        }
    }
}
