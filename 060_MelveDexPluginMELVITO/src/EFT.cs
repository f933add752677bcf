/*
 * Adapts the host's payment interfaces to a remote payment service reached through the injected
 * EAManagement object. Every operation except void follows the same sequence. It checks settings
 * through _eam.Dal, pings the service, has RequestHandler build a service request, sends it with
 * StartTransactionAsync, and turns the returned TransactionDetails into a domain response through
 * ResponseHandler. Transaction lookups and sales validate that response before returning it, while
 * the two reports return the ResponseHandler result directly. Subscribers to ProgressUpdate
 * receive a status text at each stage. EngineException passes through untouched, while any other
 * exception is logged and wrapped in an EFTException with the Unknown code and the original as
 * inner exception.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.MELVITO.Responses;
using Newtonsoft.Json;

namespace MelveDex.Plugin.MELVITO
{
    /// <summary>
    /// One object serves five host interfaces. It passes itself to the validation services along
    /// with each request and response, so the capability answers below travel with every validation
    /// call.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IGetTransaction
    {
        /// <summary>
        /// Supplies the Dal, SettingsService, KeyValueStoreService and Ping used by every operation
        /// except VoidAsync.
        /// </summary>
        private readonly EAManagement _eam;
        /// <summary>
        /// Shared logger whose GetLogHandle result is handed to both validation services on every
        /// call.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Fixed capability answers: cashback and tip may come from the POS or the terminal,
        /// surcharge, manual entry and MOTO come from the POS, both referenced and standalone
        /// refunds are offered, and receipts come back in the response.
        /// </summary>
        public bool IsCashbackFromPOS => true;
        public bool IsCashbackOnTerminal => true;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => true;
        /// <summary>
        /// Tax from the POS, tokens, voiding any transaction and vouchers are all reported as
        /// unsupported.
        /// </summary>
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => true;
        public bool IsMOTOFromPOS => true;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;

        public bool IsVoidHandledAsRefund => false;

        /// <summary>
        /// Neither a force flag nor installments from either side are offered.
        /// </summary>
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;


        /// <summary>
        /// Raised only through PublishProgressUpdate, once per stage, with a short status text.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Only stores the collaborators; no contact with the service happens until the ping inside
        /// an operation.
        /// </summary>
        public EFT(EAManagement eam, PluginLogger pluginLogger)
        {
            _eam = eam;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Runs one sale. A MOTO tender is built with CreateMOTORequest and any other tender with
        /// CreatePurchaseRequest; both paths then validate, send, process and check the response
        /// the same way.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(PurchaseAsync) + "()");
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseRequest: " + purchaseRequest);

            Responses.TransactionDetails transactionDetails;

            try
            {
                // Settings are checked first, ahead of any contact with the service.
                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                // Awaited before any transaction is started, so an unreachable service surfaces
                // here and ends in the catch blocks below without a transaction being sent.
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                // IsMOTOFromPOS is constantly true, so only the tender type decides the branch; if
                // the flag were false, a MOTO tender would fall to the plain purchase branch.
                if (purchaseRequest.TenderType.Equals(TenderType.MOTO) && IsMOTOFromPOS)
                {
                    PublishProgressUpdate($"Processing MOTO request");

                    // Validation runs after the ping, so an invalid request still costs one round
                    // trip to the service before it is rejected.
                    RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                    // RequestHandler builds the service request from the purchase, settings and
                    // key-value store; the awaited result holds the service's Response and
                    // SignatureRequired parts.
                    transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateMOTORequest(purchaseRequest, _eam.SettingsService, _eam.KeyValueStoreService));

                    PublishProgressUpdate($"Processing MOTO response");
                    var response = ResponseHandler.ProcessResponse(transactionDetails, purchaseRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                    // The MOTO result is checked against TransactionType.Purchase, the same type
                    // as the plain branch, so a MOTO sale must pass purchase validation.
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                    return response;
                }
                else
                {
                    PublishProgressUpdate($"Processing purchase request");

                    RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                    transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreatePurchaseRequest(purchaseRequest, _eam.SettingsService, _eam.KeyValueStoreService));

                    PublishProgressUpdate($"Processing purchase response");
                    var response = ResponseHandler.ProcessResponse(transactionDetails, purchaseRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                    return response;
                }
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                // The exception is concatenated whole, so its type, message and stack trace all
                // reach the log before it is wrapped as Unknown.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", exception);
            }
        }

        /// <summary>
        /// Follows the same stages as a non-MOTO purchase, using the refund builder, refund
        /// validation and TransactionType.Refund for the response check.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(RefundAsync) + "()");
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundRequest: " + refundRequest);

            Responses.TransactionDetails transactionDetails;

            try
            {
                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate($"Processing refund request");

                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
              
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateRefundRequest(refundRequest, _eam.SettingsService, _eam.KeyValueStoreService));
                PublishProgressUpdate($"Processing refund response");

                var response = ResponseHandler.ProcessResponse(transactionDetails, refundRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", exception);
            }
        }

        /// <summary>
        /// The service takes no void (IsVoidAny is false), so a void request is refused.
        /// </summary>
        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // Logs the call, then throws NotSupported before any settings check or ping, so the
            // service is never contacted.
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(VoidAsync) + "()");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Void is not supported");
        }

        /// <summary>
        /// Fetches the most recent transaction from the service, using identifiers kept in the
        /// key-value store rather than passed in by the caller.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(GetLastTransactionAsync) + "()");

            Responses.TransactionDetails transactionDetails;

            try
            {
                // An absent key reads as an empty string through the default argument, which the
                // checks below turn into DataMissing.
                var transactionId = _eam.KeyValueStoreService.GetString(SettingType.SaleId.ToString(), "");
                var transactionService = _eam.KeyValueStoreService.GetString(SettingType.SaleId.ToString(), "");
                
                // The identifier checks run before CheckSettings and the ping, so a missing value
                // fails without contacting the service.
                if (string.IsNullOrEmpty(transactionId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction Id: " + transactionId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get transaction Id");
                }

                if (string.IsNullOrEmpty(transactionService))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction service name: " + transactionService);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get service name");
                }

                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate($"Getting last transaction");
                // Never try to start a Get Transaction with no Id's
                
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateGetLastTransactionRequest(_eam.SettingsService, _eam.KeyValueStoreService));

                PublishProgressUpdate($"Getting last transaction");
                // ProcessResponse takes a request argument, and there is no originating request
                // here, so an empty BaseRequest is passed.
                var dummyRequest = new BaseRequest();
                var response = ResponseHandler.ProcessResponse(transactionDetails, dummyRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                // The type to validate against is read from the response itself, since this call
                // does not know in advance which kind of transaction it will receive.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", exception);
            }
        }

        /// <summary>
        /// Runs the same lookup as GetLastTransactionAsync but returns the processed response as a
        /// string instead of the object.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(GetLastRawTransactionDataAsync) + "()");
            Responses.TransactionDetails transactionDetails;

            try
            {
                var transactionId = _eam.KeyValueStoreService.GetString(SettingType.SaleId.ToString(), "");
                var transactionService = _eam.KeyValueStoreService.GetString(SettingType.SaleId.ToString(), "");

                if (string.IsNullOrEmpty(transactionId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction Id: " + transactionId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get transaction Id");
                }

                if (string.IsNullOrEmpty(transactionService))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction service name: " + transactionService);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get service name");
                }

                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate($"Getting last transaction");
                // Never try to start a Get Transaction with no Id's

                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateGetLastTransactionRequest(_eam.SettingsService, _eam.KeyValueStoreService));

                var dummyRequest = new BaseRequest();
                var response = ResponseHandler.ProcessResponse(transactionDetails, dummyRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                // The string comes from TransactionResponse.ToString on the processed domain
                // response, not from the service's own reply.
                return response.ToString();
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", exception);
            }
        }

        /// <summary>
        /// X report: a settlement request built with true as its flag, where ZReportAsync passes
        /// false. The result goes through ProcessReportResponse with no transaction validation
        /// step.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");

            Responses.TransactionDetails transactionDetails;

            try
            {
                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate("Processing settlement request");
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateSettlementRequest(_eam.SettingsService, true));

                PublishProgressUpdate("Processing settlement response");

                return ResponseHandler.ProcessReportResponse(transactionDetails, _eam.SettingsService);
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", exception);
            }
        }

        /// <summary>
        /// Identical to XReportAsync except that CreateSettlementRequest receives false.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");

            Responses.TransactionDetails transactionDetails;

            try
            {
                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate("Processing settlement request");
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateSettlementRequest(_eam.SettingsService, false));

                PublishProgressUpdate("Processing settlement response");

                return ResponseHandler.ProcessReportResponse(transactionDetails, _eam.SettingsService);
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport: " + exception);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", exception);
            }
        }

        /// <summary>
        /// Looks up one transaction by identifiers the caller supplies instead of stored ones. Both
        /// TransactionId and AdditionalId must be non-empty before anything is sent.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(GetTransactionAsync) + "()");
            _pluginLogger.Log(LoggingLevel.TRACE, "OriginalIds: " + originalIds);
            Responses.TransactionDetails transactionDetails;

            try
            {
                // A null originalIds throws NullReferenceException on this line, which the general
                // catch wraps as Unknown.
                if (string.IsNullOrEmpty(originalIds.TransactionId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction Id: " + originalIds.TransactionId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get transaction Id");
                }

                if (string.IsNullOrEmpty(originalIds.AdditionalId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction service name: " + originalIds.AdditionalId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get service name");
                }

                
                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();

                PublishProgressUpdate($"Getting transaction");
                // Never try to start a Get Transaction with no Id's
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateGetTransactionRequest(originalIds, _eam.SettingsService));

                PublishProgressUpdate($"Processing Get transaction");
                var dummyRequest = new BaseRequest();
                var response = ResponseHandler.ProcessResponse(transactionDetails, dummyRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                // Only the message is logged here, not the full exception text with stack trace
                // that the other operations log.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransactionAsync: " + exception.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", exception);
            }
        }

        /// <summary>
        /// Same lookup as GetTransactionAsync, returning the processed response's ToString text.
        /// </summary>
        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, nameof(GetRawTransactionAsync) + "()");
            _pluginLogger.Log(LoggingLevel.TRACE, "OriginalIds: " + originalIds);
            Responses.TransactionDetails transactionDetails;

            try
            {
                if (string.IsNullOrEmpty(originalIds.TransactionId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction Id: " + originalIds.TransactionId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get transaction Id");
                }

                if (string.IsNullOrEmpty(originalIds.AdditionalId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unable to read Transaction service name: " + originalIds.AdditionalId);
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Unable to get service name");
                }

                _eam.Dal.CheckSettings();

                PublishProgressUpdate("Starting Ping");
                await _eam.Ping();
                PublishProgressUpdate("Ping Successful");

                PublishProgressUpdate($"Getting transaction");
                // Never try to start a Get Transaction with no Id's
                transactionDetails = await _eam.Dal.StartTransactionAsync(RequestHandler.CreateGetTransactionRequest(originalIds, _eam.SettingsService));

                PublishProgressUpdate($"Processing Get transaction");
                var dummyRequest = new BaseRequest();
                var response = ResponseHandler.ProcessResponse(transactionDetails, dummyRequest, _eam.SettingsService, _eam.KeyValueStoreService);
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response.ToString();
            }
            catch (EngineException)
            {
                // we should have logged it already where it was thrown
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransactionException: " + exception.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", exception);
            }
        }

        /// <summary>
        /// Logs every message at DEBUG, then raises ProgressUpdate only when a handler is attached.
        /// Handlers run synchronously, so the operation waits for them before continuing.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
