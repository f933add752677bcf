/*
 * Saves a transaction's StoreData and returns the last saved record.
 */
namespace MelveDex.Plugin.DNA.Services
{
    internal interface IStoreService
    {
        void SaveTransaction(StoreData storeData);

        StoreData GetLastTransaction();
    }
}
