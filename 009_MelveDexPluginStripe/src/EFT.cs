/*
 * Carries out payment operations for the host through the shared Dal. Purchase, refund and void
 * first validate the request. Every transaction method then creates fresh request and response
 * handlers, runs the matching EFTService call, and validates the resulting TransactionResponse
 * before returning it. EngineException passes through untouched. Any other exception is logged at
 * ERROR and rethrown as an EFTException with code Unknown, keeping the original as the inner
 * exception. CancelAsync differs: it logs and swallows every failure. The capability flags are all
 * false, and this instance is handed to both validation services.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Stripe
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, IPreAuth, IUpdatePreAuth, ICancelPreAuth
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;

        #region implement IPayFeatureFlag
        /// <summary>
        /// Each flag is a constant false; the validation calls below receive this instance
        /// alongside the request or response.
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
        public bool IsStandaloneRefund => false;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => false;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        #endregion

        /// <summary>
        /// Raised with each progress message through PublishProgressUpdate; every EFT instance
        /// keeps its own subscriber list.
        /// </summary>
        public event EFTProgressUpdate? ProgressUpdate;

        /// <summary>
        /// EAManagement.GetEFT creates these with its own Dal, settings and logger, so several EFT
        /// instances can share one Dal.
        /// </summary>
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = dal;
            // Each EFT owns its own EFTService, but each wraps the shared dal, so all instances
            // send through the same Dal object.
            _eftService = new EFTService(dal);
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            try
            {
                // Validation runs before any handler is built or the Dal is called, so a rejected
                // request never reaches SendAndReceiveAsync. Whatever it throws follows the catch
                // rules below.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                // Handlers are created per call and hold only the settings service and logger, so
                // no request state carries over between transactions.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                // EFTService builds the request, sends it through the shared Dal, and has
                // ResponseHandler build a TransactionResponse from the reply and this same
                // request.
                var transactionResponse = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);
                // Checked against TransactionType.Purchase, the operation that was requested,
                // instead of the type the response reports.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                // C# requires this narrower clause to come before catch (Exception). It lets an
                // EngineException, including one raised by either validator, reach the caller
                // unwrapped with its stack trace.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                // Any other failure becomes an EFTException with code Unknown, keeping the
                // original as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                var transactionResponse = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                // Refund mirrors purchase: the request is validated first and the response is
                // checked against TransactionType.Refund.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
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
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                var transactionResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                // Checked against TransactionType.Void; errors follow the same rethrow-or-wrap
                // rule as purchase.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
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
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                // Awaits EFTService, which asks RequestHandler for the request object, sends it
                // through the shared Dal and lets ResponseHandler build the result.
                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                // There is no request to validate. The response is checked against its own
                // TransactionType because the last transaction may be of any kind. A null response
                // would throw NullReferenceException here, which is then wrapped as an
                // EFTException with code Unknown.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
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
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                // Uses the same EFTService call and validation as GetLastTransactionAsync; only
                // the final step differs.
                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                // The string is TransactionResponse.ToString() of the processed response.
                return transactionResponse.ToString();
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

        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                await _eftService.CancelAsync(requestHandler, responseHandler);
            }
            catch (Exception e)
            {
                // There is no EngineException clause, so every failure, EngineException included,
                // is logged and dropped, and the returned task completes without error.
                _pluginLogger.Log(LoggingLevel.ERROR, "Cancel exception: " + e);
            }
        }

        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PreAuth()");
            // The whole request is written at DEBUG through its ToString. The pre-auth methods do
            // no request validation before calling EFTService.
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest);
            try 
            { 
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                var transactionResponse = await _eftService.PreAuthAsync(purchaseRequest, requestHandler, responseHandler);

                // Validated against the type the response itself carries, as in the other pre-auth
                // methods, rather than against a fixed type as in purchase.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            } 
            catch (EngineException) 
            {
                throw;
            } 
            catch (Exception e) 
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PreAuth Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", e);
            }
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "finalizePreAuthRequest: " + finalizePreAuthRequest);
            try 
            { 
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Takes a dedicated FinalizePreAuthRequest, unlike update and cancel, which reuse
                // PurchaseRequest and VoidRequest.
                var transactionResponse = await _eftService.FinalizePreAuthAsync(finalizePreAuthRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            } 
            catch (EngineException) 
            {
                throw;
            } 
            catch (Exception e) 
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "FinalizePreAuth Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", e);
            }
        }

        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UpdatePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest);
            try 
            { 
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Update reuses PurchaseRequest as its input type; the response is validated
                // against its own TransactionType.
                var transactionResponse = await _eftService.UpdatePreAuthAsync(purchaseRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            } 
            catch (EngineException) 
            {
                throw;
            } 
            catch (Exception e) 
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "UpdatePreAuth Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not update the pre-auth", e);
            }
        }

        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelPreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest);
            try 
            { 
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Cancelling a pre-auth takes a VoidRequest, yet it goes to
                // EFTService.CancelPreAuthAsync, not the void path.
                var transactionResponse = await _eftService.CancelPreAuthAsync(voidRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            } 
            catch (EngineException) 
            {
                throw;
            } 
            catch (Exception e) 
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "CancelPreAuth Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth", e);
            }
        }

        /// <summary>
        /// Progress messages are logged at INFO level before the event is raised; a null
        /// message is passed on as it is.
        /// </summary>
        private void PublishProgressUpdate(string? message)
        {
            // String concatenation treats null as empty, so a null message logs as
            // "PublishProgressUpdate(): Message=".
            _pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message=" + message);
            // With no subscribers, the message is only logged.
            ProgressUpdate?.Invoke(message);
        }
    }
}
