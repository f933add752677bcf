/*
 * Declares storage for the last transaction type, the last request together with its request type,
 * and the last transaction response, so a later step can read back or clear them.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;


namespace MelveDex.Plugin.FreedomPay.Services
{
    interface IStoreService
    {
        FreedomPayRequest LastFreedomPayRequest { get; }

        void SaveTransactionType(StoreData storeData);
        StoreData GetLastTransactionType();

        void SaveLastRequest(BaseRequest purchaseRequest, string requestType);
        BaseRequest GetLastRequest();
        void ClearLastPurchaseRequest();

        void SaveLastTransactionResponse(TransactionResponse transactionResponse);
        TransactionResponse GetLastTransactionResponse();
    }
}
