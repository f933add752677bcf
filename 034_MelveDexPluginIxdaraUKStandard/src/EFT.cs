/*
 * Runs card payments on a terminal reached through eam and its dal channel: sessions, purchases,
 * refunds, last-transaction recovery, X and Z reports, and the follow-up answers a transaction can
 * pause for. Purchase and refund build and send a request, then hand control to PollStatus, which
 * reads status in a loop, answers routine prompts itself and collects receipts. PollStatus then
 * either returns early with a response asking the caller for input, or, once the terminal reports
 * Ready, receives, builds and validates the final result. Caller answers go through VerifyAsync,
 * which sends a continue-transaction action and re-enters PollStatus, so one transaction can pass
 * through several such rounds. SessionType and SessionRequest are set by purchase or refund, read
 * by PollStatus and reset by FinishSessionAsync; progress text goes out through the ProgressUpdate
 * event.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.UK.Standard.Communication;
using static MelveDex.Plugin.Ixdara.UK.Standard.Communication.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    /// <summary>
    /// One instance serves every listed interface and keeps transaction state in its fields, so it
    /// tracks one transaction at a time across the initial request and any later verification
    /// calls.
    /// </summary>
    public class EFT : IPED, IEFT, IPayFeatureFlag, ISession, IReport, IVerification, ISignatureVerification, IVoiceAuthentication
    {
        #region Fields

        /// <summary>
        /// Held as the concrete EAManagement type; the constructor rejects any other IEAManagement
        /// implementation, and the methods below use its dal, settingsService and
        /// keyValueStoreService members.
        /// </summary>
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        private readonly PrinterService printerService;
        /// <summary>
        /// Written as an out argument by ResponseHandler.ProcessReceipt inside GetReceiptOrReport
        /// and cleared in GetLastTransactionAsync's finally block; PollStatus keeps its own local
        /// transactionId instead.
        /// </summary>
        string TransactionId;
        /// <summary>
        /// Set to Purchase or Refund before the request is sent and reset to Unknown by
        /// FinishSessionAsync; PollStatus validates every result against it, including results
        /// reached through later verification calls.
        /// </summary>
        TransactionType SessionType;
        /// <summary>
        /// The request that started the current transaction, handed to ProcessTransactionResponse
        /// by PollStatus; it starts as an empty BaseRequest and is reset to one, so it is not null
        /// before a transaction begins.
        /// </summary>
        BaseRequest SessionRequest = new BaseRequest();

        #endregion

        #region Constructor

        /// <summary>
        /// Rejects any IEAManagement that is not an EAManagement by throwing EAException with
        /// UnknownEAManagementType, so no half-built instance exists; the logger passed in is
        /// shared with the PrinterService made here.
        /// </summary>
        public EFT(MelveDex.Domain.ExternalAccessoryManagement.IEAManagement eaManagement, PluginLogger _pluginLogger)
        {
            if (eaManagement is EAManagement)
            {
                eam = eaManagement as EAManagement;
                this._pluginLogger = _pluginLogger;
                printerService = new PrinterService(eam, _pluginLogger);
            }
            else
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA management");
        }

        #endregion

        #region IEFT

        /// <inheritdoc />
        public async Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            // Only opens the connection; both catch blocks turn any failure into
            // StartingSessionUnsuccessful, so callers must check the returned value rather than
            // expect an exception.
            _pluginLogger.Log(LoggingLevel.INFO, "StartSessionAsync()");

            try
            {
                await eam.Connect();

                return SessionResponse.Success;
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StartSession Error: " + ex.Message);
                return SessionResponse.StartingSessionUnsuccessful;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StartSession Error: " + ex.Message);
                return SessionResponse.StartingSessionUnsuccessful;
            }
        }

        /// <inheritdoc />
        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinishSessionAsync()");

            try
            {
                // The connection is closed before the session state is reset; if Close throws, the
                // reset is skipped and FinishSessionUnsuccessful is returned with SessionType and
                // SessionRequest still holding the last transaction.
                await eam.Close();
                SessionType = TransactionType.Unknown;
                SessionRequest = new BaseRequest();

                return await Task.Run(() => SessionResponse.Success);
            }
            catch (EngineException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "FinishSession Error: " + ex.Message);
                return await Task.Run(() => SessionResponse.FinishSessionUnsuccessful);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "FinishSession Error: " + ex.Message);
                return await Task.Run(() => SessionResponse.FinishSessionUnsuccessful);
            }
        }

        /// <inheritdoc />
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");

            _pluginLogger.Log(LoggingLevel.DEBUG, purchaseRequest.ToString());

            try
            {
                // The request string is built before the terminal is pinged, so a request that
                // cannot be built fails without contacting the device; TokenType is read from
                // settings as an integer.
                var requestString = RequestHandler.CreatePurchaseRequest(purchaseRequest, eam.GetSettingsService().GetValueInt(SettingType.TokenType), _pluginLogger);
                // Verify device is currently available.
                await eam.Ping();

                // Session state is set before sending so that PollStatus, here and in any later
                // verification call for this purchase, builds the result from this request and
                // validates it as a Purchase.
                SessionType = TransactionType.Purchase;
                SessionRequest = purchaseRequest;
                // Save the transaction type 
                var storeService = new Communication.StoreService(eam.keyValueStoreService);
                // Persists the transaction type in the key-value store so it can be read back
                // after this object's in-memory state is gone.
                storeService.SaveTransactionType(TransactionType.Purchase);

                // Send purchase request and poll for status updates until: 1) card is submitted, 2) end of status flow is reached
                await eam.dal.Send(requestString);

                // Start polling
                var transactionResponse = await PollStatus();
                // Details are saved for whatever PollStatus returned, which may be a response
                // asking for verification rather than a completed result.
                storeService.SaveTransactionDetails(transactionResponse);
                return transactionResponse;


            }
            catch (EngineException ex)
            {
                // Engine errors are rethrown unchanged; when ResponseHandler.IsInactive recognises
                // one, the connection status is first set to Inactive so listeners are told the
                // terminal dropped.
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase Error: " + ex.Message);
                // Any other failure is logged and wrapped as an EFTException with code Unknown,
                // keeping the original exception as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <inheritdoc />
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");

            _pluginLogger.Log(LoggingLevel.DEBUG, refundRequest.ToString());

            try
            {
                // Same sequence as PurchaseAsync: build the request, ping, record the session as a
                // Refund, store the type, send, then poll.
                var requestString = RequestHandler.CreateRefundRequest(refundRequest, eam.GetSettingsService().GetValueInt(SettingType.TokenType), _pluginLogger);
                // Verify device is currently available.
                await eam.Ping();
                SessionType = TransactionType.Refund;
                SessionRequest = refundRequest;
                // Save the transaction type 
                var storeService = new Communication.StoreService(eam.keyValueStoreService);
                storeService.SaveTransactionType(TransactionType.Refund);

                // Send transaction request and poll for status updates until: 1) card is submitted, 2) end of status flow is reached
                await eam.dal.Send(requestString);

                // Start polling
                var transactionResponse = await PollStatus();
                // Saved for whatever PollStatus returned, which may be a verification-required
                // response rather than a final result.
                storeService.SaveTransactionDetails(transactionResponse);
                return transactionResponse;
            }
            catch (EngineException ex)
            {
                // Same inactive-connection handling as PurchaseAsync before the engine error is
                // rethrown.
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Refund Error: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <inheritdoc />
        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // The method is not async, so the EFTException below is thrown directly from the call
            // instead of being placed in a returned task.
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");

            _pluginLogger.Log(LoggingLevel.WARNING, "Void is not supported in this plugin");

            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Void is not supported by Ixdara UK, contact Ixdara for further information");
        }

        /// <inheritdoc />
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                // If the terminal is still busy with a transaction request then cancel and exit current transaction.
                var status = await eam.Ping();

                // Any status other than Ready means the terminal is still in a transaction: Cancel
                // is sent, PollStatus runs that flow to its end, and the channel is closed before
                // the new request is sent.
                if (status != StatusCodes.Ready)
                {
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Cancel));
                    await PollStatus();
                    await eam.dal.Close();
                }

                await eam.dal.Send(RequestHandler.CreateGetLastTransactionRequest());
                // The raw result string is read and the channel closed at once, because each
                // receipt below is fetched with its own request and connection.
                var response = await eam.dal.Receive();
                await eam.dal.Close();

                // Check if there are any error message.
                ResponseHandler.CheckResponseForError(response, _pluginLogger);

                // Process response and return transaction result

                var customerReceiptResult = await GetReceiptOrReport(ReceiptType.Customer);
                var customerReceipt = (Receipt)customerReceiptResult;

                await eam.dal.Close();

                // Delay seems to be required between closing the receipt connection and creating a new connection for the transaction
                await Task.Delay(eam.settingsService.GetValueInt(SettingType.DelayValue));

                var merchantReceipt = (Receipt)await GetReceiptOrReport(ReceiptType.Merchant);
                // The terminal id comes from the key-value store with an empty default, and null
                // is passed in place of the original request because none is held in this call.
                var transactionResponse = ResponseHandler.ProcessTransactionResponse(response,
                                                                                     eam.keyValueStoreService.GetString(SettingType.TerminalID.ToString(), ""),
                                                                                     merchantReceipt,
                                                                                     customerReceipt,
                                                                                     eam.keyValueStoreService, _pluginLogger, null);
                // Fills in identifiers kept in the key-value store from the original transaction.
                transactionResponse = new StoreService(eam.keyValueStoreService).AddIdsFromKeyValueStore(transactionResponse);
                // Validated against the type found in the response itself, not against SessionType
                // as PollStatus does.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetLastTransaction Error: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
            finally
            {
                // Runs on every exit path, including errors, so TransactionId is cleared and the
                // connection closed whether or not the recovery succeeded.
                TransactionId = string.Empty;
                await eam.Close();
            }
        }

        /// <inheritdoc />
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                // If the terminal is still busy with a transaction request then cancel and exit current transaction.
                var status = await eam.Ping();

                // Same cancel-and-drain step as GetLastTransactionAsync when the terminal is not
                // Ready.
                if (status != StatusCodes.Ready)
                {
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Cancel));
                    await PollStatus();
                    await eam.dal.Close();
                }

                await eam.dal.Send(RequestHandler.CreateGetLastTransactionRequest());
                var response = await eam.dal.Receive();
                await eam.dal.Close();

                // The raw string is checked for errors and returned as is, with no receipts
                // fetched and no validation or id lookup.
                ResponseHandler.CheckResponseForError(response, _pluginLogger);

                return response;
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetTransactionRaw Error: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
            finally
            {
                // The connection is closed on every exit path; unlike GetLastTransactionAsync,
                // TransactionId is left untouched.
                await eam.Close();
            }
        }

        #endregion

        #region IPED

        /// <inheritdoc />
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                // Verify device is currently available.
                await eam.Ping();

                // The channel is closed after the ping so that GetReceiptOrReport starts the
                // report request on a fresh connection.
                await eam.dal.Close();
                var xReport = (ReportResponse)await GetReceiptOrReport(ReceiptType.XReport);

                // GetReceiptOrReport yields null when its loop leaves without a report status, for
                // example on Ready with PrinterOnTerminal set; callers then get an empty
                // ReportResponse rather than null.
                if (xReport == null)
                    return new ReportResponse(); // No data available

                return xReport;
            }
            catch (EngineException)
            {
                // Engine errors are rethrown without the inactive-connection check that the
                // transaction methods make.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "XReport Error: " + ex.Message);
                // The original exception is only logged here; it is not attached to the
                // EFTException.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
            finally
            {
                await eam.Close();
            }
        }

        /// <inheritdoc />
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            try
            {
                // Verify device is currently available.
                await eam.Ping();

                // Submit any stored/offline transactions
                await eam.dal.Send(RequestHandler.CreateClearOfflineTransactionsRequest());
                var clearOfflineResponse = await eam.dal.Receive();
                ResponseHandler.CheckResponseForError(clearOfflineResponse, _pluginLogger);

                await eam.dal.Close();
                // The channel is closed and the configured delay in milliseconds awaited before a
                // new connection is made for the report.
                await Task.Delay(eam.settingsService.GetValueInt(SettingType.DelayValue));

                var zReport = (ReportResponse)await GetReceiptOrReport(ReceiptType.ZReport);

                // Same fallback as XReportAsync: no report status seen means an empty
                // ReportResponse is returned.
                if (zReport == null)
                    return new ReportResponse(); // No data available

                return zReport;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReport Error: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
            finally
            {
                await eam.Close();
            }
        }

        #endregion

        #region IVerify

        /// <inheritdoc />
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAsync()");

            TransactionResponse transactionResponse = null;

            try
            {
                // Verifications are handled in list order, each sending its own continue action
                // and polling again; only the last response is returned, and an empty list returns
                // null.
                foreach (var verification in verifications)
                {
                    // The verification Value is turned into a boolean, decimal or string as each
                    // handler needs; cashback is passed as an AmountBreakdown with only
                    // CashbackAmount set, and PrintReceipt and OutOfPaper share one handler that
                    // branches on the type.
                    if (verification.VerificationType == VerificationType.Signature)
                        transactionResponse = await VerifySignatureAsync(Core.VerificationService.ParseBoolean(verification.Value));
                    else if (verification.VerificationType == VerificationType.VoiceAuthentication)
                        transactionResponse = await ConfirmVoiceAuthenticationAsync(verification.Value.ToString());
                    else if (verification.VerificationType == VerificationType.AuthCode)
                        transactionResponse = await VerifyAuthCodeAsync(Core.VerificationService.ParseBoolean(verification.Value));
                    else if (verification.VerificationType == VerificationType.CashbackAmount)
                        transactionResponse = await ConfirmAmountAsync(new AmountBreakdown { CashbackAmount = Core.VerificationService.ParseDecimal(verification.Value) });
                    else if (verification.VerificationType == VerificationType.PrintReceipt)
                        transactionResponse = await VerifyReceiptPrintingAsync(Core.VerificationService.ParseBoolean(verification.Value), VerificationType.PrintReceipt);
                    else if (verification.VerificationType == VerificationType.OutOfPaper)
                        transactionResponse = await VerifyReceiptPrintingAsync(Core.VerificationService.ParseBoolean(verification.Value), VerificationType.OutOfPaper);
                    else
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"VerificationType: {verification.VerificationType} is not supported in Ixdara UK");
                }
                return transactionResponse;
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }
        #endregion

        #region ISignatureVerification

        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifySignatureAsync()");

            try
            {
                // Each verification handler opens the connection itself before sending its
                // continue action.
                await eam.Connect();

                // true sends ConfirmSignature and false sends RejectSignature; PollStatus then
                // carries the transaction on to its next pause or its final result.
                ActionIds signatureConfirmationActionId = (signatureConfirmation) ? ActionIds.ConfirmSignature : ActionIds.RejectSignature;
                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(signatureConfirmationActionId));

                return await PollStatus();
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Signature verification Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not verify the signature");
            }
        }

        #endregion

        #region IVoiceAuthentication

        public async Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(string authorisationNumber)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ConfirmVoiceAuthenticationAsync()");

            try
            {
                await eam.Connect();

                // A null or empty number is sent as VoiceReferralRejected, and polling carries on
                // to the declined or final result.
                if (authorisationNumber == null || string.IsNullOrEmpty(authorisationNumber))
                {
                    // Send voice authorisation rejected request
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.VoiceReferralRejected, authorisationNumber));

                    return await PollStatus();
                }

                // Lengths outside 2 to 9 send nothing and return the same kind of response
                // PollStatus gives for VoiceReferral, so the caller is prompted again; for example
                // "7" or "1234567890" is refused here, while "AB12" goes on to the next check.
                if (authorisationNumber.Length < 2 || authorisationNumber.Length > 9)
                {
                    return ResponseHandler.CreateVoiceVerificationResponse(string.Empty, eam.keyValueStoreService, _pluginLogger);
                }

                // char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII; a value
                // such as "AB-12" is refused the same way as a bad length, with nothing sent.
                if (!authorisationNumber.All(char.IsLetterOrDigit))
                {
                    return ResponseHandler.CreateVoiceVerificationResponse(string.Empty, eam.keyValueStoreService, _pluginLogger);
                }

                // Send voice authorisation approved with authorisation code received
                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.VoiceReferralAuthorised, authorisationNumber));

                // Start polling status again to get transaction result
                return await PollStatus();
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Voice verification Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete voice authentication");
            }
        }

        #endregion

        #region IAmountConfirmation

        public async Task<TransactionResponse> ConfirmAmountAsync(AmountBreakdown amountBreakdown)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ConfirmAmountAsync()");

            try
            {
                await eam.Connect();

                ActionIds cashbackConfirmation;

                // Zero or a negative amount sends CashbackNotRequired with no amount; a positive
                // amount, such as 10.00, sends CashbackRequired with that amount attached.
                if (amountBreakdown.CashbackAmount <= 0)
                {
                    cashbackConfirmation = ActionIds.CashbackNotRequired;                    
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(cashbackConfirmation));
                }
                else
                {
                    cashbackConfirmation = ActionIds.CashbackRequired;
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(cashbackConfirmation, amountBreakdown.CashbackAmount));
                }

                return await PollStatus();
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Confirm Cashback Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not confirm the amount");
            }
        }

        public async Task<TransactionResponse> VerifyAuthCodeAsync(bool authCodeConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAuthCodeAsync()");

            try
            {
                await eam.Connect();

                // true sends ConfirmAuthCode and false sends RejectAuthCode, then polling resumes.
                ActionIds authorisationCodeConfirmationFlag = (authCodeConfirmation) ? ActionIds.ConfirmAuthCode : ActionIds.RejectAuthCode;
                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(authorisationCodeConfirmationFlag));

                return await PollStatus();
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Signature verification Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not verify the signature");
            }
        }

        #endregion

        #region IReceipt

        /// <summary>
        /// Reached from VerifyAsync for the PrintReceipt and OutOfPaper verification types.
        /// </summary>
        private async Task<TransactionResponse> VerifyReceiptPrintingAsync(bool printConfirm, VerificationType verificationType)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyReceiptPrintingAsync()");

            try
            {
                await eam.Connect();

                // PrintReceipt sends AcceptCustomerReceipt or RejectCustomerReceipt depending on
                // printConfirm; any other type sends Reprint whatever printConfirm holds.
                if (verificationType == VerificationType.PrintReceipt)
                {
                    ActionIds receiptConfirmationActionId = (printConfirm) ? ActionIds.AcceptCustomerReceipt : ActionIds.RejectCustomerReceipt;
                    await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(receiptConfirmationActionId));
                    return await PollStatus();
                }

                // Reprint merchant receipt only
                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Reprint));
                return await PollStatus();
            }
            catch (EngineException ex)
            {
                if (ResponseHandler.IsInactive(ex))
                    eam.UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);

                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verify Receipt Printing Error: " + ex.Message);

                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }

        /// <summary>
        /// Returns a Receipt for Merchant or Customer, a ReportResponse for any other type, or null
        /// when no matching status is processed; callers cast the result to the type they asked
        /// for.
        /// </summary>
        private async Task<object> GetReceiptOrReport(ReceiptType type)
        {
            object receipt = null;
            StatusCodes statusCode = StatusCodes.Unknown;
            StatusCodes stop = StatusCodes.Unknown;

            // Chooses the status that ends the loop: MerchantReceipt for Merchant, CustomerReceipt
            // for Customer, and ReportReceipt for every other type, such as XReport and ZReport.
            switch (type)
            {
                case ReceiptType.Merchant:
                    stop = StatusCodes.MerchantReceipt;
                    break;
                case ReceiptType.Customer:
                    stop = StatusCodes.CustomerReceipt;
                    break;
                default:
                    stop = StatusCodes.ReportReceipt;
                    break;
            }

            await eam.Connect();

            await eam.dal.Send(RequestHandler.CreateGetReceiptRequest(type));
            // Receive is started but not awaited, so it stays pending while the loop polls status
            // through GetStatus; it is awaited after the loop.
            var responseTask = eam.dal.Receive();

            // Each pass reads one status, publishes its message and processes any receipt or
            // report it carries, until the chosen stop status is seen.
            while (statusCode != stop)
            {
                var response = await eam.dal.GetStatus();

                statusCode = ResponseHandler.ParseStatusCode(response, out string statusMessage);

                PublishProgressUpdate(statusMessage);

                if (statusCode == StatusCodes.MerchantReceipt || statusCode == StatusCodes.CustomerReceipt)
                {
                    // Either receipt status is processed, even if it is not the stop status, and
                    // the requested type is passed on; the out argument overwrites the
                    // TransactionId field.
                    receipt = ResponseHandler.ProcessReceipt(type, response, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out TransactionId, _pluginLogger);
                }

                if (statusCode == StatusCodes.ReportReceipt)
                {
                    receipt = ResponseHandler.ProcessReportResponse(type, response, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), _pluginLogger);
                }

                // On Ready the loop exits, with whatever was collected so far, only when
                // PrinterOnTerminal is true; with it false, polling continues until the stop
                // status arrives.
                if (statusCode == StatusCodes.Ready) // No receipt available
                {
                    if (eam.settingsService.GetValueBool(SettingType.PrinterOnTerminal))
                        break;
                }
            }
            // The pending Receive started before the loop is awaited here before the result is
            // returned.
            await responseTask; // Ensure transaction is closed

            return receipt;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Drives the terminal's status flow after a request or continue action. Routine prompts
        /// are answered in place and receipts captured; statuses that need the caller return a
        /// verification response at once without reading the final result; on Ready the result is
        /// received, built and validated.
        /// </summary>
        private async Task<TransactionResponse> PollStatus()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PollStatus");

            // This first read is used only for the CustomerReceiptRequired check below; the loop
            // starts with a fresh read, so this status is never published.
            var initialStatus = await eam.dal.GetStatus();
            var newStatus = string.Empty;
            var previousStatus = string.Empty;
            var progressUpdate = string.Empty;
            var statusCode = StatusCodes.Unknown;
            // Receipts start as empty Receipt objects rather than null and are replaced only when
            // a receipt status is processed.
            var customerReceipt = new Receipt(ReceiptType.Customer);
            var merchantReceipt = new Receipt(ReceiptType.Merchant);
            var transactionId = "";

            // Allows exactly one recovery from a connection timeout per call; a second timeout is
            // rethrown.
            bool retry = true;

            // Handle confirmation that receipt is required on immediate complete transactions
            if (ResponseHandler.ParseStatusCode(initialStatus, out progressUpdate) == StatusCodes.CustomerReceiptRequired && eam.settingsService.GetValueBool(SettingType.PrinterOnTerminal))
            {
                return ResponseHandler.CreateVerifyReceiptResponse(_pluginLogger);
            }

            do
            {
                try
                {
                    newStatus = await eam.dal.GetStatus();
                    statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                }
                catch (EngineException ex)
                {
                    // Only an EAException with ConnectionTimeout, while retry is still set, is
                    // absorbed: the loss is logged and published, Cancel is sent and the status
                    // read again. Every other engine error is rethrown, and other exception types
                    // are not caught here.
                    if (ex is EAException eaex)
                        if (eaex.ErrorCode == EAException.EAErrorCode.ConnectionTimeout && retry)
                        {
                            var msg = "Connection lost, attempting to recover";
                            _pluginLogger.Log(LoggingLevel.ERROR, msg);

                            PublishProgressUpdate(msg);

                            await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Cancel));
                            newStatus = await eam.dal.GetStatus();
                            statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                            retry = false;
                        }
                        else
                            throw;
                }

                // Progress is published only when the raw status string changes, so three
                // identical polls in a row produce a single update.
                if (!newStatus.Equals(previousStatus))
                {
                    previousStatus = newStatus;
                    PublishProgressUpdate(progressUpdate);
                }

                // Cases that send an action or capture a receipt break and keep looping; cases
                // that return hand control back to the caller mid-transaction, and VerifyAsync
                // later re-enters this method.
                switch (statusCode)
                {
                    // ContinueRequired, ServerConnectionFailed and VigisReferenceRequired are
                    // answered automatically with the matching continue action.
                    case StatusCodes.ContinueRequired:
                        await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ContinueTransaction));
                        break;
                    case StatusCodes.ServerConnectionFailed:
                        PublishProgressUpdate("Could not connect to server, trying to reconnect");
                        await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ReconnectToServer));
                        break;
                    case StatusCodes.VigisReferenceRequired:
                        await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ContinueWithoutVgis));
                        break;
                    // Offline transaction submission during a transaction is answered with Cancel.
                    case StatusCodes.SubmittingOfflineTxns:
                        await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Cancel));
                        break;
                    // Reads one more status in case the customer receipt is already available; if
                    // that read or its parsing throws, Reprint is sent and the status read once
                    // more, and if parsing fails again, ContinueTransaction is sent. statusCode
                    // may change inside this case, and the loop test uses the new value.
                    case StatusCodes.PrintingCustomerReceipt:
                        try
                        {
                            // Sometimes the receipt is available while printing; this code checks for this, but if it doesn't find it then continues as expected
                            newStatus = await eam.dal.GetStatus();
                            statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                            if (statusCode == StatusCodes.CustomerReceipt)
                            {
                                customerReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Customer, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                            }
                        }
                        catch (Exception)
                        {
                            await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Reprint));
                            newStatus = await eam.dal.GetStatus();
                            try
                            {
                                statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                                if (statusCode == StatusCodes.CustomerReceipt)
                                {
                                    customerReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Customer, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                                }
                            }
                            catch (Exception)
                            {
                                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ContinueTransaction));
                            }
                        }
                        break;
                    // Receipt text arrives directly in the status, and the out argument records
                    // the transaction id it carries.
                    case StatusCodes.CustomerReceipt:
                        customerReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Customer, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                        break;
                    // Same early-receipt, reprint and continue handling as
                    // PrintingCustomerReceipt, for the merchant copy.
                    case StatusCodes.PrintingMerchantReceipt:
                        try
                        {
                            // Sometimes the receipt is available while printing; this code checks for this, but if it doesn't find it then continues as expected
                            newStatus = await eam.dal.GetStatus();
                            statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                            if (statusCode == StatusCodes.MerchantReceipt)
                            {
                                merchantReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Merchant, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                            }
                        }
                        catch (Exception)
                        {
                            await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.Reprint));
                            newStatus = await eam.dal.GetStatus();

                            try
                            {
                                statusCode = ResponseHandler.ParseStatusCode(newStatus, out progressUpdate);
                                if (statusCode == StatusCodes.MerchantReceipt)
                                {
                                    merchantReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Merchant, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                                }
                            }
                            catch (Exception)
                            {
                                await eam.dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ContinueTransaction));
                            }
                        }

                        break;
                    // The out argument overwrites transactionId, so the last receipt processed
                    // decides which id is passed to the final result.
                    case StatusCodes.MerchantReceipt:
                        merchantReceipt = ResponseHandler.ProcessReceipt(ReceiptType.Merchant, newStatus, eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth), out transactionId, _pluginLogger);
                        break;
                    // These cases leave without reading the final result; the transaction stays
                    // open on the terminal until the caller answers through VerifyAsync.
                    case StatusCodes.OutOfPaperConfirmationRequired:
                        return ResponseHandler.CreateVerifyPrinterRefillResponse(_pluginLogger);
                    case StatusCodes.CustomerReceiptRequired:
                        return ResponseHandler.CreateVerifyReceiptResponse(_pluginLogger);
                    case StatusCodes.VerifySignature:
                        // Signature and cashback responses carry the merchant receipt collected so
                        // far, which is still empty if none was processed yet.
                        return ResponseHandler.CreateSignatureVerificationResponse(merchantReceipt, _pluginLogger);
                    case StatusCodes.WaitingForCashback:
                        return ResponseHandler.CreateConfirmCashbackResponse(merchantReceipt, _pluginLogger);
                    case StatusCodes.VoiceReferral:
                        // The raw status and the key-value store are passed on so the voice
                        // referral response can be built from them.
                        return ResponseHandler.CreateVoiceVerificationResponse(newStatus, eam.keyValueStoreService, _pluginLogger);
                    case StatusCodes.VoiceAuthenticationRequired:
                        return ResponseHandler.CreateAuthCodeVerificationResponse(newStatus, _pluginLogger);
                    // The pending message is received and its content discarded, and polling goes
                    // on.
                    case StatusCodes.AuthReceived:
                        await eam.dal.Receive();
                        break;
                }
            }
            while (statusCode != StatusCodes.Ready);

            // After Ready, the final transaction result is read from the channel.
            var transactionResponseString = await eam.dal.Receive();
            // Built with the local transactionId (empty if no receipt was processed in this call),
            // both receipts and SessionRequest, which still holds the original request during
            // verification rounds.
            var transactionResponse = ResponseHandler.ProcessTransactionResponse(transactionResponseString, transactionId, merchantReceipt, customerReceipt, eam.keyValueStoreService, _pluginLogger, SessionRequest);

            // Checked against SessionType, so a result reached through a verification call is
            // validated as the original purchase or refund.
            TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, SessionType, this, _pluginLogger.GetLogHandle());

            return transactionResponse;
        }

        private void PublishProgressUpdate(string message)
        {
            // Null or empty messages are dropped, and with no subscribers the null-conditional
            // invoke does nothing.
            if (!string.IsNullOrEmpty(message))
                ProgressUpdate?.Invoke(message);
        }

        /// <inheritdoc />
        public bool IsCashbackFromPOS => false;

        /// <inheritdoc />
        public bool IsCashbackOnTerminal => true;

        /// <inheritdoc />
        public bool IsTipFromPOS => false;

        /// <inheritdoc />
        public bool IsTipOnTerminal => true;

        // <inheritdoc />
        public bool IsSurchargeFromPOS => false;

        // <inheritdoc />
        public bool IsTaxFromPOS => false;

        /// <inheritdoc />
        public bool IsManualEntryFromPOS => false;

        /// <inheritdoc />
        public bool IsMOTOFromPOS => false;

        /// <inheritdoc />
        public bool IsTokenInResponse => false;

        /// <inheritdoc />
        public bool IsTokenEFT => false;

        /// <inheritdoc />
        public bool IsReferencedRefund => false;

        /// <inheritdoc />
        public bool IsStandaloneRefund => true;

        /// <inheritdoc />
        public bool IsProductLevelBlocking => false;

        /// <inheritdoc />
        public bool IsVoidAny => false;

        /// <inheritdoc />
        public bool IsVoucher => false;

        /// <inheritdoc />
        public bool IsReceiptInResponse => true;

        /// <inheritdoc />
        public bool IsVoidHandledAsRefund => true;

        /// <inheritdoc />
        public bool IsForceFlagPossible => false;

        /// <inheritdoc />
        public bool IsInstallmentFromPOS => false;

        /// <inheritdoc />
        public bool IsInstallmentFromPED => false;

        /// <inheritdoc />
        public event EFTProgressUpdate ProgressUpdate;

        #endregion
    }
}
