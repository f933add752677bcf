using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nepting.Services;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Interaction;

namespace MelveDex.Plugin.Nepting
{
    internal class EFTService
    {
        private readonly IDal _dal;
        private readonly IStoreService _storeService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IInteractionService _interactionService;
        private readonly ISettingsService _settingsService;

        internal EFTService(IDal dal, IStoreService storeService, IPluginLogger pluginLogger, IInteractionService interactionService, ISettingsService settingsService)
        {
            _dal = dal;
            _pluginLogger = pluginLogger;
            _storeService = storeService;
            _interactionService = interactionService;
            _settingsService = settingsService;
        }

        #region MelveDex.Domain.Plugin.IEFT interface adaption

        /// <summary>
        /// Validates the login token and logs in if token expired
        /// </summary>
        /// <param name="requestHandler">Interface for Creating a Request Object</param>
        /// <param name="responseHandler">Interface for Processing a response</param>
        /// <param name="loginService">Interface for logging in</param>
        /// <param name="force">Boolean to force login if needed</param>
        internal async Task ValidateTokenAsync(IRequestHandler requestHandler, IResponseHandler responseHandler, ILoginService loginService, Boolean force = false)
        {
            // The force flag is passed straight to the login service, which decides whether to log
            // in again.
            await loginService.LoginAsync(requestHandler, responseHandler, force);
        }
        /// <summary>
        /// Process a purchase request
        /// </summary>
        /// <param name="purchaseRequest">Purchase request containing the data sent by Engine</param>
        /// <param name="requestHandler">Interface for Creating a Request Object</param>
        /// <param name="responseHandler">Interface for Processing a response</param>
        /// <returns>Returns a TransactionResponse</returns>
        internal async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            //Trap the exceptions so we can add context for Engine
            try
            {
                //store the data
                String transactionId = purchaseRequest.TransactionId;
                // The reference id and the type are stored before anything is sent. That way the
                // stored transaction data records this attempt even if the send fails.
                StoreData storeData = new StoreData
                {
                    RefTransactionId = transactionId,
                    TransactionType = TransactionType.Purchase
                };
                _storeService.SaveTransactionData(storeData);

                //Do the Nepting Transaction
                TransactionRequest transactionRequest = requestHandler.CreatePurchaseRequest(purchaseRequest, _storeService);
                // The order is fixed. First send the request, then relay any terminal prompts
                // until the final response, then ask about printing, then map the result. The
                // print flags must exist before the receipts are built.
                NeptingResponse responseObject = await _dal.SendAndReceiveAsync(transactionRequest, _storeService);

                //Handle the acknowledgement
                responseObject = await _interactionService.HandleInteractionAcknowledgment(requestHandler, responseHandler, responseObject);

                //Process the final response
                PrintAnswer printAnswer = await _interactionService.HandlePrintAcknowledgment(requestHandler, responseHandler, _settingsService, responseObject);
                return responseHandler.ProcessPurchaseResponse(responseObject, purchaseRequest, _storeService, printAnswer);
            }
            catch (EngineException)
            {
                //This exception is already new Engine friendly, so re-throwing
                throw;
            }
            catch(Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex);
                // Any error that is not an EngineException is logged and wrapped in an
                // EFTException. The original error is kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <summary>
        /// Process a refund request
        /// </summary>
        /// <param name="refundRequest">Refund request containing the data sent by Engine</param>
        /// <param name="requestHandler">Interface for Creating a Request Object</param>
        /// <param name="responseHandler">Interface for Processing a response</param>
        /// <returns>Returns a TransactionResponse</returns>
        internal async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            //Trap the exceptions so we can add context for Engine
            try
            {
                //store the data
                String transactionId = refundRequest.TransactionId;
                StoreData storeData = new StoreData
                {
                    RefTransactionId = transactionId,
                    TransactionType = TransactionType.Refund
                };
                // The data is stored before sending, as in PurchaseAsync, with the type set to
                // Refund.
                _storeService.SaveTransactionData(storeData);

                //Do the Nepting Transaction
                TransactionRequest transactionRequest = requestHandler.CreateRefundRequest(refundRequest, _storeService);
                NeptingResponse responseObject = await _dal.SendAndReceiveAsync(transactionRequest, _storeService);

                //Handle the acknowledgement
                responseObject = await _interactionService.HandleInteractionAcknowledgment(requestHandler, responseHandler, responseObject);

                //Process the final response
                PrintAnswer printAnswer = await _interactionService.HandlePrintAcknowledgment(requestHandler, responseHandler, _settingsService, responseObject);
                return responseHandler.ProcessRefundResponse(responseObject, refundRequest, _storeService, printAnswer);
            }
            catch (EngineException)
            {
                //This exception is already new Engine friendly, so re-throwing
                throw;
            }
            catch(Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <summary>
        /// Process a void request
        /// </summary>
        /// <param name="voidRequest">Void request containing the data sent by Engine</param>
        /// <param name="requestHandler">Interface for Creating a Request Object</param>
        /// <param name="responseHandler">Interface for Processing a response</param>
        /// <returns>Returns a TransactionResponse</returns>
        internal async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest, IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            //Trap the exceptions so we can add context for Engine
            try
            {
                //store the data
                String transactionId = voidRequest.TransactionId;
                // The data is stored before sending, with the type set to Void. A missing original
                // transaction id throws while the request is being built. That happens after this
                // save and is wrapped in an EFTException.
                StoreData storeData = new StoreData
                {
                    RefTransactionId = transactionId,
                    TransactionType = TransactionType.Void
                };
                _storeService.SaveTransactionData(storeData);

                //Do the Nepting Transaction
                TransactionRequest transactionRequest = requestHandler.CreateVoidRequest(voidRequest, _storeService);
                NeptingResponse responseObject = await _dal.SendAndReceiveAsync(transactionRequest, _storeService);

                //Handle the acknowledgement
                responseObject = await _interactionService.HandleInteractionAcknowledgment(requestHandler, responseHandler, responseObject);

                //Process the final response
                PrintAnswer printAnswer = await _interactionService.HandlePrintAcknowledgment(requestHandler, responseHandler, _settingsService, responseObject);
                return responseHandler.ProcessVoidResponse(responseObject, voidRequest, _storeService, printAnswer);
            }
            catch (EngineException)
            {
                //This exception is already new Engine friendly, so re-throwing
                throw;
            }
            catch(Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Void: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// Process a get last transaction request to the EFT terminal
        /// </summary>
        /// <param name="requestHandler">Interface for Creating a Request Object</param>
        /// <param name="responseHandler">Interface for Processing a response</param>
        /// <returns>Returns a TransactionResponse</returns>
        internal async Task<TransactionResponse> GetLastTransactionAsync(IRequestHandler requestHandler, IResponseHandler responseHandler)
        {
            // Unlike the transaction methods, this one neither stores transaction data nor wraps
            // errors. Exceptions reach the caller as they were thrown.
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            //Do the Nepting Transaction
            TransactionRequest transactionRequest = requestHandler.CreateGetLastTransactionRequest();
            NeptingResponse responseObject = await _dal.SendAndReceiveAsync(transactionRequest, _storeService);

            //Handle the acknowledgement
            responseObject = await _interactionService.HandleInteractionAcknowledgment(requestHandler, responseHandler, responseObject);

            //Process the final response
            PrintAnswer printAnswer = await _interactionService.HandlePrintAcknowledgment(requestHandler, responseHandler, _settingsService, responseObject);
            return responseHandler.ProcessGetLastTransactionResponse(responseObject, _storeService, printAnswer);
        }

        #endregion
    }
}
