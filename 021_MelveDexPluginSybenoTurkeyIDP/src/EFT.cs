/*
 * Performs purchases, refunds, voids, transaction lookups and Z reports on the terminal through
 * the DAL owned by the EAManagement passed in. Each transaction method builds an ST_TRANS with
 * RequestHandler and stores its transaction id in LocalStore. It then runs ExecutionLoop on a
 * worker task, which steps the DAL and hands each result to ResponseHandler until a reply exists,
 * forwarding ProgressUpdate along the way. The Z report walks the terminal's bank list and gathers
 * one merchant receipt per bank after a separator receipt. EngineException passes through
 * unchanged, while other exceptions thrown while building a request become EFTException with code
 * Unknown.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP
{
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using MelveDex.Plugin.Sybeno.Turkey.IDP.COM;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IGetTransaction
    {
        /// <summary>
        /// Supplies the DAL, the settings service and LocalStore. Its InitAsync must have created
        /// DAL before any terminal call.
        /// </summary>
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Of these feature flags, only IsReferencedRefund and IsInstallmentFromPED are true.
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

        public bool IsReferencedRefund => true;

        public bool IsStandaloneRefund => false;
        
        public bool IsVoidAny => false;

        public bool IsProductLevelBlocking => false;

        public bool IsVoucher => false;

        public bool IsReceiptInResponse => false;

        public bool IsVoidHandledAsRefund => false;

        public bool IsForceFlagPossible => false;

        public bool IsInstallmentFromPOS => false;

        public bool IsInstallmentFromPED => true;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        private ST_BANK_LIST GetBanks()
        {
            // The struct is filled by ref, and CheckForError inspects the DAL's return code before
            // the list is handed back.
            _pluginLogger.Log(LoggingLevel.INFO, "Get bank list");

            var bankList = new ST_BANK_LIST();
            ResponseHandler.CheckForError(eam.DAL.GetBankList(ref bankList), _pluginLogger);
            return bankList;
        }

        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            ST_TRANS stTrans;

            _pluginLogger.Log(LoggingLevel.INFO, $"PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseRequest: {purchaseRequest.ToString()}");

            try
            {
                stTrans = RequestHandler.CreatePurchaseRequest(purchaseRequest, eam.GetSettingsService(), _pluginLogger);
                // The id is saved before the transaction runs, so GetLastTransactionAsync can find
                // it even if the run never returns a reply.
                eam.LocalStore.SaveLastTransaction(purchaseRequest.TransactionId);

                // The lambda captures stTrans, and ExecutionLoop mutates it by ref across steps on
                // the worker thread. The task completes with the first non-null reply.
                return Task.Run(() => ExecutionLoop(ref stTrans, TransactionType.Purchase));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in purchase: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }

        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            ST_TRANS stTrans;

            _pluginLogger.Log(LoggingLevel.INFO, $"RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"RefundRequest: {refundRequest.ToString()}");

            try
            {
                stTrans = RequestHandler.CreateRefundRequest(refundRequest, eam.GetSettingsService(), _pluginLogger);
                // Same order as purchase: build the request, store the refund's id, then step it
                // on a worker task.
                eam.LocalStore.SaveLastTransaction(refundRequest.TransactionId);

                return Task.Run(() => ExecutionLoop(ref stTrans, TransactionType.Refund));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in refund: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }

        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            ST_TRANS stTrans;

            _pluginLogger.Log(LoggingLevel.INFO, $"VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidRequest: {voidRequest.ToString()}");

            try
            {
                stTrans = RequestHandler.CreateVoidRequest(voidRequest, eam.GetSettingsService(), _pluginLogger);
                // The void's own TransactionId becomes the stored last id, replacing the one from
                // the transaction being voided.
                eam.LocalStore.SaveLastTransaction(voidRequest.TransactionId);

                return Task.Run(() => ExecutionLoop(ref stTrans, TransactionType.Void));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in void: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastTransactionAsync()");

            try
            {
                // LocalStore returns an empty string when nothing has been saved yet, and that
                // value is then looked up as is.
                var lastTransactionId = eam.LocalStore.LastTransactionId;
                // Reuses GetTransactionAsync, so its DAL lookup and response parsing apply
                // unchanged.
                return GetTransactionAsync(new TransactionIdentification { TransactionId = lastTransactionId });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetLastTransactionAsync: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public Task<string> GetLastRawTransactionDataAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastRawTransactionDataAsync()");

            try
            {
                // Always completes with an empty string, without calling the terminal.
                return Task.Run(() => "");
            }
            catch (EngineException)
            {
                throw;
            }
            catch(Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetLastRawTransactionData: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetLastRawTransactionDataAsync()");

            try
            {
                return Task.Run(() => "");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetLastRawTransactionData: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"{nameof(PublishProgressUpdate)}(): Message={message}");

            // Does nothing when no handler is subscribed.
            ProgressUpdate?.Invoke(message);
        }

        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetXReportAsync()");

            try
            {
                // Always completes with an empty ReportResponse, without calling the terminal.
                return Task.Run(() => new ReportResponse());
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in XReport" + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report");
            }
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetZReportAsync()");

            try
            {
                // The width sets the length of the separator line and is passed on for failed-bank
                // receipts.
                var receiptWidth = eam.GetSettingsService().GetValueInt(SettingType.ReceiptLineWidth);

                // The first receipt is a single dash line, for example 44 dashes with the default
                // width.
                var reports = new List<Receipt>() {
                    new Receipt() {
                        Lines = new List<ReceiptLine>() {
                            new ReceiptLine() { Line = new string('-', receiptWidth) }
                        }
                    }
                };

                var banks = GetBanks();
                foreach (var bank in banks.BankIdList)
                {
                    // A bank id of 0 is logged and skipped, so no report request is sent for it.
                    if (bank is 0)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Invalid bank in Z Report");
                        continue;
                    }

                    TransactionResponse report = null;
                    // GetZReport returns null only on a connection timeout. This loop therefore
                    // retries the same bank once a second until it gets a report or a
                    // failed-report receipt, and any other error does not repeat.
                    while (report is null)
                    {
                        report = await GetZReport(bank, receiptWidth);
                        if (report is null) System.Threading.Thread.Sleep(1000);
                    }
                    reports.Add(report.MerchantReceipt);
                }

                // The separator receipt and the merchant receipt of each bank are combined into
                // one ZReport response.
                return ResponseHandler.GetReportResponse(reports, ReceiptType.ZReport, _pluginLogger);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in ZReport" +  e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report");
            }
        }

        public Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            ST_TRANS request;

            _pluginLogger.Log(LoggingLevel.INFO, $"GetTransactionAsync()");

            try
            {
                // The DAL lookup runs synchronously on the caller's thread and fills request in
                // place. Only the parsing is deferred to the task.
                request = RequestHandler.CreateGetTransactionRequest(originalIds, _pluginLogger);
                eam.DAL.LastTransactionLookup(ref request);

                return Task.Run(() => ResponseHandler.ProcessTransactionResponse(request, _pluginLogger, false));
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetTransaction: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", e);
            }
        }

        public Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetRawTransactionAsync()");

            try
            {
                return Task.Run(() => "");
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in GetRawTransactionData: {e.Message}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", e);
            }
        }

        private TransactionResponse ExecutionLoop(ref ST_TRANS stTrans, TransactionType transType, bool IsFromEOD = false)
        {
            // Each pass sends one step with the current timeout, which starts at 90000.
            // ParseResponse may update stTrans and timeout for the next step and sets reply once
            // the exchange finishes, so the loop stops at the first non-null reply.
            TransactionResponse reply = null;
            var timeout = 90000u;
            while (reply is null)
            {
                ResponseHandler.ParseResponse(eam.DAL.ExecuteTransactionStep(ref stTrans, timeout), ref stTrans, ref timeout, ProgressUpdate, IsFromEOD, out reply, _pluginLogger);
            }
            // The reply is logged only for ordinary transactions. Z report runs pass IsFromEOD
            // true and skip this log.
            if (!IsFromEOD) _pluginLogger.Log(LoggingLevel.DEBUG, reply.ToString());
            return reply;
        }

        private async Task<TransactionResponse> GetZReport(ushort bank, int receiptWidth)
        {
            try
            {
                var report = new TransactionResponse();
                // One TUID is generated per bank and reused by the follow-up request, so both
                // requests carry the same value.
                var TUID = eam.DAL.GenerateTUID();
                var request = RequestHandler.CreateZReportRequest(bank, TUID, eam.GetSettingsService(), _pluginLogger, "");
                report = ExecutionLoop(ref request, TransactionType.Unknown, true);

                // A Success result with Pending status gets one follow-up: after a second the
                // transaction is looked up by its ids. Only if that lookup shows Approved is the
                // report requested again with the lookup's batch number. Otherwise the lookup
                // result is returned.
                if ((report.ResultCode is ResultCode.Success) && (report.AuthorizationStatus is AuthorizationStatus.Pending)) // Try to check if the report really timed out
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Report not complete, retrying");
                    System.Threading.Thread.Sleep(1000);
                    report = await GetTransactionAsync(report.Ids);

                    if (report.AuthorizationStatus is AuthorizationStatus.Approved) // Report was not ready to be sent when initiated
                    {
                        _pluginLogger.Log(LoggingLevel.INFO, "Report completed, getting report receipt for bank: " + bank);
                        request = RequestHandler.CreateZReportRequest(bank, TUID, eam.GetSettingsService(), _pluginLogger, report.Ids.BatchNumber);
                        report = ExecutionLoop(ref request, TransactionType.Unknown, true);
                    }
                }
                return report;
            }
            catch (Exception e)
            {
                // A ConnectionTimeout returns null so ZReportAsync retries this bank. Any other
                // error yields a failed-report receipt, so the remaining banks are still
                // processed.
                if ((e is EAException e1) && (e1.ErrorCode is EAException.EAErrorCode.ConnectionTimeout))
                {
                    return null;
                }
                _pluginLogger.Log(LoggingLevel.FATAL, "Z report failed for bank: " + bank);
                return ResponseHandler.GetFailedZReportResponse(bank, receiptWidth, _pluginLogger);
            }
        }
    }
}
