/*
 * Declares a contract for saving store transaction data and retrieving the last transaction as
 * StoreData.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Apex
{
    interface IStoreService
    {
        void SaveTransactionData(StoreData storeData);
        StoreData GetLastTransaction();
    }
}
