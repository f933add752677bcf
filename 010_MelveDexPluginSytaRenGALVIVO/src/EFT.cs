using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    /// <summary>
    /// Card-payment front end. Every feature flag below is false, and the validation services
    /// receive this object, so they can check requests and responses against these flags.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED
    {
        private readonly EFTService _eftService;

        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;

        // For notifying the correct POS behavior for cashback to user
        // Is cashback amount input from POS supported?
        public bool IsCashbackFromPOS => false;
        // Is a request to the PED necessary for cashback?
        public bool IsCashbackOnTerminal => false;

        // For notifying the correct POS behavior for tip to user
        // Is tip amount input from POS supported?
        public bool IsTipFromPOS => false;
        // Is a request to the PED necessary for tip?
        public bool IsTipOnTerminal => false;

        // For notifying the correct POS behavior regarding external amounts
        // Is external surcharge amount input from POS supported?
        public bool IsSurchargeFromPOS => false;
        // Is external tax amount input from POS supported?
        public bool IsTaxFromPOS => false;

        // In case the transaction cannot be initiated at PED, is it possible for the payment process to be finished remotely (for example gift card transactions)
        public bool IsManualEntryFromPOS => false;

        // Is MOTO supported from POS?
        public bool IsMOTOFromPOS => false;

        // does the transaction response contain the token for the credit card data
        public bool IsTokenInResponse => false;

        /// <summary>
        /// Reported to the engine through IPayFeatureFlag, together with the other flags.
        /// </summary>
        public bool IsTokenEFT => false;

        // can the refund reference a previously executed sale?
        public bool IsReferencedRefund => false;

        // can a refund be executed as a standalone refund, i.e., without referencing an original sale (this would still require manual card entry)?
        public bool IsStandaloneRefund => false;

        // can a transaction of any type be voided?
        public bool IsVoidAny => false;

        // enables product level blocking rules on the POS
        public bool IsProductLevelBlocking => false;

        // can the payment be made with a voucher?
		public bool IsVoucher => false;
		
		// does the transaction response contain the receipt data
		public bool IsReceiptInResponse => false;

        // is a voided transaction handled as a refund if it cannot be executed as a void?
        public bool IsVoidHandledAsRefund => false;

        // Indicates whether a manual force request will be possible from the cashier's UI to manually enter an approval code if the transaction fails
        public bool IsForceFlagPossible => false;

        // can the installment period be set from POS
        public bool IsInstallmentFromPOS => false;

        // can the installment period be set from PED
        public bool IsInstallmentFromPED => false;

        // progress event from plugin to POS
        public event EFTProgressUpdate ProgressUpdate;

        // constructor
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = dal;
            _eftService = new EFTService(dal);
        }

        // interface method
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(PurchaseAsync)}()");

            // Every call goes through the same order: validate the request, build new handlers,
            // call the service, then validate the response.
            try
            {
                // validate purchase request
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                // instantiate parser and handler service
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // call service method
                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                // validate purchase response
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                // Engine exceptions, which include validation failures, are rethrown unchanged so
                // the engine can see their original type.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Purchase exception: {e}");
                // Any other failure is logged and then wrapped as a GeneralException EFTException,
                // which keeps the original exception as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        // interface method
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(RefundAsync)}()");

            try
            {
                // validate refund request
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                // instantiate parser and handler service
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // call service method
                var response = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);

                // validate refund response
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Refund exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        // interface method
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(VoidAsync)}()");

            try
            {
                // validate void request
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

                // instantiate parser and handler service
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // call service method
                var response = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);

                // validate void response
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Void exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        // interface method
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetLastTransactionAsync)}()");

            try
            {
                // instantiate parser and handler service
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // call service method
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // validate last transaction response
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Get last transaction exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        // interface method
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetLastRawTransactionDataAsync)}()");

            try
            {
                // instantiate parser and handler service
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // call service method
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // validate last transaction response
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                // Returns whatever TransactionResponse.ToString produces, not the raw bytes from
                // the terminal.
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Get last raw transaction exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
		}

        // local method
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
