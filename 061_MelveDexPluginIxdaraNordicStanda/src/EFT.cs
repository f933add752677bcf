/*
 * Maps the host's EFT calls onto the DAL held by the owning EAManagement, with RequestHandler
 * turning purchase, refund and void requests into what the DAL expects. Every operation is handed
 * to Run as a delegate, so all of them share one error rule and one log format keyed by a short
 * phrase. Purchase and refund also get the key-value store, purchase gets the settings too, and
 * ProgressUpdate goes straight to the DAL for the transaction calls. The last-transaction, report
 * and abort calls pass the register id read by EcrId.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    /// <summary>
    /// Ixdara Nordic's EFT: every call goes through the DAL to the terminal connected to the VIM.
    /// Transactions, reports and the abort use the ECR id from the MerchantID setting.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IVerification, ISignatureVerification, ICancel
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        private readonly RequestHandler _requestHandler;

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam, PluginLogger pluginLogger)
        {
            _eam = eam;
            _pluginLogger = pluginLogger;
            // One RequestHandler per EFT, built on the owner's settings and this logger.
            _requestHandler = new RequestHandler(eam.SettingsService, pluginLogger);
        }

        public bool IsCashbackFromPOS => true;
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
        public bool IsVoidAny => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Read on each access, so a changed MerchantID setting applies to the next call.
        /// </summary>
        private string EcrId => _eam.SettingsService.GetValueString(SettingType.MerchantID);

        public Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            // ProgressUpdate is read when Run invokes the lambda, right at the start of the call,
            // so handlers attached after that are not seen by this transaction.
            return Run("purchase", () => _eam.Dal.PurchaseAsync(_requestHandler.CreatePurchaseRequest(purchaseRequest), _eam.SettingsService, _eam.KeyValueStoreService, ProgressUpdate));
        }

        public Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            return Run("refund", () => _eam.Dal.RefundAsync(_requestHandler.CreateRefundRequest(refundRequest), _eam.KeyValueStoreService, ProgressUpdate));
        }

        public Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            // A void goes to the DAL as a reversal and, unlike purchase and refund, gets no store.
            return Run("void", () => _eam.Dal.ReversalAsync(_requestHandler.CreateVoidRequest(voidRequest), ProgressUpdate));
        }

        public Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            return Run("get the last transaction", () => _eam.Dal.GetLastTransactionAsync(EcrId, _eam.KeyValueStoreService));
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            // The mapped TransactionResponse is serialised to JSON, so this call fails in the same
            // cases as GetLastTransactionAsync.
            return JsonConvert.SerializeObject(await GetLastTransactionAsync());
        }

        public Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "XReportAsync()");
            return Run("the X report", () => _eam.Dal.GetXReportAsync(EcrId));
        }

        /// <summary>
        /// Prints the terminal shift report, then closes the batch with a reconciliation.
        /// </summary>
        public Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ZReportAsync()");
            // The report is fetched first and is returned only after the reconciliation also
            // completes; a failure in either step goes through the same error handling.
            return Run("the Z report", async () =>
            {
                var report = await _eam.Dal.GetZReportAsync(EcrId);
                await _eam.Dal.StartReconciliation(EcrId);
                return report;
            });
        }

        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifyAsync()");
            TransactionResponse transactionResponse = null;
            // Each entry must be a signature, or the call throws at that entry after any earlier
            // ones were already sent. With several entries, only the last response is returned;
            // with an empty list, the result is null.
            foreach (var verification in verifications)
            {
                if (verification.VerificationType != VerificationType.Signature)
                {
                    throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"VerificationType: {verification.VerificationType} is not supported in Ixdara Nordic");
                }
                // ParseBoolean turns the entry's string value into the confirmation flag.
                transactionResponse = await VerifySignatureAsync(VerificationService.ParseBoolean(verification.Value));
            }
            return transactionResponse;
        }

        public Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifySignatureAsync()");
            return Run("verify the signature", () => _eam.Dal.VerifySignatureAsync(signatureConfirmation));
        }

        public Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");
            // Run needs a result type, so the abort returns true, which the plain Task returned by
            // CancelAsync hides.
            return Run("cancel", async () => { await _eam.Dal.AbortAsync(EcrId); return true; });
        }

        /// <summary>
        /// Plugin errors pass through as they are; anything else is logged and wrapped.
        /// </summary>
        private async Task<T> Run<T>(string what, Func<Task<T>> job)
        {
            try
            {
                // Awaiting inside the try makes a faulted job task land in the catches below, not
                // only a synchronous throw.
                return await job();
            }
            catch (EngineException)
            {
                // An EngineException keeps its code and message.
                throw;
            }
            catch (Exception exception)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in {what}: " + exception);
                // The phrase doubles as the message: "refund" gives "Could not refund", and the
                // original exception is kept as the inner exception.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, $"Could not {what}", exception);
            }
        }
    }
}
