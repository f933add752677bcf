/*
 * Turns the untyped reply from IDal into a TransactionResponse, with one method per operation;
 * every method except get-last-transaction also receives the original request.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(object responseObject, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(object responseObject, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(object responseObject, VoidRequest voidRequest);
        TransactionResponse ProcessGetLastTransactionResponse(object responseObject);
    }
}
