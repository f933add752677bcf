/*
 * Builds the ArgenteaRequest that EFTService hands to the DAL, with one factory per operation;
 * purchase, refund and void start from the domain request, while the others take no input.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Argentea
{
    internal interface IRequestHandler
    {
        ArgenteaRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        ArgenteaRequest CreateRefundRequest(RefundRequest refundRequest);
        ArgenteaRequest CreateVoidRequest(VoidRequest voidRequest);
        ArgenteaRequest CreateGetLastTransactionRequest();
        ArgenteaRequest CreateGetLastTransRequest();
        ArgenteaRequest CreateZReportRequest();
        ArgenteaRequest CreateXReportRequest();
    }
}
