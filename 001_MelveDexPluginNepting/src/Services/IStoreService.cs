/*
 * Declares paired save and get calls for StoreData: general store data, last transaction, last
 * terminal address and message type.
 */
namespace MelveDex.Plugin.Nepting.Services
{
    internal interface IStoreService
    {
        void SaveStoreData(StoreData storeData);
        StoreData GetStoreData();
        void SaveTransactionData(StoreData storeData);
        StoreData GetLastTransaction();
        void SaveLastEftAdress(StoreData storeData);
        StoreData GetEftAdress();
        void SaveMessageType(StoreData storeData);
        StoreData GetMessageType();
    }
}
