/*
 * Carries out each transaction as a single request-response exchange over the shared Dal. The
 * request handler turns the domain request into an untyped object, SendAndReceiveAsync delivers it
 * and returns the raw reply, and the response handler maps that reply, together with the original
 * request, to a TransactionResponse. Handlers are supplied by the caller on every call, so this
 * class keeps only the Dal. X and Z reports do not touch the Dal.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Core;
    using MelveDex.Domain.EFT;
    using System.Threading.Tasks;

    internal class EFTService
    {
        private readonly IDal _dal;

        internal EFTService(IDal dal)
        {
            this._dal = dal;
        }

        internal async Task<TransactionResponse> PurchaseAsync(
            PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            object requestObject = requestHandler.CreatePurchaseRequest(purchaseRequest);

            // There is one awaited SendAndReceiveAsync per transaction, and whatever the Dal
            // returns, including null, goes straight to the response handler unchecked.
            object responseObject = await this._dal.SendAndReceiveAsync(requestObject);

            return responseHandler.ProcessPurchaseResponse(responseObject, purchaseRequest);
        }

        internal async Task<TransactionResponse> RefundAsync(
            RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            object requestObject = requestHandler.CreateRefundRequest(refundRequest);

            object responseObject = await this._dal.SendAndReceiveAsync(requestObject);

            return responseHandler.ProcessRefundResponse(responseObject, refundRequest);
        }

        internal async Task<TransactionResponse> VoidAsync(
            VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            object requestObject = requestHandler.CreateVoidRequest(voidRequest);

            object responseObject = await this._dal.SendAndReceiveAsync(requestObject);

            return responseHandler.ProcessVoidResponse(responseObject, voidRequest);
        }

        internal async Task<TransactionResponse> GetLastTransactionAsync(
            IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            object requestObject = requestHandler.CreateGetLastTransactionRequest();

            object responseObject = await this._dal.SendAndReceiveAsync(requestObject);

            // This query has no originating request, so the response handler gets only the raw
            // reply.
            return responseHandler.ProcessGetLastTransactionResponse(responseObject);
        }

        public async Task<ReportResponse> XReportAsync(ReportRequest reportRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // All three arguments are ignored; Task.Run yields a new, empty ReportResponse from
            // the thread pool.
            return await Task.Run(() =>
            {
                return new ReportResponse();
            });
        }

        public async Task<ReportResponse> ZReportAsync(ReportRequest reportRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            return await Task.Run(() =>
            {
                return new ReportResponse();
            });
        }
    }
}
