/*
 * Exposes gift card activation, value loading, balance inquiry and deactivation through the
 * plugin's external accessory manager; closing and initializing a card throw
 * NotSupportedException. Each supported operation takes the same path: publish a progress message,
 * validate the request, save its transaction id under one store key, send it through a newly built
 * RequestHandler, then turn the raw reply into a GiftCardResponse with a ResponseHandler given the
 * transaction type. A parsed reply marks the connection Active. Engine failures may mark it
 * Inactive through HandleError and are rethrown unchanged, while any other failure is logged and
 * wrapped in an EFTException with code Unknown.
 */
using System;
using RestSharp;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Telsarel.Standard.COM
{
    internal class GiftCardService : IGiftCardService
    {
        /// <summary>
        /// Raised synchronously through PublishProgressUpdate, once before the request is sent and
        /// once after the reply arrives; having no subscriber is allowed.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        #region protected variables

        /// <summary>
        /// Supplies the logger, key-value store, settings service and connection-status callback
        /// that every operation uses.
        /// </summary>
        private EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Each operation overwrites this key with the transaction id of the request it is about to
        /// send, so the store holds only the latest attempt, even if that attempt later fails.
        /// </summary>
        private const string STORE_KEY = "LastTransactionID";

        #endregion protected variables

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="eam"></param>
        public GiftCardService(EAManagement eam)
        {
            // Reads PluginLogger from eam at once, so a null eam fails here with a
            // NullReferenceException.
            _pluginLogger = eam.PluginLogger;
            _eam = eam;
        }

        #endregion Constructors

        #region IGiftCardService Implementation

        /// <summary>
        /// Activates a gift card
        /// </summary>
        /// <param name="giftCardRequest">gift card request</param>
        /// <returns>response in POCO format</returns>
        public async Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardActivate()");

            try
            {
                PublishProgressUpdate("Processing gift card activation");

                // Validation comes before anything is stored or sent, so a rejected request leaves
                // the stored id and the connection status as they were; its exception goes to one
                // of the catch blocks below.
                RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                // Saved before the network call, so the id of this attempt is kept even if the
                // call throws.
                _eam.Store.AddOrUpdateString(STORE_KEY, giftCardRequest.TransactionId);

                // Both handlers are made per call and dropped afterwards, so no handler state
                // carries over between operations.
                var requestHandler = new RequestHandler(_eam.GetSettingsService(), _eam);
                var responseHandler = new ResponseHandler(_eam.GetSettingsService(), _eam);

                var response = await requestHandler.ActivateAsync(giftCardRequest);
                PublishProgressUpdate("Processing gift card activation");

                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response.Content}");
                var result = responseHandler.GiftCardResponse(response, giftCardRequest, GiftCardTransactionType.Activate);

                // Reached only when both the request and the response parsing succeeded; an
                // earlier failure leaves the status alone unless HandleError changes it.
                _eam.OnConnectionStatusChanged(ConnectionStatus.Active);
                return result;

            }
            catch (EngineException exception)
            {
                // HandleError may mark the connection Inactive; the bare throw that follows
                // rethrows the original engine exception with its stack trace intact.
                HandleError(exception);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in Activate GiftCard: {ex.Message}");
                // Any failure that is not an EngineException is wrapped with code Unknown, and the
                // original is kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not activate gift card", ex);
            }
        }

        /// <summary>
        /// Convenience overload: ActivateAsync(25m) builds a request whose
        /// AmountBreakdown.TotalAmount is 25 and whose other fields keep their defaults, then puts
        /// it through the same validation as a caller-built request.
        /// </summary>
        public Task<GiftCardResponse> ActivateAsync(decimal amount)
        {
            var giftCardRequest = new GiftCardRequest();
            giftCardRequest.AmountBreakdown.TotalAmount = amount;
            return ActivateAsync(giftCardRequest);
        }

        /// <summary>
        /// AddValue gift card
        /// </summary>
        /// <param name="giftCardRequest">gift card request</param>
        /// <returns>response in POCO format</returns>
        public async Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardAddValue()");

            try
            {
                PublishProgressUpdate("Processing gift card activation");

                RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                _eam.Store.AddOrUpdateString(STORE_KEY, giftCardRequest.TransactionId);

                var requestHandler = new RequestHandler(_eam.GetSettingsService(), _eam);
                var responseHandler = new ResponseHandler(_eam.GetSettingsService(), _eam);

                var response = await requestHandler.AddValueAsync(giftCardRequest);
                PublishProgressUpdate("Processing gift card activation");

                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response}");
                // Same flow as activation, except that the reply is interpreted as a Deposit
                // transaction.
                var result = responseHandler.GiftCardResponse(response, giftCardRequest, GiftCardTransactionType.Deposit);

                _eam.OnConnectionStatusChanged(ConnectionStatus.Active);
                return result;
            }
            catch (EngineException exception)
            {
                HandleError(exception);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in AddValue to GiftCard: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not add value to gift card", ex);
            }
        }

        /// <summary>
        /// Wraps the amount in a default request the same way the activation overload does.
        /// </summary>
        public Task<GiftCardResponse> AddValueAsync(decimal amount)
        {
            var giftCardRequest = new GiftCardRequest();
            giftCardRequest.AmountBreakdown.TotalAmount = amount;
            return AddValueAsync(giftCardRequest);
        }
        /// <summary>
        /// Display gift card balance
        /// </summary>
        /// <returns>response in POCO format</returns>
        public async Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardBalanceInquiry()");

            try
            {
                PublishProgressUpdate("Processing gift card balance");

                RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                _eam.Store.AddOrUpdateString(STORE_KEY, giftCardRequest.TransactionId);

                var requestHandler = new RequestHandler(_eam.GetSettingsService(), _eam);
                var responseHandler = new ResponseHandler(_eam.GetSettingsService(), _eam);

                var response = await requestHandler.BalanceInquiryAsync(giftCardRequest);
                PublishProgressUpdate("Processing gift card balance");

                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response}");
                var result = responseHandler.GiftCardResponse(response, giftCardRequest, GiftCardTransactionType.Inquiry);

                _eam.OnConnectionStatusChanged(ConnectionStatus.Active);
                return result;

            }
            catch (EngineException exception)
            {
                HandleError(exception);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in Balance inquiry of GiftCard: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get balance of gift card", ex);
            }
        }

        /// <summary>
        /// Sends a request with every field at its default value through the full balance inquiry
        /// path.
        /// </summary>
        public Task<GiftCardResponse> BalanceInquiryAsync()
        {
            var giftCardRequest = new GiftCardRequest();
            return BalanceInquiryAsync(giftCardRequest);
        }

        /// <summary>
        /// Neither close overload is supported; both throw before any logging, progress update or
        /// store write.
        /// </summary>
        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            throw new NotSupportedException();
        }

        public Task<GiftCardResponse> CloseCardAsync()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deactivate gift card
        /// </summary>
        /// <returns>response in POCO format</returns>
        public async Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GiftCardDeactivate()");

            try
            {
                PublishProgressUpdate("Processing gift card deactivation");

                RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                _eam.Store.AddOrUpdateString(STORE_KEY, giftCardRequest.TransactionId);

                var requestHandler = new RequestHandler(_eam.GetSettingsService(), _eam);
                var responseHandler = new ResponseHandler(_eam.GetSettingsService(), _eam);

                var response = await requestHandler.DeactivateAsync(giftCardRequest);
                PublishProgressUpdate("Processing gift card deactivation");

                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response}");
                var result = responseHandler.GiftCardResponse(response, giftCardRequest, GiftCardTransactionType.Deactivate);

                _eam.OnConnectionStatusChanged(ConnectionStatus.Active);
                return result;

            }
            catch (EngineException exception)
            {
                HandleError(exception);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in Deactivate GiftCard: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not deactivate gift card", ex);
            }
        }

        /// <summary>
        /// Builds a default request and runs it through the full deactivation path.
        /// </summary>
        public Task<GiftCardResponse> DeactivateAsync()
        {
            var giftCardRequest = new GiftCardRequest();
            return DeactivateAsync(giftCardRequest);
        }

        /// <summary>
        /// Initialization is not supported and throws before any logging or store write.
        /// </summary>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            throw new NotSupportedException();
        }

        #endregion IGiftCardService Implementation

        #region Helpers

        /// <summary>
        /// Logs each message at INFO before notifying subscribers, so progress is recorded even
        /// when nobody listens.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Only an EAException with code ConnectionInterupted, TerminalNotFound or Unknown marks
        /// the connection Inactive; other EA codes and other EngineException types leave the status
        /// as it was. The caller rethrows the exception in every case.
        /// </summary>
        private void HandleError(EngineException ex)
        {
            // if device is not connected
            if (ex is EAException eaEx)
            {
                switch (eaEx.ErrorCode)
                {
                    case EAException.EAErrorCode.ConnectionInterupted:
                    case EAException.EAErrorCode.TerminalNotFound:
                    case EAException.EAErrorCode.Unknown:
                        _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
