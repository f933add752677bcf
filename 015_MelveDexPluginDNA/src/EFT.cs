using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.DNA.Services;

namespace MelveDex.Plugin.DNA
{
    /// <summary>
    /// Each Is* flag tells the host what the POS may send or expect; the host checks requests
    /// against these flags, so changing one changes which requests are accepted.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel
    {
        #region fields

        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;
        private readonly IValidation _validation;
        private readonly IKeyValueStoreService _keyValueStoreService;
        private readonly IStoreService _storeService;

        public bool IsCashbackFromPOS => false;

        public bool IsCashbackOnTerminal => false;

        public bool IsTipFromPOS => false;

        public bool IsTipOnTerminal => false;

        public bool IsSurchargeFromPOS => false;

        public bool IsTaxFromPOS => false;

        public bool IsManualEntryFromPOS => false;

        /// <summary>
        /// MOTO is the only POS-side entry mode reported; cashback, tip, surcharge and manual entry
        /// are not.
        /// </summary>
        public bool IsMOTOFromPOS => true;

        public bool IsTokenInResponse => false;

        public bool IsTokenEFT => false;

        public bool IsReferencedRefund => false;

        /// <summary>
        /// Refunds are standalone only; no reference to an earlier transaction is used.
        /// </summary>
        public bool IsStandaloneRefund => true;

        public bool IsVoidAny => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        /// <summary>
        /// Receipts are built from the terminal's response, so the host does not need to print its
        /// own.
        /// </summary>
        public bool IsReceiptInResponse => true;

        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;

        #endregion

        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger, string id)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = dal;
            _validation = new Validation();
            // The store name begins with a space; data saved under this name is only found by the
            // exact same string.
            _keyValueStoreService = new KeyValueStoreService(" MelveDex.Plugin.DNA-"+id);
            _storeService = new StoreService(_keyValueStoreService);
            _eftService = new EFTService(dal, pluginLogger, _storeService, _settingsService);
        }

        #region IEFT

        /// <exception cref="EngineException">Throws <see cref="EngineException"/> to indicate EFT engine exception</exception>
        /// <exception cref="EFTException">Throws <see cref="EFTException"/> in case of unexpected DAL errors</exception>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");

            try
            {
                // -- Checkpoint 1 --
                PublishProgressUpdate("Processing purchase request");

                // -- Checkpoint 2 --
                // Validates the request, and throws a EngineException on validation error
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                // Initializing handlers, for request ning response validation in EFTService
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // -- Checkpoint 3 --
                // Will throw an EngineException if the terminal rejects the request (the request has an error)
                // Will throw a EFTException if DAL communication is unsuccessful
                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                // -- Checkpoint 4 --
                // Through a EngineException if the response from the terminal is not succesful (has an error)
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                // -- Checkpoint 5 --
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Purchase exception: {exception}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", exception);
            }
        }

        /// <exception cref="EngineException">Throws <see cref="EngineException"/> to indicate EFT engine exception</exception>
        /// <exception cref="EFTException">Throws <see cref="EFTException"/> in case of unexpected DAL errors</exception>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");

            try
            {
                // -- Checkpoint 1 --
                PublishProgressUpdate("Processing refund request");

                // -- Checkpoint 2 --
                // Validates the request, and throws a EngineException on validation error
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                // Initializing handlers, for request ning response validation in EFTService
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // -- Checkpoint 3 --
                // Will throw an EngineException if the terminal rejects the request (the request has an error)
                // Will throw a EFTException if DAL communication is unsuccessful
                var response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);

                // -- Checkpoint 4 --
                // Through a EngineException if the response from the terminal is not succesful (has an error)
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                // -- Checkpoint 5 --
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Refund exception: {exception}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", exception);
            }
        }

        /// <exception cref="EngineException">Throws <see cref="EngineException"/> to indicate EFT engine exception</exception>
        /// <exception cref="EFTException">Throws <see cref="EFTException"/> in case of unexpected DAL errors</exception>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // Unlike purchase and refund, no progress update is published before a void.
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");

            try
            {
                // -- Checkpoint 1 --
                // Validates the request, and throws a EngineException on validation error
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

                // Initializing handlers, for request ning response validation in EFTService
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // -- Checkpoint 2 --
                // Will throw an EngineException if the terminal rejects the request (the request has an error)
                // Will throw a EFTException if DAL communication is unsuccessful
                var response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);

                // -- Checkpoint 3 --
                // Through a EngineException if the response from the terminal is not succesful (has an error)
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.EFT.TransactionType.Void, this, _pluginLogger.GetLogHandle());

                // -- Checkpoint 4 --
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Void exception: {exception}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", exception);
            }
        }

        /// <summary>
        /// The transaction type to validate against comes from the response itself, because the
        /// caller does not know it in advance.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            try
            {
                // Initializing handlers, for response validation in EFTService
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // Will throw an EngineException if there is no transaction
                // Will throw a EFTException on error in DAL communication
                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // Through a EngineException if the response from the terminal is not succesful (has an error)
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last transaction exception: {exception}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", exception);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

            try
            {
                // Initializing handlers, for response validation in EFTService
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                IResponseHandler responseHandler = new ResponseHandler(_pluginLogger);

                // Will throw an EngineException if there is no transaction
                // Will throw a EFTException on error in DAL communication
                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // Through a EngineException if the response from the terminal is not succesful (has an error)
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                // Returns the response's ToString text, not the terminal's raw JSON.
                return transactionResponse.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Get last raw transaction exception: {exception}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", exception);
            }
        }

        /// <summary>
        /// Cancel only starts the request and never reports failure; every exception is swallowed
        /// so the caller always sees completion.
        /// </summary>
        public Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CancelAsync()");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger, _validation);
                _eftService.StartCancel(requestHandler);
                return Task.CompletedTask;

            }
            catch (EngineException)
            {
                // do nothing
                return Task.CompletedTask;

            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unknown exception in Cancel: {exception}");
                return Task.CompletedTask;
            }
        }

        #endregion

        #region Events

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PublishProgressUpdate(): Message={message}");
            // Runs subscribers on the calling thread; an exception thrown by a handler falls into
            // the caller's catch and is wrapped as EFTException.
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Shared event for returning progress updates during EFT operations.
        /// A component can subscribe to this event and display/log the updates.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        #endregion
    }
}
