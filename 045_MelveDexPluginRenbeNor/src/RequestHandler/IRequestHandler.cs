/*
 * Builds outgoing protocol requests from domain requests: card service requests for purchase,
 * refund, void and last-transaction lookups, and a ServiceRequest for the Z report.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RenbeNor.Contracts;

namespace MelveDex.Plugin.RenbeNor.RequestHandler
{
    internal interface IRequestHandler
    {
        CardServiceRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        CardServiceRequest CreateRefundRequest(RefundRequest refundRequest);
        CardServiceRequest CreateVoidRequest(VoidRequest voidRequest);
        CardServiceRequest CreateGetLastTransactionRequest();
        ServiceRequest CreateZReportRequest();
    }
}
