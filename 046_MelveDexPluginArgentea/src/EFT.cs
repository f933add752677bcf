/*
 * Carries out payments, refunds, voids, last-transaction lookups and X and Z reports for the host.
 * Each transaction method first validates the request against this object's capability flags. It
 * then builds a fresh RequestHandler and ResponseHandler, hands both to the EFTService that owns
 * the Dal, and validates the response before returning it. EngineException passes through
 * unchanged. Any other exception is logged and wrapped in an EFTException with code Unknown, with
 * the original kept as the inner exception.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        /// <summary>
        /// These are fixed capability answers, and only IsStandaloneRefund and IsReceiptInResponse
        /// report true. The whole object is passed to the validation calls below.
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
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        /// <summary>
        /// Raised only by PublishProgressUpdate.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IArgenteaMapperService _argenteaMapperService;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Internal, so only code in this assembly, such as EAManagement.GetEFT, can create one.
        /// Each EFT builds one Dal and one EFTService and keeps them for its lifetime.
        /// </summary>
        internal EFT(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            IDal dal = new Dal(_settingsService);
            _eftService = new EFTService(dal);
            _argenteaMapperService = new ArgenteaMapperService();
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            try
            {
                // Validation runs before any handler is built, so a rejected request throws before
                // the payment library is touched.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                // Handlers are created per call. RequestHandler reads settings when it builds the
                // request, so a settings change applies from the next operation on.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);

                TransactionResponse response;
                response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                // Checks the reply against the Purchase type before it reaches the caller.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                // Engine exceptions, including those thrown by the validation services, keep their
                // own type and code.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Follows the same validate, delegate, validate sequence as PurchaseAsync, using the
        /// refund validators.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);

                TransactionResponse response;
                response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        /// <summary>
        /// Follows the same sequence as PurchaseAsync, checking the reply against
        /// TransactionType.Void.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);
                TransactionResponse response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return response;
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// Fetches the stored result of the last transaction, then waits SettingType.DelayValue
        /// seconds (a setting of 3 waits three seconds) before validating it.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);
                TransactionResponse response = await _eftService.GetTransactionResponseAsync(requestHandler, responseHandler);
                await Task.Delay(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.DelayValue)));
                
                // The transaction type isn't known in advance, so the response is checked against
                // the type it reports itself.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType , this, _pluginLogger.GetLogHandle());

                return response;
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransactionAsync: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        /// <summary>
        /// Uses the same lookup as GetLastTransactionAsync but returns the response's string form
        /// instead of the object.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);
                TransactionResponse response = await _eftService.GetTransactionResponseAsync(requestHandler, responseHandler);
                
                // Pauses for a fixed five seconds by blocking the current thread, whatever the
                // DelayValue setting is.
                System.Threading.Thread.Sleep(5000);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response.ToString();
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Report results are returned without the response validation that transactions go
        /// through.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);

                return await _eftService.XReport(requestHandler, responseHandler);
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        /// <summary>
        /// Differs from XReportAsync only in the EFTService call, where the request handler
        /// supplies CloseSession 1.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_argenteaMapperService, _pluginLogger);

                return await _eftService.ZReport(requestHandler, responseHandler);
            }
			catch (EngineException)
			{
				throw;
			}
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        /// <summary>
        /// Logs each message at DEBUG level before raising ProgressUpdate, which does nothing when
        /// there are no subscribers.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PublishProgressUpdate(): Message=" + message);
            ProgressUpdate?.Invoke(message);
        }
    }
}
