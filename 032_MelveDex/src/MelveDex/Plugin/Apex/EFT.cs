/*
 * Connects the point-of-sale engine's card-payment interface to the terminal service, with one
 * async method per operation: purchase, refund, void, last-transaction lookup, and Z and X
 * reports. Each operation follows the same path: log, publish a progress message, validate the
 * request if there is one, build a fresh request/response handler pair, await the shared service,
 * and for transactions validate the response. Progress messages raised by the service are
 * forwarded through the same ProgressUpdate event as this class's own messages. Engine exceptions
 * pass through unchanged, and any other exception is logged and wrapped as an EFTException with
 * code Unknown.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Apex.Services;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Apex
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        /// <summary>
        /// Created once per EFT instance and shared by every operation, so all calls go through the
        /// same service and its single progress subscription.
        /// </summary>
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Constant capability flags: only referenced refunds, standalone refunds and voiding any
        /// transaction report true. The validators receive this instance, and with it these flags.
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
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => false;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        /// <summary>
        /// Raised only through PublishProgressUpdate, for both this class's stage messages and
        /// those forwarded from the service.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Internal, so only code in this assembly can construct the plugin. The logger and
        /// settings given here are reused by every handler pair created later.
        /// </summary>
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger, IStoreService storeService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _eftService = new EFTService(dal, pluginLogger, storeService);
            // Without this subscription, progress reported inside the service would never reach
            // ProgressUpdate subscribers.
            _eftService.EftServiceProgressUpdate += PublishProgressUpdate;
        }

        /// <summary>
        /// Returns the service's purchase response only after it passes validation as a Purchase. A
        /// request that fails validation never reaches the service.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");

            try
            {
                PublishProgressUpdate("Processing purchase request");

                // Runs before any handler is built, so an invalid request throws here without any
                // terminal call.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
 
                // Handlers are built fresh for each call, and they read settings when each request
                // is created, so a settings change applies to the next operation.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse purchaseResponse =
                    await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);
                // Checks the response against the Purchase type. A failure here is thrown after
                // the terminal has already answered.
                TransactionResponseValidationService.ValidateTransactionResponse(purchaseResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return purchaseResponse;
            }
            catch (EngineException)
            {
                // A bare throw keeps the original stack trace and lets engine errors through
                // unwrapped. Only the first matching catch runs, so these never reach the general
                // handler below.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                // Every other exception is logged with its full text and replaced by an
                // EFTException that keeps the original as its inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Same pipeline as PurchaseAsync, validating the request as a refund and the response
        /// against the Refund type.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");

            try
            {
                PublishProgressUpdate("Processing refund request");

                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                
                TransactionResponse refundResponse =
                    await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(refundResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                
                return refundResponse;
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

        /// <summary>
        /// Same pipeline as PurchaseAsync, validating the request as a void and the response
        /// against the Void type.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");

            try
            {
                PublishProgressUpdate("Processing void request");

                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse voidResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(voidResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                
                return voidResponse;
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

        /// <summary>
        /// Takes no request, so there is nothing to validate before the call. The service builds
        /// the enquiry itself from the stored last transaction.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            try
            {
                PublishProgressUpdate("Getting last transaction");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse lastTransactionResponse = 
                    await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                // No expected type is known in advance, so the response is checked against the
                // type it reports itself.
                TransactionResponseValidationService.ValidateTransactionResponse(lastTransactionResponse, lastTransactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                
                return lastTransactionResponse;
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
        
        /// <summary>
        /// Runs the same lookup and validation as GetLastTransactionAsync but returns text instead
        /// of the response object.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

            try
            {
                PublishProgressUpdate("Getting transaction");
                
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                TransactionResponse lastTransactionResponse = 
                    await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(lastTransactionResponse, lastTransactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                
                // The returned text is whatever the response type's ToString produces.
                return ((object)lastTransactionResponse).ToString();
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
        /// Reports are returned straight from the service without response validation; only
        /// exceptions are handled here.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SettlementAsync()");

            try
            {
                PublishProgressUpdate("Processing Z report");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                return await _eftService.ZReportAsync(requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReport Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }
        
        /// <summary>
        /// Same flow as ZReportAsync, calling the service's X-report operation.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SettlementAsync()");

            try
            {
                PublishProgressUpdate("Processing X report");

                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);
                return await _eftService.XReportAsync(requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "XReport Exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        /// <summary>
        /// Public so it can also serve as the service's event handler. The null-conditional invoke
        /// means that with no subscribers the message is only logged.
        /// </summary>
        public void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PublishProgressUpdate(): Message=" + message);
            ProgressUpdate?.Invoke(message);
        }
    }
}
