/*
 * Exposes card payment operations to the host for one plugin instance. Each transaction method
 * validates the host's request and builds a fresh request handler, response handler and JSON
 * deserializer. It then delegates the exchange to EFTService and validates the response before
 * returning it. EngineException passes through untouched, while any other failure is logged and
 * wrapped as an EFTException with the Unknown code; CancelAsync is the exception, logging and
 * swallowing everything. Progress messages from EFTService are relayed through ProgressUpdate, and
 * the constant feature flags advertise what the host may send.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RazorPay.Services.JsonDeserializeService;
using MelveDex.Plugin.RazorPay.Services.ReceiptParserService;
using MelveDex.Plugin.RazorPay.Services.RecoveryVaultService;
using System;
using System.Threading.Tasks;
namespace MelveDex.Plugin.RazorPay
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, IReport
    {
        /// <summary>
        /// Shared by all calls on this object; its progress event is wired to PublishProgressUpdate
        /// in the constructor.
        /// </summary>
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IRecoveryVaultService _recoveryVaultService;
        /// <summary>
        /// One receipt parser is reused by every ResponseHandler this instance creates.
        /// </summary>
        private readonly IReceiptParsingService _receiptParsingService;
        private readonly IDal _dal;
        public event EFTProgressUpdate ProgressUpdate;

        internal EFT(IDal dal, ISettingsService settingsService, IRecoveryVaultService recoveryVaultService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _recoveryVaultService = recoveryVaultService;
            _receiptParsingService = new ReceiptParsingService(pluginLogger);
            _dal = dal;

            _eftService = new EFTService(dal, _recoveryVaultService, _settingsService);
            // Subscribed once per EFT; since GetEFT builds a new EFT each time, each instance has
            // its own subscription on its own EFTService.
            _eftService.ProgressUpdateEvent += PublishProgressUpdate;
        }

        #region IPayFeatureFlag
        /// <summary>
        /// Fixed constants: refunds must reference an earlier transaction, voids are allowed and
        /// receipts come back in the response. Cashback, tips, surcharge, tax, manual entry, MOTO,
        /// tokens, vouchers, installments and forced transactions are all switched off.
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
        public bool IsStandaloneRefund => false;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        #endregion

        #region IEFT
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            
            try
            {
                // Validation runs before any network work and receives this instance, which
                // carries the feature flags above; a validation failure leaves through one of the
                // catch blocks below.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                // Handlers are created per call rather than kept as fields, so nothing stored in
                // them carries over between operations.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                TransactionResponse response = await _eftService.PurchaseAsync(purchaseRequest, jsonDeserializerService, requestHandler, responseHandler);
                // The response is checked against the Purchase type; a failed check goes through
                // the same catch blocks as a failed exchange.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // EngineException is rethrown as is, so its code and message reach the host
                // unchanged instead of being recast as Unknown.
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure is logged with its full text and wrapped so the host sees
                // one EFTException type, with the original kept as the inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");

            try
            {
                // Refunds follow the same flow as purchases; only the validator, the service call
                // and the expected response type differ.
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                TransactionResponse response = await _eftService.RefundAsync(refundRequest, jsonDeserializerService, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Refund exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");

            try
            {
                // Same flow as purchase, with void-specific validation and an expected Void
                // response type.
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                TransactionResponse response = await _eftService.VoidAsync(voidRequest, jsonDeserializerService, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                TransactionResponse response = await _eftService.GetLastTransactionAsync(jsonDeserializerService, requestHandler, responseHandler);
                // A lookup has no expected type, so the response is validated against the type it
                // reports itself; a null response throws NullReferenceException here and is
                // wrapped as Unknown.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Get last transaction exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                // Performs the same lookup and validation as GetLastTransactionAsync and returns
                // the string form of the resulting response object, not the body received over
                // HTTP.
                TransactionResponse response = await _eftService.GetLastTransactionAsync(jsonDeserializerService, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Get last raw transaction exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }
        #endregion

        #region IReport
        /// <summary>
        /// Only the shift summary (Z report) is offered by this service; an X report is not.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "XReportAsync()");
            // Thrown synchronously because the method is not async, so callers see it at the call
            // rather than through a faulted task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "XReport is not supported by RazorPay");
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ZReport Exception: ");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);
                IJsonDeserializerService jsonDeserializerService = new JsonDeserializerService(_pluginLogger);

                // Unlike the transaction methods, the report result is returned without response
                // validation.
                return await _eftService.GetReportAsync(jsonDeserializerService, requestHandler, responseHandler);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReport Exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
        }
        #endregion

        #region ICancel
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");

            try
            {
                // No deserializer is created because cancel returns nothing to the host.
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_receiptParsingService, _settingsService, _pluginLogger);

                await _eftService.CancelAsync(requestHandler, responseHandler);
            }
            catch (Exception ex)
            {
                // All exceptions, EngineException included, are logged and swallowed, so a failed
                // cancel is visible only in the log.
                _pluginLogger.Log(LoggingLevel.ERROR, "Cancel exception: " + ex);
                // Cancel does not return EftException
            }
        }
        #endregion

        /// <summary>
        /// Handler for EFTService's progress event: logs each message, then forwards it to host
        /// subscribers; with none attached it is only logged.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message=" + message);
            ProgressUpdate?.Invoke(message);
        }
    }
}
