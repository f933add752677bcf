/*
 * Connects a card terminal, driven through the BBS.BAXI library, to the MelveDex EFT interfaces
 * for purchases, offline purchases, refunds, voids, pre-authorisations, X and Z reports, cancel
 * and last-transaction lookup. Nearly every public operation installs a new TaskHandler on the
 * shared eventHandler and checks the connection, reconnecting if needed. It then starts the waits
 * it needs, sends a request through eam.dal and awaits the result that the event handler delivers
 * to those waits. After each await, CheckError turns an error the handler recorded into an
 * exception. Purchase-like operations go through BaxiTransferAmount and then persist the POS id,
 * type and terminal id, so GetLastTransactionAsync can restore them for the terminal's last
 * transaction.
 */
using System;
using BBS.BAXI;
using System.Threading;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nets.Baxi
{
    /// <summary>
    /// All operations read and replace the single eventHandler.taskHandler field. Two calls that
    /// overlap would therefore share, and overwrite, each other's waits, results and recorded
    /// errors.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, ICancel, IPreAuth, IUpdatePreAuth, ICancelPreAuth, IOfflineEFT, IGiftCard
    {
        /// <summary>
        /// Source of settings, connection status, init and terminate, and the dal that sends
        /// requests to the terminal.
        /// </summary>
        private readonly EAManagement eam;
        /// <summary>
        /// Taken from eam once in the constructor. It carries the current taskHandler, the card
        /// insert status and issuer id, and the ProgressUpdateEvent that is forwarded to
        /// ProgressUpdate.
        /// </summary>
        private readonly EventHandler eventHandler;
        /// <summary>
        /// Scoped by the plugin id. In this class it holds only the "lastTransactionId" record that
        /// SaveTransactionIdAndType writes and GetLastTrxIdAndTypeIfEftTrxIdMatch reads.
        /// </summary>
        private Domain.IKeyValueStoreService _keyValueStore;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// These settings are read again on every access, so a changed setting takes effect on the
        /// next request without building a new instance.
        /// </summary>
        private string operID => eam.GetSettingsService().GetValueString(Domain.ExternalAccessoryManagement.SettingType.OperatorID);
        /// <summary>
        /// The setting is in seconds and is converted to milliseconds, so a setting of 30 gives
        /// 30000. Only the TLD waits and the reconnect wait use it.
        /// </summary>
        private int timeoutMs => eam.GetSettingsService().GetValueInt(Domain.ExternalAccessoryManagement.SettingType.TimeoutValue) * 1000;
        /// <summary>
        /// When true, PurchaseAsync first reads the card and may answer with a loyalty response
        /// instead of sending a purchase.
        /// </summary>
        private bool loyaltyEnabled => eam.GetSettingsService().GetValueBool(Domain.ExternalAccessoryManagement.SettingType.EnableLoyalty);
        /// <summary>
        /// The ReportDetails setting decides whether ZReportAsync runs a settlement before fetching
        /// the Z-report.
        /// </summary>
        private bool reconciliationEnabled => eam.GetSettingsService().GetValueBool(Domain.ExternalAccessoryManagement.SettingType.ReportDetails);

        /// <summary>
        /// Raised by PublishProgressUpdate. AssertConnectionOrReconnect hooks that method to the
        /// event handler's progress event, and CancelAsync also calls it directly.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// These are fixed capability answers. Cashback comes from the POS, tips are taken on the
        /// terminal, receipts come back in the response, and refunds are standalone. This object is
        /// passed with each response to TransactionResponseValidationService.
        /// </summary>
        public bool IsCashbackFromPOS => true;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Only stores references and opens the key-value store; nothing is sent to the terminal
        /// until an operation runs.
        /// </summary>
        public EFT(EAManagement eam, string pluginId)
        {
            this.eam = eam;
            eventHandler = eam.eventHandler;
            _pluginLogger = eam.PluginLogger;
            _keyValueStore = new KeyValueStoreService(pluginId);
        }

        /// <summary>
        /// Sends a get-last-transaction administration request and returns the raw data from the
        /// raw-transaction wait, rather than a parsed TransactionResponse.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    // A new handler means no result or error left over from an earlier operation
                    // can be picked up. It has to come before AssertConnectionOrReconnect, because
                    // Reconnect works on eventHandler.taskHandler.
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("GetLastRawTransactionDataAsync()");

                    // The wait is started before the request is sent, so it is already in place
                    // when the terminal answers.
                    eventHandler.taskHandler.StartRawTransactionTask(_pluginLogger);

                    var request = RequestHandler.CreateGetLastTransactionRequest(operID);
                    _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync() GetLastTransactionRequest: " + StringFormat(request));
                    eam.dal.SendAdministrationRequest(request);

                    var result = await eventHandler.taskHandler.GetRawTransactionResult(_pluginLogger);

                    // Runs after the await, because the error is recorded on taskHandler while the
                    // result is being delivered.
                    CheckError("Could not get last raw transaction data");

                    _pluginLogger.Log(Domain.LoggingLevel.TRACE, "GetLastRawTransactionDataAsync() " + result);
                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetLastRawTransactionDataAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetLastRawTransactionDataAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data");
            }
        }

        /// <summary>
        /// Sends two administration requests in a fixed order: last receipt, then last transaction.
        /// It waits for the terminal-ready signal between them, then attaches the POS id and type
        /// stored by the earlier operation.
        /// </summary>
        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("GetLastTransactionAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);
                    
                    // Armed before the receipt request so the ready signal that follows it can be
                    // awaited.
                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var receiptRequest = RequestHandler.CreateGetLastReceiptRequest(operID);
                    var lastTransactionArgs = RequestHandler.CreateGetLastTransactionRequest(operID);

                    _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "GetLastTransactionAsync() GetLastReceiptRequest: " + StringFormat(receiptRequest));
                    eam.dal.SendAdministrationRequest(receiptRequest);

                    await eventHandler.taskHandler.GetTerminalReadyEvent(_pluginLogger);
                    // A fresh ready wait is started before the second request, because the first
                    // one has just been awaited.
                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "GetLastTransactionAsync() GetLastTransactionRequest: " + StringFormat(lastTransactionArgs));
                    eam.dal.SendAdministrationRequest(lastTransactionArgs);

                    // The transaction wait was started before either request, and only this second
                    // request's answer is returned.
                    var result = await eventHandler.taskHandler.GetTransactionResult(_pluginLogger);

                    // If nothing was saved, the record is malformed, or the EFT ids differ, this
                    // returns an empty id and TransactionType.Unknown. Those values then overwrite
                    // the result.
                    var lastTrxIdAndType = GetLastTrxIdAndTypeIfEftTrxIdMatch(result.Ids.EFTTransactionId);
                    result.Ids.TransactionId = lastTrxIdAndType.transactionId;
                    result.TransactionType = lastTrxIdAndType.transactionType;

                    // This runs after the stored id and type have been copied into the result, so
                    // a recorded error still throws here.
                    CheckError("Could not get last transaction");

                    // Validated against the restored type, which is Unknown when the stored record
                    // did not match the terminal's EFT id.
                    TransactionResponseValidationService.ValidateTransactionResponse(result, result.TransactionType, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetLastTransactionAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetLastTransactionAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction");
            }
        }

        /// <summary>
        /// With loyalty disabled, this sends a plain purchase. With loyalty enabled, it first waits
        /// for a card read unless a card is already inserted or swiped. A loyalty issuer with a
        /// non-approved result gets a loyalty response built from card details, followed by a
        /// silent cancel, and no purchase. A TLD result that is already Approved is returned
        /// without sending a purchase. Any other case falls through to a normal purchase.
        /// </summary>
        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "PurchaseAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    var result = new TransactionResponse(purchaseRequest);
                    // Stored on the handler so BaxiTransferAmount can later set its
                    // TransactionType through taskHandler.transactionResponse.
                    eventHandler.taskHandler.transactionResponse = result;

                    await AssertConnectionOrReconnect("PurchaseAsync()");

                    bool isLoyaltyCard = false;
                    if (loyaltyEnabled)
                    {
                        // An earlier insert or swipe event means the card is already known. Only
                        // otherwise does the code wait for a TLD result, using the timeout
                        // setting.
                        if (!(eventHandler.cardInsertStatus is CardInsertStatus.Inserted || eventHandler.cardInsertStatus is CardInsertStatus.Swiped))
                        {
                            // Starts the TLD wait with the code "3002" before GetTLDResult awaits
                            // it.
                            eventHandler.StartTLDTask("3002");

                            result = await eventHandler.taskHandler.GetTLDResult(timeoutMs, _pluginLogger);
                            // Reset after the wait so the next purchase does not treat the card as
                            // still inserted.
                            eventHandler.cardInsertStatus = CardInsertStatus.Unknown;
                        
                            CheckError("Could not complete the purchase");
                        }

                        // Decided from the issuer id the event handler recorded for the card. It
                        // stays false when loyalty is disabled, which sends every such purchase
                        // down the normal path.
                        isLoyaltyCard = ResponseHandler.IsLoyaltyCardIssuer(eventHandler.CardIssuerId);
                        if (isLoyaltyCard && result.AuthorizationStatus != AuthorizationStatus.Approved)
                        {
                            var cardDetails = await GetCardDetails();

                            // The result is replaced by a loyalty response built from the card
                            // details and their authorization status. No amount is sent to the
                            // terminal on this path.
                            result = ResponseHandler.GetLoyaltyCardResponse(cardDetails.CardDetails, cardDetails.AuthorizationStatus, purchaseRequest);

                            _pluginLogger.Log(Domain.LoggingLevel.INFO, "Silent cancel");
                            // The silent cancel is sent after the card details are read, and the
                            // return value of the send is not checked.
                            var cancelRequest = RequestHandler.CreateSilentCancelRequest(operID);
                            eam.dal.SendAdministrationRequest(cancelRequest);
                        }
                    }
                    // Also taken when loyalty is enabled but the issuer is not a loyalty issuer.
                    // An Approved TLD result skips this block.
                    if (!isLoyaltyCard && result.AuthorizationStatus != AuthorizationStatus.Approved)
                    {
                        eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                        eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                        var transferAmountArgs = RequestHandler.CreatePurchaseRequest(purchaseRequest, operID);

                        result = await BaxiTransferAmount(purchaseRequest, transferAmountArgs, TransactionType.Purchase, "PurchaseAsync()");
                    }

                    // Saved before CheckError, so the record is also written for loyalty
                    // responses, and when an error was recorded after a response arrived.
                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not complete the purchase");

                    // Checked as a Purchase even when the result came from the loyalty path.
                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PurchaseAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PurchaseAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase");
            }
        }

        /// <summary>
        /// Same sequence as a normal purchase but with a force-offline request and no loyalty step.
        /// The result is typed and validated as a Purchase.
        /// </summary>
        public Task<TransactionResponse> PurchaseOfflineAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "PurchaseOfflineAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("PurchaseOfflineAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateForceOfflineRequest(purchaseRequest, operID);

                    var result = await BaxiTransferAmount(purchaseRequest, transferAmountArgs, TransactionType.Purchase, "PurchaseOfflineAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not complete the offline purchase");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PurchaseOfflineAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PurchaseOfflineAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the offline purchase");
            }
        }

        /// <summary>
        /// A standalone refund built from the refund request alone, in line with IsStandaloneRefund
        /// being true.
        /// </summary>
        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "RefundAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("RefundAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateRefundRequest(refundRequest, operID);

                    var result = await BaxiTransferAmount(refundRequest, transferAmountArgs, TransactionType.Refund, "RefundAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not complete the refund");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "RefundAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "RefundAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund");
            }
        }

        /// <summary>
        /// Sends a void through the same transfer-amount path. The saved record then points at the
        /// void rather than the transaction it voided.
        /// </summary>
        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "VoidAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("VoidAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateVoidRequest(voidRequest, operID);

                    var result = await BaxiTransferAmount(voidRequest, transferAmountArgs, TransactionType.Void, "VoidAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not void the transaction");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "VoidAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "VoidAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction");
            }
        }

        /// <summary>
        /// Unlike the transfer operations, this checks the administration send itself. A return of
        /// 0 ends all waits, reports the rejection to dal and throws. The result is marked as an
        /// X-report, and the method waits for the ready signal before returning.
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "GetXReportAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("GetXReportAsync()");

                    var requestFactory = RequestHandler.CreateGetXReportRequest(operID);

                    eventHandler.taskHandler.StartReportTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    // 0 from the send means the request was not accepted, so nothing will arrive
                    // for the started waits.
                    if (eam.dal.SendAdministrationRequest(requestFactory) is 0)
                    {
                        eventHandler.taskHandler.TerminateAllTasks();
                        eam.dal.HandleMethodRejected();
                        throw new EFTException("Could not complete X-report");
                    }

                    var result = await eventHandler.taskHandler.GetReportResult(_pluginLogger);

                    CheckError("Could not complete X-report");

                    result.Receipt.ReceiptType = ReceiptType.XReport;

                    // The ready wait was armed before sending, so the terminal is ready again when
                    // the report returns.
                    await eventHandler.taskHandler.GetTerminalReadyEvent(_pluginLogger);

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetXReportAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetXReportAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
        }

        /// <summary>
        /// When reconciliation is enabled, runs a settlement first and waits for it to finish and
        /// for the terminal to be ready. It then always fetches the Z-report and returns that
        /// report only.
        /// </summary>
        public Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, "GetZReportAsync()");
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("GetZReportAsync()");

                    if (reconciliationEnabled)
                    {
                        var settlementRequest = RequestHandler.CreateSettlementRequest(operID);

                        eventHandler.taskHandler.StartReportTask(_pluginLogger);

                        eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                        _pluginLogger.Log(Domain.LoggingLevel.INFO, "Starting settlement");
                        if (eam.dal.SendAdministrationRequest(settlementRequest) is 0)
                        {
                            eventHandler.taskHandler.TerminateAllTasks();
                            eam.dal.HandleMethodRejected();
                            throw new EFTException("Could not complete X-report");
                        }

                        // The settlement's report result is discarded; only an error it recorded
                        // matters, through the following CheckError.
                        await eventHandler.taskHandler.GetReportResult(_pluginLogger);

                        CheckError("Could not complete Z-report");

                        await eventHandler.taskHandler.GetTerminalReadyEvent(_pluginLogger);
                    }

                    // Armed again here because the settlement branch has already consumed its
                    // ready wait. When reconciliation is off, this is the only arming.
                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var requestFactory = RequestHandler.CreateGetZReportRequest(operID);

                    eventHandler.taskHandler.StartReportTask(_pluginLogger);

                    _pluginLogger.Log(Domain.LoggingLevel.INFO, "Getting Z-report");
                    if (eam.dal.SendAdministrationRequest(requestFactory) is 0)
                    {
                        eventHandler.taskHandler.TerminateAllTasks();
                        eam.dal.HandleMethodRejected();
                        throw new EFTException("Could not complete X-report");
                    }

                    var result = await eventHandler.taskHandler.GetReportResult(_pluginLogger);

                    CheckError("Could not complete Z-report");

                    result.Receipt.ReceiptType = ReceiptType.ZReport;

                    _pluginLogger.Log(Domain.LoggingLevel.TRACE, "Z-Report: \n" + result.Receipt.GetReceiptText());

                    await eventHandler.taskHandler.GetTerminalReadyEvent(_pluginLogger);

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetZReportAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "GetZReportAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
        }

        /// <summary>
        /// Does not install a new handler; it acts on the operation currently running. If a TLD
        /// wait exists without a transaction wait, as during the loyalty card read, it cancels that
        /// wait locally and publishes "Cancel". Otherwise it sends a cancel request to the
        /// terminal. The raw-transaction wait started for that request is never awaited here.
        /// </summary>
        public Task CancelAsync()
        {
            try
            {
                _pluginLogger.Log(Domain.LoggingLevel.INFO, "CancelAsync()");
                return Task.Run(() =>
                {
                    if (eventHandler.taskHandler.TLDTask is not null &&
                        eventHandler.taskHandler.transactionTask is null)
                    {
                        // Tells the host about the cancel directly, since no terminal request is
                        // made on this branch.
                        PublishProgressUpdate("Cancel");
                        eventHandler.taskHandler.CancelTLDTask(_pluginLogger);
                    }
                    else
                    {
                        var requestFactory = RequestHandler.CreateCancelRequest(operID);

                        eventHandler.taskHandler.StartRawTransactionTask(_pluginLogger);

                        // A send result of 0 ends all waits and is reported as
                        // FailureToStartSession rather than Unknown.
                        if (eam.dal.SendAdministrationRequest(requestFactory) is 0)
                        {
                            eventHandler.taskHandler.TerminateAllTasks();
                            eam.dal.HandleMethodRejected();
                            _pluginLogger.Log(Domain.LoggingLevel.ERROR, "Could not cancel the transaction");
                            throw new EFTException(EFTException.EFTErrorCode.FailureToStartSession, "Could not cancel the transaction");
                        }
                    }
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "CancelAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "CancelAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction");
            }
        }

        /// <summary>
        /// Same sequence as a refund or void, but with a pre-auth request and the PreAuth type.
        /// </summary>
        public Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            try
            {
                return Task.Run(async () =>
                {
                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("PreAuth()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreatePreAuthRequest(purchaseRequest, operID);

                    var result = await BaxiTransferAmount(purchaseRequest, transferAmountArgs, TransactionType.PreAuth, "PreAuth()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not complete the pre-auth");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.PreAuth, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PreAuth() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "PreAuth() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the pre-auth");
            }
        }

        /// <summary>
        /// The original AdditionalId is checked before any terminal contact or handler replacement.
        /// A missing id therefore faults the returned task with DataMissing and leaves the previous
        /// handler untouched.
        /// </summary>
        public Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            try
            {
                return Task.Run(async () =>
                {
                    if (string.IsNullOrEmpty(finalizePreAuthRequest.OriginalIds?.AdditionalId))
                    {
                        throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.AdditionalId, "Original additional ID is required to finalize pre-authorization");
                    }

                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("FinalizePreAuthAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateFinalizePreAuthRequest(finalizePreAuthRequest, operID);

                    var result = await BaxiTransferAmount(finalizePreAuthRequest, transferAmountArgs, TransactionType.FinalizePreAuth, "FinalizePreAuthAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not finalize the pre-auth");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.FinalizePreAuth, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "FinalizePreAuthAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "FinalizePreAuthAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not finalize the pre-auth");
            }
        }

        /// <summary>
        /// Requires the original AdditionalId, like finalize and cancel. After success, that id is
        /// copied onto the response so the caller keeps the same id for later pre-auth calls, which
        /// all require it.
        /// </summary>
        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            try
            {
                return Task.Run(async () =>
                {
                    if (string.IsNullOrEmpty(purchaseRequest.OriginalIds?.AdditionalId))
                    {
                        throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.AdditionalId, "Original additional ID is required to update pre-authorization");
                    }

                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("UpdatePreAuthAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateUpdatePreAuthRequest(purchaseRequest, operID);

                    var result = await BaxiTransferAmount(purchaseRequest, transferAmountArgs, TransactionType.UpdatePreAuth, "UpdatePreAuthAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not update the pre-auth");

                    // Runs after CheckError, so the id is only copied when no error was recorded.
                    result.Ids.AdditionalId = purchaseRequest.OriginalIds.AdditionalId;

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.UpdatePreAuth, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "UpdatePreAuthAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "UpdatePreAuthAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not update the pre-auth");
            }
        }

        /// <summary>
        /// Cancels a pre-authorisation identified by the void request's original ids. Its
        /// AdditionalId is checked first, as in the other pre-auth operations.
        /// </summary>
        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            try
            {
                return Task.Run(async () =>
                {
                    if (string.IsNullOrEmpty(voidRequest.OriginalIds?.AdditionalId))
                    {
                        throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.AdditionalId, "Original additional ID is required to cancel pre-authorization");
                    }

                    eventHandler.taskHandler = new TaskHandler();

                    await AssertConnectionOrReconnect("CancelPreAuthAsync()");

                    eventHandler.taskHandler.StartTransactionTask(_pluginLogger);

                    eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

                    var transferAmountArgs = RequestHandler.CreateCancelPreAuthRequest(voidRequest, operID);

                    var result = await BaxiTransferAmount(voidRequest, transferAmountArgs, TransactionType.CancelPreAuth, "CancelPreAuthAsync()");

                    SaveTransactionIdAndType(result.Ids.TransactionId, result.TransactionType, result.Ids.EFTTransactionId);

                    CheckError("Could not cancel the pre-auth");

                    TransactionResponseValidationService.ValidateTransactionResponse(result, TransactionType.CancelPreAuth, this, _pluginLogger.GetLogHandle());

                    return result;
                });
            }
            catch (Domain.EngineException e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "CancelPreAuthAsync() Exception occurred: " + e);
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, "CancelPreAuthAsync() Exception occurred: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the pre-auth");
            }
        }

        /// <summary>
        /// A new service on each call, sharing this instance's event handler and settings. This
        /// instance's internal members, such as the gift-card BaxiTransferAmount overload and
        /// AssertConnectionOrReconnect, are available to it.
        /// </summary>
        public IGiftCardService GetGiftCardService()
        {
            return new GiftCardService(eventHandler, this, eam.GetSettingsService(), _pluginLogger);
        }

        /// <summary>
        /// Shared final step for purchase-like operations. The caller must already have started the
        /// transaction and ready waits. It sends the amount request; a send result of 0 ends all
        /// waits and throws, for example "Could not complete refund.". Otherwise it awaits the
        /// transaction result and overlays the POS-side fields from the request.
        /// </summary>
        internal async Task<TransactionResponse> BaxiTransferAmount(BaseRequest request, TransferAmountArgs amountArgs, TransactionType transactionType, string caller)
        {
            // The trailing space separates the caller name from the text that follows in each log
            // line.
            caller += ' ';
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + request.ToString());
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + StringFormat(amountArgs));

            // Set on the handler's response object before sending, while the terminal's answer is
            // being gathered.
            eventHandler.taskHandler.transactionResponse.TransactionType = transactionType;
            int result = eam.dal.SendTransferAmountRequest(amountArgs);

            if (result == 0)
            {
                eventHandler.taskHandler.TerminateAllTasks();
                eam.dal.HandleMethodRejected();
                throw new EFTException("Could not complete " + transactionType.ToString().ToLower() + ".");
            }

            var response = await eventHandler.taskHandler.GetTransactionResult(_pluginLogger);
            // A terminal error completes the task with no response; the error it recorded is thrown here.
            if (response is null) CheckError("Could not complete " + transactionType.ToString().ToLower() + ".");

            // The POS transaction id and the tax, currency and cashback amounts are taken from the
            // request, not from the terminal's answer.
            response.Ids.TransactionId = request.TransactionId;
            response.AmountBreakdown.TaxAmount = request.AmountBreakdown.TaxAmount;
            response.AmountBreakdown.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            response.AmountBreakdown.CashbackAmount = request.AmountBreakdown.CashbackAmount;
            response.TransactionType = transactionType;

            // Logs the integer returned by the send, not the response.
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + "BaxiCtrl.TransferAmount() result: " + result);

            return response;
        }
        /// <summary>
        /// Gift-card version of the transfer step. It sets no transaction type, awaits the
        /// gift-card wait instead of the transaction wait, and copies only the currency code from
        /// the request.
        /// </summary>
        internal async Task<GiftCardResponse> BaxiTransferAmount(GiftCardRequest request, TransferAmountArgs amountArgs, string caller)
        {
            caller += ' ';
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + request.ToString());
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + StringFormat(amountArgs));

            int result = eam.dal.SendTransferAmountRequest(amountArgs);

            if (result == 0)
            {
                eventHandler.taskHandler.TerminateAllTasks();
                eam.dal.HandleMethodRejected();
                throw new EFTException("Could not complete " + caller + ".");
            }

            var response = await eventHandler.taskHandler.GetGiftCardResult(_pluginLogger);

            response.CurrencyCode = request.AmountBreakdown.CurrencyCode;

            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, caller + "BaxiCtrl.TransferAmount() result: " + result);

            return response;
        }

        /// <summary>
        /// Reads card data with a TLD exchange using the code "3001" and the timeout setting.
        /// PurchaseAsync calls it for loyalty cards, inside the same handler, so it shares that
        /// operation's waits and error slot.
        /// </summary>
        private Task<TransactionResponse> GetCardDetails()
        {
            return Task.Run(async () =>
            {
                _pluginLogger.Log(Domain.LoggingLevel.INFO, "GetCardDetails()");
                await AssertConnectionOrReconnect("GetCardDetails()");

                eventHandler.StartTLDTask("3001");
                var requestFactory = RequestHandler.CreateCardReadRequest();
                // A return of 0 from SendTld means the card-read request was rejected; the waits
                // are ended and the call throws.
                if (eam.dal.SendTld(requestFactory) == 0)
                {
                    eventHandler.taskHandler.TerminateAllTasks();
                    eam.dal.HandleMethodRejected();
                    throw new EFTException("Failed to get card data.");
                }

                var result = new TransactionResponse();
                result = await eventHandler.taskHandler.GetTLDResult(timeoutMs, _pluginLogger);

                CheckError("Unexpected result received");

                _pluginLogger.Log(Domain.LoggingLevel.TRACE, "GetCardDetails() " + result);
                return result;
            });
        }

        /// <summary>
        /// Reconnects only when eam does not report Active. It also makes sure terminal progress
        /// messages reach this instance's ProgressUpdate event.
        /// </summary>
        internal async Task AssertConnectionOrReconnect(string caller)
        {
            var connectionStatus = await eam.GetConnectionStatusAsync();

            // Removing before adding keeps PublishProgressUpdate attached once, however many
            // operations call this method.
            eam.eventHandler.ProgressUpdateEvent -= PublishProgressUpdate;
            eam.eventHandler.ProgressUpdateEvent += PublishProgressUpdate;

            if (!connectionStatus.Equals(ConnectionStatus.Active))
            {
                await Reconnect(caller);
            }
        }

        /// <summary>
        /// Reads the error slot and clears it before throwing, so the same error is raised only
        /// once. An EngineException is rethrown as is; any other recorded error becomes an Unknown
        /// EFTException with the caller's message. With no error recorded, the method returns
        /// without effect.
        /// </summary>
        private void CheckError(string errorString)
        {
            if (eventHandler.taskHandler.error is not null)
            {
                var baseEx = eventHandler.taskHandler.error;
                eventHandler.taskHandler.error = null;

                if (baseEx is Domain.EngineException engineEx)
                {
                    throw engineEx;
                }

                throw new EFTException(EFTException.EFTErrorCode.Unknown, errorString);
            }
        }

        /// <summary>
        /// Terminates eam, ends all waits and initialises eam again. It then waits up to timeoutMs
        /// for the reconnect result and throws DevicePairingNeeded if that is not Active. On
        /// success it pauses a fixed 3000 ms and waits for the terminal-ready signal before the
        /// caller's request is sent.
        /// </summary>
        private async Task Reconnect(string caller)
        {
            caller += ' ';
            _pluginLogger.Log(Domain.LoggingLevel.ERROR, caller + "No connection to device - trying to reconnect...");

            await eam.TerminateAsync();

            eventHandler.taskHandler.TerminateAllTasks();

            await eam.InitAsync();

            // Both waits are started after InitAsync, so events raised during re-initialisation
            // land on this handler.
            eventHandler.taskHandler.StartReconnectTask(_pluginLogger);
            
            eventHandler.taskHandler.StartTerminalReadyEventTask(_pluginLogger);

            var result = await eventHandler.taskHandler.GetReconnectResult(timeoutMs, _pluginLogger);
            if (!result.Equals(ConnectionStatus.Active))
            {
                _pluginLogger.Log(Domain.LoggingLevel.ERROR, caller + "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.DevicePairingNeeded, "Could not establish connection with the terminal");
            }
            
            // The fixed delay does not depend on the timeout setting.
            await Task.Delay(3000);
            await eventHandler.taskHandler.GetTerminalReadyEvent(_pluginLogger);

            _pluginLogger.Log(Domain.LoggingLevel.TRACE, caller + "Reconnected to device");
        }

        /// <summary>
        /// Overwrites the single "lastTransactionId" record with the POS id, the type name and the
        /// terminal's EFT id, joined by the U+001C control character. For example, id "A1",
        /// Purchase and EFT id "77" are stored as those three parts. The log shows the type as a
        /// number, but the stored value is the enum name. A failed write is only logged.
        /// </summary>
        private void SaveTransactionIdAndType(string transactionId, TransactionType transactionType, string eftTransactionId)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, string.Format("SaveTransactionIdAndType({0},{1},{2})", transactionId, (int)transactionType, eftTransactionId));
            char separator = '\u001C';
            bool successfulAddOperation = _keyValueStore.AddOrUpdateString("lastTransactionId", $"{transactionId}{separator}{transactionType}{separator}{eftTransactionId}");
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, string.Format("SaveTransactionIdAndType Result = {0}", successfulAddOperation));
        }

        /// <summary>
        /// Returns the stored POS id and type only when the stored EFT id equals the one given. For
        /// example, a record A1, Refund, 77 checked against "77" gives ("A1", Refund); checked
        /// against "78" it gives an empty id and Unknown.
        /// </summary>
        private (string transactionId, TransactionType transactionType) GetLastTrxIdAndTypeIfEftTrxIdMatch(string eftTransactionId)
        {
            _pluginLogger.Log(Domain.LoggingLevel.INFO, $"GetLastTrxIdAndTypeIfEftTrxIdMatch({eftTransactionId})");
            var lastTransactionIds = _keyValueStore.GetString("lastTransactionId", "");
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, $"lastTransactionIds = {lastTransactionIds}");
            char separator = '\u001C';
            // A missing record or a record without the separator means nothing can be matched, so
            // this returns an empty id and Unknown.
            if (string.IsNullOrEmpty(lastTransactionIds) || !lastTransactionIds.Contains(separator.ToString()))
            {
                return (String.Empty, TransactionType.Unknown);
            }

            var splittedIds = lastTransactionIds.Split(separator);

            // Exactly three parts are needed. A POS id that itself contains the separator splits
            // into four or more parts and is treated as no record.
            if (splittedIds.Length != 3)
            {
                return (String.Empty, TransactionType.Unknown);
            }

            var transactionId = splittedIds[0];
            var transactionType = TransactionType.Unknown;
            // TryParse accepts both names and numbers. IsDefined rejects numbers that are not
            // members of the enum, and in that case the type stays Unknown while the id is still
            // used.
            if (Enum.TryParse(splittedIds[1], out TransactionType parsedTransactionType) && Enum.IsDefined(typeof(TransactionType), parsedTransactionType))
            {
                transactionType = parsedTransactionType;
            }
            // The EFT id is compared after parsing, so a mismatch discards both the id and the
            // parsed type.
            if (splittedIds[2] != eftTransactionId)
            {
                return (String.Empty, TransactionType.Unknown);
            }

            return (transactionId, transactionType);
        }

        /// <summary>
        /// The null-conditional call means progress messages are dropped, not thrown, when no one
        /// subscribes to ProgressUpdate.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(Domain.LoggingLevel.DEBUG, "PublishProgressUpdate() Message: " + message);
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Builds a one-line log text of every transfer-amount argument; null string fields print
        /// as empty under string concatenation.
        /// </summary>
        private string StringFormat(TransferAmountArgs args)
        {
            return "[BBS.BAXI.TransferAmountArgs: " +
                "OperID=" + args.OperID + "; " +
                string.Format("Type1={0}; ", args.Type1) +
                string.Format("Amount1={0}; ", args.Amount1) +
                string.Format("Type2={0}; ", args.Type2) +
                string.Format("Amount2={0}; ", args.Amount2) +
                string.Format("Type3={0}; ", args.Type3) +
                string.Format("Amount3={0}; ", args.Amount3) +
                "HostData=" + args.HostData + "; " +
                "ArticleDetails=" + args.ArticleDetails + "; " +
                "PaymentConditionCode=" + args.PaymentConditionCode + "; " +
                "AuthCode=" + args.AuthCode + "; " +
                "OptionalData=" + args.OptionalData + "]";
        }

        /// <summary>
        /// Log text for administration requests, showing only the administration code and operator
        /// id.
        /// </summary>
        private string StringFormat(AdministrationArgs args)
        {
            return "[BBS.BAXI.AdministrationArgs: " +
                string.Format("admCode={0}; ", args.AdmCode) +
                "OperID=" + args.OperID + "]";
        }
    }
}
