/*
 * Declares how raw responses become domain results. Login handling returns nothing and is given
 * the store service. Each transaction kind receives its original request, the store and a
 * PrintAnswer, and returns a TransactionResponse. A user's reply arrives as a string and is parsed
 * into an Answer, or into a PrintAnswer when given a receipt type and the current PrintAnswer.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nepting.Interaction;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Services;

namespace MelveDex.Plugin.Nepting
{
    internal interface IResponseHandler
    {
        void ProcessLoginResponse(NeptingResponse resp, IStoreService storeService);
        TransactionResponse ProcessPurchaseResponse(NeptingResponse responseObject, PurchaseRequest purchaseRequest, IStoreService storeService, PrintAnswer printAnswer);
        TransactionResponse ProcessRefundResponse(NeptingResponse responseObject, RefundRequest refundRequest, IStoreService storeService, PrintAnswer printAnswer);
        TransactionResponse ProcessVoidResponse(NeptingResponse responseObject, VoidRequest voidRequest, IStoreService storeService, PrintAnswer printAnswer);
        TransactionResponse ProcessGetLastTransactionResponse(NeptingResponse responseObject, IStoreService storeService, PrintAnswer printAnswer);
        Answer ProcessUserAnswer(string answer);
        PrintAnswer ProcessPrintAnswer(string answer, string receiptType, PrintAnswer printAnswer);

    }
}
