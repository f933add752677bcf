/*
 * Implements the host's payment-terminal interface for this plugin. The constructor wires the
 * pipeline: a REST client on the configured endpoint, request, response and JSON services, a DAL
 * on top of them, and an EFTService that drives transactions through the DAL. Purchase and cancel
 * each build fresh request and response handlers and a store service over the shared key-value
 * store, then hand them to EFTService. Refund, void and last-transaction calls return an empty
 * validated response, and every capability flag reports false. Progress text from both the DAL and
 * the EFTService is republished through ProgressUpdate.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Blikk.COM.Responses;
using MelveDex.Plugin.Blikk.Services;
using RestSharp;
using System;
using System.Threading.Tasks;
using MelveDex.Plugin.Blikk.Services.JsonService;

namespace MelveDex.Plugin.Blikk
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel
    {
        private IPluginLogger _pluginLogger;
        private ISettingsService _settingsService;
        private EFTService _eftService;
        private IKeyValueStoreService _keyValueStoreService;

        internal IDAL _dal;

        /// <summary>
        /// These are expression-bodied constants; nothing in the class changes them at runtime.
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

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam, ISettingsService settingsService, IPluginLogger pluginLogger, string id)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            // The store is named after the instance id, so stored values are kept apart per
            // instance.
            _keyValueStoreService = new KeyValueStoreService(" MelveDex.Plugin.Blikk-" + id);

            // The base URL is read once here; a changed Endpoint setting takes effect only for a
            // newly built EFT.
            IRestClient iRestClient = new RestClient(_settingsService.GetValueString(SettingType.Endpoint));
            IRequestHandler iRequestHandler = new RequestHandler(_pluginLogger);
            IResponseHandler iResponseHandler = new ResponseHandler(_pluginLogger);
            IJsonService iJsonService = new JsonService(_pluginLogger);

            // The DAL gets its own RequestHandler, used for the timeout cancel, separate from the
            // handlers created per purchase.
            _dal = new DAL(_settingsService, iRestClient, _pluginLogger, iRequestHandler, iResponseHandler, iJsonService);
            _eftService = new EFTService(_pluginLogger, _dal);
            // Both sources feed one handler, so the host sees progress from polling and from the
            // service on the same event.
            _eftService.EftServiceProgressUpdate += PublishProgressUpdate;
            _dal.ProgressUpdateEvent += PublishProgressUpdate;
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest.ToString());
            RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

            // Fresh handlers and a store service are created per call; only the key-value store
            // underneath is shared between calls.
            var requestHandler = new RequestHandler(_pluginLogger);
            var responseHandler = new ResponseHandler(_pluginLogger);
            IStoreService storeService = new StoreService(_keyValueStoreService);
            var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler, storeService);
            // The service's result is checked as a Purchase before it returns to the host.
            TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
            return response;
        }

        public async Task CancelAsync()  
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");
            try
            {
                var requestHandler = new RequestHandler(_pluginLogger);
                var responseHandler = new ResponseHandler(_pluginLogger);
                IStoreService storeService = new StoreService(_keyValueStoreService);

                await _eftService.CancelAsync(requestHandler, responseHandler, storeService);
            }
            catch (EngineException)
            {
                // EngineException passes through unchanged; any other exception is logged and
                // wrapped in an EFTException with code Unknown, keeping the original as the inner
                // exception.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Cancel: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction", ex);
            }
        }
        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest.ToString());
            try
            {
                // No refund is sent; an empty TransactionResponse is validated as a Refund and
                // returned.
                var response = new TransactionResponse();
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                // Task.Run only wraps the ready value, so the catch blocks cover the validation
                // call above, not work inside the task.
                return Task.Run(() => { return response; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest.ToString());
            try
            {
                // As with refund, nothing is sent, and an empty response is validated as a Void.
                var response = new TransactionResponse();
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return Task.Run(() => { return response; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                // No record is looked up; the empty response is validated with
                // TransactionType.Unknown.
                var response = new TransactionResponse();
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown , this, _pluginLogger.GetLogHandle());
                return Task.Run(() => { return response; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            try
            {
                // Always completes with an empty string, so the catch blocks here are never
                // reached.
                return Task.Run(() => { return ""; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + ex.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        /// <summary>
        /// Logs each message before forwarding it; with no subscriber the message is only logged.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
