/*
 * Carries the last transaction's ids, currency and type between the EFT service and the store
 * service, which saves and reloads it.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Apex
{
    internal class StoreData
    {
        public CurrencyCode CurrencyCode { get; set; }

        public string RefTransactionId { get; set; }

        public string SaleTransactionId { get; set; }

        public TransactionType TransactionType { get; set; }
    }
}
