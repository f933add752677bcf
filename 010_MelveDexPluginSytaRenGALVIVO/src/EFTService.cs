/*
 * Runs each EFT operation in the same three steps. An IRequestHandler builds a request object from
 * the domain request, then IDal sends it and returns the reply. Finally an IResponseHandler turns
 * that reply into a TransactionResponse. EFT creates fresh handlers for every call and passes them
 * in, while the IDal is fixed at construction. Any exception from these steps reaches EFT
 * unchanged, and EFT wraps it.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class EFTService
    {
        private readonly IDal _dal;

        internal EFTService(IDal dal)
        {
            _dal = dal;
        }

        /// <summary>
        /// The original PurchaseRequest is also passed to the response handler, so the result can
        /// be built from request data as well as from the terminal's reply.
        /// </summary>
        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create request using handler
            var request = requestHandler.CreatePurchaseRequest(purchaseRequest);

            // send and receive
            var response = await _dal.SendAndReceiveAsync(request);

            // process response
            return responseHandler.ProcessPurchaseResponse(response, purchaseRequest);
        }

        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create request using handler
            var request = requestHandler.CreateRefundRequest(refundRequest);

            // send and receive
            var response = await _dal.SendAndReceiveAsync(request);

            // process response
            return responseHandler.ProcessRefundResponse(response, refundRequest);
        }

        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create request using handler
            var request = requestHandler.CreateVoidRequest(voidRequest);

            // send and receive
            var response = await _dal.SendAndReceiveAsync(request);

            // process response
            return responseHandler.ProcessVoidResponse(response, voidRequest);
        }

        /// <summary>
        /// No domain request exists here, so the response handler gets only the reply, and EFT
        /// validates against the TransactionType found in the returned response.
        /// </summary>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // create request using handler
            var request = requestHandler.CreateGetLastTransactionRequest();

            // send and receive
            var response = await _dal.SendAndReceiveAsync(request);

            // process response
            return responseHandler.ProcessGetLastTransactionResponse(response);
        }
    }
}
