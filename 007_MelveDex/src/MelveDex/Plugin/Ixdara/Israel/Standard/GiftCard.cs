/*
 * Handles gift-card requests through the same terminal object that EFT uses. Only balance inquiry
 * works: it opens a terminal transaction, reads the card details, and turns them into a
 * GiftCardResponse through ResponseHandler. The transaction is closed in a finally block whatever
 * the outcome. Every other operation logs and throws an EFTException with code NotSupported, at
 * call time, because those methods are not async.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;
using MelveDex.Domain;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    public class GiftCard : IGiftCardService
    {
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// The logger is created here and not shared with EFT; SetLogService is not called on it in
        /// this class.
        /// </summary>
        public GiftCard(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = new PluginLogger();
        }
        /// <summary>
        /// Both BalanceInquiryAsync overloads run identical steps, and each opens its own terminal
        /// transaction instead of relying on a session started through EFT.
        /// </summary>
        public async Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            try
            {
                await eam.dal.StartTransaction();
                var res = await eam.dal.ProcessCardDetails();
                return ResponseHandler.ProcessGiftCardResponse(res);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in BalanceInquiryAsync: " + ex);
                // The original exception is kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get gift card response", ex);
            }
            finally
            {
                // Runs after a successful return, after EngineException, and after wrapping. If
                // FinishTransaction itself throws, that exception replaces the result or the
                // exception already in flight.
                await eam.dal.FinishTransaction();
            }
        }

        public async Task<GiftCardResponse> BalanceInquiryAsync()
        {
            try
            {
                await eam.dal.StartTransaction();
                var res = await eam.dal.ProcessCardDetails();
                return ResponseHandler.ProcessGiftCardResponse(res);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in BalanceInquiryAsync: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get gift card response", ex);
            }
            finally
            {
                await eam.dal.FinishTransaction();
            }
        }

        /// <summary>
        /// Not supported: the EFTException is thrown at call time because this method is not async,
        /// and the same holds for every method below.
        /// </summary>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "InitializeAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "InitializeAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ActivateAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "ActivateAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> ActivateAsync(decimal Amount)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ActivateAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "ActivateAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "AddValueAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "AddValueAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> AddValueAsync(decimal Amount)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "AddValueAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "AddValueAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CloseCardAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "CloseCardAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> CloseCardAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CloseCardAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "CloseCardAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DeactivateAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "DeactivateAsync is not supported in Ixdara Israel");
        }

        public Task<GiftCardResponse> DeactivateAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DeactivateAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "DeactivateAsync is not supported in Ixdara Israel");
        }
    }
}
