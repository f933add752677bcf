using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using MelveDex.Plugin.Ixdara.Global.Standard.COM;
using FenleZo;
using TransactionType = MelveDex.Domain.EFT.TransactionType;
using PaymentType = FenleZo.TransactionType;

namespace MelveDex.Plugin.Ixdara.Global.Standard
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, IGetTransaction, IPreAuth, ICancelPreAuth,
        IUpdatePreAuth, IReport, IVerification, IOfflineEFT, ICardData
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// These capability flags are fixed. Only IsReceiptInResponse is true, so callers should
        /// expect receipts in transaction responses and must not offer any of the other features
        /// through this plugin.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => false;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        public async Task<TransactionResponse>
            PurchaseAsync(PurchaseRequest purchaseRequest) // !!! (Do not remove this comment !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest);

            try
            {
                // When loyalty is enabled, every purchase first reads the card. An approved or
                // failed loyalty result is validated as a Purchase and returned without starting a
                // card payment.
                if (this._eam.DAL.EnableLoyalty)
                {
                    TransactionResponse loyaltyPaymentResponse =
                        await CheckLoyaltyPaymentAsync(purchaseRequest, TransactionType.Purchase);
                    if (loyaltyPaymentResponse != null)
                    {
                        TransactionResponseValidationService.ValidateTransactionResponse(loyaltyPaymentResponse,
                            TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                        return loyaltyPaymentResponse;
                    }
                }

                // Use SDK to process the purchase request >>>
                Payment vgRequest = RequestHandler.CreatePurchaseRequest(purchaseRequest, false);

                await AssertConnectionAsync();

                var vgEvents = await _eam.DAL.StartPaymentAsync(vgRequest);
                var eftPaymentComplete = vgEvents.PaymentCompletedEvent;
                var verificationResult = vgEvents.UserInputEvent;

                // When the terminal asks for user input, such as a signature check, the result is
                // returned before the session is ended and before validation. The session stays
                // open for the later VerifyAsync call, which ends it.
                if (verificationResult != null)
                {
                    return ResponseHandler.ProcessVerificationResponse(_pluginLogger, verificationResult,
                        purchaseRequest);
                }

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        purchaseRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                // The session is ended only after the completed-payment event has been turned into
                // a response. Validation runs after that, so a response that fails validation is
                // thrown with the session already closed.
                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase,
                    this, _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the purchase request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public async Task<TransactionResponse>
            RefundAsync(RefundRequest
                refundRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest);

            try
            {
                // Refunds go through the same loyalty card check as purchases and are validated as
                // Refund.
                if (this._eam.DAL.EnableLoyalty)
                {
                    TransactionResponse loyaltyPaymentResponse =
                        await CheckLoyaltyPaymentAsync(refundRequest, TransactionType.Refund);
                    if (loyaltyPaymentResponse != null)
                    {
                        TransactionResponseValidationService.ValidateTransactionResponse(loyaltyPaymentResponse,
                            TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                        return loyaltyPaymentResponse;
                    }
                }

                // Use SDK to process the refund request >>>
                Payment vgRequest = RequestHandler.CreateRefundRequest(refundRequest);

                await AssertConnectionAsync();

                var vgEvents = await _eam.DAL.StartRefundAsync(vgRequest);
                var eftPaymentComplete = vgEvents.PaymentCompletedEvent;
                var verificationResult = vgEvents.UserInputEvent;

                if (verificationResult != null)
                {
                    return ResponseHandler.ProcessVerificationResponse(_pluginLogger, verificationResult,
                        refundRequest);
                }

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        _eam.DAL.ReceiptFormat,
                        refundRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this,
                    _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the refund request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        public async Task<TransactionResponse>
            VoidAsync(VoidRequest
                voidRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest);

            try
            {
                // Use SDK to process the void request >>>
                Payment vgRequest = RequestHandler.CreateVoidRequest(voidRequest);

                await AssertConnectionAsync();

                var vgEvents = await _eam.DAL.StartVoidAsync(vgRequest);
                PaymentCompletedEvent eftPaymentComplete = vgEvents.PaymentCompletedEvent;
                UserInputEvent verificationResult = vgEvents.UserInputEvent;

                if (verificationResult != null)
                {
                    return ResponseHandler.ProcessVerificationResponse(_pluginLogger, verificationResult,
                        voidRequest);
                }

                // Voids use their own response mapping. The loyalty check is never done here,
                // because a void refers to an existing transaction.
                TransactionResponse response = ResponseHandler.ProcessVoidTransactionResponse(
                    _pluginLogger,
                    eftPaymentComplete.Payment,
                    _eam.DAL.ReceiptFormat,
                    voidRequest,
                    eftPaymentComplete.Status,
                    eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this,
                    _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the void request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                // Use SDK to get last transaction >>>
                var noBaseRequest = new BaseRequest();

                await AssertConnectionAsync();

                var transactionQueryEvent = await _eam.DAL.StartGetLastTransactionAsync();
                // If the terminal reports no transactions, a null payment is passed on, and the
                // response handler has to build a response without one. When there are several,
                // only the first entry is used.
                Payment payment = null;
                if (transactionQueryEvent.Payments.Count > 0)
                {
                    payment = transactionQueryEvent.Payments[0];
                }

                // No request, a status of 0 and an empty message are passed because the query has
                // no originating request or completion event.
                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        payment,
                        this._eam.DAL.ReceiptFormat,
                        null,
                        0,
                        "");

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown,
                    this, _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to get last transaction
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                // This always returns an empty string, and the call never reaches the terminal.
                return Task.Run(() => { return String.Empty; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        public Task<TransactionResponse>
            GetTransactionAsync(
                TransactionIdentification
                    originalIds) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetTransactionAsync()");

            try
            {
                // Always returns a new, empty response that is checked as Unknown, whatever the
                // given identifiers are. The terminal is not contacted.
                TransactionResponse response = new TransactionResponse();
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown,
                    this, _pluginLogger.GetLogHandle());
                return Task.Run(() => { return response; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", e);
            }
        }

        public Task<string>
            GetRawTransactionAsync(
                TransactionIdentification
                    originalIds) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetRawTransactionAsync()");

            try
            {
                // Always returns an empty string whatever the identifiers are, and the terminal is
                // not contacted.
                return Task.Run(() => { return String.Empty; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransactionData: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", e);
            }
        }

        /// <summary>
        /// Cancel never throws. Every failure is turned into a completed task, so a caller cannot
        /// find out from here whether the cancel reached the terminal.
        /// </summary>
        public Task CancelAsync() // !!! (Do not remove this comment !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");

            try
            {
                // This is a synchronous call, so the returned task is already complete and does
                // not wait for the terminal to stop.
                this._eam.DAL.StartCancel();
                return Task.CompletedTask;
                // <<< Use SDK to cancel any ongoing transaction.
            }
            catch (EngineException)
            {
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Unknown exception in Cancel: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                return Task.CompletedTask;
            }
        }

        public async Task<TransactionResponse>
            PreAuthAsync(PurchaseRequest
                purchaseRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PreAuth()");
            _pluginLogger.Log(LoggingLevel.TRACE, "PreAuthRequest: " + purchaseRequest);

            try
            {
                // Use SDK to process the pre-auth request >>>
                Payment vgRequest = RequestHandler.CreatePurchaseRequest(purchaseRequest, false);

                //preauth parameter
                vgRequest.TransactionType = PaymentType.PreAuthorized;

                await AssertConnectionAsync();

                // Only the completed-payment event is used here. Any user input event from the
                // terminal is not read in the pre-auth flows.
                var eftPaymentComplete = (await _eam.DAL.StartPaymentAsync(vgRequest)).PaymentCompletedEvent;

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        purchaseRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response,
                    TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the pre-auth request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in PreAuth: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth", e);
            }
        }

        public async Task<TransactionResponse>
            FinalizePreAuthAsync(FinalizePreAuthRequest
                finalizePreAuthRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "FinalizePreRequest: " + finalizePreAuthRequest);

            try
            {
                // Use SDK to process the recurring pre-auth request >>>
                Payment vgRequest = RequestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest, _pluginLogger);

                //preauth parameter
                vgRequest.TransactionType = PaymentType.Auth;

                await AssertConnectionAsync();

                var eftPaymentComplete = (await _eam.DAL.StartPaymentAsync(vgRequest)).PaymentCompletedEvent;

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        finalizePreAuthRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response,
                    TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the recurring pre-auth request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in FinalizePreAuth: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth", e);
            }
        }

        public async Task<TransactionResponse>
            UpdatePreAuthAsync(PurchaseRequest
                purchaseRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "UpdatePreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "UpdatePreRequest: " + purchaseRequest);

            try
            {
                Payment vgRequest = RequestHandler.CreatePreAuthUpdateRequest(purchaseRequest, _pluginLogger);

                //preauth parameter
                vgRequest.TransactionType = PaymentType.PreAuthorizedUpdate;

                await AssertConnectionAsync();

                var eftPaymentComplete = (await _eam.DAL.StartPaymentAsync(vgRequest)).PaymentCompletedEvent;

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        purchaseRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response,
                    TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in UpdatePreAuthAsync: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not update the pre-auth", e);
            }
        }

        public async Task<TransactionResponse>
            CancelPreAuthAsync(VoidRequest
                voidRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelPreAuthAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "CancelPreRequest: " + voidRequest);

            try
            {
                // Cancelling a pre-auth goes through the normal void request and void flow. Only
                // the validation type CancelPreAuth sets it apart from VoidAsync.
                Payment vgRequest = RequestHandler.CreateVoidRequest(voidRequest);

                await AssertConnectionAsync();

                var eftPaymentComplete = (await _eam.DAL.StartVoidAsync(vgRequest)).PaymentCompletedEvent;

                TransactionResponse response
                    = ResponseHandler.ProcessVoidTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        voidRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response,
                    TransactionType.CancelPreAuth, this,
                    _pluginLogger.GetLogHandle());

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in CancelPreAuthAsync: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth", e);
            }
        }

        /// <summary>
        /// Logs each progress message and passes it to ProgressUpdate subscribers. The
        /// null-conditional call means nothing is raised when there are no subscribers.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }

        public async Task<SessionResponse>
            StartSessionAsync(string
                transactionId) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartSessionAsync()");

            try
            {
                var responseCode = await _eam.DAL.StartSessionAsync();
                // Any non-zero code from the DAL counts as a failure. An EngineException is turned
                // into SessionResponse.StartingSessionUnsuccessful rather than thrown, unlike in the other methods.
                if (responseCode != 0)
                {
                    return SessionResponse.StartingSessionUnsuccessful;
                }

                return SessionResponse.Success;
            }
            catch (EngineException)
            {
                return SessionResponse.StartingSessionUnsuccessful;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in StartSessionAsync: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Exception in StartSession", e);
            }
        }

        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinishSessionAsync()");

            try
            {
                // Use SDK to end session >>>
                var responseCode = await _eam.DAL.EndSessionAsync();
                // A non-zero code means the terminal did not confirm the end of the session, which
                // is reported as FinishSessionUnsuccessful rather than as an error.
                if (responseCode != 0)
                {
                    return SessionResponse.FinishSessionUnsuccessful;
                }

                return SessionResponse.Success;
                // <<< Use SDK to end session
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in EndSessionAsync: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Exception in EndSession", e);
            }
        }

        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");
            try
            {
                await AssertConnectionAsync();
                // The report type is passed as the letter "X", and ZReportAsync passes "Z". Both
                // methods are otherwise the same.
                var reconciliationEvent = await _eam.DAL.StartGetReportAsync("X");
                var report = new ReportResponse();

                // With no report data, the terminal message becomes the only receipt line, so the
                // caller still gets text to print.
                if (reconciliationEvent.Report != null)
                {
                    report.Receipt = ResponseHandler.ParseReceipt(reconciliationEvent.Report, _pluginLogger);
                }
                else
                {
                    report.Receipt.Lines.Add(new ReceiptLine()
                        {Line = reconciliationEvent.Message});
                }

                await _eam.DAL.EndSessionAsync();

                return report;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "XReport Error: " + e.Message);
                // The original exception is only logged and is not attached to the thrown
                // EFTException.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");
            try
            {
                await AssertConnectionAsync();
                var reconciliationEvent = await _eam.DAL.StartGetReportAsync("Z");
                var report = new ReportResponse();

                if (reconciliationEvent.Report != null)
                {
                    report.Receipt = ResponseHandler.ParseReceipt(reconciliationEvent.Report, _pluginLogger);
                }
                else
                {
                    report.Receipt.Lines.Add(new ReceiptLine()
                        {Line = reconciliationEvent.Message});
                }

                await _eam.DAL.EndSessionAsync();

                return report;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ZReport Error: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
        }

        /// <summary>
        /// Every terminal operation calls this before talking to the terminal. It attaches the
        /// progress relay and then lets the DAL handle the connection state.
        /// </summary>
        private async Task AssertConnectionAsync()
        {
            // Unsubscribing before subscribing keeps exactly one PublishProgressUpdate handler on
            // the listener. Every terminal operation calls this method, so subscribing alone would
            // add another handler each time and repeat every progress message once per earlier
            // call.
            this._eam.DAL.Listener.ProgressUpdateEvent -= PublishProgressUpdate;
            this._eam.DAL.Listener.ProgressUpdateEvent += PublishProgressUpdate;
            // This runs after the handler is attached, so progress raised while the connection
            // state is handled already reaches ProgressUpdate listeners.
            await this._eam.DAL.HandleStateAsync();
        }

        public async Task<TransactionResponse>
            VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAsync()");

            try
            {
                var response = new TransactionResponse();

                // Only signature checks are supported, and the first unsupported entry throws
                // before the session is ended. When there are several signature entries, only the
                // last response is returned. An empty list returns a new, empty
                // TransactionResponse after the session is ended.
                foreach (var verification in verifications)
                {
                    if (verification.VerificationType == VerificationType.Signature)
                    {
                        // The value is parsed into a boolean accept or reject decision and sent to
                        // the terminal. The terminal then finishes the waiting payment and reports
                        // it as completed.
                        var verificationReceived =
                            (await this._eam.DAL.VerifySignatureAsync(
                                VerificationService.ParseBoolean(verification.Value))).PaymentCompletedEvent;

                        // No original request is passed here, so the response is built only from
                        // what the terminal sent back.
                        response = ResponseHandler.ProcessTransactionResponse(_pluginLogger,
                            verificationReceived.Payment,
                            this._eam.DAL.ReceiptFormat,
                            null,
                            verificationReceived.Status,
                            verificationReceived.Message);
                    }
                    else
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "VerificationType not supported ");
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported,
                            $"VerificationType: {verification.VerificationType} is not supported by Ixdara Global");
                    }
                }

                await _eam.DAL.EndSessionAsync();

                return response;
            }
            catch (EngineException e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Verification Error: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the verification");
            }
        }

        /// <summary>
        /// Reads the card first to decide whether the sale is paid by loyalty card. The method
        /// returns an approved loyalty response, a failed response, or null when the caller should
        /// go on with a normal card transaction. A connection is asserted here because it runs
        /// before the caller's own AssertConnectionAsync.
        /// </summary>
        private async Task<TransactionResponse> CheckLoyaltyPaymentAsync(BaseRequest baseRequest,
            TransactionType type)
        {
            await AssertConnectionAsync();
            CardInformationReceivedEvent cardInfoEvent =
                await this._eam.DAL.GetCardInformationAsync(baseRequest.AmountBreakdown);

            // A loyalty card is recognised only when its prefix equals one entry of the configured
            // list exactly. A null prefix never matches, so a card read without CardInformation
            // goes on to the status check below.
            if (CheckBin(cardInfoEvent.CardInformation?.Bin))
            {
                // A matching prefix alone is not enough. The card read must also report result
                // code 0 before the loyalty card is approved without a card payment.
                if (cardInfoEvent.StatusInformation.Result_code == 0)
                {
                    // The session is ended before returning, because the caller returns this
                    // response at once and never reaches its own EndSessionAsync.
                    await _eam.DAL.EndSessionAsync();
                    return new TransactionResponse(baseRequest)
                    {
                        TenderType = TenderType.Loyalty,
                        EftMessage = cardInfoEvent.Message,
                        AuthorizationStatus = AuthorizationStatus.Approved,
                        TransactionType = type,
                        CardDetails = new CardDetails()
                        {
                            CardNumber = cardInfoEvent.CardInformation.CardPan,
                            CardExpiryDate = cardInfoEvent.CardInformation.CardExpiry,
                            CardIssuer = cardInfoEvent.CardInformation.CardIssuerName,
                        }
                    };
                }
            }

            // A status of -11 or -12 ends the flow here with a Declined response and does not fall
            // through to a card payment. Any other status that is not an approved loyalty card
            // returns null, and the caller then runs the normal card transaction.
            if (cardInfoEvent.Status == -11 ||
                cardInfoEvent.Status == -12)
            {
                await _eam.DAL.EndSessionAsync();
                return new TransactionResponse(baseRequest)
                {
                    EftMessage = cardInfoEvent.Message,
                    AuthorizationStatus = AuthorizationStatus.Declined,
                    TransactionType = type,
                };
            }

            return null;
        }

        /// <summary>
        /// Compares the prefix with each comma-separated entry of DAL.Bin using exact,
        /// case-sensitive string equality. Spaces are not trimmed, so for "4000,5000" the prefix
        /// "5000" matches, but with "4000, 5000" it does not.
        /// </summary>
        private bool CheckBin(string bin)
        {
            if (bin == null)
            {
                return false;
            }

            // An empty Bin setting splits into one empty entry, and a non-null empty prefix would
            // match that entry.
            foreach (var b in this._eam.DAL.Bin.Split(','))
            {
                if (b == bin)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<TransactionResponse>
            PurchaseOfflineAsync(
                PurchaseRequest purchaseRequest) // !!! (Do not remove this comment !!!) => replace this comment here if you do want to change the code !!!)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseOfflineAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest);

            try
            {
                if (this._eam.DAL.EnableLoyalty)
                {
                    TransactionResponse loyaltyPaymentResponse =
                        await CheckLoyaltyPaymentAsync(purchaseRequest, TransactionType.Purchase);
                    if (loyaltyPaymentResponse != null)
                    {
                        TransactionResponseValidationService.ValidateTransactionResponse(loyaltyPaymentResponse,
                            TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                        return loyaltyPaymentResponse;
                    }
                }

                // Use SDK to process the purchase request >>>
                Payment vgRequest = RequestHandler.CreatePurchaseRequest(purchaseRequest, true);

                await AssertConnectionAsync();

                var vgEvents = await _eam.DAL.StartPaymentAsync(vgRequest);
                var eftPaymentComplete = vgEvents.PaymentCompletedEvent;
                var verificationResult = vgEvents.UserInputEvent;

                if (verificationResult != null)
                {
                    return ResponseHandler.ProcessVerificationResponse(_pluginLogger, verificationResult,
                        purchaseRequest);
                }

                TransactionResponse response
                    = ResponseHandler.ProcessTransactionResponse(
                        _pluginLogger,
                        eftPaymentComplete.Payment,
                        this._eam.DAL.ReceiptFormat,
                        purchaseRequest,
                        eftPaymentComplete.Status,
                        eftPaymentComplete.Message);

                await _eam.DAL.EndSessionAsync();

                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase,
                    this, _pluginLogger.GetLogHandle());

                return response;
                // <<< Use SDK to process the purchase request
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in offline purchase: " + e);
                //do not wait because we cant control how long it'll take to clear the buffer cause of a timeout or anything
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Returns a flat dictionary of strings. Loyalty accounts use keys numbered from 1, so two
        /// accounts give LoyaltyId_1 and LoyaltyId_2. The card fields are added only when the read
        /// reports result code 0.
        /// </summary>
        public async Task<Dictionary<string, string>> GetCardData()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetCardData()");

            await AssertConnectionAsync();
            CardInformationReceivedEvent cardInfoEvent = await this._eam.DAL.GetCardInformationAsync(null);
            Dictionary<string, string> result = new Dictionary<string, string>();
            
            // The session is ended here on success, and in the -11 or -12 branch below on failure.
            if (cardInfoEvent.StatusInformation.Result_code == 0)
            {
                await _eam.DAL.EndSessionAsync();

                if (cardInfoEvent.LoyaltyAccounts != null)
                {
                    // The counter starts at 1 so that key numbers are 1-based and follow the order
                    // of the accounts.
                    var loyaltyAccounts = 1;
                    foreach (LoyaltyAccount loyaltyAccount in cardInfoEvent.LoyaltyAccounts)
                    {
                        result[$"LoyaltyId_{loyaltyAccounts}"] = loyaltyAccount.LoyaltyId;
                        result[$"LoyaltyBrand_{loyaltyAccounts}"] = loyaltyAccount.LoyaltyBrand;
                        result[$"AdditionalLoyaltyData_{loyaltyAccounts}"] = loyaltyAccount.AdditionalLoyaltyData;
                        result[$"IdentificationType_{loyaltyAccounts}"] = loyaltyAccount.IdentificationType;
                        loyaltyAccounts++;
                    }
                }

                // The card fields fill a separate set of keys. They are not numbered, so only one
                // card is reported.
                if (cardInfoEvent?.CardInformation != null)
                {
                    result["EftMessage"] = cardInfoEvent.Message;
                    result["CardNumber"] = cardInfoEvent.CardInformation.CardPan;
                    result["CardExpiryDate"] = cardInfoEvent.CardInformation.CardExpiry;
                    result["CardIssuer"] = cardInfoEvent.CardInformation.CardIssuerName;
                }
                
                if (cardInfoEvent?.CardInformation?.VasData != null)
                {
                    result["VasData"] = cardInfoEvent.CardInformation.VasData;
                }
                
            }
                
            // On status -11 or -12, EftMessage is overwritten and a failure status is added for
            // the caller to check.
            if (cardInfoEvent.Status == -11 ||
                cardInfoEvent.Status == -12)
            {
                await _eam.DAL.EndSessionAsync();
                result["EftMessage"] = cardInfoEvent.Message;    
                result["AuthorizationStatus"] = AuthorizationStatus.Declined.ToString();
            }

            return result;
        }

        /// <summary>
        /// Reads the card through GetCardData and hands its fields back as card read details.
        /// </summary>
        public async Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetCardDetails()");
            _pluginLogger.Log(LoggingLevel.TRACE, $"Notification: {notification}");
            try
            {
                var keyValuePairs = await GetCardData();
                var details = new CardReadDetails { KeyValuePairs = keyValuePairs, EntryMethod = notification?.EntryMethod ?? EntryMethod.None };
                details.CardNumber = keyValuePairs.TryGetValue("CardNumber", out var cardNumber) ? cardNumber : string.Empty;
                details.CardExpiryDate = keyValuePairs.TryGetValue("CardExpiryDate", out var expiry) ? expiry : string.Empty;
                details.CardIssuer = keyValuePairs.TryGetValue("CardIssuer", out var issuer) ? issuer : string.Empty;
                return details;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetCardDetails: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get card details", e);
            }
        }
    }
}
