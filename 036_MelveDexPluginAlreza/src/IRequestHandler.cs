/*
 * Declares builders that turn domain EFT requests into plugin Request objects; last-transaction
 * and Z-report requests take no input.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza;

internal interface IRequestHandler
{
    Request CreatePurchaseRequest(PurchaseRequest purchaseRequest);
    Request CreateRefundRequest(RefundRequest refundRequest);
    Request CreateVoidRequest(VoidRequest voidRequest);
    Request CreateGetLastTransactionRequest();
    Request CreateZReportRequest();
}
