/*
 * Implements the host's payment interfaces for this terminal. Each operation validates the host
 * request and passes it, with newly built request and response handlers, to EFTService. It then
 * validates the transaction response before returning it. The feature properties are fixed answers
 * about which options this terminal supports, and the validators receive this object along with
 * the request. Every public operation first publishes the same progress message. It then rethrows
 * EngineException unchanged, and logs any other exception and wraps it in an EFTException with
 * code Unknown.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Tellador.Services;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Tellador
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IGetTransaction, IInstallments
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IDal _dal;
        private readonly IKeyValueStoreService _keyValueStoreService;
        private readonly IStoreService _storeService;

        /// <summary>
        /// Constant flags: tips and standalone refunds are offered, installments come from the
        /// terminal and receipts come back in the response, while cashback, tokens, vouchers, QR
        /// and manual entry are not offered.
        /// </summary>
        public bool IsCashbackFromPOS { get { return false; } }
        public bool IsCashbackOnTerminal { get { return false; } }
        public bool IsTipFromPOS { get { return true; } }
        public bool IsTipOnTerminal { get { return true; } }
        public bool IsSurchargeFromPOS { get { return false; } }
        public bool IsTaxFromPOS { get { return false; } }
        public bool IsManualEntryFromPOS { get { return false; } }
        public bool IsMOTOFromPOS { get { return false; } }
        public bool IsTokenInResponse { get { return false; } }
        public bool IsTokenEFT { get { return false; } }
        public bool IsReferencedRefund { get { return false; } }
        public bool IsStandaloneRefund { get { return true; } }
        public bool IsVoidAny { get { return false; } }
        public bool IsProductLevelBlocking { get { return false; } }
        public bool IsVoucher { get { return false; } }
        public bool IsReceiptInResponse { get { return true; } }
        public bool IsVoidHandledAsRefund { get { return false; } }
        public bool IsForceFlagPossible { get { return false; } }
        public bool IsInstallmentFromPOS { get { return false; } }
        public bool IsInstallmentFromPED { get { return true; } }
        public bool IsQR { get { return false; } }

        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Store services are created per EFT from the instance id, while the Dal passed in is
        /// shared with the plugin instance.
        /// </summary>
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger, string id)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _dal = dal;
            _keyValueStoreService = new KeyValueStoreService($" MelveDex.Plugin.Tellador-{id}");
            _storeService = new StoreService(_keyValueStoreService);
            _eftService = new EFTService(dal, pluginLogger, _storeService);
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseAsync()");
            // Published before validation, so subscribers see progress even when the request is
            // then rejected.
            PublishProgressUpdate("في تَقَدم");

            try
            {
                // Validation runs before any handler is built or the terminal is contacted; an
                // invalid request throws from here.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                // New handlers are created on every call and passed to EFTService together with
                // the request.
                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                // The response is checked against the expected transaction type before the host
                // receives it.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                // EngineException passes through untouched, so its own error code reaches the
                // host; any other exception is wrapped with code Unknown.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Purchase exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"RefundAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                // Follows the same order as PurchaseAsync, with refund validation and the Refund
                // type for the response check.
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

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
                _pluginLogger.Log(LoggingLevel.FATAL, $"Refund exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"VoidAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                // Follows the same order as PurchaseAsync, with void validation and the Void type
                // for the response check.
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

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
                _pluginLogger.Log(LoggingLevel.FATAL, $"Void exception: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                // The expected type is taken from the response itself, because the last
                // transaction can be of any kind.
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

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastRawTransactionDataAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Fetches the same data as GetLastTransactionAsync; the string returned is the
                // validated response's ToString.
                var response = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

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

        #region Private

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"PublishProgressUpdate(): Message={message}");

            // Subscribers run synchronously before the operation continues.
            ProgressUpdate?.Invoke(message);
        }
        #endregion

        #region NEW

        /// <summary>
        /// Looks up a transaction by the given identifiers instead of taking the last one, then
        /// validates it against its own reported type.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                var response = await _eftService.GetTransactionAsync(originalIds, requestHandler, responseHandler);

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

        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");
            PublishProgressUpdate("في تَقَدم");

            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService, _pluginLogger);

                // Unlike GetTransactionAsync, the string from EFTService is returned without
                // response validation.
                var response = await _eftService.GetRawTransactionAsync(originalIds, requestHandler, responseHandler);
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



        #endregion
    }
}
