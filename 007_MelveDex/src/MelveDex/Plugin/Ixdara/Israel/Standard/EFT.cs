/*
 * Adapts the terminal driver reached through eam.dal to the engine's payment interfaces: sessions,
 * purchase, refund, void, verification, last-transaction lookup, Z report, card data and signature
 * capture. Purchase, refund and void record the request, its original ids and the transaction type
 * in fields. VerifyAsync reads those fields later to send the authorization once the caller has
 * answered the credit-term, installment or approval-code questions. Void instead runs discovery
 * and authorization itself, using the credit terms of the stored original transaction.
 * EngineException always passes through unchanged; other exceptions are logged and either rethrown
 * (session methods) or wrapped in an EFTException with code Unknown.
 */
using System;
using System.Collections.Generic;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using static MX.Commands.Report;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MX.Models.CommandsStruct;
using Ixdara.Israel.Standard.COM.Objects;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, ISession, IReport, ISignature, IInstallments, ICardData, IGiftCard, IVerification
    {
        /// <summary>
        /// Shared with every GiftCard built by GetGiftCardService, so both classes drive the same
        /// terminal connection through eam.dal.
        /// </summary>
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// These three fields are written by PurchaseAsync, RefundAsync and VoidAsync and read by
        /// VerifyAsync and UpdateTransactionRequest, so VerifyAsync needs one of those calls to
        /// have run first. Each new transaction overwrites the values left by the previous one.
        /// </summary>
        private BaseRequest lastRequest;
        private TransactionIdentification LastOriginalIds;
        private TransactionType lastTransactinType;
        /// <summary>
        /// Fixed capability flags: cashback, tip, surcharge, tax, manual entry, MOTO and tokens are
        /// not offered from the POS, while standalone refunds, voiding any transaction, receipts in
        /// the response and installments chosen at the POS are.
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
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => true;
        public bool IsInstallmentFromPED => false;
        /// <summary>
        /// Raised only through PublishProgressUpdate.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;
        public EFT(EAManagement eam, PluginLogger pluginLogger)
        {
            this.eam = eam;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The order matters: Connect comes before Ping, and the lane is opened only if the status
        /// reports it closed, before the transaction is started.
        /// </summary>
        public async Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "StartSessionAsync()");
            // EngineException is rethrown untouched and without logging; any other exception is
            // logged and rethrown as it is, not wrapped.
            try
            {
                this.PublishProgressUpdate("Starting session");
                await this.eam.dal.Connect();
                await this.eam.Ping();

                var status = await this.eam.dal.GetStatus();
                // A null status makes the left side null, which is not equal to true, so the lane
                // is left alone. Only the exact text "0" triggers OpenLane.
                if (status?.IS_LANE_OPEN.Equals("0") == true)
                {
                    await this.eam.dal.OpenLane();
                }
                var result = await this.eam.dal.StartTransaction();
                // A false result from StartTransaction is reported as SessionResponse.StartingSessionUnsuccessful
                // instead of an exception.
                return result ? SessionResponse.Success : SessionResponse.StartingSessionUnsuccessful;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in StartSession: " + ex);
                throw;
            }
        }

        /// <summary>
        /// Returns Success whenever Ping and FinishTransaction complete without throwing; failures
        /// surface only as exceptions.
        /// </summary>
        public async Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "FinishSessionAsync()");
            try
            {
                this.PublishProgressUpdate("Finishing session");
                await this.eam.Ping();
                await this.eam.dal.FinishTransaction();
                return SessionResponse.Success;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in FinishSession: " + ex);
                throw;
            }
        }

        /// <summary>
        /// Only the discovery step runs here. Its response is validated as a Purchase before it is
        /// returned, and the final authorization is sent from VerifyAsync using the state saved
        /// below.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            this._pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            this._pluginLogger.Log(LoggingLevel.TRACE, "PurchaseRequest: " + purchaseRequest);

            try
            {
                // Unlike the other progress messages, this text is in Hebrew; it goes to listeners
                // unchanged.
                this.PublishProgressUpdate("להמשך תשלום אנא הצמד או הכנס את כרטיס האשראי לקורא החכם במסופון הצמוד");
                // Saved before the terminal call, so VerifyAsync has the request, ids and type
                // even when discovery ends by asking the caller for more information.
                this.lastRequest = purchaseRequest;
                this.LastOriginalIds = purchaseRequest.OriginalIds;
                this.lastTransactinType = TransactionType.Purchase;

                // The transaction-type argument is empty here; only VoidAsync has a value for it,
                // which it reads from the stored original transaction.
                var transactionResponse = await this.eam.dal.ProcessDiscovery(purchaseRequest, LastOriginalIds, lastTransactinType, "");

                this.PublishProgressUpdate("Processing purchase response");

                Core.TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex);
                // The original exception is kept as the inner exception of the EFTException.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        /// <summary>
        /// Follows the same steps as PurchaseAsync, with TransactionType.Refund stored for
        /// VerifyAsync and used in validation.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            this._pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            this._pluginLogger.Log(LoggingLevel.TRACE, "RefundRequest: " + refundRequest);

            try
            {
                this.PublishProgressUpdate("Processing refund request");
                this.lastRequest = refundRequest;
                this.LastOriginalIds = refundRequest.OriginalIds;
                this.lastTransactinType = TransactionType.Refund;

                var transactionResponse = await this.eam.dal.ProcessDiscovery(refundRequest, LastOriginalIds, lastTransactinType, "");

                this.PublishProgressUpdate("Processing refund response");

                Core.TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        /// <summary>
        /// Unlike purchase and refund, void completes in one call. It looks up the original
        /// transaction, runs discovery, then authorizes. The discovery response is replaced by the
        /// authorization response, so only the latter is validated and returned.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            this._pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            this._pluginLogger.Log(LoggingLevel.TRACE, "VoidRequest: " + voidRequest);

            try
            {
                this.PublishProgressUpdate("Processing void request");
                this.lastRequest = voidRequest;
                this.LastOriginalIds = voidRequest.OriginalIds;
                this.lastTransactinType = TransactionType.Void;

                // OriginalIds is dereferenced here, so a void needs a request whose OriginalIds is
                // set. Both EFTTransactionId and AdditionalId are used for the lookup.
                var transaction = await this.eam.dal.GetTransactionById(LastOriginalIds.EFTTransactionId, LastOriginalIds.AdditionalId);
                var creditTerm = eam.dal.GetCreditTerms(transaction, LastOriginalIds.EFTTransactionId);
                var transType = eam.dal.GetTransType(transaction, LastOriginalIds.EFTTransactionId);

                var transactionResponse = await this.eam.dal.ProcessDiscovery(voidRequest, LastOriginalIds, lastTransactinType, transType);

                // Only Credit and Installments credit terms carry the original installment plan
                // into the authorization; every other term sends null. For example, an original
                // transaction paid in installments is voided with its own plan.
                if (VerificationService.ParseInt(creditTerm) == IxdaraCreditTerm.Credit ||
                    VerificationService.ParseInt(creditTerm) == IxdaraCreditTerm.Installments)
                {
                    transactionResponse = await this.eam.dal.ProcessAuthorize(voidRequest, LastOriginalIds, eam.dal.GetInstallments(transaction, LastOriginalIds.EFTTransactionId), lastTransactinType, creditTerm, transType);
                }
                else
                    transactionResponse = await this.eam.dal.ProcessAuthorize(voidRequest, LastOriginalIds, null, lastTransactinType, creditTerm, transType);

                this.PublishProgressUpdate("Processing void response");

                Core.TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// Reads the terminal's last transaction, independent of the fields saved by this class.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            try
            {
                this.PublishProgressUpdate("Getting last transaction");
                // The value Ping returns is not examined here; ZReportAsync is the method that
                // turns a false result into an error.
                await this.eam.Ping();
                var res = await eam.dal.ProcessGetTransaction();
                // No request stored its type, so the response is validated against the transaction
                // type it reports about itself.
                Core.TransactionResponseValidationService.ValidateTransactionResponse(res, res.TransactionType, this, _pluginLogger.GetLogHandle());
                return res;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        /// <summary>
        /// Uses the same terminal call as GetLastTransactionAsync, but returns its ToString() text
        /// without validation.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

            try
            {
                this.PublishProgressUpdate("Getting last transaction");
                await this.eam.Ping();
                var res = await eam.dal.ProcessGetTransaction();
                _pluginLogger.Log(LoggingLevel.TRACE, "TransactionResponse: " + res);
                return res.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        public async Task<Signature> SignatureCapture(string displayText)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SignatureCapture()");
            try
            {
                return await this.eam.dal.SignatureCapture(displayText);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in SignatureCapture: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not capture signature", ex);
            }
        }

        /// <summary>
        /// GetCardDetails also uses this dictionary, so both methods return the same key/value data
        /// from ProcessCardDetails.
        /// </summary>
        public async Task<Dictionary<string, string>> GetCardData()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetCardData()");

            try
            {
                return await eam.dal.ProcessCardDetails();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetCardData: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get card data", ex);
            }
        }

        /// <summary>
        /// The notification is only logged; the result is the GetCardData dictionary wrapped in
        /// CardReadDetails.
        /// </summary>
        public async Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetCardDetails()");
            _pluginLogger.Log(LoggingLevel.TRACE, $"Notification: {notification}");
            try
            {
                var keyValuePairs = await GetCardData();

                return new CardReadDetails
                {
                    KeyValuePairs = keyValuePairs
                };
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetCardDetails: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get card details", ex);
            }
        }

        /// <summary>
        /// This method is not async, so the exception is thrown at the call itself rather than
        /// being stored in a returned task.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "XReportAsync is not supported in Ixdara Israel");
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "XReportAsync is not supported in Ixdara Israel");
        }

        /// <summary>
        /// The steps run in a fixed order: Ping, close the lane if it is open, run end of day with
        /// the configured receipt line width, then read the status again to decide whether the
        /// report succeeded.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");

            try
            {
                this.PublishProgressUpdate("Processing Z report");
                // A false Ping result stops the report before any lane or end-of-day command is
                // sent.
                if (!await eam.Ping())
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport. Could not communicate with the terminal");
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                }

                Response res = await eam.dal.GetStatus();
                // Closes the lane only when the status reports exactly "1"; a null status skips
                // the close.
                if (res?.IS_LANE_OPEN.Equals("1") == true)
                {
                    await eam.dal.CloseLane();
                }

                var endOfDayReport = await eam.dal.EndofDayTransaction(eam.settingsService.GetValueInt(SettingType.ReceiptLineWidth));
                res = await eam.dal.GetStatus();

                // The status text is compared with the enum member name produced by ToString(), so
                // the terminal must report that exact name. Any other value discards the
                // end-of-day report and raises EmptyBatch.
                if (res.SHVA_STATUS.Equals(ShvaStatus.UpdateCompletedSuccessfully.ToString()))
                {
                    return endOfDayReport;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "SHVA STATUS: " + res.SHVA_STATUS);
                    throw new EFTException(EFTException.EFTErrorCode.EmptyBatch,
                        "Could not complete Z-report");
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
        }

        /// <summary>
        /// Answers are first applied to lastRequest, then the first SingleSelection with a known
        /// credit term decides the outcome. Regular, IsraCredit and Immediate authorize at once
        /// without an installment plan. Credit and Installments return a response asking for
        /// installment details, without calling the terminal. When no such selection is present,
        /// the collected plan is authorized. For example, round one [SingleSelection=Installments]
        /// asks for details; round two [NumberOfInstallments=3, Amount1=100, Amount2=50] authorizes
        /// with plan {3, 100, 50} and TenderType Installments.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications,
            TransactionIdentification ids)
        {
            this._pluginLogger.Log(LoggingLevel.DEBUG, "VerifyAsync()");

            try
            {
                // Runs before the branching, so the TenderType and any approval code are already
                // on lastRequest whichever path is taken below.
                var updatedInstallments = UpdateTransactionRequest(verifications);

                foreach (var verification in verifications)
                {
                    if (verification.VerificationType == VerificationType.SingleSelection)
                    {
                        var value = VerificationService.ParseInt(verification.Value);
                        if (value == IxdaraCreditTerm.Regular || value == IxdaraCreditTerm.IsraCredit ||
                            value == IxdaraCreditTerm.Immediate)
                        {
                            _pluginLogger.Log(LoggingLevel.TRACE,
                                "Regular transaction, no further information needed");
                            var transactionResponse = await this.eam.dal.ProcessAuthorize(lastRequest,
                                LastOriginalIds, null, lastTransactinType, "", "");
                            Core.TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse,
                                lastTransactinType, this, _pluginLogger.GetLogHandle());
                            return transactionResponse;
                        }

                        if (value == IxdaraCreditTerm.Credit || value == IxdaraCreditTerm.Installments)
                        {
                            _pluginLogger.Log(LoggingLevel.TRACE,
                                "Installment transaction, further information needed ");
                            return ResponseHandler.ProcessInstallmentResponse(lastRequest, verification,
                                eam.dal.keyValueStoreService);
                        }
                    }
                }

                // Reached when no SingleSelection matched a handled credit term, for example when
                // the list holds only installment counts, amounts or an approval code.
                var tResponse =
                    await this.eam.dal.ProcessAuthorize(lastRequest, LastOriginalIds, updatedInstallments,
                        lastTransactinType, "", "");
                Core.TransactionResponseValidationService.ValidateTransactionResponse(tResponse, lastTransactinType,
                    this, _pluginLogger.GetLogHandle());
                return tResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Verify Async: " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not complete the verification");
            }
        }


        /// <summary>
        /// Logs the message, then raises ProgressUpdate; with no subscribers, ?.Invoke does
        /// nothing.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PublishProgressUpdate(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Each call returns a new GiftCard that shares this instance's eam but creates its own
        /// PluginLogger.
        /// </summary>
        public IGiftCardService GetGiftCardService()
        {
            return new GiftCard(eam);
        }

        /// <summary>
        /// Changes lastRequest in place: it sets the TenderType and, for a manual approval code,
        /// puts the code first in its AdditionalData. Amounts that are not supplied are left at
        /// their defaults in the returned installment plan.
        /// </summary>
        private Installments UpdateTransactionRequest(List<Verification> verifications)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Update request");
            Installments installments = new Installments();

            // The list is applied in order, so a repeated verification type overwrites the earlier
            // value. AuthCode entries instead accumulate, each new one inserted ahead of the ones
            // before it.
            foreach (var verification in verifications)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Verification request: " + verification);

                if (verification.VerificationType == VerificationType.SingleSelection)
                {
                    // Regular maps to Credit, IsraCredit to Deferred and Immediate to Cash. Credit
                    // and Installments selections leave TenderType unchanged here;
                    // NumberOfInstallments sets it below.
                    var value = VerificationService.ParseInt(verification.Value);
                    if (value == IxdaraCreditTerm.Regular)
                    {
                        lastRequest.TenderType = TenderType.Credit;
                    }
                    else if (value == IxdaraCreditTerm.IsraCredit)
                    {
                        lastRequest.TenderType = TenderType.Deferred;
                    }
                    else if (value == IxdaraCreditTerm.Immediate)
                    {
                        lastRequest.TenderType = TenderType.Cash;
                    }
                }
                else if (verification.VerificationType == VerificationType.NumberOfInstallments)
                {
                    // Supplying a count always switches TenderType to Installments, even after a
                    // SingleSelection set it. For example, Regular followed by
                    // NumberOfInstallments=3 ends with TenderType Installments.
                    installments.NumberOfInstallments = VerificationService.ParseInt(verification.Value);
                    lastRequest.TenderType = TenderType.Installments;
                }
                else if (verification.VerificationType == VerificationType.Amount1)
                {
                    installments.FirstAmount = VerificationService.ParseDecimal(verification.Value);
                }
                else if (verification.VerificationType == VerificationType.Amount2)
                {
                    installments.OtherAmount = VerificationService.ParseDecimal(verification.Value);
                }
                else if(verification.VerificationType == VerificationType.AuthCode)
                {
                    // The manual approval code goes to the terminal as the voice authorization code.
                    (lastRequest.AdditionalData ??= new List<AdditionalData>()).Insert(0, new AdditionalData { Key = AdditionalDataString.VoiceAuthCode, Value = verification.Value?.ToString() });
                }
            }

            // The same lastRequest instance is changed in place, so later reads of the field see
            // these updates.
            _pluginLogger.Log(LoggingLevel.TRACE, "Updated Request: " + lastRequest);
            _pluginLogger.Log(LoggingLevel.TRACE, "Installments: " + installments);
            return installments;
        }
    }
}
