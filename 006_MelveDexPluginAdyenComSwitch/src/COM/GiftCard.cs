using Adyen.Model.Nexo.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.COM
{
    /// <summary>
    /// Gift card operations routed to the payment terminal. Each supported operation logs the
    /// request, builds a terminal request, awaits the terminal's reply, converts it into a
    /// GiftCardResponse and logs that result.
    /// </summary>
    public class GiftCard : IGiftCardService
    {
        private readonly EAManagementSwitch eam;
        /// <summary>
        /// Subscribers are added in the constructor with += rather than by assignment, so the field
        /// holds whatever delegate the constructor was given.
        /// </summary>
        protected EFTProgressUpdate progressUpdate;

        private readonly RequestConstructor requestConstructor;
        private readonly ResponseConstructor responseConstructor;

        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// The logger is taken from eam at construction, so eam must already have its PluginLogger
        /// set before this is created.
        /// </summary>
        internal GiftCard(EAManagementSwitch eam, RequestConstructor requestConstructor, ResponseConstructor responseConstructor, EFTProgressUpdate eftProgressUpdate)
        {
            this.eam = eam;
            this._pluginLogger = eam.PluginLogger;
            this.requestConstructor = requestConstructor;
            this.responseConstructor = responseConstructor;
            this.progressUpdate += eftProgressUpdate;
        }

        /// <summary>
        /// This function processes a card activation request.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            // The whole operation runs on a thread-pool task. Exceptions thrown inside surface
            // when the returned task is awaited, not when this method is called.
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardActivate()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());

                    // Generate request
                    SaleToPOIRequest saleToPOIRequest = requestConstructor.ActivateGiftCardRequest(giftCardRequest);

                    // Get response.
                    Adyen.Model.Nexo.SaleToPOIResponse saleToPOIResponseMessage = await eam.dal.ProcessTransactionAsync(saleToPOIRequest);

                    // Construct response
                    GiftCardResponse rpCardResponse = responseConstructor.ConstructGiftCardResponse(saleToPOIResponseMessage, GiftCardTransactionType.Activate);

                    // Logging
                    _pluginLogger.Log(LoggingLevel.INFO, rpCardResponse.ToString());

                    // Return the response to the POS System.
                    return rpCardResponse;
                }
                catch (EngineException)
                {
                    // EngineException passes through unchanged so callers still see its original
                    // type. Anything else is logged and wrapped below.
                    throw;
                }
                catch (Exception ex)
                {
                    // Only the message is logged here. The full exception is kept as the inner
                    // exception of the EFTException thrown next.
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Activate: " + ex.Message);
                    // Every exception other than EngineException reaches the POS as an
                    // EFTException with code UNSPECIFIED, with the original attached as the inner
                    // exception.
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not activate gift card", ex);
                }
            });
        }

        /// <summary>
        /// This function processes an add value request for an existing gift card.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            // Same sequence as ActivateAsync, using the add-value request and the Deposit
            // transaction type.
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardAddValue()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());

                    // Generate request
                    SaleToPOIRequest saleToPOIRequest = requestConstructor.AddValueGiftCardRequest(giftCardRequest);

                    // Get response.
                    Adyen.Model.Nexo.SaleToPOIResponse saleToPOIResponseMessage = await eam.dal.ProcessTransactionAsync(saleToPOIRequest);

                    // Construct response
                    GiftCardResponse rpCardResponse = responseConstructor.ConstructGiftCardResponse(saleToPOIResponseMessage, GiftCardTransactionType.Deposit);

                    // Logging
                    _pluginLogger.Log(LoggingLevel.INFO, rpCardResponse.ToString());

                    // Return the response to the POS System.
                    return rpCardResponse;
                }
                catch (EngineException)
                {
                    // EngineException is rethrown as is. Other failures are wrapped as UNSPECIFIED
                    // below.
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in AddValue: " + ex.Message);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not add value to gift card", ex);
                }
            });
        }

        /// <summary>
        /// This function processes a request to check the balance of an existing gift card.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            // Same sequence as ActivateAsync, using the balance request and the Inquiry
            // transaction type.
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardBalanceInquiry()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());

                    // Generate request
                    SaleToPOIRequest saleToPOIRequest = requestConstructor.GiftCardBalanceRequest(giftCardRequest);

                    // Get response.
                    Adyen.Model.Nexo.SaleToPOIResponse saleToPOIResponseMessage = await eam.dal.ProcessTransactionAsync(saleToPOIRequest);

                    // Construct response
                    GiftCardResponse rpCardResponse = responseConstructor.ConstructGiftCardResponse(saleToPOIResponseMessage, GiftCardTransactionType.Inquiry);

                    // Logging
                    _pluginLogger.Log(LoggingLevel.INFO, rpCardResponse.ToString());

                    // Return the response to the POS System.
                    return rpCardResponse;
                }
                catch (EngineException)
                {
                    // EngineException is rethrown as is. Other failures are wrapped as UNSPECIFIED
                    // below.
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in BalanceInquiry: " + ex.Message);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not perform a balance inquiry", ex);
                }
            });
        }

        /// <summary>
        /// This function processes a close card request.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            // Same sequence as ActivateAsync, using the close request and the CloseCard transaction
            // type.
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardCloseCard()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());

                    // Generate request
                    SaleToPOIRequest saleToPOIRequest = requestConstructor.CloseGiftCardRequest(giftCardRequest);

                    // Get response.
                    Adyen.Model.Nexo.SaleToPOIResponse saleToPOIResponseMessage = await eam.dal.ProcessTransactionAsync(saleToPOIRequest);

                    // Construct response
                    GiftCardResponse rpCardResponse = responseConstructor.ConstructGiftCardResponse(saleToPOIResponseMessage, GiftCardTransactionType.CloseCard);

                    // Logging
                    _pluginLogger.Log(LoggingLevel.INFO, rpCardResponse.ToString());

                    // Return the response to the POS System.
                    return rpCardResponse;
                }
                catch (EngineException)
                {
                    // EngineException is rethrown as is. Other failures are wrapped as UNSPECIFIED
                    // below.
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in CloseCard: " + ex.Message);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not close gift card", ex);
                }
            });
        }

        /// <summary>
        /// This function processes a request to deactivate an existing card.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            // Same sequence as ActivateAsync, using the deactivate request and the Deactivate
            // transaction type.
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "GiftCardDeactivate()");
                    _pluginLogger.Log(LoggingLevel.INFO, giftCardRequest.ToString());

                    // Generate request
                    SaleToPOIRequest saleToPOIRequest = requestConstructor.DeactivateGiftCardRequest(giftCardRequest);

                    // Get response.
                    Adyen.Model.Nexo.SaleToPOIResponse saleToPOIResponseMessage = await eam.dal.ProcessTransactionAsync(saleToPOIRequest);

                    // Construct response
                    GiftCardResponse rpCardResponse = responseConstructor.ConstructGiftCardResponse(saleToPOIResponseMessage, GiftCardTransactionType.Deactivate);

                    // Logging
                    _pluginLogger.Log(LoggingLevel.INFO, rpCardResponse.ToString());

                    // Return the response to the POS System.
                    return rpCardResponse;
                }
                catch (EngineException)
                {
                    // EngineException is rethrown as is. Other failures are wrapped as UNSPECIFIED
                    // below.
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Deactivate: " + ex.Message);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not deactivate gift card", ex);
                }
            });
        }

        /// <summary>
        /// This function processes an initialize gift card request.
        /// </summary>
        /// <param name="giftCardRequest">GiftCardRequest object with request parameters.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            // Unlike the supported operations, this throws synchronously from the call itself
            // instead of returning a faulted task.
            _pluginLogger.Log(LoggingLevel.ERROR, "GiftCardInit() - Not supported.");
            // Callers must handle NOT_SUPPORTED here. No request is ever sent to the terminal.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "InitializeAsync() is not supported by Adyen.");
        }

        #region Obsolete


        /// <summary>
        /// The obsolete overloads are kept so the IGiftCardService signatures still compile. Each
        /// one always throws NOT_SUPPORTED synchronously and never contacts the terminal.
        /// </summary>
        [Obsolete("This function is obsolete as of 07/20. Please use ActivateAsync(GiftCardRequest giftCardRequest).")]
        /// <summary>
        /// This function processes a card activation request.
        /// </summary>
        /// <param name="Amount">The card is activated and the amount provided is added to the card's balance.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> ActivateAsync(decimal Amount)
        {
            // The amount is ignored. Nothing is activated.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use ActivateAsync(GiftCardRequest).");
        }

        [Obsolete("This function is obsolete as of 07/20. Please use AddValueAsync(GiftCardRequest giftCardRequest).")]
        /// <summary>
        /// This function processes an add value request for an existing gift card.
        /// </summary>
        /// <param name="Amount">The amount to be added to the card's balance.</param>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> AddValueAsync(decimal Amount)
        {
            // The amount is ignored. No value is added.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use AddValueAsync(GiftCardRequest).");
        }

        [Obsolete("This function is obsolete as of 07/20. Please use BalanceInquiryAsync(GiftCardRequest giftCardRequest).")]
        /// <summary>
        /// This function processes a request to check the balance of an existing gift card.
        /// </summary>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> BalanceInquiryAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use BalanceInquiryAsync(GiftCardRequest).");
        }

        [Obsolete("This function is obsolete as of 07/20. Please use CloseCardAsync(GiftCardRequest giftCardRequest).")]
        /// <summary>
        /// This function processes a close card request.
        /// </summary>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> CloseCardAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use CloseCardAsync(GiftCardRequest).");
        }

        [Obsolete("This function is obsolete as of 07/20. Please use DeactivateAsync(GiftCardRequest giftCardRequest).")]
        /// <summary>
        /// This function processes a request to deactivate an existing card.
        /// </summary>
        /// <returns>GiftCardResponse object.</returns>
        public Task<GiftCardResponse> DeactivateAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Obsolete as of 07/20. Please use DeactivateAsync(GiftCardRequest).");
        }

        #endregion
    }
}
