/*
 * Runs card transactions on a payment service reached through eam.Service, and exposes them
 * through the host's EFT interfaces. Purchase and refund each check the accessory status, build a
 * request, start a transaction and keep its Guid in currentTransactionGuid. They then poll the
 * service in ProcessTransactionAsync until it reports a last message, starting a payment when the
 * service asks for one and cancelling on a decline. Verification calls send the cardholder
 * decision to the service and re-enter the same polling loop. CancelAsync and StartPaymentAsync
 * use the stored Guid, so a transaction must be started before either is called. Failures are
 * converted to EFTException after a cancel attempt.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// One instance holds the Guid of the transaction in progress, so it drives one transaction at
    /// a time.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, ISignatureVerification, IVerification, IVoiceAuthentication
    {
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Set by PurchaseAsync and RefundAsync from StartTransactionAsync, and read by CancelAsync
        /// and StartPaymentAsync. Until the first start it is Guid.Empty, the default for the type,
        /// and each new start overwrites it.
        /// </summary>
        private Guid currentTransactionGuid;

        /// <summary>
        /// Constant capability flags the host reads through IPayFeatureFlag. IsVoidHandledAsRefund
        /// is true, which matches VoidAsync running a refund.
        /// </summary>
        public bool IsCashbackFromPOS { get { return true; } }
        public bool IsCashbackOnTerminal { get { return true; } }
        public bool IsTipFromPOS { get { return true; } }
        public bool IsTipOnTerminal { get { return true; } }
        public bool IsSurchargeFromPOS { get { return true; } }
        public bool IsTaxFromPOS { get { return false; } }
        public bool IsManualEntryFromPOS { get { return true; } }
        public bool IsMOTOFromPOS { get { return false; } }
        public bool IsTokenInResponse { get { return false; } }
        public bool IsTokenEFT { get { return false; } }
        public bool IsReferencedRefund { get { return false; } }
        public bool IsStandaloneRefund { get { return true; } }
        public bool IsProductLevelBlocking { get { return false; } }
        public bool IsVoidAny { get { return true; } }
        public bool IsVoucher { get { return false; } }
        public bool IsReceiptInResponse { get { return true; } }
        public bool IsVoidHandledAsRefund { get { return true; } }
        public bool IsForceFlagPossible { get { return false; } }
        public bool IsInstallmentFromPOS { get { return false; } }
        public bool IsInstallmentFromPED { get { return false; } }

        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Read from the settings service on every access, so a changed line width applies to the
        /// next response that is processed.
        /// </summary>
        private int receiptWidth => eam.SettingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth);
        /// <summary>
        /// Also read on every access. PurchaseAsync checks it to decide whether a voice referral is
        /// declined automatically.
        /// </summary>
        private bool useVoiceAuth => eam.SettingsService.GetValueBool(Domain.ExternalAccessoryManagement.SettingType.EnableVoiceAuthentication);

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// Builds the service request, checks the accessory status, then starts the transaction and
        /// stores its Guid before polling begins, because the payment and cancel steps use that
        /// Guid. The polled manager is turned into a TransactionResponse and validated as a
        /// Purchase before it is returned.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseRequest: {purchaseRequest.ToString()}");
            try
            {
                var request = RequestHandler.CreatePurchaseRequest(purchaseRequest);

                await eam.CheckStatus();

                // Start a transaction
                this.currentTransactionGuid = await eam.Service.StartTransactionAsync(request);

                TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(await ProcessTransactionAsync(purchaseRequest.AmountBreakdown), receiptWidth, _pluginLogger, purchaseRequest);
                // The ResultCode and setting checks come before the indexing, so
                // VerificationInfo[0] is read only for a FurtherInformationNeeded response while
                // voice authentication is disabled. The empty string then counts as a decline in
                // ConfirmVoiceAuthenticationAsync, which cancels the transaction and polls the
                // final state. That result replaces the original response.
                if (transactionResponse.ResultCode == ResultCode.FurtherInformationNeeded && !useVoiceAuth && transactionResponse.VerificationInfo[0]?.VerificationType == VerificationType.VoiceAuthentication)
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Voice authentication required. Automatically declining transaction.");
                    transactionResponse = await ConfirmVoiceAuthenticationAsync(string.Empty);
                }

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException ee)
            {
                // If CancelAsync itself throws, the original engine exception is thrown in its
                // place. If the cancel succeeds, the bare throw rethrows the original exception.
                // Either way the caller sees the engine error, not the cancel error.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Purchase, canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                // Any other failure ends as an EFTException with code Unknown and the original
                // exception as inner, whether or not the cancel attempt succeeds.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in purchase: {e?.ToString()}");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        /// <summary>
        /// Follows the same steps as PurchaseAsync: build, check status, start and store the Guid,
        /// poll, then process and validate. It has no automatic voice-referral decline, and the
        /// response is validated as a Refund.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"RefundRequest: {refundRequest.ToString()}");

            try
            {
                var request = RequestHandler.CreateRefundRequest(refundRequest);

                await eam.CheckStatus();

                // Start a transaction
                this.currentTransactionGuid = await eam.Service.StartTransactionAsync(request);

                TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(await ProcessTransactionAsync(refundRequest.AmountBreakdown), receiptWidth, _pluginLogger, refundRequest);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException ee)
            {
                // The cancel attempt and the choice of which error to rethrow follow the same
                // rules as in PurchaseAsync.
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Refund, canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in refund: {e?.ToString()}");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        /// <summary>
        /// The service has no void, so the void is sent as a refund. IsVoidHandledAsRefund reports
        /// this to the host.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"VoidRequest: {voidRequest.ToString()}");
            _pluginLogger.Log(LoggingLevel.INFO, $"Velletix does not support void. Performing refund.");

            try
            {
                // Status is checked here and again inside RefundAsync, so an unavailable accessory
                // fails before the refund request is built.
                await eam.CheckStatus();

                // Copies each matching field of the void request into a RefundRequest. The refund
                // then follows the normal refund path, including validation as a Refund.
                var request = new RefundRequest
                {
                    AmountBreakdown = voidRequest.AmountBreakdown,
                    ManualEntry = voidRequest.ManualEntry,
                    OriginalIds = voidRequest.OriginalIds,
                    TenderType = voidRequest.TenderType,
                    Token = voidRequest.Token,
                    TransactionId = voidRequest.TransactionId,
                };

                // Errors from RefundAsync have already caused a cancel attempt there. They reach
                // the handlers below too, so a failed refund leads to a second cancel attempt and
                // may be wrapped again.
                return await RefundAsync(request);
            }
            catch (EngineException ee)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in Void, canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in void: {e?.ToString()}");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// Returns the first transaction the service lists, serialized to JSON, and runs the work
        /// through Task.Run.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            return Task.Run(async () =>
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

                await eam.CheckStatus();

                ZalnoNex.TransactionManager[] tManagers = await eam.Service.RetrieveTransactionManagersAsync();
                // Only the first manager is examined, and only reason code 37 on it counts as a
                // retrievable transaction. Any other code ends in TransactionNotFound.
                if (tManagers[0].Status.ReasonCode == 37)
                {
                    // Null properties are left out of the JSON, so absent fields do not appear in
                    // the output at all.
                    string response = JsonConvert.SerializeObject(tManagers[0].Transaction, Formatting.None, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    _pluginLogger.Log(LoggingLevel.INFO, $"Response:\n{response}");
                    return response;
                }

                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: Last transaction could not be retrieved.");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
            });
        }

        /// <summary>
        /// Applies the same first-manager and reason-code test as GetLastRawTransactionDataAsync,
        /// but returns a processed TransactionResponse.
        /// </summary>
        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            return Task.Run(async () =>
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

                await eam.CheckStatus();

                ZalnoNex.TransactionManager[] tManagers = await eam.Service.RetrieveTransactionManagersAsync();
                if (tManagers[0].Status.ReasonCode == 37)
                {
                    // No originating request exists here, so null is passed. The response is then
                    // validated against the transaction type the response itself reports.
                    TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(tManagers[0], receiptWidth, _pluginLogger, null);

                    TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                    return transactionResponse;
                }

                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: Last transaction could not be retrieved.");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
            });
        }

        /// <summary>
        /// Cancels the transaction named by currentTransactionGuid. When CanCancelAsync returns
        /// false, it does nothing and raises no error.
        /// </summary>
        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "CancelAsync()");
            try
            {
                await eam.CheckStatus();
                if (await CanCancelAsync())
                {
                    // The service identifies the transaction by the Guid in string form. The
                    // cancel details object is sent with no fields set.
                    await eam.Service.CancelTransactionAsync(currentTransactionGuid.ToString(), new ZalnoNex.CancelTransactionDetails());
                }
            }
            catch (EngineException ee)
            {
                // Engine errors are rethrown unchanged. The catch blocks of the other methods rely
                // on this throw to decide which error reaches their caller.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Cancel exception: {ee}");
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Cancel exception: {e}");
                // Other errors are rethrown as an EFTException built from the message text alone.
                throw new EFTException(e.Message);
            }
        }

        /// <summary>
        /// Sends the signature decision and then polls the transaction to its final state. Both
        /// decision calls carry the same flag, so a rejected signature also rejects the payment
        /// result confirmation.
        /// </summary>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"VerifySignatureAsync() Signature verified={signatureConfirmation.ToString()}");
            try
            {
                await eam.CheckStatus();

                await eam.Service.ProcessingDecisionMadeCardholderSignatureVerificationAsync(signatureConfirmation);
                await eam.Service.ProcessingDecisionMadePaymentResultConfirmationAsync(signatureConfirmation);

                // Blocks the current thread for 50 ms between sending the decisions and the cancel
                // or polling that follows.
                Thread.Sleep(50);

                // A rejection cancels the transaction, but polling still runs afterward so the
                // final state can be returned.
                if (!signatureConfirmation)
                {
                    await CancelAsync();
                }

                // No caller amounts are available at this point, so a new AmountBreakdown is
                // passed. Null is passed in place of the request, and the response is validated
                // against the type it reports.
                TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(await ProcessTransactionAsync(new AmountBreakdown()), receiptWidth, _pluginLogger, null);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException ee)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifySignature, canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in VerifySignature: {e?.ToString()}");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Error in VerifySignature: {e?.ToString()}", e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Error in VerifySignature: {e?.ToString()}", e);
            }
        }

        /// <summary>
        /// Resolves a voice referral. A null or empty authorisation number is a decline, and any
        /// other value approves the referral with that value as the authorization code.
        /// </summary>
        public async Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(string authorisationNumber)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "ConfirmVoiceAuthenticationAsync()");
            try
            {
                await eam.CheckStatus();

                // For example, "12345" gives Decision true with that code, while string.Empty
                // gives Decision false, which leads to the cancel below.
                bool approveVoiceAuth = !String.IsNullOrEmpty(authorisationNumber);

                var decision = new ZalnoNex.VoiceReferralDetails
                {
                    Decision = approveVoiceAuth,
                    AuthorizationCode = authorisationNumber
                };

                await eam.Service.ProcessingDecisionMadeVoiceReferralAsync(decision);

                // After a decline the transaction is cancelled, then polled so the declined
                // outcome can be returned like any other.
                if (!approveVoiceAuth)
                {
                    await CancelAsync();
                }

                TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(await ProcessTransactionAsync(new AmountBreakdown()), receiptWidth, _pluginLogger, null);

                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException ee)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ConfirmVoiceAuthentication, canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in ConfirmVoiceAuthentication: {e?.ToString()}");
                _pluginLogger.Log(LoggingLevel.ERROR, "Canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, e.Message, e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, e.Message, e);
            }
        }

        /// <summary>
        /// Reached only from VerifyAsync for card-data verification. It runs through Task.Run, with
        /// the same decision-then-cancel-then-poll sequence used for signatures.
        /// </summary>
        private Task<TransactionResponse> VerifyCardDataAsync(bool cardVerified)
        {
            return Task.Run(async () =>
            {
                try
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, "VerifyCardDataAsync()");

                    await eam.CheckStatus();

                    // The boolean is sent to the service as the address verification decision for
                    // the current transaction.
                    await eam.Service.ProcessingDecisionMadeAddressVerificationResultVerificationAsync(cardVerified);

                    if (!cardVerified)
                    {
                        await CancelAsync();
                    }

                    TransactionResponse transactionResponse = ResponseHandler.ProcessTransactionResponse(await ProcessTransactionAsync(new AmountBreakdown()), receiptWidth, _pluginLogger, null);

                    TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());

                    return transactionResponse;
                }
                catch (EngineException ee)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyCardData, canceling transaction");
                    try
                    {
                        await CancelAsync();
                    }
                    catch
                    {
                        throw ee;
                    }
                    throw;
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Error in VerifyCardData: {e?.ToString()}");
                    _pluginLogger.Log(LoggingLevel.ERROR, "Canceling transaction");
                    try
                    {
                        await CancelAsync();
                    }
                    catch
                    {
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, e.Message, e);
                    }
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, e.Message, e);
                }
            });
        }

        /// <summary>
        /// Accepts exactly one verification and sends it to the handler for its type. A list of any
        /// other size throws RequestArgumentError, and the handlers below turn that into a cancel
        /// attempt and a wrapped EFTException.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, "VerifyAsync()");
                _pluginLogger.Log(LoggingLevel.DEBUG, verifications.ToString());

                if (verifications.Count != 1)
                {
                    throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Expected 1 Verification object. Received: " + verifications.Count);
                }

                Verification verify = verifications[0];
                if (verify.VerificationType == VerificationType.Signature)
                {
                    // The signature value goes through VerificationService.ParseBoolean. The voice
                    // and card-data values below are cast directly, so a value of another runtime
                    // type throws InvalidCastException. The general handler catches and wraps that
                    // exception.
                    return await VerifySignatureAsync(VerificationService.ParseBoolean(verify.Value));
                }
                else if (verify.VerificationType == VerificationType.VoiceAuthentication)
                {
                    return await ConfirmVoiceAuthenticationAsync((string)verify.Value);
                }
                else if (verify.VerificationType == VerificationType.CardData)
                {
                    return await VerifyCardDataAsync((bool)verify.Value);
                }
                else
                {
                    // Unsupported types cancel first. The NotSupported exception thrown next is
                    // itself caught by the handlers below, which attempt another cancel.
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Verification type {verify.VerificationType} not supported.");
                    _pluginLogger.Log(LoggingLevel.ERROR, "Canceling transaction");
                    await CancelAsync();
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Verification type " + verify.VerificationType + " not supported.");
                }
            }
            catch (EngineException ee)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in Verify: {ee?.ToString()}");
                _pluginLogger.Log(LoggingLevel.ERROR, "Canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw ee;
                }
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in Verify: {e?.ToString()}");
                _pluginLogger.Log(LoggingLevel.ERROR, "Canceling transaction");
                try
                {
                    await CancelAsync();
                }
                catch
                {
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Error in Verify: {e?.ToString()}", e);
                }
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Error in Verify: {e?.ToString()}", e);
            }
        }

        /// <summary>
        /// Null or empty messages are dropped without logging. The null-conditional invoke makes
        /// the call a no-op when nothing is subscribed to ProgressUpdate.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"{"PublishProgressUpdate()"}: Message={message}");
                ProgressUpdate?.Invoke(message);
            }
        }

        /// <summary>
        /// Polls the service about every 50 ms until ManagerInfo reports the last message, then
        /// returns the final manager. The caller's amount breakdown is passed through only to
        /// StartPaymentAsync.
        /// </summary>
        private async Task<ZalnoNex.TransactionManager> ProcessTransactionAsync(AmountBreakdown originalAB)
        {
            var manager = new ZalnoNex.TransactionManager();
            var info = new ManagerInfo(manager);

            // Get the transaction ID from managers
            var tManagers = await eam.Service.RetrieveTransactionManagersAsync();
            // The transaction polled in the loop is the first one the service lists, identified by
            // its Id as a string.
            var tid = tManagers.FirstOrDefault()?.Id.ToString();

            // Keep checking the transaction until its done
            while (!info.IsLastMessage)
            {
                // Snapshot of the previous poll. Progress is published, and a payment started,
                // only when the status or reason code changes, so repeated polls in the same state
                // do not start a second payment.
                var prevManager = new ManagerInfo(manager);

                // Grab the specific transaction based on ID
                manager = await eam.Service.RetrieveTransactionManagerAsync(tid);
                info = new ManagerInfo(manager);

                // Cancel any declined or payment declined transactions
                if (info.StatusData == ReasonCode.Declined || info.StatusData == ReasonCode.PaymentDeclined)
                {
                    await CancelAsync();
                    return manager;
                }

                if (!(info.Status == prevManager.Status && info.ReasonCode == prevManager.ReasonCode))
                {
                    // Update user on status
                    PublishProgressUpdate(info.ProgressMessage);
                    _pluginLogger.Log(LoggingLevel.INFO, $"Manager Info: [{info.GetInfoString()}]");

                    // Check if anything needs to occur
                    if (info.ActionNeeded)
                    {
                        _pluginLogger.Log(LoggingLevel.INFO, $"Action needed: {info.ProgressMessage}");
                        // PaymentRequired is the only action handled here. Other action-needed
                        // states are logged and published, and the loop keeps polling.
                        if (info.ReasonCode == ReasonCode.PaymentRequired)
                        {
                            // Transaction is waiting for payment processors to take over
                            await StartPaymentAsync(manager, originalAB);
                        }
                    }
                }
                // The 50 ms wait runs on a pool thread through Task.Run, so the caller's thread is
                // not blocked between polls.
                await Task.Run(() => Thread.Sleep(50));
            }

            return manager;
        }

        /// <summary>
        /// Answers the service's PaymentRequired state by starting a payment with the amounts the
        /// service holds for the transaction. The currency is taken from the caller, since the
        /// service amounts carry none here.
        /// The transaction was started with the total less any cashback, so a tip, cashback or
        /// surcharge from the caller is paid with the caller's amounts.
        /// </summary>
        private async Task StartPaymentAsync(ZalnoNex.TransactionManager transactionManager, AmountBreakdown originalAB)
        {
            var amountBreakdown = new AmountBreakdown
            {
                TotalAmount = transactionManager.Transaction.Amount.Amount,
                TipAmount = transactionManager.Transaction.Amount.Gratuity,
                CashbackAmount = transactionManager.Transaction.Amount.Cashback,
                SurchargeAmount = transactionManager.Transaction.Amount.Surcharge,
                CurrencyCode = originalAB.CurrencyCode
            };
            // A positive tip, cashback or surcharge from the caller replaces the whole breakdown
            // with the caller's, including its total. For example, a caller tip of 2 with zero
            // cashback and surcharge pays with the caller's figures. All three at zero pays with
            // the service's figures plus the caller's currency.
            if (originalAB.TipAmount > 0 || originalAB.CashbackAmount > 0 || originalAB.SurchargeAmount > 0)
            {
                amountBreakdown = originalAB;
            }

            // The status data is cast to the PaymentRequired type. Limits come from the first
            // amount property of the first supported processor.
            var cashbackProp = (ZalnoNex.TransactionStartedPaymentRequired)transactionManager?.Status?.StatusData;
            var amountProp = cashbackProp?.SupportedPaymentProcessors.FirstOrDefault().PaymentAmountPropertyList.FirstOrDefault();
            // Limits are checked only when the caller asked for cashback. For example, with a
            // maximum of 50 a cashback of 60 cancels and throws, and with a minimum of 5 a
            // cashback of 2 does the same. Both cases use code DataMissing and name the cashback
            // parameter.
            if (amountProp != null && originalAB.CashbackAmount > 0)
            {
                if (originalAB.CashbackAmount > amountProp.MaximumValue)
                {
                    await CancelAsync();
                    throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.CashbackAmount, "Cashback amount exceeded maximum value. Maximum value is: " + amountProp.MaximumValue);
                }
                else if (originalAB.CashbackAmount < amountProp.MinimumValue)
                {
                    await CancelAsync();
                    throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.CashbackAmount, "Cashback amount is under minimum value. Minimum value is: " + amountProp.MinimumValue);
                }
            }

            _pluginLogger.Log(LoggingLevel.DEBUG, "StartingPayment");

            // The payment goes to the first supported processor. Its id is read through Value on
            // the nullable result.
            var processorID = (((ZalnoNex.TransactionStartedPaymentRequired)transactionManager.Status.StatusData).SupportedPaymentProcessors.FirstOrDefault()?.PaymentProcessorId).Value;

            var payment = RequestHandler.CreatePaymentRequest(amountBreakdown, processorID);

            // The payment is started against the stored transaction Guid, not the id that
            // ProcessTransactionAsync polls.
            var paymentId = await eam.Service.StartPaymentAsync(currentTransactionGuid.ToString(), payment);

            // A null payment id is reported as an unparseable terminal response.
            if (paymentId == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StartPayment returned null instead of payment ID");
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal");
            }
        }

        /// <summary>
        /// Decides from the first listed transaction whether a cancel should be sent. No
        /// transaction at all returns true. PinEntryComplete returns false, so CancelAsync skips
        /// the cancel call in that state, and every other state returns true.
        /// </summary>
        private async Task<bool> CanCancelAsync()
        {
            var tids = await eam.Service.RetrieveTransactionManagersAsync();
            var firstTid = tids.FirstOrDefault();

            if (firstTid == null) return true;

            var status = new ManagerInfo(firstTid);

            if (status.StatusData == ReasonCode.PinEntryComplete)
            {
                return false;
            }

            return true;
        }
    }
}
