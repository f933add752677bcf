// EFT of the LorsaDex PAX plugin, which the folder lacks: purchase, refund (linked or unlinked) and
// void (reversal) through RequestHandler, whose sign-in, refresh and state polling it relies on;
// the details are mapped by ResponseHandler. Written after the siblings' pattern (034).
using System;
using System.Net;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    /// <summary>
    /// Runs purchase, refund and void through a new RequestHandler per call, and records the last
    /// transaction id and raw details in the shared key-value store so they can be recalled.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED
    {
        /// <summary>
        /// These two store keys hold the last transaction id and its serialised details, both
        /// written only by Finish.
        /// </summary>
        private const string LastTransactionIdKey = "LastTransactionId";
        private const string LastRawTransactionKey = "LastRawTransaction";
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;

        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
        }

        #region IPayFeatureFlag

        /// <summary>
        /// The validation services receive this object. Of these flags only referenced refund,
        /// standalone refund and receipt in response are true.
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

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            // Validation runs before the progress event and before any request is sent.
            RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
            ProgressUpdate?.Invoke("Processing purchase request");
            // The sign-in is read from EAManagement at call time and may be null.
            var details = await new RequestHandler(eam).StartPurchaseTransactionAsync(purchaseRequest, eam.LoginInfo);
            return Finish(details, new TransactionResponse(purchaseRequest), TransactionType.Purchase);
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
            ProgressUpdate?.Invoke("Processing refund request");
            var details = await new RequestHandler(eam).StartRefundTransactionAsync(refundRequest, eam.LoginInfo);
            return Finish(details, new TransactionResponse(refundRequest), TransactionType.Refund);
        }

        /// <summary>
        /// Unlike purchase and refund, starting a void returns the raw HTTP response, and the
        /// outcome is then polled on the original sale's id.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
            var requestHandler = new RequestHandler(eam);
            var response = await requestHandler.StartVoidTransactionAsync(voidRequest, eam.LoginInfo);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // A null body becomes an empty string, which Json.NET deserialises to null. The
                // message then falls back to text such as "BadRequest: could not void the
                // transaction".
                var error = JsonConvert.DeserializeObject<Error>(response.Content ?? string.Empty);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error?.message ?? response.StatusCode + ": could not void the transaction");
            }
            // The original EFT id is parsed as an int, and the details polled are those of the
            // sale, so a state of Reversed maps to Approved.
            var details = await requestHandler.PollAndGetResponseAsync(int.Parse(voidRequest.OriginalIds.EFTTransactionId), eam.LoginInfo);
            return Finish(details, new TransactionResponse(voidRequest), TransactionType.Void);
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            var lastId = eam.keyValueStoreService.GetInt(LastTransactionIdKey);
            // A stored id of 0 is taken as nothing to recall.
            if (lastId == 0)
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "No transaction to recall");
            var details = await new RequestHandler(eam).PollAndGetResponseAsync(lastId, eam.LoginInfo);
            // The response is built without a request, so its TransactionId comes from the
            // details, and the type comes from the API's own string.
            var response = ResponseHandler.ProcessTransactionResponse(details, new TransactionResponse());
            response.TransactionType = GetTransactionType(details?.transactionDetails?.transactionType);
            return response;
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            // Returns the JSON that Finish last stored.
            return await Task.FromResult(eam.keyValueStoreService.GetString(LastRawTransactionKey));
        }

        /// <summary>
        /// The last id and raw details are stored only when details are present, so a reply without
        /// details keeps the previous recall data. The details are then mapped, the type is set and
        /// the response is validated.
        /// </summary>
        private TransactionResponse Finish(Responses.Details details, TransactionResponse response, TransactionType transactionType)
        {
            if (details?.transactionDetails != null)
            {
                // For a void this stores the sale's id, because the details polled are the sale's.
                eam.keyValueStoreService.AddOrUpdateInt(LastTransactionIdKey, details.transactionDetails.transactionId);
                eam.keyValueStoreService.AddOrUpdateString(LastRawTransactionKey, JsonConvert.SerializeObject(details));
            }
            response = ResponseHandler.ProcessTransactionResponse(details, response);
            response.TransactionType = transactionType;
            TransactionResponseValidationService.ValidateTransactionResponse(response, transactionType, this, _pluginLogger.GetLogHandle());
            return response;
        }

        /// <summary>
        /// The match is exact and case-sensitive, and anything else, null included, gives Unknown.
        /// </summary>
        private static TransactionType GetTransactionType(string transactionType)
        {
            switch (transactionType)
            {
                case "payment":
                    return TransactionType.Purchase;
                case "refund":
                    return TransactionType.Refund;
                default:
                    return TransactionType.Unknown;
            }
        }
    }
}
