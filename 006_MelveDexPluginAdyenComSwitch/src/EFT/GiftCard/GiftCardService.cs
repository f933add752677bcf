/*
 * Carries out gift card operations on the terminal through one repeated pipeline. The pipeline
 * logs the request, validates the plugin settings, has IGiftCardRequestService build a
 * SaleToPOIRequest and sends it with IDAL.ProcessTransactionAsync. IGiftCardResponseService then
 * turns the reply into a GiftCardResponse tagged with the operation's transaction type.
 * EngineException passes through each operation unchanged, and any other exception is logged and
 * wrapped as EFTException Unknown with an operation-specific message. Initialization and the
 * amount-only overloads are refused with NotSupported.
 */
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.DAL;
using MelveDex.Plugin.AdyenCom.Switch.Services.Interfaces;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    public class GiftCardService : IGiftCardService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IGiftCardRequestService _giftCardRequestService;
        private readonly IGiftCardResponseService _giftCardResponseService;
        private readonly IDAL _dal;
        private readonly ISettingValidationService _settingValidationService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Internal, so collaborators are injected by code in this assembly; every operation relies
        /// on all six being non-null.
        /// </summary>
        internal GiftCardService(
            IGiftCardRequestService giftCardRequestService,
            IGiftCardResponseService giftCardResponseService,
            IPluginLogger pluginLogger,
            IDAL dal,
            ISettingValidationService settingValidationService,
            ISettingsService settingsService)
        {
            _giftCardRequestService = giftCardRequestService;
            _giftCardResponseService = giftCardResponseService;
            _dal = dal;
            _settingValidationService = settingValidationService;
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;

        }

        /// <summary>
        /// Validation runs before the request is built, so bad settings stop the call before
        /// anything reaches the terminal. The reply is classified as Activate.
        /// </summary>
        public async Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "GiftCardActivate()");
                _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
                // Throws if the settings are invalid; unless that exception is an EngineException,
                // it is rewrapped below as EFTException Unknown.
                _settingValidationService.ValidateSettings(_settingsService);

                SaleToPOIRequest giftCardActivateRequest = _giftCardRequestService.ActivateGiftCardRequest(giftCardRequest); //create gift card request
                SaleToPOIResponse giftCardResponse = await _dal.ProcessTransactionAsync(giftCardActivateRequest); //call dal, send request
                GiftCardResponse response = _giftCardResponseService.ConstructGiftCardResponse(giftCardResponse, GiftCardTransactionType.Activate); //process response

                _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Activate: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not activate gift card", e);
            }
        }

        /// <summary>
        /// Same pipeline as ActivateAsync; the reply is classified as Deposit, not AddValue.
        /// </summary>
        public async Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "GiftCardAddValue()");
                _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
                _settingValidationService.ValidateSettings(_settingsService);

                SaleToPOIRequest giftCardAddValueRequest = _giftCardRequestService.AddValueGiftCardRequest(giftCardRequest); //create gift card request
                SaleToPOIResponse giftCardResponse = await _dal.ProcessTransactionAsync(giftCardAddValueRequest); //call dal, send request
                GiftCardResponse response = _giftCardResponseService.ConstructGiftCardResponse(giftCardResponse, GiftCardTransactionType.Deposit); //process response

                _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in AddValue: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not add value to gift card", e);
            }
        }

        /// <summary>
        /// Same pipeline; the reply is classified as Inquiry, and the card request still carries
        /// the card data needed for the lookup.
        /// </summary>
        public async Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "GiftCardBalanceInquiry()");
                _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
                _settingValidationService.ValidateSettings(_settingsService);

                SaleToPOIRequest giftCardBalanceRequest = _giftCardRequestService.GiftCardBalanceRequest(giftCardRequest); //create gift card request
                SaleToPOIResponse giftCardResponse = await _dal.ProcessTransactionAsync(giftCardBalanceRequest); //call dal, send request
                GiftCardResponse response = _giftCardResponseService.ConstructGiftCardResponse(giftCardResponse, GiftCardTransactionType.Inquiry); //process response

                _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in BalanceInquiry: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not perform a balance inquiry", e);
            }
        }

        /// <summary>
        /// Same pipeline; the reply is classified as CloseCard.
        /// </summary>
        public async Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "GiftCardCloseCard()");
                _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
                _settingValidationService.ValidateSettings(_settingsService);

                SaleToPOIRequest giftCardCloseRequest = _giftCardRequestService.CloseGiftCardRequest(giftCardRequest); //create gift card request
                SaleToPOIResponse giftCardResponse = await _dal.ProcessTransactionAsync(giftCardCloseRequest); //call dal, send request
                GiftCardResponse response = _giftCardResponseService.ConstructGiftCardResponse(giftCardResponse, GiftCardTransactionType.CloseCard); //process response

                _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in CloseCard: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not close gift card", e);
            }
        }

        /// <summary>
        /// Unlike the other operations, the whole pipeline runs inside Task.Run, so even logging
        /// and settings validation execute on a thread-pool thread. Any error surfaces only through
        /// the returned task. The reply is classified as Deactivate, and the exception mapping
        /// matches the other operations.
        /// </summary>
        public Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardDeactivate()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());
                    _settingValidationService.ValidateSettings(_settingsService);

                    SaleToPOIRequest giftCardActivateRequest = _giftCardRequestService.DeactivateGiftCardRequest(giftCardRequest); //create gift card request
                    SaleToPOIResponse giftCardResponse = await _dal.ProcessTransactionAsync(giftCardActivateRequest); //call dal, send request
                    GiftCardResponse response = _giftCardResponseService.ConstructGiftCardResponse(giftCardResponse, GiftCardTransactionType.Deactivate); //process response

                    _pluginLogger.Log(LoggingLevel.INFO, response.ToString());
                    return response;
                }
                catch (EngineException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Deactivate: " + e.Message);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not deactivate gift card", e);
                }
            });
        }

        /// <summary>
        /// Not async, so the NotSupported exception is thrown directly at the call site instead of
        /// through a faulted task. Callers that only await a stored task will not see it there.
        /// </summary>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "GiftCardInit() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "InitializeAsync() is not supported by Adyen.");
        }
        #region Obsolete Gift Card Logic (07/20)
        /// <summary>
        /// These overloads take no card request, and each throws NotSupported synchronously,
        /// pointing callers to the GiftCardRequest-based method of the same name.
        /// </summary>
        [Obsolete("Obsolete as of 07/20. Please use ActivateAsync(GiftCardRequest).")]
        public Task<GiftCardResponse> ActivateAsync(decimal amount)
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use ActivateAsync(GiftCardRequest).");
        }

        [Obsolete("Obsolete as of 07/20. Please use AddValueAsync(GiftCardRequest).")]
        public Task<GiftCardResponse> AddValueAsync(decimal amount)
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use AddValueAsync(GiftCardRequest).");
        }

        [Obsolete("Obsolete as of 07/20. Please use BalanceInquiryAsync(GiftCardRequest).")]
        public Task<GiftCardResponse> BalanceInquiryAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use BalanceInquiryAsync(GiftCardRequest).");
        }

        [Obsolete("Obsolete as of 07/20. Please use CloseCardAsync(GiftCardRequest).")]
        public Task<GiftCardResponse> CloseCardAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use CloseCardAsync(GiftCardRequest).");
        }

        [Obsolete("Obsolete as of 07/20. Please use DeactivateAsync(GiftCardRequest).")]
        public Task<GiftCardResponse> DeactivateAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use DeactivateAsync(GiftCardRequest).");
        }
        #endregion
    }
}
