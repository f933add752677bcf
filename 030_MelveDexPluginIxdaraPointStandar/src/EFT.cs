// EFT of the Ixdara Point plugin, which the folder lacks: the Domain EFT calls over what the DAL and
// the response parser serve (SALE, CREDIT, VOID, AUTH, COMPLETE, card read, cancel, transaction
// query, reports), written after the siblings' pattern (034).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Point.Standard.COM;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// Every operation builds an XML request with RequestHandler, sends it through eam.SendAsync,
    /// which also tracks connection status, and parses the XDocument reply with ResponseHandler.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IPreAuth, IReport, ICancel, ICardData, IGetTransaction
    {
        /// <summary>
        /// The key under which Finish stores the last raw payment or void reply in the
        /// EAManagement's key-value store.
        /// </summary>
        private const string LastRawTransactionKey = "LastRawTransaction";
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(IEAManagement eaManagement, PluginLogger pluginLogger)
        {
            // The concrete EAManagement is required because SendAsync and keyValueStoreService are
            // internal members that IEAManagement cannot expose.
            if (eaManagement is EAManagement)
            {
                eam = eaManagement as EAManagement;
                _pluginLogger = pluginLogger;
            }
            else
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA management");
        }

        #region IPayFeatureFlag

        /// <summary>
        /// These flags are fixed constants. This instance is passed to the request and response
        /// validation services along with them.
        /// </summary>
        public bool IsCashbackFromPOS => true;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => true;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsVoidAny => false;
        public bool IsProductLevelBlocking => false;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        #endregion

        #region IPED

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
            // A purchase sends the command SALE with the request's OriginalIds. The
            // TransactionResponse built from the request is filled in by Finish.
            return await PaymentAsync("SALE", TransactionType.Purchase, purchaseRequest, purchaseRequest.OriginalIds, new TransactionResponse(purchaseRequest));
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
            // A refund is the same flow with the command CREDIT, so referenced and standalone
            // refunds differ only in their OriginalIds.
            return await PaymentAsync("CREDIT", TransactionType.Refund, refundRequest, refundRequest.OriginalIds, new TransactionResponse(refundRequest));
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
            // A void has its own request builder instead of PaymentAsync, but still goes through
            // Finish, so its raw reply is stored and validated like a payment's.
            var responseXml = await eam.SendAsync(RequestHandler.CreateVoidRequest(voidRequest));
            return Finish(responseXml, TransactionType.Void, voidRequest.TransactionId, new TransactionResponse(voidRequest));
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            // Passes null where GetTransactionAsync passes an empty TransactionIdentification. The
            // reply is parsed but not stored under LastRawTransactionKey.
            var responseXml = await eam.SendAsync(RequestHandler.CreateTransactionQueryRequest(null));
            return ResponseHandler.ProcessGetTransactionResponse(responseXml, _pluginLogger);
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            // Returns what Finish last stored, without querying the terminal. Every EFT created by
            // the same EAManagement sees the same value.
            return await Task.FromResult(eam.keyValueStoreService.GetString(LastRawTransactionKey));
        }

        #endregion

        #region IPreAuth

        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PreAuthAsync()");
            RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
            // AUTH is sent with null originalIds because a pre-auth has no earlier transaction to
            // reference.
            return await PaymentAsync("AUTH", TransactionType.PreAuth, purchaseRequest, null, new TransactionResponse(purchaseRequest));
        }

        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "FinalizePreAuthAsync()");
            // The result of ValidateAndNullCheck is assigned back, so the rest of the method uses
            // the instance it returns.
            finalizePreAuthRequest = RequestValidationService.ValidateAndNullCheck(finalizePreAuthRequest);
            // COMPLETE carries the OriginalIds that point the terminal at the pre-auth being
            // finalized.
            return await PaymentAsync("COMPLETE", TransactionType.FinalizePreAuth, finalizePreAuthRequest, finalizePreAuthRequest.OriginalIds, new TransactionResponse(finalizePreAuthRequest));
        }

        public Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            // Thrown at the call itself, not through a faulted Task, because the method is not
            // async.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Update pre-auth is not supported");
        }

        public Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Cancel pre-auth is not supported");
        }

        #endregion

        #region IReport

        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "XReportAsync()");
            // The X report sends DAYSUMMARY and the Z report sends SETTLESUMMARY. The same parser
            // handles both and only the receipt type differs.
            var responseXml = await eam.SendAsync(RequestHandler.CreateReportRequest("DAYSUMMARY"));
            return ResponseHandler.ProcessReportResponse(responseXml, ReceiptType.XReport, _pluginLogger);
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "ZReportAsync()");
            var responseXml = await eam.SendAsync(RequestHandler.CreateReportRequest("SETTLESUMMARY"));
            return ResponseHandler.ProcessReportResponse(responseXml, ReceiptType.ZReport, _pluginLogger);
        }

        #endregion

        #region ICancel

        public async Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "CancelAsync()");
            // The true argument sends the cancel on the secondary port instead of the main one.
            var responseXml = await eam.SendAsync(RequestHandler.CreateCancelRequest(), true);
            var text = ResponseHandler.GetCancelResponseDisplayString(responseXml);
            // Progress listeners receive the terminal's text before the check, so they see it on
            // failure as well.
            ProgressUpdate?.Invoke(text);
            // Only the exact text "Cancelled" counts as success. Any other text, including null,
            // becomes an InvalidOperation EFTException carrying that text.
            if (text != "Cancelled")
                throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, text);
        }

        #endregion

        #region ICardData

        public async Task<Dictionary<string, string>> GetCardData()
        {
            // Uses a default Notification, and a null KeyValuePairs is turned into an empty
            // dictionary so callers never get null.
            var details = await GetCardDetails(new Notification());
            return details.KeyValuePairs ?? new Dictionary<string, string>();
        }

        public async Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetCardDetails()");
            var responseXml = await eam.SendAsync(RequestHandler.CreateCardDataRequest(notification));
            return ResponseHandler.ProcessCardDataResponse(responseXml, _pluginLogger);
        }

        #endregion

        #region IGetTransaction

        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetTransactionAsync()");
            // A null originalIds is replaced with an empty identification before the query request
            // is built.
            var responseXml = await eam.SendAsync(RequestHandler.CreateTransactionQueryRequest(originalIds ?? new TransactionIdentification()));
            return ResponseHandler.ProcessGetTransactionResponse(responseXml, _pluginLogger);
        }

        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetRawTransactionAsync()");
            var responseXml = await eam.SendAsync(RequestHandler.CreateTransactionQueryRequest(originalIds ?? new TransactionIdentification()));
            // Returns the reply XML as text, or null when no document came back. Unlike Finish, it
            // leaves the stored last raw transaction untouched.
            return responseXml?.ToString();
        }

        #endregion

        /// <summary>
        /// Sale, credit, auth and complete share this path and differ only in the command, type,
        /// ids and response passed in.
        /// </summary>
        private async Task<TransactionResponse> PaymentAsync(string command, TransactionType transactionType, BaseRequest request,
            TransactionIdentification originalIds, TransactionResponse response)
        {
            var responseXml = await eam.SendAsync(RequestHandler.CreatePaymentRequest(command, request, originalIds));
            return Finish(responseXml, transactionType, request.TransactionId, response);
        }

        private TransactionResponse Finish(XDocument responseXml, TransactionType transactionType, string clientId, TransactionResponse response)
        {
            // The reply is stored before parsing, so it is kept even if ProcessResponse or
            // validation throws. A null reply is stored as an empty string.
            eam.keyValueStoreService.AddOrUpdateString(LastRawTransactionKey, responseXml?.ToString() ?? string.Empty);
            // ProcessResponse receives the response by ref and may replace it. clientId is the
            // request's TransactionId.
            ResponseHandler.ProcessResponse(ref response, responseXml, clientId, _pluginLogger);
            // Assigned after parsing, so the final type is always the one the caller asked for.
            // Validation then checks the response against that type.
            response.TransactionType = transactionType;
            TransactionResponseValidationService.ValidateTransactionResponse(response, transactionType, this, _pluginLogger.GetLogHandle());
            return response;
        }
    }
}
