/*
 * Defines how domain requests become untyped objects for IDal.SendAndReceiveAsync, with one method
 * per transaction kind; the last-transaction query takes no input.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Domain.EFT;

    internal interface IRequestHandler
    {
        object CreatePurchaseRequest(PurchaseRequest purchaseRequest);

        object CreateRefundRequest(RefundRequest refundRequest);

        object CreateVoidRequest(VoidRequest voidRequest);

        object CreateGetLastTransactionRequest();
    }
}
