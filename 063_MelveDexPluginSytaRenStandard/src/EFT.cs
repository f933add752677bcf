/*
 * Runs card-terminal operations (purchase, refund, void, reading back the last transaction, and X
 * and Z totals reports) by calling the blocking `eaManagement.payAPI` inside `Task.Run`. Each
 * transaction method reads the Connection setting on every call and picks either the USB call or
 * the TCP variant; the TCP variant also takes the host IP, main port and the static status
 * endpoint. Purchase, refund and void start the status message server on `tcpClient` before the
 * terminal call and stop it in `finally`. Each one then validates the request, converts the amount
 * to cents, and parses the reply with `ProcessResponse`. It sets the POS transaction id on the
 * result and runs `TransactionResponseValidationService`. Failures are logged and surfaced as
 * `EFTException`, and `ProgressUpdate` reports each stage to subscribers.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.SytaRen.Standard
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        /// <summary>
        /// Shared source of the settings service, the `payAPI` used for every terminal call, and
        /// the plugin logger taken in the constructor.
        /// </summary>
        EAManagement eaManagement;
        /// <summary>
        /// Built once per instance and reused: each purchase, refund and void connects it before
        /// the terminal call and stops it in its `finally` block.
        /// </summary>
        TcpClient tcpClient;
        /// <summary>
        /// This and `STATUS_IP` are passed by ref into every TCP payment, refund and reversal call.
        /// Because they are static, any value the API writes back is seen by later calls on every
        /// instance.
        /// </summary>
        private static string STATUS_PORT = "2570";
        private static string STATUS_IP = "127.0.0.1";

        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Raised only through `PublishProgressUpdate`. Most raises happen inside `Task.Run`, so
        /// handlers can run on a thread-pool thread rather than the caller's thread.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// `eam.PluginLogger` is copied before `tcpClient` is built, so the client gets the same
        /// logger instance. The client also gets this object.
        /// </summary>
        public EFT(EAManagement eam)
        {
            this.eaManagement = eam;
            _pluginLogger = eam.PluginLogger;
            tcpClient = new TcpClient(this, _pluginLogger);

        }

        /// <summary>
        /// Gets a raw string directly from ECR, after the last transaction.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            // Starts empty and is filled by ref by the reprint call. The catch below logs whatever
            // it holds at failure time.
            string lastTrans = string.Empty;
            // The `payAPI` calls block, so they run on the thread pool and the caller awaits the
            // result.
            return await Task.Run(() =>
            {

                try
                {
                    // The connection type is read on each call, so a settings change takes effect
                    // on the next request without rebuilding this object.
                    if (eaManagement.GetSettingsService().GetValueConnectionType(ExternalAccessoryManagement.SettingType.Connection) ==
                        ExternalAccessoryManagement.ConnectionType.USB)
                    {
                        eaManagement.payAPI.RePrintReceipt(ref lastTrans);
                    }
                    else
                    {
                        var settingsService = eaManagement.GetSettingsService();
                        string IP = settingsService.GetValueString(ExternalAccessoryManagement.SettingType.IPAddress);
                        // The port is stored as an int but the TCP API takes it as a string by
                        // ref. A port of 1234 becomes "1234".
                        string PORT = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.MainPort).ToString();
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Sending on TCP");
                        _pluginLogger.Log(LoggingLevel.DEBUG, "IP: " + IP);
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Port: " + PORT);
                        eaManagement.payAPI.RePrintReceiptTCP(ref IP, ref PORT, ref lastTrans);
                    }

                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + lastTrans);

                    return lastTrans;
                }
                catch (MelveDex.Domain.EngineException ex)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                    throw;

                }
                catch (Exception ex)
                {
                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + lastTrans);
                    throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
                }

            }
            );
        }

        /// <summary>
        /// Gets the last transaction
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            // Uses the same USB/TCP reprint call as `GetLastRawTransactionDataAsync`, but parses
            // and validates the raw text into a `TransactionResponse`.
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Sending request");
                var lastTrans = string.Empty;

                // Assigned inside the lambda. It is returned only after parsing and validation
                // have succeeded.
                TransactionResponse response = null;
                return await Task.Run(() =>
                {

                    try
                    {
                        if (eaManagement.GetSettingsService().GetValueConnectionType(ExternalAccessoryManagement.SettingType.Connection) ==
                            ExternalAccessoryManagement.ConnectionType.USB)
                        {
                            eaManagement.payAPI.RePrintReceipt(ref lastTrans);
                        }
                        else
                        {
                            var settingsService = eaManagement.GetSettingsService();
                            string IP = settingsService.GetValueString(ExternalAccessoryManagement.SettingType.IPAddress);
                            string PORT = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.MainPort).ToString();
                            eaManagement.payAPI.RePrintReceiptTCP(ref IP, ref PORT, ref lastTrans);
                        }

                        _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + lastTrans);
                        // There is no originating request here, so the type is Unknown and the
                        // request is null. Nothing from a POS request is copied into the result.
                        response = ProcessResponse.GetTransactionResponse(lastTrans, TransactionType.Unknown, null, this._pluginLogger);
                        // Validation runs after parsing and inside the inner try. An exception it
                        // throws that is not an EngineException is wrapped as "Could not get last
                        // transaction".
                        TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Unknown, this, _pluginLogger.GetLogHandle());
                        return response;
                    }
                    catch (MelveDex.Domain.EngineException ex)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                        throw;

                    }
                    catch (Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + lastTrans);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
                    }

                }
                );
            }
            catch (EFTException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Getting last transaction was unsuccessful" + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);

            }
        }

        /// <summary>
        /// Starts the Purchase process
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // Overall order: progress update, status server start, then on the thread pool:
            // verify, send, parse, validate. The server is stopped in `finally` whether this
            // succeeds or fails.
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");
            try
            {
                PublishProgressUpdate("Processing purchase request");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Request: " + purchaseRequest.ToString());

                // Gives `response` a value before the lambda runs. The lambda replaces it with the
                // parsed result, and the method returns only after the await completes.
                TransactionResponse response = new TransactionResponse(purchaseRequest);


                // Started before `Task.Run`, so the status server is already up while the terminal
                // call blocks. It is not started if the request log line above throws.
                tcpClient.ConnectStatusMessageServer();

                await Task.Run(() =>
                {
                    // Runs on the thread pool, so an invalid amount surfaces through the await.
                    // The outer catches then log or wrap it.
                    VerifyRequestData(purchaseRequest);

                    string SResponse = string.Empty;
                    string TransactionId = purchaseRequest.TransactionId;
                    // The total is sent in cents. For 12.34 the value is 1234. The int cast drops
                    // any fraction of a cent, so 12.345 becomes 1234.
                    int amount = (int)(purchaseRequest.AmountBreakdown.TotalAmount * 100);

                    try
                    {
                        if (eaManagement.GetSettingsService().GetValueConnectionType(ExternalAccessoryManagement.SettingType.Connection) ==
                            ExternalAccessoryManagement.ConnectionType.USB)
                        {
                            // The USB path sends only the amount and the ref strings. The timeout
                            // and status endpoint are read and used only on the TCP path.
                            eaManagement.payAPI.PagamentoPlus(0, amount, 0, ref TransactionId, ref SResponse);
                        }
                        else
                        {
                            var settingsService = eaManagement.GetSettingsService();
                            string IP = settingsService.GetValueString(ExternalAccessoryManagement.SettingType.IPAddress);
                            string PORT = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.MainPort).ToString();
                            // The socket timeout comes from settings on every call and is passed
                            // unconverted to the TCP API.
                            int SocketTimeout = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.TimeoutValue);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Sending on TCP");
                            _pluginLogger.Log(LoggingLevel.DEBUG, "IP: " + IP);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Port: " + PORT);
                            PublishProgressUpdate("Sending request");
                            eaManagement.payAPI.PaymentPlusTCP(amount, ref IP, ref PORT, ref STATUS_IP, ref STATUS_PORT,
                                 SocketTimeout, 0, ref TransactionId, ref SResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
                    }

                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);


                    PublishProgressUpdate("Processing purchase response");
                    response = ProcessResponse.GetTransactionResponse(SResponse, TransactionType.Purchase, purchaseRequest, this._pluginLogger);
                    // Overwrites whatever id parsing produced with the POS id from the request.
                    // The ref `TransactionId` filled by the API is not used for this field.
                    response.Ids.TransactionId = purchaseRequest.TransactionId;
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                });
                return response;
            }
            catch (EFTException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase was unsuccessful" + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);

            }
            finally
            {
                // Runs after success, validation failure or a wrapped exception alike, so each
                // purchase leaves the status server stopped.
                tcpClient.StopTcpServer();
            }
        }

        /// <summary>
        /// Starts the refund process
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            // Follows the purchase flow. The difference is that the terminal receives the original
            // EFT transaction id when the request carries one.
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");
            try
            {
                PublishProgressUpdate("Processing refund request");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Request: " + refundRequest.ToString());
                tcpClient.ConnectStatusMessageServer();

                return await Task.Run(() =>
                {
                    VerifyRequestData(refundRequest);

                    string SResponse = string.Empty;
                    // Stays empty for a refund without original ids, and is set from
                    // `OriginalIds.EFTTransactionId` only when that value is non-empty. Both
                    // referenced and standalone refunds therefore reach the terminal.
                    string TransactionId = string.Empty;
                    if (!string.IsNullOrEmpty(refundRequest.OriginalIds?.EFTTransactionId))
                    {
                        TransactionId = refundRequest.OriginalIds.EFTTransactionId;
                    }

                    // Same cents conversion as purchase: 5.50 becomes 550.
                    int amount = (int)(refundRequest.AmountBreakdown.TotalAmount * 100);

                    try
                    {
                        if (eaManagement.GetSettingsService().GetValueConnectionType(ExternalAccessoryManagement.SettingType.Connection) ==
                            ExternalAccessoryManagement.ConnectionType.USB)
                        {
                            // In refund, the "Sending request" update is raised on the USB path
                            // only. Purchase and void raise it on the TCP path instead.
                            PublishProgressUpdate("Sending request");
                            eaManagement.payAPI.Refund(0, amount, ref TransactionId, ref SResponse);
                        }
                        else
                        {
                            var settingsService = eaManagement.GetSettingsService();
                            string IP = settingsService.GetValueString(ExternalAccessoryManagement.SettingType.IPAddress);
                            string PORT = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.MainPort).ToString();
                            int SocketTimeout = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.TimeoutValue);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Sending on TCP");
                            _pluginLogger.Log(LoggingLevel.DEBUG, "IP: " + IP);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Port: " + PORT);
                            // Uses the same TCP argument order as the purchase call: amount, host,
                            // port, status endpoint, timeout, then the ref id and the ref
                            // response.
                            eaManagement.payAPI.RefundTCP(amount, ref IP, ref PORT, ref STATUS_IP, ref STATUS_PORT, SocketTimeout, 0, ref TransactionId, ref SResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
                    }

                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);

                    PublishProgressUpdate("Processing refund response");
                    var response = ProcessResponse.GetTransactionResponse(SResponse, TransactionType.Refund, refundRequest, this._pluginLogger);
                    // Puts the POS transaction id of the refund request on the response. The
                    // original id sent to the terminal is not kept here.
                    response.Ids.TransactionId = refundRequest.TransactionId;
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                    return response;
                });
            }
            catch (EFTException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);

            }
            finally
            {
                tcpClient.StopTcpServer();
            }
        }

        /// <summary>
        /// Starts the void process
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // Same shape as refund. The id sent to the terminal is the original EFT transaction id
            // when present, and the amount is the request total in cents.
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");
            try
            {
                PublishProgressUpdate("Processing request");
                _pluginLogger.Log(LoggingLevel.DEBUG, "Request: " + voidRequest.ToString());
                tcpClient.ConnectStatusMessageServer();

                return await Task.Run(() =>
                {
                    VerifyRequestData(voidRequest);

                    string SResponse = string.Empty;
                    // Empty unless the void request carries a non-empty original EFT transaction
                    // id.
                    string TransactionId = string.Empty;
                    if (!string.IsNullOrEmpty(voidRequest.OriginalIds?.EFTTransactionId))
                    {
                        TransactionId = voidRequest.OriginalIds.EFTTransactionId;
                    }

                    int amount = (int)(voidRequest.AmountBreakdown.TotalAmount * 100);

                    try
                    {
                        if (eaManagement.GetSettingsService().GetValueConnectionType(ExternalAccessoryManagement.SettingType.Connection) ==
                            ExternalAccessoryManagement.ConnectionType.USB)
                        {
                            // The USB call passes the amount in the third numeric position,
                            // whereas the purchase and refund USB calls pass it second.
                            eaManagement.payAPI.StornoPlus(0, 0, amount, ref TransactionId, ref SResponse);
                        }
                        else
                        {
                            var settingsService = eaManagement.GetSettingsService();
                            string IP = settingsService.GetValueString(ExternalAccessoryManagement.SettingType.IPAddress);
                            string PORT = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.MainPort).ToString();
                            int SocketTimeout = settingsService.GetValueInt(ExternalAccessoryManagement.SettingType.TimeoutValue);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Sending on TCP");
                            _pluginLogger.Log(LoggingLevel.DEBUG, "IP: " + IP);
                            _pluginLogger.Log(LoggingLevel.DEBUG, "Port: " + PORT);
                            PublishProgressUpdate("Sending request");
                            // Progress "Sending request" is published just before this blocking
                            // TCP call, so subscribers see it while the terminal is busy.
                            eaManagement.payAPI.ReversalPlusTCP(amount, ref IP, ref PORT, ref STATUS_IP, ref STATUS_PORT, SocketTimeout, 0, ref TransactionId, ref SResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
                    }

                    _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + SResponse);

                    PublishProgressUpdate("Processing response");
                    var response = ProcessResponse.GetTransactionResponse(SResponse, TransactionType.Void, voidRequest, this._pluginLogger);
                    // As with purchase and refund, the response id is taken from the request, not
                    // from the terminal reply.
                    response.Ids.TransactionId = voidRequest.TransactionId;
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                    return response;
                });
            }
            catch (EFTException ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void was unsuccessful" + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);

            }
            finally
            {
                // Stops the status server that was started before the lambda, on every exit path.
                tcpClient.StopTcpServer();
            }
        }



        /// <summary>
        /// Request an X report
        /// </summary>
        public Task<ReportResponse> XReportAsync()
        {
            // Has no connection-type branch and no try/catch. Whatever `RichiestaTotaliHost` or
            // `ConvertToReceipt` throws faults the returned task unchanged.
            _pluginLogger.Log(LoggingLevel.TRACE, "XReportAsync");

            return Task.Run(() =>
            {
                string sResp = null;

                // The first argument is 0 here and 1 in `ZReportAsync`. That and the receipt type
                // are the only differences between the two report methods.
                eaManagement.payAPI.RichiestaTotaliHost(0, 0, ref sResp);

                var response = new ReportResponse()
                {
                    Receipt = ConvertToReceipt(sResp, ReceiptType.XReport, true),
                };
                return response;
            });
        }

        /// <summary>
        /// Request a Z report
        /// </summary>
        public Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "ZReportAsync");

            return Task.Run(() =>
            {
                string sResp = null;

                // Same call as the X report but with first argument 1. The reply is parsed into a
                // receipt the same way.
                eaManagement.payAPI.RichiestaTotaliHost(1, 0, ref sResp);

                var response = new ReportResponse()
                {
                    Receipt = ConvertToReceipt(sResp, ReceiptType.ZReport, true),
                };

                return response;
            });
        }

        /// <summary>
        /// Splits the reply on ';' and takes the seventh field (index 6), then makes one receipt
        /// line per '\n'. For "a;b;c;d;e;f;L1\nL2" the receipt holds "L1" and "L2". A null reply
        /// throws NullReferenceException, and fewer than seven fields throws
        /// IndexOutOfRangeException. A '\r' before each '\n' stays at the end of its line.
        /// </summary>
        private Domain.EFT.Receipt ConvertToReceipt(string r, ReceiptType type, bool mandatory)
        {
            // Logs the whole raw reply at TRACE, before it is split.
            _pluginLogger.Log(LoggingLevel.TRACE, $"ConvertToReceipt({r},{type.ToString()})");
            Domain.EFT.Receipt receipt = new Domain.EFT.Receipt(type, mandatory);
            // Replaces any list the Receipt constructor may have set, so the lines come only from
            // this reply.
            receipt.Lines = new List<ReceiptLine>();

            string[] parts = r.Split(';');
            string[] lines = parts[6].Split('\n');
            _pluginLogger.Log(LoggingLevel.INFO, "X or Z report: " + parts[6]);

            foreach (string x in lines)
            {
                ReceiptLine line = new ReceiptLine();
                line.Line = x;
                receipt.Lines.Add(line);
            }
            return receipt;
        }

        #region Private Methods

        /// <summary>
        /// Checks, in order: a null breakdown, a zero total, then the sign and upper limit of
        /// total, cashback and tip. The first failure throws and the rest are skipped.
        /// </summary>
        private void VerifyRequestData(BaseRequest request)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");
            if (request.AmountBreakdown == null)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown needs to have a value");
            }
            // A zero total is rejected here, while `VerifyAmount` accepts zero. Cashback and tip
            // may be zero; the total may not.
            if (request.AmountBreakdown.TotalAmount == 0)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount can't be equal to 0");
            }

            VerifyAmount(request.AmountBreakdown.TotalAmount, ParamName.TotalAmount);
            // Cashback and tip are checked even though the flags below report them as unsupported
            // from the POS. They are not sent to the terminal in the calls above.
            VerifyAmount(request.AmountBreakdown.CashbackAmount, ParamName.CashbackAmount);
            VerifyAmount(request.AmountBreakdown.TipAmount, ParamName.TipAmount);
        }

        /// <summary>
        /// Zero passes at once. Negatives are rejected, and so is any value at or above 21474836.
        /// For example, 21474835.99 passes and becomes 2147483599 when multiplied by 100 for cents,
        /// while 21474836.00 is rejected.
        /// </summary>
        private void VerifyAmount(decimal amount, ParamName paramName)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VerifyAmount()");

            if (amount == 0)
            {
                return;
            }
            if (amount < 0)
            {
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be less than zero.");
            }
            if (amount >= 21474836)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be larger than " + 21474836.ToString());
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be larger than " +
                    21474836.ToString());
            }
        }

        /// <summary>
        /// Updates the progress message
        /// </summary>
        /// <param name="message"></param>
        public void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PublishProgressUpdate: " + message);
            // The null-conditional invoke lets this run safely when nobody has subscribed. A
            // handler that throws propagates into the calling operation's catch blocks.
            ProgressUpdate?.Invoke(message);
        }
        #endregion

        #region IPayFeatureFlag
        /// <summary>
        /// Constant capability answers. Every flag reports no support for cashback, tip, surcharge,
        /// tax, manual entry, MOTO, vouchers or installments from the POS or terminal.
        /// </summary>
        public bool IsCashbackFromPOS => false;

        public bool IsCashbackOnTerminal => false;

        public bool IsTipFromPOS => false;

        public bool IsTipOnTerminal => false;

        public bool IsSurchargeFromPOS => false;

        public bool IsTaxFromPOS => false;

        public bool IsManualEntryFromPOS => false;

        public bool IsMOTOFromPOS => false;

        /// <summary>
        /// True, along with the receipt flag below: the response parsed from the terminal reply is
        /// declared to carry a token and receipt data.
        /// </summary>
        public bool IsTokenInResponse => true;

        public bool IsTokenEFT => false;

        /// <summary>
        /// Both refund flags are true, which matches `RefundAsync`: it sends the original EFT id
        /// when present and an empty id otherwise.
        /// </summary>
        public bool IsReferencedRefund => true;

        public bool IsStandaloneRefund => true;

        public bool IsProductLevelBlocking => false;

        /// <summary>
        /// Void is declared for any transaction and is not converted to a refund. `VoidAsync` sends
        /// its own reversal call rather than the refund call.
        /// </summary>
        public bool IsVoidAny => true;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS { get { return false; } }

        public bool IsInstallmentFromPED { get { return false; } }
        #endregion
    }
}
