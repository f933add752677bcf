/*
 * Connects the host's EFT, report and transaction-lookup interfaces to EFTService. Every operation
 * builds new request and response handlers and passes them to EFTService. Purchase, refund, void
 * and last-transaction calls also get a StoreService over the one key-value store made in the
 * constructor. Transaction results go through the core response validator before they are
 * returned, and purchase, refund and void check the incoming request first. Progress messages from
 * EFTService and from the DAL both go through PublishProgressUpdate, which drops a message that
 * repeats the previous one before raising ProgressUpdate.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Services;

namespace MelveDex.Plugin.PrisaRex
{
    /// <summary>
    /// One instance serves all six interfaces. Its only mutable state is the event and the last
    /// published message; the services made in the constructor are shared by every call.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IGetTransaction, IReport, IQR

    {
        /// <summary>
        /// Raised with each progress message that gets past the duplicate filter in
        /// PublishProgressUpdate. The null-conditional invoke covers the case where no subscriber
        /// is attached.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Holds the message published last. It starts empty, so the first non-empty message is
        /// always published.
        /// </summary>
        private string _lastMessage = string.Empty;

        /// <summary>
        /// Does the terminal operations. It is created once and used by every call on this
        /// instance.
        /// </summary>
        private readonly EFTService _eftService;

        private readonly IPluginLogger _pluginLogger;

        /// <summary>
        /// Every call's StoreService wraps this same instance, so all calls share one store.
        /// </summary>
        private readonly IKeyValueStoreService _keyValueStoreService;

        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Built from the settings service and handed to every RequestHandler.
        /// </summary>
        private readonly IEncryptionService _encryptionService;

        // API features - configurable settings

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

        /// <summary>
        /// Of the twenty constant flags in this class, only this one and IsStandaloneRefund return
        /// true. So both kinds of refund are advertised, while void-any, tips, cashback, tokens,
        /// installments and the rest are not.
        /// </summary>
        public bool IsReferencedRefund => true;

        public bool IsStandaloneRefund => true;

        public bool IsVoidAny => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => false;

        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;


        // EFT

        public EFT(EAManagement eam, ISettingsService settingsService, IPluginLogger pluginLogger, string id)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            // The store name is built from the plugin name and the id, so EFT instances created
            // with different ids keep separate key-value data.
            _keyValueStoreService = new Core.KeyValueStoreService(" MelveDex.Plugin.PrisaRex" + "-" + id);
            _eftService = new EFTService(_pluginLogger, eam.DAL);
            _encryptionService = new EncryptionService(_settingsService);
            // The service and the DAL report progress through the same handler, so messages from
            // either source share one duplicate filter.
            _eftService.EftServiceProgressUpdate += PublishProgressUpdate;
            eam.DAL.DalProgressUpdate += PublishProgressUpdate;
        }

        /// <summary>
        /// Three steps run in order: request validation, the EFTService purchase, then validation
        /// of the response as a Purchase. The same pattern repeats for refund and void with their
        /// own transaction types.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $@"PurchaseAsync()");

            // Validate purchase request
            Core.RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

            // Handlers are new on every call. Only the key-value store behind StoreService and the
            // encryption service carry over between calls.
            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);
            var storeService = new StoreService(_keyValueStoreService);

            var purchaseResponse = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler, storeService);

            // Validate transaction response
            MelveDex.Core.TransactionResponseValidationService.ValidateTransactionResponse(purchaseResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
            return purchaseResponse;
        }

        /// <summary>
        /// Same flow as PurchaseAsync, but the request is checked by ValidateRefundRequest and the
        /// response is validated as a Refund.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            // Validate refund request
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");
            Core.RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);
            var storeService = new StoreService(_keyValueStoreService);

            var refundResponse = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler, storeService);
            // Validate transaction response
            Core.TransactionResponseValidationService.ValidateTransactionResponse(refundResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
            return refundResponse;
        }

        /// <summary>
        /// Same flow as PurchaseAsync, but the request is checked by ValidateVoidRequest and the
        /// response is validated as a Void.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");
            Core.RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);
            var storeService = new StoreService(_keyValueStoreService);
            var voidResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler, storeService);
            // Validate transaction response
            Core.TransactionResponseValidationService.ValidateTransactionResponse(voidResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
            return voidResponse;
        }

        /// <summary>
        /// There is no request to validate. The response is checked as TransactionType.Unknown
        /// because the caller does not say which kind of transaction it expects.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");

            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);
            var storeService = new StoreService(_keyValueStoreService);

            var lastTransactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler, storeService);
            // Validate transaction response
            Core.TransactionResponseValidationService.ValidateTransactionResponse(lastTransactionResponse, TransactionType.Unknown, this, _pluginLogger.GetLogHandle());
            return lastTransactionResponse;
        }

        /// <summary>
        /// Raw data is not offered, so the returned task completes with an empty string. An
        /// EngineException passes through unchanged; any other exception is logged and wrapped in
        /// an EFTException with code Unknown.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            /*
             * not supported
             */
            _pluginLogger.Log(LoggingLevel.TRACE, $@"GetLastRawTransactionDataAsync()");
            try
            {
                return Task.Run(() => { return ""; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $@"Error in GetLastRawTransactionData: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        /// <summary>
        /// Looks up a transaction by its identifiers, with no StoreService. An EngineException
        /// passes through untouched. Any other failure, including one raised by response
        /// validation, is logged and rethrown as an EFTException with code Unknown, keeping the
        /// original as the inner exception.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $@"GetTransactionAsync()");
            try
            {
                _pluginLogger.Log(LoggingLevel.TRACE, $@"GetLastTransactionAsync()");

                var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
                var responseHandler = new ResponseHandler(_pluginLogger);


                var lastTransaction = await _eftService.GetTransaction(originalIds, requestHandler, responseHandler);
                // Validate transaction response
                Core.TransactionResponseValidationService.ValidateTransactionResponse(lastTransaction, TransactionType.Unknown, this, _pluginLogger.GetLogHandle());
                return lastTransaction;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $@"Error in GetTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
        }

        /// <summary>
        /// Works like GetLastRawTransactionDataAsync. The identifiers passed in are only received;
        /// they are not used.
        /// </summary>
        public Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            /*
             * not supported
             */
            _pluginLogger.Log(LoggingLevel.TRACE, $@"GetRawTransactionAsync()");

            try
            {
                return Task.Run(() =>
                {
                    return "";
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $@"Error in GetRawTransactionData: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", ex);
            }
        }

        /// <summary>
        /// Reports get request and response handlers but no StoreService. The ReportResponse is
        /// returned without response validation.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetXReportAsync()");

            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);

            return await _eftService.XReportAsync(requestHandler, responseHandler);
        }

        /// <summary>
        /// Same flow as XReportAsync, but it calls the Z report on EFTService.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetZReportAsync()");

            var requestHandler = new RequestHandler(_settingsService, _pluginLogger, _encryptionService);
            var responseHandler = new ResponseHandler(_pluginLogger);

            return await _eftService.ZReportAsync(requestHandler, responseHandler);
        }

        /// <summary>
        /// Drops a message equal to the one published last. For the sequence A, A, B the host sees
        /// A then B. Only one message is remembered, so A, B, A publishes all three.
        /// </summary>
        public void PublishProgressUpdate(string message)
        {
            if (message == _lastMessage)
            {
                return;
            }

            // The stored message is updated before the event is raised, so a handler that triggers
            // the same message again is filtered out.
            _lastMessage = message;
            _pluginLogger.Log(LoggingLevel.TRACE, $@"PublishProgressUpdate(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
