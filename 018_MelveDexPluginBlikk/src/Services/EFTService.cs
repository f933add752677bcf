/*
 * Runs the two payment operations over the network layer. A purchase is turned into an API request
 * and posted, the returned payment id is stored, and the payment is then polled and mapped to a
 * TransactionResponse. A cancel reads that stored id back, posts a cancel request for it and polls
 * the same payment. Both paths let EngineException pass through unchanged. Any other exception is
 * logged and wrapped in an EFTException with an Unknown code.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Blikk.COM.Responses;
using RestSharp;
using System;
using System.Threading.Tasks;
using MelveDex.Plugin.Blikk.Requests;

namespace MelveDex.Plugin.Blikk.Services
{
    /// <summary>
    /// Carries a plain text progress message to subscribers of EftServiceProgressUpdate.
    /// </summary>
    public delegate void EFTPublishProgress(string message);

    internal class EFTService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        public event EFTPublishProgress EftServiceProgressUpdate;
        

        internal EFTService(IPluginLogger pluginLogger, IDAL dal)
        {
            _pluginLogger = pluginLogger;
            _dal = dal;
        }

        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler,
            IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                var uPoSRPurchaseRequest = requestHandler.CreatePurchaseRequest(purchaseRequest);
                _pluginLogger.Log(LoggingLevel.TRACE, uPoSRPurchaseRequest.ToString());

                var postRequestResponse = await _dal.PostPaymentRequest(uPoSRPurchaseRequest);
                var paymentId = responseHandler.ProcessInitiatePaymentResponse(postRequestResponse);
                // The id is stored before polling, so CancelAsync, which reads it from the store,
                // can find this payment while the poll is still being awaited. A later purchase
                // overwrites it.
                storeService.SaveTransactionId(paymentId.Id);
                var pollResponse = await _dal.PollPaymentResult(paymentId);


                return responseHandler.ProcessTransactionResponse(pollResponse, purchaseRequest);
            }
            catch (EngineException)
            {
                // already formed and ready to be passed up
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + e);
                // The original exception is kept as the inner exception of the EFTException.
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the purchase", e);
            }
        }

        internal async Task<TransactionResponse> CancelAsync(IRequestHandler requestHandler,
            IResponseHandler responseHandler, IStoreService storeService)
        {
            try
            {
                PublishProgressUpdate("Canceling");
                var transactionId = storeService.GetTransactionId();
                // No stored id means there is no payment to cancel, so an empty
                // TransactionResponse is returned without any network call. StoreService yields an
                // empty string when nothing was saved.
                if (string.IsNullOrEmpty(transactionId))
                {
                    return new TransactionResponse();
                }
                var request = requestHandler.CreateCancelRequest(transactionId, "Cancel requested");
                var postRequestResponse = await _dal.PostCancelRequest(request);
                // Poll transaction
                var response = await _dal.PollPaymentResult(new PaymentId
                {
                    Id = transactionId
                });
                // Since this is only a status update and not a transaction object the values cannot be retrieved from the transaction and are therefore empty and needs to be defaulted.
                return responseHandler.ProcessTransactionResponse(response, new PurchaseRequest());
            }
            catch (EngineException)
            {
                // already formed and ready to be passed up
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in cancel: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not cancel the transaction", e);
            }
        }

        private void PublishProgressUpdate(string message)
        {
            // The null-conditional call makes publishing a no-op when no handler is subscribed.
            EftServiceProgressUpdate?.Invoke(message);
        }
    }
}
