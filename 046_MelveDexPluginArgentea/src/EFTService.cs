/*
 * Runs each EFT operation as three steps in a fixed order. First, the request handler builds an
 * ArgenteaRequest. Next, the DAL sends it and returns the raw reply string. Finally, the response
 * handler parses that string into a TransactionResponse or a ReportResponse. The handlers are
 * passed in on each call, while the DAL is fixed at construction. Purchase, refund and void go
 * through the base call, while last-transaction status, the X report and the Z report each use
 * their own DAL call.
 */
using MelveDex.Domain.EFT;
using MelveDex.Core;
using System.Threading.Tasks;
using System;

namespace MelveDex.Plugin.Argentea
{
    internal class EFTService
    {
        private readonly IDal _dal;

        internal EFTService(IDal dal)
        {
            _dal = dal;
        }

        /// <summary>
        /// Passed as the method argument of the DAL call for the matching operation.
        /// </summary>
        const string Purchase = "PagamentoPlus";
        const string Refund = "RefundTCP";
        const string Void = "StornoPlus";
        const string LastTransStatus = "GetLastResponse";
        const string ReportX = "RichiestaTotaliHost";
        const string Chiusura = "Chiusura";

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreatePurchaseRequest(purchaseRequest);
            var response = await _dal.ExecuteBaseCallAsync(request, Purchase);
            var transactionResponse = responseHandler.ProcessPurchaseResponse(response, purchaseRequest);
            return transactionResponse;
        }

        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateRefundRequest(refundRequest);
            var response = await _dal.ExecuteBaseCallAsync(request, Refund);
            var transactionResponse = responseHandler.ProcessRefundResponse(response, refundRequest);
            return transactionResponse;
        }

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateVoidRequest(voidRequest);
            var response = await _dal.ExecuteBaseCallAsync(request, Void);
            // Same flow as purchase; the void request is passed on to the response handler along
            // with the raw reply.
            var TransactionResponse = responseHandler.ProcessVoidResponse(response, voidRequest);
            return TransactionResponse;
        }

        internal async Task<TransactionResponse> GetTransactionResponseAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateGetLastTransRequest();
            // No domain request exists here: the request factory takes no argument, and the reply
            // is parsed without an originating request.
            var response = await _dal.ExecuteGetLastCallAsync(request, LastTransStatus);
            var TransactionResponse = responseHandler.ProcessGetLastTransResponse(response);
            return TransactionResponse;
        }

        internal async Task<ReportResponse> XReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateXReportRequest();
            var response = await _dal.ExecuteReportCallAsync(request, ReportX);
            var reportResponse = responseHandler.ProcessXReportAsyncResponse(response);
            return reportResponse;
        }

        internal async Task<ReportResponse> ZReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateZReportRequest();
            // The Z report is the only operation sent through the end-of-day DAL call.
            var response = await _dal.ExecuteEODCallAsync(request, Chiusura);
            var reportResponse = responseHandler.ProcessZReportAsyncResponse(response);
            return reportResponse;
        }
    }
}
