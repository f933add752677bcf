/*
 * Drives a payment terminal through _eam.DAL for purchases, refunds, voids, last-transaction
 * recovery and X/Z reports, and tells the host which payment features it supports through constant
 * flags. Each device operation connects, builds a request with a fresh session id through
 * RequestHandler, sends it, then reads replies one by one and hands them to ResponseHandler, and
 * it always closes the connection in a finally block. Purchase, refund and void first write the
 * transaction id, a type code and the merchant order id to _eam.LocalStore, and
 * GetLastTransactionAsync later reads that record back to decide how to parse the device's answer.
 * Progress text goes to ProgressUpdate subscribers between steps. EngineException passes through
 * unchanged, while other exceptions are logged and wrapped in an EFTException.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.VivaCY.COM;

namespace MelveDex.Plugin.VivaCY
{
    /// <summary>
    /// The only instance state is the management object and its logger. The last-transaction record
    /// lives in _eam.LocalStore, so every method that reads it sees what the transaction methods
    /// wrote.
    /// </summary>
    public class EFT : IEFT, IPED, IPayFeatureFlag, IReport, ISession
    {
        /// <summary>
        /// Supplies everything the methods use: the DAL connection, the settings service passed to
        /// each request builder, the local store for the last transaction, and the plugin logger.
        /// </summary>
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// These capability flags are constants. Only tip from POS, standalone refund, void any and
        /// void-handled-as-refund are true. The validation calls below receive this object, which
        /// exposes these values to them.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => false;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => false;
        /// <summary>
        /// Matches VoidAsync, which stores a void under the same "Z" code as a refund, so a
        /// recovered void is parsed as a refund.
        /// </summary>
        public bool IsVoidHandledAsRefund => true;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Raised only from PublishProgressUpdate, with plain text. It may have no subscribers.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// The logger is read once here, so later calls use this one logger object. A null eam
        /// throws at construction.
        /// </summary>
        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        /// <summary>
        /// On success the device sends at least two replies after the request: an amount
        /// confirmation, then the result. When the second reply carries DCC data, a third reply
        /// holds the result.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseRequest: {purchaseRequest}");

            try
            {
                // Connecting comes first and is inside the try, so the finally block calls
                // CloseAsync even when connecting throws.
                await _eam.DAL.ConnectAsync();
                // The same session id goes to the request builder and to ConfirmAmount, tying the
                // first reply to this request.
                var sessionId = Helpers.GetRandomDigits(6).ToString();
                var request = RequestHandler.CreatePurchaseRequest(sessionId, purchaseRequest, _eam.GetSettingsService(), _pluginLogger);
                // The record is saved before anything is sent, so it stays in LocalStore even if
                // sending or receiving fails later. GetLastTransactionAsync depends on it. "A" is
                // the type code it reads back as a purchase.
                _eam.LocalStore.SaveLastTransaction(purchaseRequest.TransactionId, "A", purchaseRequest.MerchantOrderId);
                // Subscribers hear about the wait before Send, because Send and the following
                // receive may take time.
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Processing purchase request");
                // The first reply is checked against the session id and the requested total.
                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                if (!ResponseHandler.ConfirmAmount(sessionId, purchaseRequest.AmountBreakdown.TotalAmount, confirmAmountResponse, _pluginLogger))
                {
                    // The error response is built from that same first reply and returned at once,
                    // without reading more messages. The finally block still closes the
                    // connection.
                    var errorResponse = ResponseHandler.ProcessErrorResponse(confirmAmountResponse, purchaseRequest, _pluginLogger);
                    return errorResponse;
                }
                // The variable is reused for the second reply, which is either the result or a DCC
                // offer.
                confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                // A non-null result means a DCC offer. Elements 0, 1 and 3 are placed into the
                // progress text below.
                var DCCresponse = ResponseHandler.DCCmessage(confirmAmountResponse, _pluginLogger);
                if(DCCresponse != null)
                {
                    // The verbatim string keeps line breaks and leading indentation. For example,
                    // a total of 10.00 EUR with elements 0, 1 and 3 being "11.50", "USD" and
                    // "1.15" gives "10.00 EUR = 11.50 USD" and "1 EUR = 1.15 USD".
                    string progressMessage = $@"DCC Dynamic Currency Conversion
            {purchaseRequest.AmountBreakdown.TotalAmount} {purchaseRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[0]} {DCCresponse[1]}
            1 {purchaseRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[3]} {DCCresponse[1]}";
                    PublishProgressUpdate(progressMessage);
                    // After the DCC text is shown, the result arrives as one more message, which
                    // replaces the DCC reply before processing.
                    confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                }
                PublishProgressUpdate("Processing response");
                var response = ResponseHandler.ProcessPurchaseResponse(purchaseRequest, confirmAmountResponse, _pluginLogger);
                // The processed response is checked against the purchase rules and this object's
                // flags before it is returned, and this check may throw.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                // Rethrown with throw; so engine errors keep their type and stack trace and are
                // not wrapped by the handler below.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + e.ToString());
                // Any other failure, including one from the DAL, becomes an EFTException with code
                // Unknown and the original as inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
            finally
            {
                // Runs on success, early return and exception alike, so each operation leaves the
                // connection closed.
                await _eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Follows the same reply sequence as PurchaseAsync, including the DCC step. The request is
        /// validated before connecting, so an invalid refund fails without opening the connection,
        /// though CloseAsync in finally still runs.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"RefundRequest: {refundRequest}");

            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                await _eam.DAL.ConnectAsync();
                var sessionId = Helpers.GetRandomDigits(6).ToString();
                var request = RequestHandler.CreateRefundRequest(sessionId, refundRequest, _eam.GetSettingsService(), _pluginLogger);
                // "Z" is the code GetLastTransactionAsync reads back as a refund.
                _eam.LocalStore.SaveLastTransaction(refundRequest.TransactionId, "Z", refundRequest.MerchantOrderId);
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Processing refund request");
                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                if (!ResponseHandler.ConfirmAmount(sessionId, refundRequest.AmountBreakdown.TotalAmount, confirmAmountResponse, _pluginLogger))
                {
                    var errorResponse = ResponseHandler.ProcessErrorResponse(confirmAmountResponse, refundRequest, _pluginLogger);
                    return errorResponse;
                }
                confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                var DCCresponse = ResponseHandler.DCCmessage(confirmAmountResponse, _pluginLogger);
                if(DCCresponse != null)
                {
                    string progressMessage = $@"DCC Dynamic Currency Conversion
            {refundRequest.AmountBreakdown.TotalAmount} {refundRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[0]} {DCCresponse[1]}
            1 {refundRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[3]} {DCCresponse[1]}";
                    PublishProgressUpdate(progressMessage);
                    confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                }
                PublishProgressUpdate("Processing response");
                var response = ResponseHandler.ProcessRefundResponse(refundRequest, confirmAmountResponse, _pluginLogger);
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
            finally
            {
                await _eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Follows the same sequence as RefundAsync. The void is built by its own request and
        /// response handlers, but it is stored and validated as a refund.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.INFO, $"VoidRequest: {voidRequest}");

            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                await _eam.DAL.ConnectAsync();
                var sessionId = Helpers.GetRandomDigits(6).ToString();
                var request = RequestHandler.CreateVoidRequest(sessionId, voidRequest, _eam.GetSettingsService(), _pluginLogger);
                // Stored under "Z" like a refund, so a later GetLastTransactionAsync treats a void
                // as a refund.
                _eam.LocalStore.SaveLastTransaction(voidRequest.TransactionId, "Z", voidRequest.MerchantOrderId);
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Processing refund request");
                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                if (!ResponseHandler.ConfirmAmount(sessionId, voidRequest.AmountBreakdown.TotalAmount, confirmAmountResponse, _pluginLogger))
                {
                    var errorResponse = ResponseHandler.ProcessErrorResponse(confirmAmountResponse, voidRequest, _pluginLogger);
                    return errorResponse;
                }
                confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                var DCCresponse = ResponseHandler.DCCmessage(confirmAmountResponse, _pluginLogger);
                if(DCCresponse != null)
                {
                    string progressMessage = $@"DCC Dynamic Currency Conversion
            {voidRequest.AmountBreakdown.TotalAmount} {voidRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[0]} {DCCresponse[1]}
            1 {voidRequest.AmountBreakdown.CurrencyCode} = {DCCresponse[3]} {DCCresponse[1]}";
                    PublishProgressUpdate(progressMessage);
                    confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                }
                PublishProgressUpdate("Processing response");
                var response = ResponseHandler.ProcessVoidResponse(voidRequest, confirmAmountResponse, _pluginLogger);
                // Validated as TransactionType.Refund, in line with IsVoidHandledAsRefund.
                TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
            finally
            {
                await _eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Asks the device for its last transaction and parses the answer by the type code saved
        /// locally by the last purchase, refund or void. It reads exactly two replies, with no DCC
        /// step.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");

            try
            {
                // The connection is opened before the stored record is checked, so a missing
                // record still goes through connect and close.
                await _eam.DAL.ConnectAsync();
                var transactionId = _eam.LocalStore.LastTransactionId;
                var transactionType = _eam.LocalStore.LastTransactionType;
                var merchantId = _eam.LocalStore.LastMerchantId;

                _pluginLogger.Log(LoggingLevel.INFO, "Sending the last transaction");

                // Each of the three stored values must be non-empty. Otherwise an EFTException
                // with DataMissing is thrown before anything is sent.
                if (string.IsNullOrEmpty(transactionId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Last transaction id is empty");
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Last transaction id is empty");
                }
                if (string.IsNullOrEmpty(transactionType))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Last transaction type is empty");
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Last transaction type is empty");
                }
                if (string.IsNullOrEmpty(merchantId))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Last merchant id is empty");
                    throw new EFTException(EFTException.EFTErrorCode.DataMissing, "Last merchant id is empty");
                }

                var sessionId = Helpers.GetRandomDigits(6).ToString();
                // The request carries only the session id and settings. The stored id, type and
                // merchant order id are used only to shape the parsed response.
                var request = RequestHandler.CreateGetLastTransactionRequest(sessionId, _eam.GetSettingsService());
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Getting last transaction");

                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();

                // The switch runs only after the first reply has been received, so an unknown type
                // still costs one round trip to the device.
                switch (transactionType)
                {
                    case "A":
                        {
                            // Only the id and merchant order id are set. No amount breakdown is
                            // available here.
                            var purchaseRequest = new PurchaseRequest { TransactionId = transactionId, MerchantOrderId = merchantId };
                            // Zero is passed as the expected amount because the original total is
                            // not stored.
                            if (!ResponseHandler.ConfirmAmount(sessionId, decimal.Zero, confirmAmountResponse, _pluginLogger))
                            {
                                var errorResponse = ResponseHandler.ProcessErrorResponse(confirmAmountResponse, purchaseRequest, _pluginLogger);
                                return errorResponse;
                            }

                            // The second reply is taken as the result directly, with no DCC check.
                            confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                            PublishProgressUpdate("Processing response");
                            var response = ResponseHandler.ProcessPurchaseResponse(purchaseRequest, confirmAmountResponse, _pluginLogger);
                            TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                            return response;
                        }
                    case "Z":
                        {
                            var refundRequest = new RefundRequest { TransactionId = transactionId, MerchantOrderId = merchantId };
                            if (!ResponseHandler.ConfirmAmount(sessionId, decimal.Zero, confirmAmountResponse, _pluginLogger))
                            {
                                var errorResponse = ResponseHandler.ProcessErrorResponse(confirmAmountResponse, refundRequest, _pluginLogger);
                                return errorResponse;
                            }

                            confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                            PublishProgressUpdate("Processing response");
                            var response = ResponseHandler.ProcessRefundResponse(refundRequest, confirmAmountResponse, _pluginLogger);
                            TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                            return response;
                        }
                    // Reached only if the store holds a code other than "A" or "Z". The three
                    // transaction methods write only those two.
                    default:
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Unable to read last transaction type: {transactionType}");
                        throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Unable to get last transaction type");
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + e.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
            finally
            {
                await _eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Does not connect by itself. It relies on GetLastTransactionAsync, which connects and
        /// closes, and returns that response's ToString text.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");

            try
            {
                var response = await GetLastTransactionAsync();
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + e.ToString());
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        /// <summary>
        /// Does no device work and ignores transactionId. It always completes with Success. The
        /// catch sees only exceptions thrown while starting the task, not inside the lambda.
        /// </summary>
        public Task<SessionResponse> StartSessionAsync(string transactionId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "StartSessionAsync()");
            try
            {
                return Task.Run(() => SessionResponse.Success);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in StartSessionAsync: " + e.ToString());
                return Task.Run(() => SessionResponse.StartingSessionUnsuccessful);
            }
        }

        /// <summary>
        /// Like StartSessionAsync, this does no device work and completes with Success. On failure
        /// it returns the same values as StartSessionAsync.
        /// </summary>
        public Task<SessionResponse> FinishSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "FinishSessionAsync()");
            try
            {
                return Task.Run(() => SessionResponse.Success);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in StartSessionAsync: " + e.ToString());
                return Task.Run(() => SessionResponse.StartingSessionUnsuccessful);
            }
        }

        /// <summary>
        /// Runs synchronously on the caller, so a slow subscriber delays the next network step. The
        /// null-conditional call makes having no subscribers harmless.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            var logMessage = $"PublishProgressUpdate()";
            _pluginLogger.Log(LoggingLevel.TRACE, $"{logMessage}: Message={message}");
            ProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Sends an X-report request and reads exactly two replies. Both raw replies are logged at
        /// WARNING level. ProcessReportResponse, with IsZReport false, builds both the refusal
        /// result and the final report.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetXReportAsync()");

            try
            {
                await _eam.DAL.ConnectAsync();
                var sessionId = Helpers.GetRandomDigits(6).ToString();
                var request = RequestHandler.CreateXReportRequest(sessionId, 
                _eam.GetSettingsService());
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Processing X report");

                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                _pluginLogger.Log(LoggingLevel.WARNING, $"Raw response: {confirmAmountResponse}");

                // Zero is the expected amount for a report. When confirmation fails, the first
                // reply is turned into the returned report response.
                if (!ResponseHandler.ConfirmAmount(sessionId, decimal.Zero, confirmAmountResponse, _pluginLogger))
                {
                    var error = ResponseHandler.ProcessReportResponse(confirmAmountResponse, IsZReport: false, _pluginLogger);
                    return error;
                }

                confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                _pluginLogger.Log(LoggingLevel.WARNING, $"Raw response: {confirmAmountResponse}");


                PublishProgressUpdate("Processing response");
                var response = ResponseHandler.ProcessReportResponse(confirmAmountResponse, false, _pluginLogger);

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in XReport" + e.ToString());
                // No inner exception is attached. The original exception text is kept only in the
                // log line above.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
            finally
            {
                await _eam.DAL.CloseAsync();
            }
        }

        /// <summary>
        /// Same two-reply sequence as XReportAsync, but it builds a Z-report request and passes
        /// true as IsZReport to ProcessReportResponse.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetZReportAsync()");

            try
            {
                await _eam.DAL.ConnectAsync();
                var sessionId = Helpers.GetRandomDigits(6).ToString();
                var request = RequestHandler.CreateZReportRequest(sessionId, 
                _eam.GetSettingsService());
                PublishProgressUpdate("Waiting for response");
                await _eam.DAL.Send(request);
                PublishProgressUpdate("Processing X report");

                var confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                _pluginLogger.Log(LoggingLevel.WARNING, $"Raw response: {confirmAmountResponse}");

                if (!ResponseHandler.ConfirmAmount(sessionId, decimal.Zero, confirmAmountResponse, _pluginLogger))
                {
                    var error = ResponseHandler.ProcessReportResponse(confirmAmountResponse, IsZReport: true, _pluginLogger);
                    return error;
                }

                confirmAmountResponse = await _eam.DAL.ReceiveValidMessageAsync();
                _pluginLogger.Log(LoggingLevel.WARNING, $"Raw response: {confirmAmountResponse}");


                PublishProgressUpdate("Processing response");
                var response = ResponseHandler.ProcessReportResponse(confirmAmountResponse, true, _pluginLogger);

                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ZReport" + e.ToString());
                // As in XReportAsync, the cause survives only in the log line above, not as an
                // inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
            finally
            {
                await _eam.DAL.CloseAsync();
            }
        }
    }
}
