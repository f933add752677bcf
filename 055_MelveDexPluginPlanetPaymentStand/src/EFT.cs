/*
 * Carries out the host's payment jobs on the Planet Payment terminal, each as one request and
 * reply through the owning EAManagement's ExchangeAsync. Purchase, refund, void and the pre-auth
 * calls build their XML with RequestHandler and hand it to TransactAsync. TransactAsync reports
 * progress, parses the reply, fills the TransactionResponse and validates it for the given
 * transaction type. The token, last-transaction, cancel and Z report calls do the exchange
 * themselves with the same error rule: an EngineException is rethrown unchanged, and any other
 * exception is logged and wrapped in an EFTException with the Unknown code. The flags are fixed
 * answers to IPayFeatureFlag.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PlanetPayment.Standard.COM;

namespace MelveDex.Plugin.PlanetPayment.Standard
{
    /// <summary>
    /// The payment jobs of the Planet Payment terminal: each builds its request with RequestHandler
    /// (which also records the last transaction id and type), exchanges it with the terminal and
    /// maps the Response with ResponseHandler.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IPreAuth, IUpdatePreAuth, ICancelPreAuth, ICancel, IReport, IStoredCredential
    {
        /// <summary>
        /// Source of the store and of ExchangeAsync; the logger and settings below are taken from
        /// it once, in the constructor.
        /// </summary>
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Fixed capability answers; none depend on settings or on the terminal.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => true;
        public bool IsTokenEFT => true;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Keeps references, not copies, of the owner's logger and settings service, so later
        /// settings changes are seen through them.
        /// </summary>
        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
            _settingsService = eam.GetSettingsService();
        }

        /// <summary>
        /// Read from settings on each use, so a changed line width applies to the next response; it
        /// is passed to every ResponseHandler processing call.
        /// </summary>
        private int ReceiptWidth => _settingsService.GetValueInt(SettingType.ReceiptLineWidth);

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");
            // Validation runs before the request is built, so a purchase it rejects never reaches
            // RequestHandler, the store or the terminal.
            RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
            // The store is passed in while the request is built, before any exchange starts, so
            // what RequestHandler writes there is already in place while this purchase waits.
            var request = RequestHandler.CreatePurchaseRequest(purchaseRequest, _settingsService, _eam.KeyValueStoreService);
            // The response object is created from the request and then filled in place by
            // TransactAsync.
            return await TransactAsync(request, new TransactionResponse(purchaseRequest), TransactionType.Purchase, "Could not complete the purchase");
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");
            RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
            // Same steps as purchase: validate, build with the store, then exchange and check as a
            // Refund.
            var request = RequestHandler.CreateRefundRequest(refundRequest, _settingsService, _eam.KeyValueStoreService);
            return await TransactAsync(request, new TransactionResponse(refundRequest), TransactionType.Refund, "Could not complete the refund");
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");
            RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
            // A void also goes through the request builder with the store, and is checked as a
            // Void.
            var request = RequestHandler.CreateVoidRequest(voidRequest, _settingsService, _eam.KeyValueStoreService);
            return await TransactAsync(request, new TransactionResponse(voidRequest), TransactionType.Void, "Could not void the transaction");
        }

        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuthAsync()");
            // Pre-auth builds its request with no validation call first.
            var request = RequestHandler.CreatePreAuthRequest(purchaseRequest, _settingsService, _eam.KeyValueStoreService);
            // The type is set on the response itself because the same PurchaseRequest type also
            // feeds PurchaseAsync and UpdatePreAuthAsync.
            var response = new TransactionResponse(purchaseRequest) { TransactionType = TransactionType.PreAuth };
            return await TransactAsync(request, response, TransactionType.PreAuth, "Could not complete the pre-auth");
        }

        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "UpdatePreAuthAsync()");
            // Checked before the request is built, so a null or empty original id throws
            // EFTArgumentException without touching the store or terminal; the ?. turns a null
            // OriginalIds into the same error.
            RequireOriginalEftTransactionId(purchaseRequest.OriginalIds?.EFTTransactionId, "update");
            var request = RequestHandler.CreateUpdatePreAuthRequest(purchaseRequest, _settingsService, _eam.KeyValueStoreService);
            // Marked UpdatePreAuth here so the response and the validation agree on the type.
            var response = new TransactionResponse(purchaseRequest) { TransactionType = TransactionType.UpdatePreAuth };
            return await TransactAsync(request, response, TransactionType.UpdatePreAuth, "Could not update the pre-auth");
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "FinalizePreAuthAsync()");
            // The same guard as for an update; the word passed in only changes the error message.
            RequireOriginalEftTransactionId(finalizePreAuthRequest.OriginalIds?.EFTTransactionId, "finalize");
            var request = RequestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest, _settingsService, _eam.KeyValueStoreService);
            return await TransactAsync(request, new TransactionResponse(finalizePreAuthRequest), TransactionType.FinalizePreAuth, "Could not finalize the pre-auth");
        }

        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "CancelPreAuthAsync()");
            // A pre-auth cancel needs the original id, while CancelAsync takes its target from the
            // store instead.
            RequireOriginalEftTransactionId(voidRequest.OriginalIds?.EFTTransactionId, "cancel");
            var request = RequestHandler.CreateCancelPreAuthRequest(voidRequest, _settingsService, _eam.KeyValueStoreService);
            // Built from a VoidRequest, so the type is set to CancelPreAuth explicitly before
            // TransactAsync validates it as CancelPreAuth.
            var response = new TransactionResponse(voidRequest) { TransactionType = TransactionType.CancelPreAuth };
            return await TransactAsync(request, response, TransactionType.CancelPreAuth, "Could not cancel the pre-auth");
        }

        /// <summary>
        /// Creates a card-on-file token through a pre-authorisation of the configured amount.
        /// </summary>
        public async Task<TransactionResponse> CreateTokenAsync(TokenRequest tokenRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "CreateTokenAsync()");
            // Token creation goes through the builder with the store, like the other transactions.
            var request = RequestHandler.CreateTokenRequest(tokenRequest, _settingsService, _eam.KeyValueStoreService);
            var response = new TransactionResponse(tokenRequest) { TransactionType = TransactionType.CreateToken };
            try
            {
                // Only this one progress message; TransactAsync also sends a second one once the
                // reply is in.
                PublishProgressUpdate("Waiting for the terminal");
                var terminalResponse = ResponseHandler.Parse(await _eam.ExchangeAsync(request));
                // Returns ProcessTransactionResponse's result directly, with no call to the
                // response validation that TransactAsync makes.
                return ResponseHandler.ProcessTransactionResponse(terminalResponse, response, ReceiptWidth);
            }
            catch (EngineException)
            {
                // An EngineException keeps its own code and message; only other exceptions are
                // logged and wrapped below.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in create token: " + e);
                // The original exception is kept as the inner exception, so the cause stays
                // available to the caller.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not create the token", e);
            }
        }

        /// <summary>
        /// Asks the terminal for the transaction recorded last (its id is kept by the request builders).
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");
            try
            {
                // The request is built from the settings and the store, so it refers to what the
                // request builders last recorded there.
                var raw = await _eam.ExchangeAsync(RequestHandler.CreateGetLastTransactionRequest(_settingsService, _eam.KeyValueStoreService));
                var terminalResponse = ResponseHandler.Parse(raw);
                // A fresh response, since there is no originating request; its id and type come
                // from the terminal's SequenceNumber and TransType.
                var response = new TransactionResponse();
                response.Ids.TransactionId = terminalResponse.SequenceNumber;
                // The type is set before processing and validation, so validation checks against
                // the type the terminal reports.
                response.TransactionType = ResponseHandler.GetTransactionType(terminalResponse.TransType);
                ResponseHandler.ProcessTransactionResponse(terminalResponse, response, ReceiptWidth);
                // Validated like TransactAsync does, but with the type taken from the reply rather
                // than fixed by the caller.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in get last transaction: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");
            try
            {
                // The same request as GetLastTransactionAsync, but the terminal's reply string is
                // returned without parsing.
                return await _eam.ExchangeAsync(RequestHandler.CreateGetLastTransactionRequest(_settingsService, _eam.KeyValueStoreService));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in get last raw transaction: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Cancels the transaction recorded last, over a connection of its own while the
        /// transaction's own exchange is still waiting.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "CancelAsync()");
            try
            {
                var terminalResponse = ResponseHandler.Parse(await _eam.ExchangeAsync(RequestHandler.CreateCancelRequest(_settingsService, _eam.KeyValueStoreService)));
                // A reply that parses but is not Approved is turned into an UnableToProcessRequest
                // error carrying the terminal's ResultText.
                if (terminalResponse.ResultCode != ResponseHandler.Approved)
                {
                    throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Cancel refused: " + terminalResponse.ResultText);
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in cancel: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction", e);
            }
        }

        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "XReportAsync()");
            // Throws synchronously instead of returning a faulted task, so the exception surfaces
            // at the call itself, before any await.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "XReport is not supported by Planet Payment");
        }

        /// <summary>
        /// The Z report closes the shift (and opens the next one).
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "ZReportAsync()");
            try
            {
                // Unlike the transaction requests, this one is built from the settings alone, with
                // no store.
                var terminalResponse = ResponseHandler.Parse(await _eam.ExchangeAsync(RequestHandler.CreateGetZReportRequest(_settingsService)));
                // The report is built from the parsed reply and the current receipt width.
                return ResponseHandler.ProcessReportResponse(terminalResponse, ReceiptWidth);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Z report: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }

        /// <summary>
        /// Shared path for the purchase, refund, void and pre-auth jobs; transactionType is used
        /// only for validation, and errorMessage is both logged with the exception and used as the
        /// EFTException message.
        /// </summary>
        private async Task<TransactionResponse> TransactAsync(string request, TransactionResponse response, TransactionType transactionType, string errorMessage)
        {
            try
            {
                // Progress is reported before the exchange, which waits for the terminal's reply,
                // and again after the reply arrives.
                PublishProgressUpdate("Waiting for the terminal");
                var terminalResponse = ResponseHandler.Parse(await _eam.ExchangeAsync(request));
                PublishProgressUpdate("Processing response");
                // Fills the passed-in response in place; the return value is ignored, and the same
                // object is validated and returned.
                ResponseHandler.ProcessTransactionResponse(terminalResponse, response, ReceiptWidth);
                // Runs after mapping, so it sees the terminal's result; if it throws, that
                // exception follows the catch rules below.
                TransactionResponseValidationService.ValidateTransactionResponse(response, transactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // An EngineException from validation or parsing passes through unchanged.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, errorMessage + ": " + e);
                // For example, a failed refund is logged as "Could not complete the refund: " plus
                // the exception and thrown with that same message.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, errorMessage, e);
            }
        }

        private static void RequireOriginalEftTransactionId(string eftTransactionId, string action)
        {
            // Null and empty both fail; the action word completes the message, so "update" gives
            // "...required to update the pre-authorization".
            if (string.IsNullOrEmpty(eftTransactionId))
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.OriginalIds, $"Original EFT transaction ID is required to {action} the pre-authorization");
            }
        }

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PublishProgressUpdate() Message: " + message);
            // Logged at DEBUG even with no subscribers; the ?. skips raising the event when none
            // are attached.
            ProgressUpdate?.Invoke(message);
        }
    }
}
