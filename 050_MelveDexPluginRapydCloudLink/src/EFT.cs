/*
 * Exposes a cloud-linked card reader to the payment engine by validating each request, handing it
 * to a single EFTService and validating what comes back. Every operation builds fresh
 * RequestHandler and ResponseHandler objects from the shared settings service and logger, passes
 * them with the store service to the matching EFTService call, then runs
 * TransactionResponseValidationService against this instance's feature flags. EngineException
 * always passes through unchanged. Other failures are logged and wrapped in an EFTException with
 * the Unknown code, except in CancelAsync, which only logs them. Pre-auth update and cancel are
 * refused outright.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using MelveDex.Plugin.RapydCloudLink.Services;
using System.Threading.Tasks;
using System;

namespace MelveDex.Plugin.RapydCloudLink
{
    /// <summary>
    /// EFT Plugin for Rapyd Cloud Link Readers
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, IPreAuth
    {
        /// <summary>
        /// Created once in the constructor and reused by every call, so any state EFTService keeps
        /// lasts as long as this plugin instance.
        /// </summary>
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IStoreService _storeService;
        private readonly ISettingsService _settingsService;
        private readonly IDAL _dal;

        #region IPayFeatureFlag

        /// <summary>
        /// Passed as this instance to both validation services, so these flags shape what requests
        /// and responses are accepted. Only three are true: standalone refund, void of any
        /// transaction and receipt in the response.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;

        #endregion

        #region IPED

        /// <summary>
        /// Both false, so installments are not offered from the POS or the PED.
        /// </summary>
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        #endregion

        /// <summary>
        /// In the shown code this is raised only through PublishProgressUpdate.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// EFTService gets the same logger and data layer that are kept here. Settings and store
        /// services are stored for the per-call handlers and EFTService calls.
        /// </summary>
        internal EFT(IDAL dal, ISettingsService settingsService, IPluginLogger pluginLogger, string id, IStoreService storeService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _storeService = storeService;
            _dal = dal;
            _eftService = new EFTService(pluginLogger, dal);
        }

        /// <summary>
        /// The request is validated before any handler is built, so an invalid request never
        /// reaches the reader. The response is then checked against the Purchase type.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");

            try
            {
                // The logger's underlying Logger handle is passed because the validation services
                // take that type rather than IPluginLogger.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                // A new pair of handlers per call; RequestHandler reads language and timeout from
                // settings each time it builds a request.
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler, _storeService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                // Engine errors are rethrown as they are, so callers see their original code and
                // message rather than a generic Unknown error.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Purchase exception: {ex}");
                // Any other failure becomes Unknown, with the original exception kept as the inner
                // exception for diagnosis.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <summary>
        /// Follows the same validate, send and validate order as PurchaseAsync. The response is
        /// checked against the Refund type.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");

            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler, _storeService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Refund exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <summary>
        /// Follows the same order as PurchaseAsync. RequestHandler also copies the original EFT
        /// transaction id into the reader request as its Uti.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");

            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler, _storeService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Void exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// There is no request to validate here. The response is checked against its own
        /// TransactionType, because the kind of the last transaction is not known in advance.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler, _storeService);
                // This reads response.TransactionType, so a null response throws a
                // NullReferenceException, which the generic catch turns into an EFTException.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last transaction exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        /// <summary>
        /// Fetches the same data as GetLastTransactionAsync and validates it the same way. The text
        /// returned is whatever TransactionResponse.ToString produces.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                 var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler, _storeService);
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last raw transaction exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        /// <summary>
        /// Every exception, including EngineException, is logged and swallowed. The returned task
        /// therefore completes normally whether or not the cancel reached the reader.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                
                await _eftService.CancelAsync(requestHandler, responseHandler, _storeService);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Cancel exception: {ex}");
            }
        }

        /// <summary>
        /// The full request is written at TRACE level before sending. The response is validated
        /// against its own TransactionType.
        /// </summary>
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PreAuth()");
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseRequest: " + purchaseRequest);

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.PreAuthAsync(purchaseRequest, requestHandler, responseHandler, _storeService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"PreAuth Exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", ex);
            }
        }

        /// <summary>
        /// The request is logged at TRACE level before it is sent. Unlike the other transaction
        /// calls, only the handlers are passed to EFTService here.
        /// </summary>
        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "finalizePreAuthRequest: " + finalizePreAuthRequest);

            try
            {
                var requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.FinalizePreAuthAsync(finalizePreAuthRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"FinalizePreAuth Exception: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", ex);
            }
        }

        /// <summary>
        /// The cloud API has no pre-auth update or cancel call.
        /// </summary>
        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UpdatePreAuthAsync()");
            // The method is not async, so the exception is thrown straight from the call rather
            // than stored in a returned task. Callers see it even if they never await.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Updating a pre-auth is not supported");
        }

        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelPreAuthAsync()");
            // Thrown synchronously like UpdatePreAuthAsync, with the NotSupported code so callers
            // can tell it apart from a failed attempt.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Cancelling a pre-auth is not supported");
        }

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message=" + message);
            // The null-conditional invoke makes this a no-op when nothing is subscribed. The
            // message is logged either way.
            this.ProgressUpdate?.Invoke(message);
        }
    }
}
