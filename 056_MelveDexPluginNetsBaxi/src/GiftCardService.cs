/*
 * Implements the gift card interface over the payment terminal, but only adding value and balance
 * inquiry do any work; every other operation logs an error and throws an EFTException with code
 * NotSupported. Both working operations follow the same path on a background task: they install a
 * fresh TaskHandler on the shared event handler, make sure the EFT connection is up, start the
 * gift card task, build request arguments with RequestHandler and the configured operator ID, then
 * send them through EFT.BaxiTransferAmount and stamp the response with its transaction type. The
 * amount-only and parameterless overloads build a GiftCardRequest and pass it to the
 * request-taking versions.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Nets.Baxi
{
    public class GiftCardService : IGiftCardService
    {
        /// <summary>
        /// Its taskHandler property is overwritten at the start of each working operation in this
        /// class.
        /// </summary>
        private EventHandler eventHandler;
        private EFT eft;
        private Domain.ISettingsService settingsService;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Read from the settings service on every access, so a changed OperatorID setting applies
        /// to the next request without rebuilding this service; Settings.CreateSettings registers
        /// it with the default "0000".
        /// </summary>
        private string operID
        {
            get { return this.settingsService.GetValueString(Domain.ExternalAccessoryManagement.SettingType.OperatorID); }
        }

        /// <summary>
        /// Leaves every dependency null; the operations here rely on the fields that the internal
        /// constructor sets.
        /// </summary>
        public GiftCardService() { }

        internal GiftCardService(EventHandler eventHandler, EFT eft, Domain.ISettingsService settingsService, PluginLogger pluginLogger)
        {
            this.eventHandler = eventHandler;
            this.eft = eft;
            this.settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Throws synchronously instead of returning a faulted task, so callers get the exception
        /// at the call itself, before any await; every unsupported method below behaves the same
        /// way.
        /// </summary>
        public Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardActivate() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"ActivateAsync() is not supported by Nets Baxi.");
        }

        public Task<GiftCardResponse> ActivateAsync(decimal Amount)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardActivate() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"ActivateAsync() is not supported by Nets Baxi.");
        }

        /************************************************************************************************************
                                                       DISCLAIMER
         * This function is used to add value to a Gift Card in the gift card terminal
         * This functions is commonly used at the point in time if you already have an activated Gift Card
         * In this function customer is being prompt to pay the value you would like to add
         * Once paid, the POS will add the value automatically to the activated gift card
         ***********************************************************************************************************/

        public Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GiftCardAddValue()");

            try
            {
                // The work runs on the thread pool; the returned task completes with the response
                // or faults with whatever the EFT calls throw.
                return Task.Run(async () =>
                {
                    // A new TaskHandler for each call replaces the one left by the previous
                    // operation, and it has to be in place before StartGiftCardTask runs on it.
                    this.eventHandler.taskHandler = new TaskHandler();

                    // Connects or reconnects before any task is started; the string only labels
                    // log output.
                    await this.eft.AssertConnectionOrReconnect($"GiftCardAddValue()");

                    // Started only after the connection is confirmed, so a failed connect leaves
                    // this handler unstarted.
                    this.eventHandler.taskHandler.StartGiftCardTask(_pluginLogger);
                    // Builds deposit arguments from the gift card request and the operator ID as
                    // it stands at this moment.
                    var requestArgs = RequestHandler.CreateDepositRequest(giftCardRequest, this.operID);
                    var response = await this.eft.BaxiTransferAmount(giftCardRequest, requestArgs, $"GiftCardAddValue()");

                    // Stamped after the transfer returns; BalanceInquiryAsync sets Inquiry at the
                    // same point.
                    response.TransactionType = GiftCardTransactionType.Deposit;
                    return response;
                });
            }
            catch (EngineException ex)
            {
                // An EngineException that reaches this handler is logged and rethrown unchanged,
                // keeping its type and stack trace.
                _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardAddValue() Exception occurred: {ex}");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged in full and replaced by an EFTException with code
                // Unknown and an empty message, so only the log keeps the original details.
                _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardAddValue() Exception occurred: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "");
            }
        }

        public Task<GiftCardResponse> AddValueAsync(decimal Amount)
        {
            // Example: AddValueAsync(50m) builds a request whose only value set here is
            // TotalAmount = 50, then follows the full deposit path.
            var giftCardRequest = new GiftCardRequest();
            giftCardRequest.AmountBreakdown.TotalAmount = Amount;

            return AddValueAsync(giftCardRequest);
        }

        /************************************************************************************************************
                                                       DISCLAIMER
         * This function is used to check the balance of a Gift Card in the gift card terminal
         * The POS will send to the Gift Card token and it will return its balance
         ***********************************************************************************************************/

        public Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GiftCardBalanceInquiry()");

            try
            {
                return Task.Run(async () =>
                {
                    this.eventHandler.taskHandler = new TaskHandler();

                    await this.eft.AssertConnectionOrReconnect($"GiftCardBalanceInquiry()");

                    this.eventHandler.taskHandler.StartGiftCardTask(_pluginLogger);
                    // Same sequence as AddValueAsync, except that the arguments come from
                    // CreateBalanceInquiryRequest and the response is marked as an inquiry.
                    var requestArgs = RequestHandler.CreateBalanceInquiryRequest(giftCardRequest, this.operID);
                    var response = await this.eft.BaxiTransferAmount(giftCardRequest, requestArgs, $"GiftCardBalanceInquiry()");

                    response.TransactionType = GiftCardTransactionType.Inquiry;
                    return response;
                });
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardBalanceInquiry() Exception occurred: {ex}");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardBalanceInquiry() Exception occurred: {ex}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "");
            }
        }

        public Task<GiftCardResponse> BalanceInquiryAsync()
        {
            // Sends a default-constructed request, with no amount set here, through the full
            // inquiry path.
            GiftCardRequest giftCardRequest = new GiftCardRequest();

            return BalanceInquiryAsync(giftCardRequest);
        }

        /// <summary>
        /// Logs at ERROR level under its own tag, then throws NotSupported, as the other
        /// unsupported methods do.
        /// </summary>
        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardInit() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"InitializeAsync() is not supported by Nets Baxi.");
        }

        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardCloseCard() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"CloseCardAsync() is not supported by Nets Baxi.");
        }

        public Task<GiftCardResponse> CloseCardAsync()
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardCloseCard() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"CloseCardAsync() is not supported by Nets Baxi.");
        }

        public Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardDeactivate() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"DeactivateAsync() is not supported by Nets Baxi.");
        }

        public Task<GiftCardResponse> DeactivateAsync()
        {
            _pluginLogger.Log(LoggingLevel.ERROR, $"GiftCardDeactivate() - Not supported.");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"DeactivateAsync() is not supported by Nets Baxi.");
        }
    }
}
