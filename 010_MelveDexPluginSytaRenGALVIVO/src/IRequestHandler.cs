/*
 * Builds the untyped request object that EFTService passes to IDal, with one method per operation;
 * get-last-transaction needs no input.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IRequestHandler
    {
        object CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        object CreateRefundRequest(RefundRequest refundRequest);
        object CreateVoidRequest(VoidRequest voidRequest);
        object CreateGetLastTransactionRequest();
    }
}
