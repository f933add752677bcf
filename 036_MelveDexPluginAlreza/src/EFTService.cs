/*
 * Runs every terminal operation as the same three steps: the caller's request handler builds a
 * Contracts.Request, the IDal held since construction sends it and awaits a TransactionResult, and
 * the caller's response handler turns that result into a TransactionResponse or ReportResponse.
 * The handlers are passed on each call, so the IDal is the only state the service keeps.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza.Contracts;

namespace MelveDex.Plugin.Alreza
{
    internal class EFTService
    {
        private readonly IDal _dal;

        internal EFTService(IDal dal)
        {
            _dal = dal;
        }

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var enc_pr = requestHandler.CreatePurchaseRequest(purchaseRequest);
            var transactionResult = await _dal.SendAndReceiveAsync(enc_pr);
            return responseHandler.ProcessResponse(transactionResult, purchaseRequest);
        }

        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateRefundRequest(refundRequest);
            var transactionResult = await _dal.SendAndReceiveAsync(request);

            return responseHandler.ProcessResponse(transactionResult, refundRequest);
        }

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateVoidRequest(voidRequest);
            var transactionResult = await _dal.SendAndReceiveAsync(request);

            return responseHandler.ProcessResponse(transactionResult, voidRequest);
        }

        /// <summary>
        /// The last-transaction request carries no identifiers, so the caller supplies the type, id
        /// and currency of the transaction it last sent.
        /// </summary>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, TransactionType lastTransactionType, string lastTransactionId, CurrencyCode lastCurrencyCode)
        {
            var requestObject = requestHandler.CreateGetLastTransactionRequest();
            var transactionResult = await _dal.SendAndReceiveAsync(requestObject);
            // ResponseHandler maps a plain BaseRequest by reading this string, so a
            // lastTransactionType of Purchase becomes "Purchase", which matches PURCHASE
            // case-insensitively.
            transactionResult.TransactionTypeAsReadable = lastTransactionType.ToString();
            // The request must be exactly BaseRequest, because ProcessResponse compares concrete
            // types and throws for any subclass it does not list.
            return responseHandler.ProcessResponse(transactionResult, new BaseRequest {TransactionId = lastTransactionId, AmountBreakdown = new AmountBreakdown{CurrencyCode = lastCurrencyCode}});
        }
        
        internal async Task<ReportResponse> GetZReport(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var requestObject = requestHandler.CreateZReportRequest();
            var transactionResult = await _dal.SendAndReceiveAsync(requestObject);
            
            // The built request is passed back so that its ReceiptType labels the parsed report.
            return responseHandler.ProcessReportResponse(transactionResult, requestObject);
        }
    }
}
