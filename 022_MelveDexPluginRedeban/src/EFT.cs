/*
 * Implements the Redeban plugin's EFT, feature-flag and PED interfaces for the MelveDex host, with
 * purchase and void as the only transactions that reach the terminal through the static DAL.
 * Purchase and void each run on a worker task in the same order. The request is validated and a
 * progress text is raised. RequestHandler builds the Redeban messages, and DAL exchanges them
 * under a timeout and acknowledges them. ResponseHandler turns the reply into a
 * TransactionResponse, which TransactionResponseValidationService then checks. The port is closed
 * in a finally block. Refund throws NotSupported, and the last-transaction calls return empty
 * results without touching the device.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Redeban
{
    using Domain = MelveDex.Domain.EFT;

    /// <summary>
    /// Every feature flag below returns false, so the host is told that none of cashback, tips,
    /// surcharge, tax, manual entry, MOTO, tokens, refunds, vouchers, receipts or installments is
    /// available.
    /// </summary>
    public class EFT : Domain.IEFT, 
                       Domain.IPayFeatureFlag, 
                       Domain.IPED
    {
        private readonly EAManagement _eam;
        /// <summary>
        /// Taken once from the management object in the constructor; every method logs through it
        /// and hands it to the helper classes.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Raised only through PublishProgressUpdate with the Spanish texts from ProgressStrings,
        /// before a request goes out and again before the reply is processed.
        /// </summary>
        public event Domain.EFTProgressUpdate ProgressUpdate;

        // Plugin Features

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

        public bool IsReceiptInResponse => false;

        public bool IsVoidHandledAsRefund => false;
        
        public bool IsForceFlagPossible => false;
        
        public bool IsInstallmentFromPOS => false;
        
        public bool IsInstallmentFromPED => false;

        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        public async Task<Domain.TransactionResponse> PurchaseAsync(Domain.PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            // The null-conditional keeps a null request from throwing here; concatenating null
            // leaves just the label.
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseRequest: " + purchaseRequest?.ToString());

            // The whole exchange runs on a thread-pool task, and its result or exception surfaces
            // from the awaited call.
            return await Task.Run(async () =>
            {
                try
                {
                    // Validation comes before any progress event or port traffic, so a rejected
                    // request never reaches the terminal.
                    RequestValidation.ValidateRequest(purchaseRequest, _eam.dal, _pluginLogger);

                    PublishProgressUpdate(ProgressStrings.ProcessingPurchaseRequest);
                    var requestMessages = RequestHandler.CreatePurchaseRequestMessages(purchaseRequest, _pluginLogger);
                    var redebanResponse = await SendAndReceivePurchase(requestMessages, _pluginLogger);

                    PublishProgressUpdate(ProgressStrings.ProcessingResponse);
                    var response = ResponseHandler.CreateTransactionResponse(redebanResponse, purchaseRequest, _pluginLogger);

                    TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                    return response;
                }
                catch (AggregateException ex)
                {
                    // Only the first inner exception decides the outcome. If it is an
                    // EngineException, the original AggregateException is rethrown unchanged.
                    // Otherwise it is logged and wrapped in an EFTException with code Unknown.
                    foreach (Exception inner in ex.InnerExceptions)
                    {
                        if (inner is EngineException)
                        {
                            throw;
                        }

                        _pluginLogger.Log(LoggingLevel.FATAL, "Error in purchase: " + inner);
                        throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", inner);
                    }

                    // Reached only when the aggregate holds no inner exceptions.
                    throw;
                }
                catch (EngineException)
                {
                    // Engine errors pass through unwrapped, so the host sees them as they were
                    // raised.
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, "Error in purchase: " + ex);
                    throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
                }
                finally
                {
                    // Closing runs after success or failure alike; a close error is only logged,
                    // so it never replaces the transaction's result or exception.
                    try
                    {
                        DAL.Close(_pluginLogger);
                    }
                    catch(Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Couldn't close the COM Port" + ex);
                    }
                }
            });
        }

        /// <summary>
        /// Sends requestMessage[0] first and sends requestMessage[1] only when that reply parses,
        /// so a full purchase needs two elements. If CreateRedebanResponse returns false, the
        /// device is acknowledged and the partial response is returned. Otherwise the second reply
        /// is acknowledged and merged into the same response by reference.
        /// </summary>
        internal async Task<RedebanResponse> SendAndReceivePurchase(RedebanMessage[] requestMessage, PluginLogger pluginLogger)
        {
            // The wait limit is the TimeoutValue setting times 1000 plus 2000; with the default of
            // 120 that gives 122000.
            return await DAL.WaitFor(
                Task.Run<RedebanResponse>(async () =>
                {
                    var message = await DAL.SendAndReceive(requestMessage[0], false, pluginLogger);

                    RedebanResponse redebanResponse;
                    if (!ResponseHandler.CreateRedebanResponse(out redebanResponse, Domain.TransactionType.Purchase, message))
                    {
                        pluginLogger.Log(LoggingLevel.ERROR, "cancelled / card not read / timeout");
                        DAL.Acknowledge(pluginLogger);
                        return redebanResponse;
                    }

                    message = await DAL.SendAndReceive(requestMessage[1], true, pluginLogger);

                    DAL.Acknowledge(pluginLogger);

                    // Fills in the response built from the first reply, passed by ref, from the
                    // second reply's message.
                    ResponseHandler.ProcessRedebanMessage(message, ref redebanResponse);

                    return redebanResponse;
                }),
                _eam.GetSettingsService().GetValueInt(SettingType.TimeoutValue) * 1000 + 2000,
                _pluginLogger);
        }

        /// <summary>
        /// Not async, so the NotSupported EFTException is thrown at call time instead of through a
        /// returned task.
        /// </summary>
        public Task<Domain.TransactionResponse> RefundAsync(Domain.RefundRequest refundRequest)
        {
            string message = "Las Devoluciones no están soportadas en esta versión. by Redeban";
            _pluginLogger.Log(LoggingLevel.FATAL, message);
            throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.NotSupported, "Las Devoluciones no están soportadas en esta versión.");
        }

        public async Task<Domain.TransactionResponse> VoidAsync(Domain.VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidRequest: " + voidRequest?.ToString());

            return await Task.Run(async () =>
            {
                try
                {
                    RequestValidation.ValidateRequest(voidRequest, _eam.dal, _pluginLogger);

                    // The void request carries the Password setting, whose default is defined in
                    // Settings.
                    var requestMessage = RequestHandler.CreateVoidRequest(voidRequest, _eam.GetSettingsService().GetValueString(SettingType.Password), _pluginLogger);

                    PublishProgressUpdate(ProgressStrings.ProcessingVoidRequest);
                    // A single send, bounded by the same limit as a purchase: TimeoutValue times
                    // 1000 plus 2000.
                    var response = await DAL.WaitFor(
                        Task.Run(async () =>
                        {
                            return await DAL.SendAndReceive(requestMessage, false, _pluginLogger);
                        }),
                        _eam.GetSettingsService().GetValueInt(SettingType.TimeoutValue) * 1000 + 2000,
                        _pluginLogger);
                    // Acknowledged once a reply arrives within the limit, before the reply is
                    // parsed.
                    DAL.Acknowledge(_pluginLogger);

                    PublishProgressUpdate(ProgressStrings.ProcessingResponse);
                    var redebanResponse = ResponseHandler.CreateRedebanResponse(Domain.TransactionType.Void, response);
                    var transactionResponse = ResponseHandler.CreateTransactionResponse(redebanResponse, voidRequest, _pluginLogger);

                    TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, Domain.TransactionType.Void, this, _pluginLogger.GetLogHandle());

                    return transactionResponse;
                }
                catch (AggregateException ex)
                {
                    foreach (Exception inner in ex.InnerExceptions)
                    {
                        if (inner is EngineException)
                        {
                            throw;
                        }

                        _pluginLogger.Log(LoggingLevel.FATAL, "Error in void: " + inner);
                        throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not void the transaction", inner);
                    }

                    throw;
                }
                catch (EngineException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.FATAL, "Error in void: " + ex);
                    throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
                }
                finally
                {
                    try
                    {
                        DAL.Close(_pluginLogger);
                    }
                    catch (Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Couldn't close the COM Port" + ex);
                    }
                }
            });
        }

        /// <summary>
        /// The null-conditional invoke makes this do nothing when no handler is subscribed.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// No device call is made: a new, empty TransactionResponse is validated with type Unknown
        /// and returned.
        /// </summary>
        public Task<Domain.TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");

            try
            {
                var response = new Domain.TransactionResponse();
                // This runs synchronously, so a validation failure is thrown from the call itself
                // or wrapped below, not delivered through the task.
                TransactionResponseValidationService.ValidateTransactionResponse(response, Domain.TransactionType.Unknown, this, _pluginLogger.GetLogHandle());

                return Task.Run(() =>
                {
                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransaction: " + ex);
                throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        /// <summary>
        /// Yields an empty string on a worker task; no raw data is kept.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");

            try
            {
                return Task.Run(() => { return ""; });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastRawTransactionData: " + ex);
                throw new Domain.EFTException(Domain.EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }
    }
}
