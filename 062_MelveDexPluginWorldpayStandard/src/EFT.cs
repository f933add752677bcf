/*
 * Connects the host's EFT payment interfaces to a Worldpay terminal. Most transaction methods
 * check the request, build a Worldpay request object with RequestConstructor, turn it into a
 * message with ToString, send it through the link held by _eam.dal, copy currency or amount data
 * from the request onto the response, and check the response with
 * TransactionResponseValidationService. StartSessionAsync must run before any transaction: it
 * subscribes to the link's progress event and opens the connection, and FinishSessionAsync undoes
 * both. Signature, voice-authorisation, cashback-confirmation and cancel messages are sent during
 * a transaction that is already running. Failures reach the caller as the original EngineException
 * or wrapped in an EFTException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Worldpay.Standard.WorldpayRequest;
using MelveDex.Plugin.Worldpay.Standard.WorldpayResponse;
using TransactionType = MelveDex.Domain.EFT.TransactionType;

namespace MelveDex.Plugin.Worldpay.Standard
{
    /// <summary>
    /// Exposes fixed feature flags plus the operations behind them; the flags are passed as this to
    /// every TransactionResponseValidationService call, so changing a flag changes what later
    /// validation checks against.
    /// </summary>
    class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IPreAuth, ICancelPreAuth, ICancel, IGetTransaction, ISession, ISignatureVerification, IVerification, IVoiceAuthentication, IAmountConfirmation
    {
        /// <summary>
        /// Shared access point for the message link (dal), the settings service, the plugin logger
        /// and connection status; every terminal exchange in this class goes through it.
        /// </summary>
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Builds each Worldpay request object that the methods below turn into a message string.
        /// </summary>
        private readonly RequestConstructor requestConstructor;
        private readonly ResponseConstructor responseConstructor;

        /// <summary>
        /// Cashback and tips are taken on the terminal, not sent from the POS; a terminal cashback
        /// prompt is answered through ConfirmAmountAsync.
        /// </summary>
        public bool IsCashbackFromPOS => false;

        public bool IsCashbackOnTerminal => true;

        public bool IsTipFromPOS => false;

        public bool IsTipOnTerminal => true;

        public bool IsSurchargeFromPOS => false;

        public bool IsTaxFromPOS => false;

        public bool IsManualEntryFromPOS => false;

        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// Tokens come back in responses, and PurchaseAsync and RefundAsync take a token-based path
        /// when the incoming request carries one.
        /// </summary>
        public bool IsTokenInResponse => true;

        public bool IsTokenEFT => true;

        public bool IsReferencedRefund => false;

        /// <summary>
        /// RefundAsync makes no check against an original transaction, whereas FinalizePreAuthAsync
        /// does call VerifyOriginalIdData.
        /// </summary>
        public bool IsStandaloneRefund => true;

        public bool IsProductLevelBlocking => false;

        public bool IsVoidAny => true;

        public bool IsVoucher => false;

        /// <summary>
        /// Receipts come with responses; GetTransactionAsync also asks for merchant and customer
        /// receipts explicitly.
        /// </summary>
        public bool IsReceiptInResponse => true;

        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Raised only from PublishProgressUpdate, which is attached to the link's progress event
        /// between StartSessionAsync and FinishSessionAsync, so no progress arrives outside a
        /// session.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// The logger is read from eam once here, so eam must be non-null with PluginLogger set; a
        /// null eam throws at construction rather than on first use.
        /// </summary>
        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
            requestConstructor = new RequestConstructor();
            responseConstructor = new ResponseConstructor(_pluginLogger);
        }

        public async Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"StartSessionAsync()");

            try
            {
                // Removing before adding keeps a single subscription if StartSessionAsync is
                // called more than once; without it each progress message would reach the host
                // once per call.
                _eam.dal.ProgressUpdateEvent -= PublishProgressUpdate;
                _eam.dal.ProgressUpdateEvent += PublishProgressUpdate;

                // The handler is attached before the connection opens, so progress sent while
                // connecting is already forwarded. If opening throws, the handler stays attached
                // and the caller gets StartingSessionUnsuccessful instead of an exception.
                await _eam.dal.OpenConnection(_eam);
                return SessionResponse.Success;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception in StartSession: " + ex);
                return SessionResponse.StartingSessionUnsuccessful;
            }
        }

        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"FinishSessionAsync()");

            try
            {
                // Detaching first means nothing the close produces is forwarded as progress, and
                // the handler is already detached even if CloseConnection then throws and
                // FinishSessionUnsuccessful is returned.
                _eam.dal.ProgressUpdateEvent -= PublishProgressUpdate;

                await _eam.dal.CloseConnection();
                return SessionResponse.Success;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception in FinishSession: " + ex);
                return SessionResponse.FinishSessionUnsuccessful;
            }
        }

        /// <summary>
        /// Flow: check the request, pick a token or card request, send it, set the currency, settle
        /// a voice-authorisation result when that setting is off, then validate as a Purchase.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{purchaseRequest}");

            try
            {
                // Runs before any message is built, so a rejected request never reaches the
                // terminal.
                DataValidation.VerifyRequestData(purchaseRequest, _pluginLogger);

                WorldpayBaseRequest worldpayRequest = new WorldpayBaseRequest();
                // A non-empty token selects the token purchase; a null or empty token falls
                // through to the ordinary card purchase.
                if (!string.IsNullOrEmpty(purchaseRequest.Token))
                {
                    worldpayRequest = requestConstructor.CreateTokenPurchaseRequest(purchaseRequest);
                }
                else
                {
                    worldpayRequest = requestConstructor.CreatePurchaseRequest(purchaseRequest);
                }

                // The response starts out filled from the request and is handed to the link; the
                // object the link returns replaces it and is the one used from here on.
                var response = new TransactionResponse(purchaseRequest);

                response = await _eam.dal.HandleMessageAsync(worldpayRequest.ToString(), response);

                // The currency always comes from the request and overwrites any currency code the
                // terminal reply produced.
                response.AmountBreakdown.CurrencyCode = purchaseRequest.AmountBreakdown.CurrencyCode;

                // When EnableVoiceAuthentication is set, a VoiceAuthenticationNeeded result is returned to
                // the caller unchanged, leaving it to call VerifyAsync itself; when it is off, it is declined here.
                if (!_eam.GetSettingsService().GetValueBool(SettingType.EnableVoiceAuthentication))
                {
                    if (response.ResultCode == ResultCode.VoiceAuthenticationNeeded)
                    {
                        response = await ConfirmVoiceAuthenticationAsync(string.Empty);
                    }
                }

                // Validation happens after the voice-authorisation step, so the response checked
                // and returned may be the one from ConfirmVoiceAuthenticationAsync rather than the
                // original purchase reply.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                // EngineException passes through unchanged; any other exception is logged and
                // wrapped as an Unknown EFTException carrying the original as its inner exception.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in purchase ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in purchase ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <summary>
        /// Same shape as PurchaseAsync (token or card branch, seeded response, currency copy) but
        /// with no voice-authorisation step, and it validates as a Refund.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{refundRequest}");

            try
            {
                DataValidation.VerifyRequestData(refundRequest, _pluginLogger);

                WorldpayBaseRequest worldpayRequest = new WorldpayBaseRequest();
                if (!string.IsNullOrEmpty(refundRequest.Token))
                {
                    worldpayRequest = requestConstructor.CreateTokenRefundRequest(refundRequest);
                }
                else
                {
                    worldpayRequest = requestConstructor.CreateRefundRequest(refundRequest);
                }

                var response = new TransactionResponse(refundRequest);

                response = await _eam.dal.HandleMessageAsync(worldpayRequest.ToString(), response);

                response.AmountBreakdown.CurrencyCode = refundRequest.AmountBreakdown.CurrencyCode;

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in refund ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in refund ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <summary>
        /// Always uses a single void request type, with no token branch and no seeded response.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{voidRequest}");

            try
            {
                DataValidation.VerifyRequestData(voidRequest, _pluginLogger);

                WorldpayVoidRequest worldPayRequest = requestConstructor.CreateVoidRequest(voidRequest);
                
                var response = await _eam.dal.HandleMessageAsync(worldPayRequest.ToString());
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: [{response}]");

                // The whole AmountBreakdown is taken from the request, not just the currency, so
                // the returned amounts match what the caller asked to void.
                response.AmountBreakdown = voidRequest.AmountBreakdown;

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in void ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in void ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// Always builds a pre-auth request, whether or not the request carries a token, and sends
        /// it without a seeded response.
        /// </summary>
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"PreAuth()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{purchaseRequest}");

            try
            {
                DataValidation.VerifyRequestData(purchaseRequest, _pluginLogger);

                WorldpayBaseRequest worldPayRequest = requestConstructor.CreatePreAuthRequest(purchaseRequest);

                var response = await _eam.dal.HandleMessageAsync(worldPayRequest.ToString());

                response.AmountBreakdown.CurrencyCode = purchaseRequest.AmountBreakdown.CurrencyCode;

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in PreAuth ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in PreAuth ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", ex);
            }
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"FinalizePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{finalizePreAuthRequest}");

            try
            {
                DataValidation.VerifyRequestData(finalizePreAuthRequest, _pluginLogger);

                WorldPayPreAuthConfirmationRequest worldPayRequest = requestConstructor.CreatePreAuthConfirmationRequest(finalizePreAuthRequest);
                
                var response = await _eam.dal.HandleMessageAsync(worldPayRequest.ToString());

                response.AmountBreakdown.CurrencyCode = finalizePreAuthRequest.AmountBreakdown.CurrencyCode;

                // Runs after the reply arrives and before general validation, matching the
                // request's original-transaction identifiers against the response.
                DataValidation.VerifyOriginalIdData(finalizePreAuthRequest, response);

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in FinalizePreAuth ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in FinalizePreAuth ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", ex);
            }
        }

        /// <summary>
        /// Takes a VoidRequest but sends the pre-auth confirmation message type, built by
        /// CreatePreAuthCancelRequest, and validates as CancelPreAuth.
        /// </summary>
        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"CancelPreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{voidRequest}");

            try
            {
                DataValidation.VerifyRequestData(voidRequest, _pluginLogger);

                WorldPayPreAuthConfirmationRequest worldPayRequest = requestConstructor.CreatePreAuthCancelRequest(voidRequest);

                var response = await _eam.dal.HandleMessageAsync(worldPayRequest.ToString());

                response.AmountBreakdown.CurrencyCode = voidRequest.AmountBreakdown.CurrencyCode;

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.CancelPreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in CancelPreAuthAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in CancelPreAuthAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth", ex);
            }
        }

        /// <summary>
        /// Not marked async, so the exception is thrown when the method is called, not stored in a
        /// faulted task for the caller's await.
        /// </summary>
        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"UpdatePreAuthAsync()");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "UpdatePreAuthAsync is not supported by WorldPay");
        }
                
        /// <summary>
        /// Sent during an ongoing transaction: no seeded response is passed and the third argument
        /// is true. This matches the voice-authorisation, cashback-confirmation and cancel
        /// messages.
        /// </summary>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"VerifySignatureAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Signature Confirmed: {signatureConfirmation}");

            try
            {
                WorldpayBaseRequest worldpayRequest = requestConstructor.CreateSignatureVerificationRequest(signatureConfirmation);

                var response = await _eam.dal.HandleMessageAsync(worldpayRequest.ToString(), null, true);

                // No request type is known here, so the response is validated against the
                // transaction type it reports itself.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in VerifySignatureAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in VerifySignatureAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not verify the signature", ex);
            }
        }

        /// <summary>
        /// The request is built directly as a string. PurchaseAsync calls this with an empty string
        /// when voice authentication is disabled, and VerifyAsync passes the caller's value.
        /// </summary>
        public async Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(String authorisationNumber)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"ConfirmVoiceAuthenticationAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"VoiceAutentication code: {authorisationNumber}");

            try
            {
                var response = await _eam.dal.HandleMessageAsync(requestConstructor.CreateVoiceAuthenticationRequestString(authorisationNumber), null, true);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ConfirmVoiceAuthenticationAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ConfirmVoiceAuthenticationAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not verify the signature", ex);
            }
        }

        public async Task<TransactionResponse> ConfirmAmountAsync(AmountBreakdown amountBreakdown)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"ConfirmAmountAsync()");
            // This log line is outside the try, so a null amountBreakdown throws a
            // NullReferenceException that reaches the caller unwrapped.
            _pluginLogger.Log(LoggingLevel.DEBUG, $"CashbackAmount: {amountBreakdown.CashbackAmount}");

            try
            {
                // Only CashbackAmount is sent to the terminal; the rest of the breakdown is not
                // used.
                var response = await _eam.dal.HandleMessageAsync(requestConstructor.CreateCashbackConfirmationRequest(amountBreakdown.CashbackAmount).ToString(), null, true);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ConfirmAmountAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ConfirmAmountAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not confirm the amount", ex);
            }
        }

        /// <summary>
        /// Sends the verifications one after another in list order, waiting for each. Only the last
        /// response is returned, and an empty list returns null. An unsupported type stops the loop
        /// at that entry, after earlier entries have already been sent to the terminal.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"VerifyAsync()");

            TransactionResponse response = null;

            try
            {
                foreach (Verification verification in verifications)
                {
                    if (verification.VerificationType == VerificationType.Signature)
                    {
                        // The value is converted by VerificationService.ParseBoolean rather than
                        // cast, so it need not already be a bool.
                        response = await VerifySignatureAsync(VerificationService.ParseBoolean(verification.Value));
                    }
                    else if (verification.VerificationType == VerificationType.VoiceAuthentication)
                    {
                        response = await ConfirmVoiceAuthenticationAsync(verification.Value.ToString());
                    }
                    else if (verification.VerificationType == VerificationType.CashbackAmount)
                    {
                        // The value must already be an AmountBreakdown; anything else throws
                        // InvalidCastException, which the general catch below turns into an
                        // Unknown EFTException.
                        response = await ConfirmAmountAsync((AmountBreakdown)verification.Value);
                    }
                    else
                    {
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"VerificationType: {verification.VerificationType} is not supported by Worldpay");
                    }
                }

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Verification Error: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Verification Error: {ex.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }

        /// <summary>
        /// Builds three messages for the same TransactionId, in order: transaction details,
        /// merchant receipt, customer receipt. All three go to HandleLastTransactionAsync as one
        /// list, which returns a single response.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetTransactionAsync()");

            try
            {
                List<string> messageList = new List<string>();

                //Create last transaction request message
                string lastTransaction = requestConstructor.CreateGetLastTransactionRequest(transactionIdentification.TransactionId).ToString();
                messageList.Add(lastTransaction);
                string merchantReceiptRequest = requestConstructor.CreateGetMerchantReceipt(transactionIdentification.TransactionId).ToString();
                messageList.Add(merchantReceiptRequest);
                string customerReceiptRequest = requestConstructor.CreateGetCustomerReceipt(transactionIdentification.TransactionId).ToString();
                messageList.Add(customerReceiptRequest);

                var response = await _eam.dal.HandleLastTransactionAsync(messageList);

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get transaction ({ex.Message})");
                throw;
            }
            catch (ArgumentException ex)
            {
                // ArgumentException is mapped to UnableToProcessRequest instead of Unknown. It
                // must come before the Exception catch, because C# rejects a catch that an
                // earlier, broader catch already covers.
                _pluginLogger.Log(LoggingLevel.ERROR, $"ArgumentException in get transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
        }

        public async Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetRawTransactionAsync()");

            try
            {
                // Goes through GetTransactionAsync, so its failures reach this method already
                // logged and converted, then pass through the catches below.
                TransactionResponse response = await GetTransactionAsync(transactionIdentification);
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: [{response}]");
                // Returns the string form of the parsed response, not the terminal's raw reply.
                return response.ToString();
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get raw transaction ({ex.Message})");
                throw;
            }
            catch (ArgumentException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"ArgumentException in get raw transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get raw transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetLastTransactionAsync()");

            // Unlike GetTransactionAsync, sends one message with no transaction id and asks for no
            // receipts. The request is built here with a hard-coded type code instead of through
            // requestConstructor.
            try
            {
                //Create message
                WorldpayGetLastTransactionRequest worldpayRequest = new WorldpayGetLastTransactionRequest
                {
                    TransactionType = "35"
                };

                //Handle the request
                var response = await _eam.dal.HandleMessageAsync(worldpayRequest.ToString());

                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in GetLastTransactionAsync ({ex.Message})");
                throw;
            }
            catch (ArgumentException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"ArgumentException in GetLastTransactionAsync({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in GetLastTransactionAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }
        
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetLastRawTransactionDataAsync()");

            try
            {
                // Built on GetLastTransactionAsync, returning the string form of its parsed and
                // validated response.
                TransactionResponse response = await GetLastTransactionAsync();
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: [{response}]");

                return response.ToString();
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get last raw transaction ({ex.Message})");
                throw;
            }
            catch (ArgumentException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"ArgumentException in get last raw transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Could not parse the request", ex);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in get last raw transaction ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        /// <summary>
        /// Goes through the link's report path, which returns a ReportResponse. That response skips
        /// TransactionResponseValidationService and is logged in full at INFO level.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetXReportAsync()");

            try
            {
                WorldpayBaseRequest request = requestConstructor.CreateGetXReportRequest();

                var response = await _eam.dal.HandleReportMessageAsync(request.ToString());

                _pluginLogger.Log(LoggingLevel.INFO, $"X-Report response:{response}");

                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in XReportAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in XReportAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", ex);
            }
        }

        /// <summary>
        /// Same path as XReportAsync, using the Z-report request.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"GetZReportAsync()");

            try
            {
                WorldpayBaseRequest request = requestConstructor.CreateGetZReportRequest();

                var response = await _eam.dal.HandleReportMessageAsync(request.ToString());
                _pluginLogger.Log(LoggingLevel.INFO, $"Z-Report response:{response}");
                return response;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ZReportAsync ({ex.Message})");
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Exception in ZReportAsync ({ex.Message})");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
        }

        /// <summary>
        /// The reply is discarded, and nothing is logged on failure; the caller only learns of a
        /// failure through the rethrown or wrapped exception.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"CancelAsync()");

            try
            {
                await _eam.dal.HandleMessageAsync(new WorlPayCancelRequest().ToString(), null, true);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction", ex);
            }
        }

        private async Task CheckConnection()
        {
            var connectionStatus = await _eam.GetConnectionStatusAsync();

            if (connectionStatus.Equals(ConnectionStatus.Active))
            {
                return;
            }
            else
            {
                throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Device is Busy or not connected");
            }
        }

        /// <summary>
        /// Handler for the link's progress event. It removes every "info:" and "99=0" anywhere in
        /// the text, not just at the start: "info:99=0Insert card" becomes "Insert card". A null
        /// message throws at the first Replace.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Message: {message}");
            string commandString = message.Replace("info:", string.Empty);
            commandString = commandString.Replace("99=0", string.Empty);

            // With no subscribers the null-conditional call does nothing, so progress is simply
            // dropped.
            ProgressUpdate?.Invoke(commandString);
        }
    }
}
