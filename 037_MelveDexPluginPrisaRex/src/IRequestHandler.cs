/*
 * Turns MelveDex purchase, refund and void requests into StartTransaction bodies, and builds
 * QueryOrder and Report bodies; all are asynchronous except report creation, which takes no input.
 */
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Requests;

namespace MelveDex.Plugin.PrisaRex
{
    internal interface IRequestHandler
    {
        Task<StartTransaction> CreatePurchaseRequest(PurchaseRequest lsRequest);
        Task<StartTransaction> CreateRefundRequest(RefundRequest lsRequest);
        Task<StartTransaction> CreateVoidRequest(VoidRequest lsRequest);
        Task<QueryOrder> CreateQueryOrderRequest(string transactionNumber, string merchantOrderNumber, TransactionType transType);
        Report CreateReportRequest();
    }
}
