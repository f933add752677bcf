/*
 * Defines how the Dal's untyped reply becomes a TransactionResponse. Each method also gets the
 * request that produced the reply, except the last-transaction query, which has none.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Domain.EFT;

    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(object responseObject, PurchaseRequest purchaseRequest);

        TransactionResponse ProcessRefundResponse(object responseObject, RefundRequest refundRequest);

        TransactionResponse ProcessVoidResponse(object responseObject, VoidRequest voidRequest);

        TransactionResponse ProcessGetLastTransactionResponse(object responseObject);
    }
}
