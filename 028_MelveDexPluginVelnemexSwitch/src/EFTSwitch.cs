// The switch's EFT base (missing from the first commit): the card jobs of a VelneMex terminal, built
// on RequestBuilder and ResponseBuilder and sent through the manager's IDAL.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.JsonResponse;

namespace MelveDex.Plugin.Velnemex.Switch
{
#pragma warning disable CS0618 // ISignatureVerification and IVoiceAuthentication are obsolete but still called
    /// <summary>
    /// Holds no connection of its own: every job goes through the manager's DAL, and only the
    /// pending flag and transaction id tie a started sale to its later verification reply; the
    /// flags are virtual so a terminal-specific subclass can change them.
    /// </summary>
    public class EFTSwitch : IEFT, IPayFeatureFlag, IPED, ITokenSubscription, IVerification,
        ISignatureVerification, IVoiceAuthentication, IGiftCard
    {
        protected readonly EAManagementSwitch eam;
        /// <summary>
        /// Starts empty so a read before any transaction returns an empty string, not null; every
        /// start, continue and last-transaction query overwrites it.
        /// </summary>
        private string lastRawTransactionData = string.Empty;

        /// <summary>
        /// Set while the terminal waits for a signature check or a voice authorisation code: the
        /// connection stays open until the final reply.
        /// </summary>
        private string pendingTransactionId;
        /// <summary>
        /// Set in StartTransactionAsync and cleared only by EndTransaction;
        /// ContinueTransactionAsync refuses to run while it is false.
        /// </summary>
        private bool transactionPending;

        public EFTSwitch(EAManagementSwitch eam)
        {
            this.eam = eam;
        }

        /// <summary>
        /// Handlers are attached directly to the manager's event, so removing one works only with
        /// the same delegate instance that was added.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate
        {
            add { eam.ProgressUpdate += value; }
            remove { eam.ProgressUpdate -= value; }
        }

        public virtual bool IsCashbackFromPOS => true;
        public virtual bool IsCashbackOnTerminal => false;
        public virtual bool IsTipFromPOS => true;
        public virtual bool IsTipOnTerminal => false;
        public virtual bool IsSurchargeFromPOS => true;
        public virtual bool IsTaxFromPOS => true;
        public virtual bool IsManualEntryFromPOS => false;
        public virtual bool IsMOTOFromPOS => false;
        public virtual bool IsTokenInResponse => false;
        public virtual bool IsTokenEFT => false;
        public virtual bool IsReferencedRefund => false;
        public virtual bool IsStandaloneRefund => true;
        public virtual bool IsVoidAny => false;
        public virtual bool IsProductLevelBlocking => false;
        public virtual bool IsVoucher => false;
        public virtual bool IsReceiptInResponse => true;
        public virtual bool IsVoidHandledAsRefund => false;
        public virtual bool IsForceFlagPossible => false;
        public virtual bool IsInstallmentFromPOS => false;
        public virtual bool IsInstallmentFromPED => false;

        private PluginLogger Logger => eam.pluginLogger;

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            eam.Log(LoggingLevel.INFO, "PurchaseAsync(" + purchaseRequest + ")");
            // A cashback amount of 10.00 makes it a cashback transaction, 0 makes it a plain
            // purchase; a null AmountBreakdown throws NullReferenceException here.
            string transactionType = purchaseRequest.AmountBreakdown.CashbackAmount != decimal.Zero ? DataValues.Cashback : DataValues.Purchase;
            string rawRequest = RequestBuilder.CreateTransactionRequest(purchaseRequest, transactionType, MerchantId, Logger);
            string rawResponse = await StartTransactionAsync(rawRequest, purchaseRequest.TransactionId);
            // Finish decides whether the connection stays open for a verification or closes now.
            return Finish(ResponseBuilder.ProcessPaymentResponse(rawResponse, purchaseRequest.TransactionId, Logger));
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            eam.Log(LoggingLevel.INFO, "RefundAsync(" + refundRequest + ")");
            string rawRequest = RequestBuilder.CreateTransactionRequest(refundRequest, DataValues.Refund, MerchantId, Logger);
            string rawResponse = await StartTransactionAsync(rawRequest, refundRequest.TransactionId);
            return Finish(ResponseBuilder.ProcessRefundResponse(rawResponse, refundRequest.TransactionId, Logger));
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            eam.Log(LoggingLevel.INFO, "VoidAsync(" + voidRequest + ")");
            string rawRequest = RequestBuilder.CreateVoidRequest(voidRequest, Logger);
            string rawResponse = await StartTransactionAsync(rawRequest, voidRequest.TransactionId);
            // A void without an amount breakdown is parsed with CurrencyCode.Unknown.
            var currency = voidRequest.AmountBreakdown?.CurrencyCode ?? CurrencyCode.Unknown;
            return Finish(ResponseBuilder.ProcessVoidResponse(rawResponse, voidRequest.TransactionId, currency, Logger));
        }

        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            eam.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            // Uses the manager's open-send-close path, so it never sets or clears the pending
            // flag.
            string rawResponse = await eam.SendRequestAsync(RequestBuilder.CreateGetLastTransactionRequest(Logger));
            lastRawTransactionData = rawResponse;
            return ResponseBuilder.ProcessLastTransactionResponse(rawResponse, Logger);
        }

        public Task<string> GetLastRawTransactionDataAsync()
        {
            // No terminal call: returns whatever reply was stored last.
            return Task.FromResult(lastRawTransactionData);
        }

        public async Task<TransactionResponse> GetTokenForSubscriptionAsync(MelveDex.Domain.EFT.BaseRequest baseRequest)
        {
            eam.Log(LoggingLevel.INFO, "GetTokenForSubscriptionAsync(" + baseRequest + ")");
            // Only the request's amount breakdown reaches the request builder; its transaction id
            // is used for the pending state and reply.
            string rawRequest = RequestBuilder.CreateTokenSubscriptionRequest(baseRequest.AmountBreakdown, Logger);
            string rawResponse = await StartTransactionAsync(rawRequest, baseRequest.TransactionId);
            return Finish(ResponseBuilder.ProcessSubscriptionRespone(rawResponse, baseRequest.TransactionId, Logger));
        }

        /// <summary>
        /// Answers the terminal's pending question: a Signature verification (Value true/false)
        /// sends proceed/abort, a VoiceAuthentication or AuthCode verification sends its code.
        /// </summary>
        public async Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids)
        {
            eam.Log(LoggingLevel.INFO, "VerifyAsync()");
            // Only the first verification is used and the rest are ignored; a null or empty list
            // throws.
            var verification = verifications?.FirstOrDefault();
            if (verification == null)
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.VerificationValue, "No verification given");

            string message;
            // For Signature, Value may be a bool or text; ToBool turns anything not recognisable
            // as true into false, which sends abort.
            if (verification.VerificationType == VerificationType.Signature)
                message = RequestBuilder.CreateSignatureVerificationRequest(ToBool(verification.Value), Logger);
            else if (verification.VerificationType == VerificationType.VoiceAuthentication || verification.VerificationType == VerificationType.AuthCode)
                message = RequestBuilder.CreateVoiceAuthorizationRequest(verification.Value?.ToString(), Logger);
            else
                throw new EFTException(EFTException.EFTErrorCode.UnsupportedOperation, "Verification type not supported: " + verification.VerificationType);

            return await ContinueTransactionAsync(message);
        }

        public Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            eam.Log(LoggingLevel.INFO, "VerifySignatureAsync(" + signatureConfirmation + ")");
            return ContinueTransactionAsync(RequestBuilder.CreateSignatureVerificationRequest(signatureConfirmation, Logger));
        }

        public Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(string authorisationNumber)
        {
            eam.Log(LoggingLevel.INFO, "ConfirmVoiceAuthenticationAsync()");
            return ContinueTransactionAsync(RequestBuilder.CreateVoiceAuthorizationRequest(authorisationNumber, Logger));
        }

        public IGiftCardService GetGiftCardService()
        {
            // A new gift card service on each call, all sharing the same manager and DAL.
            return new GiftCardService(eam);
        }

        /// <summary>
        /// Read for each request, so a change to the setting applies to the next transaction.
        /// </summary>
        private string MerchantId => eam.settingsService.GetValueString(SettingType.MerchantID);

        private async Task<string> StartTransactionAsync(string rawRequest, string transactionId)
        {
            // A transaction still waiting for a verification is abandoned: its connection is
            // closed before the new one opens.
            if (transactionPending)
                eam.dal.CloseConnection();
            transactionPending = true;
            pendingTransactionId = transactionId;
            eam.dal.OpenConnection(eam.settingsService);
            try
            {
                // Progress texts from the terminal leave through the manager's ProgressUpdate
                // while the reply is awaited.
                string rawResponse = await eam.dal.ProcessTransactionAsync(rawRequest, eam.OnProgressUpdate);
                lastRawTransactionData = rawResponse;
                return rawResponse;
            }
            catch
            {
                // On any failure the flag is cleared and the connection closed before the
                // exception is rethrown with its original stack trace.
                EndTransaction();
                throw;
            }
        }

        private async Task<TransactionResponse> ContinueTransactionAsync(string message)
        {
            // A verification with no transaction started, or after the final reply, fails with
            // InvalidOperation without touching the connection.
            if (!transactionPending)
                throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, "No transaction is waiting for a verification");
            string rawResponse;
            try
            {
                // Sent on the connection StartTransactionAsync left open; the reply is the next
                // message the terminal sends.
                await eam.dal.SendInTransactionMessage(message);
                rawResponse = await eam.dal.WaitForReceivedMessage();
            }
            catch
            {
                EndTransaction();
                throw;
            }
            lastRawTransactionData = rawResponse;
            // Always parsed as a payment reply under the id saved at start, whatever job began the
            // transaction; Finish may keep the connection open again if the terminal asks for
            // another check.
            return Finish(ResponseBuilder.ProcessPaymentResponse(rawResponse, pendingTransactionId, Logger));
        }

        /// <summary>
        /// Keeps the connection open while the terminal waits for a verification, closes it once
        /// the transaction has its final reply.
        /// </summary>
        private TransactionResponse Finish(TransactionResponse response)
        {
            // Only the two verification-needed results keep the connection open; any other result,
            // approved or declined, ends the transaction.
            if (response.ResultCode != ResultCode.SignatureVerificationNeeded && response.ResultCode != ResultCode.VoiceAuthenticationNeeded)
                EndTransaction();
            return response;
        }

        private void EndTransaction()
        {
            transactionPending = false;
            eam.dal.CloseConnection();
        }

        private static bool ToBool(object value)
        {
            if (value is bool b)
                return b;
            // true stays true; "True" and "true" parse to true; "yes", "1" or null give false.
            return bool.TryParse(value?.ToString(), out bool parsed) && parsed;
        }
    }
#pragma warning restore CS0618
}
