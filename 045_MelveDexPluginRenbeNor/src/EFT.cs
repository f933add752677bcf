/*
 * Carries out card payment operations for the POS through an EFTService that this object creates
 * and owns. Purchase, refund, void and last-transaction calls all follow the same steps: validate
 * the request where there is one, create fresh request and response handlers, delegate to
 * EFTService, and check the response against the expected transaction type. EngineException passes
 * through unchanged. Any other exception is logged and rethrown as an EFTException with the
 * Unknown code and the original as its inner exception. The constant capability flags are exposed
 * on this object, which is handed to every validation call. Progress messages from EFTService are
 * relayed through ProgressUpdate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;
using MelveDex.Plugin.RenbeNor.RequestHandler;
using MelveDex.Plugin.RenbeNor.ResponseHandler;
using MelveDex.Plugin.RenbeNor.Services;

namespace MelveDex.Plugin.RenbeNor
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IVerification, IReport
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// The flags are fixed per class and don't depend on settings. Only standalone refunds,
        /// void of any transaction, receipts in the response and void-as-refund are reported as
        /// supported.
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
        /// Refunds are accepted without a reference to the original transaction, while referenced
        /// refunds are reported as unsupported.
        /// </summary>
        public bool IsStandaloneRefund => true;

        public bool IsVoidAny => true;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => true;

        /// <summary>
        /// Together with IsVoidAny, this reports that any transaction can be voided and that the
        /// void is carried out as a refund.
        /// </summary>
        public bool IsVoidHandledAsRefund => true;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Raised by PublishProgressUpdate with each message text coming from EFTService. Without
        /// subscribers the messages are only logged.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;
        
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _eftService = new EFTService(dal, pluginLogger, settingsService);
            // Each EFT has its own EFTService, so progress from one EFT's transactions is never
            // published through another EFT's event.
            _eftService.ProgressUpdate += PublishProgressUpdate;
        }
        
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseAsync()");
            try
            {
            
                // Validation runs before any handler is created or EFTService is called, so a
                // rejected request never reaches the terminal code. What it throws is then sorted
                // by the catch clauses below.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this,
                    _pluginLogger.GetLogHandle());
                // New handlers for every call, so no handler state carries over from one
                // transaction to the next.
                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);
                // The response is checked as a Purchase after the terminal exchange. If this check
                // throws, the caller gets the exception instead of the response.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged with its full details and wrapped, so callers only
                // see EngineException or EFTException from this method.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Purchase exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"RefundAsync()");
            try
            {
                // Runs the same sequence as PurchaseAsync, with refund-specific validation before
                // the exchange and a Refund check after it.
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Refund exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the refund", e);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"VoidAsync()");
            try
            {
                // Runs the same sequence as PurchaseAsync, with void-specific validation before
                // the exchange and a Void check after it.
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Void exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// There is no request to validate. The response is checked against its own
        /// TransactionType, since the kind of the last transaction isn't known beforehand. A null
        /// response fails on that property and ends up wrapped as EFTException by the general
        /// catch.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");
            try
            {

                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType,
                    this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last transaction exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last transaction", e);
            }
        }

        /// <summary>
        /// Fetches and validates exactly as GetLastTransactionAsync does, then returns the text
        /// that TransactionResponse.ToString produces for the response.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastRawTransactionDataAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType,
                    this,
                    _pluginLogger.GetLogHandle());
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last raw transaction exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Only a response handler is built. The check uses TransactionType.Unknown, since a
        /// verification has no transaction type of its own.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"VerifyAsync()");
            try
            {
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.VerifyAsync(responseHandler, verifications);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown, this,
                    _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Purchase exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// The method isn't async, so the exception is thrown synchronously at the call instead of
        /// coming out of an awaited task.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "XReportAsync - RenbeNor does not support mid day reports");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "RenbeNor does not support mid day reports");
        }

        /// <summary>
        /// The handlers are built in the reverse order but passed in the usual
        /// request-then-response order. Unlike the transaction methods, the report result is
        /// returned without a validation step.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetZReportAsync()");
            try
            {
                IResponseHandler responseHandler = new ResponseHandler.ResponseHandler(_settingsService, _pluginLogger);
                IRequestHandler requestHandler = new RequestHandler.RequestHandler(_settingsService, _pluginLogger);

                return await _eftService.ZReport(requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"ZReport Exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete Z-report", e);
            }
        }

        /// <summary>
        /// The sender is ignored. Subscribers receive only the message text, and the log entry is
        /// written before they run.
        /// </summary>
        public void PublishProgressUpdate(object sender, string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PublishProgressUpdate(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
