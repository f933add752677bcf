/*
 * Declares storage that saves a transaction's StoreData and returns the last saved one.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Tellador.Services
{
    internal interface IStoreService
    {
        void SaveTransaction(StoreData storeData);

        StoreData GetLastTransaction();
    }
}
