/*
 * Runs gift card activation, add-value, balance inquiry and deactivation through the shared
 * EAManagement object. Each call raises a progress event and validates the request. RequestHandler
 * then builds a request string from the request and the settings, the DAL posts it, and
 * ResponseHandler turns the reply into a GiftCardResponse, with each stage logged. An
 * EngineException passes through unchanged, while any other failure is logged and wrapped as an
 * EFTException with code Unknown. The amount-only and parameterless overloads build a default
 * request and delegate to the full method, and close-card and initialize are refused with
 * NotSupported.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.FreedomPay.COM
{
    internal class GiftCardService : IGiftCardService
    {
        #region Private Fields

        /// <summary>
        /// Supplies the logger, the settings service and the DAL that every operation uses; only
        /// the EAManagement constructor sets it.
        /// </summary>
        private EAManagement _eam;

        private readonly PluginLogger _pluginLogger;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with a plain text message at the start of each supported operation, before
        /// validation, so subscribers see it even when the request is then rejected.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves _eam and _pluginLogger unset, so the gift card operations need an instance made
        /// with the EAManagement constructor.
        /// </summary>
        public GiftCardService()
        {
        }

        public GiftCardService(EAManagement eam)
        {
            _pluginLogger = eam.PluginLogger;
            _eam = eam;
        }

        #endregion

        #region Public Methods and Operators

        public async Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            // This call and the debug log run outside the try block, so an exception thrown here
            // reaches the caller without being wrapped as an EFTException.
            PublishProgressUpdate($"Processing gift card activation");

            _pluginLogger.Log(LoggingLevel.DEBUG, $"GiftCardActivate: {giftCardRequest}");
            try
            {
                // Validation comes first because the request builder and the response parser both
                // receive the returned request, not the original argument.
                giftCardRequest = RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                string requestObject = RequestHandler.CreateActivateGiftCardRequest(giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "requestObject: " + requestObject);

                string responseObject = await _eam.DAL.PostAsync(requestObject);
                _pluginLogger.Log(LoggingLevel.INFO, "responseObject: " + responseObject);

                var giftCardResponse = ResponseHandler.CreateActivateGiftCardResponse(responseObject, giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "giftCardResponse: " + giftCardResponse);

                return giftCardResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception err)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ActivateAsync: " + err);

                // The caught exception stays as the inner exception. For example, a failed post or
                // an unparsable reply reaches the caller as code Unknown with this message.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not activate gift card", err);
            }
        }

        public Task<GiftCardResponse> ActivateAsync(decimal amount)
        {
            // The nested initializer sets TotalAmount on the AmountBreakdown object the new
            // request already holds rather than creating one. ActivateAsync(25.00m) therefore
            // sends a request whose only set value is a total of 25.00.
            var ggr = new GiftCardRequest { AmountBreakdown = { TotalAmount = amount } };
            return ActivateAsync(ggr);
        }

        public async Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            PublishProgressUpdate($"Processing gift card add value");

            _pluginLogger.Log(LoggingLevel.DEBUG, $"GiftCardAddValue: {giftCardRequest}");
            try
            {
                giftCardRequest = RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                string requestObject = RequestHandler.CreateAddValueGiftCardRequest(giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "requestObject: " + requestObject);

                string responseObject = await _eam.DAL.PostAsync(requestObject);
                _pluginLogger.Log(LoggingLevel.INFO, "responseObject: " + responseObject);

                var transactionResponse = ResponseHandler.CreateAddValueGiftCardResponse(responseObject, giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "transactionResponse: " + transactionResponse);

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception err)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in AddValueAsync: " + err);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not add value to gift card", err);
            }
        }

        public Task<GiftCardResponse> AddValueAsync(decimal amount)
        {
            // Same pattern as the amount-only activate overload; every other request field keeps
            // its default.
            var ggr = new GiftCardRequest { AmountBreakdown = { TotalAmount = amount } };
            return AddValueAsync(ggr);
        }

        public async Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            PublishProgressUpdate($"Processing gift card balance");

            _pluginLogger.Log(LoggingLevel.DEBUG, $"GiftCardBalanceInquiry: {giftCardRequest}");
            try
            {
                giftCardRequest = RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                string requestObject = RequestHandler.CreateBalanceInquiryGiftCardRequest(giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "requestObject: " + requestObject);

                string responseObject = await _eam.DAL.PostAsync(requestObject);
                _pluginLogger.Log(LoggingLevel.INFO, "responseObject: " + responseObject);

                var transactionResponse = ResponseHandler.CreateBalanceInquiryGiftCardResponse(responseObject, giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "transactionResponse: " + transactionResponse);

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception err)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in BalanceInquiry: " + err);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get balance of gift card", err);
            }
        }

        public Task<GiftCardResponse> BalanceInquiryAsync()
        {
            // Every field is left at its default, and the request still goes through the same
            // validation as in the full overload.
            GiftCardRequest ggr = new GiftCardRequest();

            return BalanceInquiryAsync(ggr);
        }

        public async Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            PublishProgressUpdate($"Processing gift card deactivation");

            _pluginLogger.Log(LoggingLevel.DEBUG, $"GiftCardDeactivate: {giftCardRequest}");

            try
            {
                giftCardRequest = RequestValidationService.ValidateAndNullCheck(giftCardRequest);

                string requestObject = RequestHandler.CreateDeactivateGiftCardRequest(giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "requestObject: " + requestObject);

                string responseObject = await _eam.DAL.PostAsync(requestObject);
                _pluginLogger.Log(LoggingLevel.INFO, "responseObject: " + responseObject);

                var transactionResponse = ResponseHandler.CreateDeactivateGiftCardResponse(responseObject, giftCardRequest, _eam.SettingsService);
                _pluginLogger.Log(LoggingLevel.INFO, "transactionResponse: " + transactionResponse);

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception err)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Deactivate: " + err);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not deactivate gift card", err);
            }
        }

        public Task<GiftCardResponse> DeactivateAsync()
        {
            GiftCardRequest ggr = new GiftCardRequest();

            return DeactivateAsync(ggr);
        }

        /// <summary>
        /// The method is not declared async, so the exception is thrown to the caller at call time
        /// instead of coming back as a faulted task.
        /// </summary>
        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "GiftCardCloseCard() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "CloseCardAsync() is not supported by FreedomPay.");

        }

        public Task<GiftCardResponse> CloseCardAsync()
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "GiftCardCloseCard() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "CloseCardAsync() is not supported by FreedomPay.");
        }

        /// <summary>
        /// Refused the same way as CloseCardAsync, with code NotSupported and a synchronous throw.
        /// </summary>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "GiftCardInit() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "InitializeAsync() is not supported by FreedomPay.");
        }
        #endregion

        #region Private Methods

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"PublishProgressUpdate(): Message={message}");

            // The null-conditional call makes the update a no-op when nobody has subscribed.
            ProgressUpdate?.Invoke(message);
        }

        #endregion
    }
}
