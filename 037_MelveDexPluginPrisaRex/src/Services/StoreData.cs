/*
 * Holds the last transaction the store remembers; the constructor sets empty strings and enum
 * value 0, so the stored fields are never null.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.PrisaRex.Services
{
    internal class StoreData
    {
        public StoreData()
        {
            TransNo = string.Empty;
            MerchantOrderNo = string.Empty;
            TransactionType = 0;
        }

        public string TransNo{ get; set; }
        public string MerchantOrderNo { get; set; }
        public TransactionType TransactionType{ get; set; }
    }
}
