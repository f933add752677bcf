/*
 * Exposes the terminal's payment, pre-authorisation and closing-report operations to the host.
 * Each public operation follows the same sequence: log, optionally publish a progress message,
 * optionally validate the request, build fresh request and response handlers, delegate to
 * EFTService, and validate the returned transaction. EngineException passes through unchanged, and
 * any other exception is logged and wrapped in an EFTException with code Unknown and the original
 * as inner exception. The feature flags declare what this terminal supports, and the object itself
 * is handed to the validation services.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IPreAuth, IUpdatePreAuth, ICancelPreAuth, IReport
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;
        
        #region Payment Features

        /// <summary>
        /// Fixed capability answers; changing one alters what the host and the validation services
        /// see, not what the terminal can do.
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
        /// <summary>
        /// Refunds are accepted without a reference to an earlier sale.
        /// </summary>
        public bool IsStandaloneRefund => true;
        
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        /// <summary>
        /// Receipts are expected inside the transaction response rather than fetched separately.
        /// </summary>
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        #endregion

        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = dal;
            // EFTService gets the shared Dal, so transaction state such as the last id lives there
            // rather than in this object.
            _eftService = new EFTService(dal, settingsService);
        }

        /// <summary>
        /// Raised synchronously on the calling thread from PublishProgressUpdate; a handler that
        /// throws aborts the operation and is wrapped like any other error.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                // Validation runs before any request is built, so an invalid request never reaches
                // the terminal.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                // Handlers are created per call and hold no state between operations.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);
                
                // The returned transaction is checked against the type that was requested, here
                // Purchase, before the caller sees it.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                // The original exception is kept as the inner exception, and the message is fixed
                // for each operation.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");

            try
            {
                PublishProgressUpdate("Processing refund request");

                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Refund exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");

            try
            {
                // Unlike purchase and refund, a void publishes no progress message before it
                // starts.
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                // The expected type is taken from the response itself, because the caller does not
                // say which kind of transaction was last.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Get last transaction exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                // Returns the response object's string form after the same lookup and validation
                // as GetLastTransactionAsync, not the terminal's JSON body.
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Get last raw transaction exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }
        
        /// <summary>
        /// With no subscribers the message is only written to the trace log.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PublishProgressUpdate(): Message=" + message);
            ProgressUpdate?.Invoke(message);
        }
        
        
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuth()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                // Pre-authorisation reuses the purchase request rules, since it takes the same
                // request type.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.PreAuthAsync(purchaseRequest, requestHandler, responseHandler);
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuth()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                // No request validation runs before the completion; the request goes straight to
                // EFTService.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                var response = await _eftService.PreAuthCompleteAsync(finalizePreAuthRequest, requestHandler, responseHandler);
                
                // The response must validate as a FinalizePreAuth transaction.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuth()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // Increments an existing pre-authorisation; there is no request validation step
                // here.
                var response = await _eftService.PreAuthIncrementAsync(purchaseRequest, requestHandler, responseHandler);
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuth()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // Cancels a pre-authorisation using a void request, without request validation.
                var response = await _eftService.PreAuthCancelAsync(voidRequest, requestHandler, responseHandler);
                
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetZReportAsync()");

            try
            {
                PublishProgressUpdate("Processing Z report");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                // The Z report is built through a receipt handler instead of a response handler,
                // and its result skips transaction validation.
                IReceiptHandler receiptHandler = new ReceiptHandler();
                return await _eftService.ZReportAsync(requestHandler, receiptHandler);
            }
            catch (EngineException e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReportAsync exception: " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReportAsync exception: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        /// <summary>
        /// The terminal's API offers the closing (Z report) alone; it has no report that leaves the
        /// batch open.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "XReportAsync()");
            // The method is not async, so the exception is thrown at the call itself rather than
            // through a faulted task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "X report is not supported by the terminal");
        }

    }
}
