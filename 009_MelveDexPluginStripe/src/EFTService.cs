/*
 * Runs each EFT operation as three steps in a fixed order. A request handler builds the outgoing
 * object, the shared Dal sends it and returns the reply, and a response handler turns that reply
 * into a TransactionResponse. Purchase, refund and void also give the response handler the
 * original request; the last-transaction call has none to give. The pre-auth methods build a
 * TransactionResponse with its parameterless constructor without touching the Dal or the handlers.
 */
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Domain;

namespace MelveDex.Plugin.Stripe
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
            var request = requestHandler.CreatePurchaseRequest(purchaseRequest);
            // The reply is dynamic, so the ProcessPurchaseResponse call below is bound at runtime.
            // Its result stays dynamic until it is converted to TransactionResponse on return, and
            // a binding failure surfaces as an exception that EFT wraps.
            var response = await _dal.SendAndReceiveAsync(request);
            var transactionResponse = responseHandler.ProcessPurchaseResponse(response, purchaseRequest);
            return transactionResponse;
        }

        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateRefundRequest(refundRequest);
            var response = await _dal.SendAndReceiveAsync(request);
            var transactionResponse = responseHandler.ProcessRefundResponse(response, refundRequest);
            return transactionResponse;
        }

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateVoidRequest(voidRequest);
            var response = await _dal.SendAndReceiveAsync(request);
            var transactionResponse = responseHandler.ProcessVoidResponse(response, voidRequest);
            return transactionResponse;
        }

        /// <summary>
        /// Takes no domain request, so the response handler receives only the reply.
        /// </summary>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            var request = requestHandler.CreateGetLastTransactionRequest();
            var response = await _dal.SendAndReceiveAsync(request);
            var transactionResponse = responseHandler.ProcessGetLastTransactionResponse(response);
            return transactionResponse;
        }

        internal async Task CancelAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
        }

        internal async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // Task.Run builds the response with the parameterless constructor on the thread pool;
            // the other three pre-auth methods do the same.
            return await Task.Run(() => new TransactionResponse());
        }

        internal async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            return await Task.Run(() => new TransactionResponse());
        }

        internal async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            return await Task.Run(() => new TransactionResponse());
        }

        internal async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            return await Task.Run(() => new TransactionResponse());
        }
    }
}
