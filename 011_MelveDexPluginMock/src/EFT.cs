/*
 * Simulates a payment terminal behind the EFT plugin interfaces. Each transaction method waits a
 * configurable delay, builds a response from the MockData helpers and the request, and stores it
 * as the single last transaction. Voids, verifications, confirmations and lookups then read or
 * rewrite that last transaction. Cancellation is cooperative: an operation raises canCancel,
 * CancelAsync raises processCancelled while that is allowed, and the operation checks the flag
 * after its delay, turning its response into a cancelled one and clearing the flag. Progress text
 * goes out through the ProgressUpdate event, and logging goes through the EAManagement plugin
 * logger, whose settings service also supplies the delay. Calls are expected one at a time, since
 * the cancel flags live on the instance and the last transaction is shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Mock
{
    /// <summary>
    /// Implements many capability interfaces on one class, so the host can query a single object
    /// for each feature. The flag properties below report which options the terminal accepts.
    /// </summary>
    internal class EFT : IEFT, IPayFeatureFlag, IPED, ISignature, IPreAuth,
        IUpdatePreAuth, ICancelPreAuth, ISignatureVerification, IVerification, IVoiceAuthentication,
        IAmountConfirmation, IOfflineEFT, IReport, ICancel, ISession, IGiftCard, IGetTransaction,
        IAdditionalData, ICardData, ICardVerification, IQR, IToken, IInstallments, IStoredCredential
    {
        /// <summary>
        /// Static, so it is shared by all EFT instances and is null until the first transaction is
        /// stored. Each transaction method overwrites it, and the verification and confirmation
        /// methods change the stored object in place.
        /// </summary>
        static TransactionResponse lastTransactionResponse;
        /// <summary>
        /// Supplies the logger and the settings service. It is set only by the constructor and is
        /// needed by every member that logs or reads delayTime.
        /// </summary>
        readonly EAManagement eam;

        /// <summary>
        /// Gate for CancelAsync. It is set true at the start of each cancellable operation and
        /// false once the operation has passed its cancel check, so a cancel during the final half
        /// delay is reported as failed. It starts true, and an operation that was cancelled leaves
        /// it true.
        /// </summary>
        bool canCancel { get; set; } = true;

        /// <summary>
        /// Every option flag here reports true apart from IsVoidHandledAsRefund,
        /// IsInstallmentFromPOS and IsInstallmentFromPED, which report false.
        /// </summary>
        public bool IsCashbackFromPOS => true;
        public bool IsCashbackOnTerminal => true;
        public bool IsTipFromPOS => true;
        public bool IsTipOnTerminal => true;
        public bool IsSurchargeFromPOS => true;
        public bool IsTaxFromPOS => true;
        public bool IsManualEntryFromPOS => true;
        public bool IsMOTOFromPOS => true;
        public bool IsTokenInResponse => true;
        public bool IsTokenEFT => true;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => true;
        public bool IsVoidAny => true;
        public bool IsVoucher => true;
        public bool IsReceiptInResponse => true;
        public bool IsVoidHandledAsRefund => false;
        public bool IsForceFlagPossible => true;
        /// <summary>
        /// Installment entry is reported as supported from neither side. PurchaseAsync and
        /// PurchaseOfflineAsync still check the count whenever a request arrives with Installments
        /// tender.
        /// </summary>
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;

        /// <summary>
        /// Keeps only the management object, so the settings and the logger are looked up through
        /// it each time they are used.
        /// </summary>
        public EFT(EAManagement eam)
        {
            this.eam = eam;
        }

        /// <summary>
        /// Read from settings on every access, so a changed delay takes effect at the next await.
        /// Operations wait this long before their cancel check and then half of it afterwards,
        /// using integer division: 1500 ms gives 750, and 1 ms gives 0.
        /// </summary>
        private int delayTime => settingsService.GetValueInt(SettingType.DelayValue);
        /// <summary>
        /// Set by CancelAsync and cleared only by an operation's cancel check. It is not reset when
        /// an operation starts, so it stays raised until some operation reads it.
        /// </summary>
        private bool processCancelled { get; set; }
    	/// <summary>
    	/// Handlers run synchronously on whatever thread the operation is using, which in
    	/// VerifyAsync is a thread-pool thread.
    	/// </summary>
    	public event EFTProgressUpdate ProgressUpdate;
        /// <summary>
        /// Reads the type straight from the static field, so it has a value only after some
        /// transaction has been stored.
        /// </summary>
        public TransactionType lastTransaction => lastTransactionResponse.TransactionType;

        /// <summary>
        /// Cast on every access; GetValueInt is called on the concrete SettingsService.
        /// </summary>
        private SettingsService settingsService => (SettingsService)eam.GetSettingsService();

        /// <summary>
        /// The null-conditional invoke makes publishing do nothing when no handler is attached.
        /// </summary>
        void PublishProgressUpdate(string message)
        {
            ProgressUpdate?.Invoke(message);
        }


        /// <summary>
        /// Validates the amount and installments, copies IDs, amounts, tokens and receipts onto the
        /// base response, then runs the shared cancel window. The result is stored as the last
        /// transaction.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            PublishProgressUpdate("Processing purchase request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PurchaseAsync)}()");
            eam.PluginLogger.Log(LoggingLevel.TRACE, purchaseRequest.PrettyPrint());
            // Opens the cancel window before any work, so a CancelAsync at any point up to the
            // cancel check is accepted.
            canCancel = true;
            // The amount check runs before a response exists, so an amount that ErrorCodes turns
            // into an exception stops the purchase without touching the last transaction.
            ErrorCodes.CheckAmountForExceptionHandling(purchaseRequest.AmountBreakdown.TotalAmount);

            PublishProgressUpdate("Processing purchase response");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + purchaseRequest);

            // The branches below react to the AuthorizationStatus, ResultCode, EftMessage and
            // VerificationInfo that this base response already carries.
            var response = MockData.GetBaseTransactionResponse(purchaseRequest);

            // Installment purchases need at least two installments. For example,
            // NumberOfInstallments 1 throws UnableToProcessRequest and 2 passes. The throw happens
            // after canCancel was raised, so canCancel stays true.
            if (purchaseRequest.TenderType == TenderType.Installments && purchaseRequest.Installments.NumberOfInstallments < 2)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                    $"Number of installments can not be less than 2");
            }

            // OriginalIds may be null; the null-conditional turns that case into an empty
            // AdditionalId, so the copy is skipped.
            if (!string.IsNullOrEmpty(purchaseRequest.OriginalIds?.AdditionalId))
            {
                PublishProgressUpdate("Additional id received and being processed");
                response.Ids.AdditionalId = purchaseRequest.OriginalIds.AdditionalId;
            }

            // When the base response carries the message "Tip Added on Terminal", its own amount
            // breakdown is kept instead of the request's.
            if (response.EftMessage != "Tip Added on Terminal")
            {
                response.AmountBreakdown = purchaseRequest.AmountBreakdown;
            }
            
            // Produces a zero-padded four-digit ID from 0000 to 9998, because the upper bound of
            // Random.Next is exclusive; 42 becomes "0042". Uniqueness is not checked. VoidAsync
            // later needs this exact value back in OriginalIds.
            response.Ids.EFTTransactionId = new Random().Next(0, 9999).ToString("D4");
            response.TransactionType = TransactionType.Purchase;
            response.TenderType = purchaseRequest.TenderType;
            response.AdditionalData = purchaseRequest.AdditionalData;

            // A token is produced only when both Initiator and InitiatorReason are known. A token
            // value or id supplied in the request is echoed, and an empty one is replaced by a
            // generated string.
            if (IsRequestingToken(purchaseRequest.TokenData))
            {
                response.TokenData.Value = GenerateTokenValue(purchaseRequest.TokenData.Value);
                response.TokenData.Id = GenerateTokenId(purchaseRequest.TokenData.Id);
            }

            // A response still waiting for input with a signature requirement, signalled by
            // ResultCode or by a Signature entry in VerificationInfo, gets only the merchant
            // signature receipt. Its customer and additional receipts stay as the base response
            // left them.
            if (response.AuthorizationStatus.Equals(AuthorizationStatus.WaitingForInput))
            {
                if (response.ResultCode.Equals(ResultCode.SignatureVerificationNeeded) ||
                    response.VerificationInfo.Find(x => x.VerificationType.Equals(VerificationType.Signature)) != null)
                {
                    response.MerchantReceipt = MockData.CreateMockMerchantSignatureReceipt(purchaseRequest);
                }
                else
                {
                    response.MerchantReceipt = MockData.CreateMockMerchantReceipt(purchaseRequest);
                    response.CustomerReceipt = MockData.CreateMockCustomerReceipt(purchaseRequest);
                    response.AdditionalReceipts = MockData.CreateMockAdditionalReceipts(purchaseRequest);
                }
            }
            else
            {
                response.MerchantReceipt = MockData.CreateMockMerchantReceipt(purchaseRequest);
                response.CustomerReceipt = MockData.CreateMockCustomerReceipt(purchaseRequest);
                response.AdditionalReceipts = MockData.CreateMockAdditionalReceipts(purchaseRequest);
            }

            // This is the cancel window: a CancelAsync accepted during this delay marks the
            // response as cancelled.
            await Task.Delay(delayTime);
            // The cancelled path swaps in cancelled receipts and clears the flag. It leaves
            // canCancel true and still stores the response as the last transaction.
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = purchaseRequest.TenderType;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                // Closing the gate before the tail delay means a CancelAsync from now on reports
                // failure and leaves processCancelled untouched.
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            // Stored before returning, so VoidAsync, VerifyAsync and the lookup methods see this
            // purchase, including a cancelled one.
            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, response.PrettyPrint());
            return response;
        }

        /// <summary>
        /// Waits before validating. Unlike PurchaseAsync, a response still waiting for input gets
        /// no new ID, transaction type, tender or token here. Amounts are copied from the request
        /// in every case.
        /// </summary>
        public async Task<TransactionResponse> PurchaseOfflineAsync(PurchaseRequest purchaseRequest)
        {
            PublishProgressUpdate("Process offline purchase request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(PurchaseOfflineAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            // Runs after the first delay, so an amount that fails the check is rejected only after
            // delayTime has passed.
            ErrorCodes.CheckAmountForExceptionHandling(purchaseRequest.AmountBreakdown.TotalAmount);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + purchaseRequest);

            var response = MockData.GetBaseTransactionResponse(purchaseRequest);

            if (purchaseRequest.TenderType == TenderType.Installments && purchaseRequest.Installments.NumberOfInstallments < 2)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                    $"Number of installments can not be less than 2");
            }
            
            // While input is still awaited, only the signature case adds a receipt; otherwise the
            // receipts from the base response are kept.
            if (response.AuthorizationStatus.Equals(AuthorizationStatus.WaitingForInput))
            {
                if (response.ResultCode.Equals(ResultCode.SignatureVerificationNeeded))
                {
                    response.MerchantReceipt = MockData.CreateMockMerchantSignatureReceipt(purchaseRequest);
                }
            }
            else
            {
                // Uses the same four-digit ID format as PurchaseAsync.
                response.Ids.EFTTransactionId = new Random().Next(0, 9999).ToString("D4");

                response.MerchantReceipt = MockData.CreateMockMerchantReceipt(purchaseRequest);
                response.CustomerReceipt = MockData.CreateMockCustomerReceipt(purchaseRequest);
                response.TransactionType = TransactionType.Purchase;
                response.TenderType = purchaseRequest.TenderType;

                if (IsRequestingToken(purchaseRequest.TokenData))
                {
                    response.TokenData.Value = GenerateTokenValue(purchaseRequest.TokenData.Value);
                    response.TokenData.Id = GenerateTokenId(purchaseRequest.TokenData.Id);
                }
            }


            // A second full delay follows, so an offline purchase that is not cancelled takes
            // about 2.5 times delayTime. With 1000 ms that is 1000 + 1000 + 500 ms.
            PublishProgressUpdate("Process offline purchase response");
            await Task.Delay(delayTime);
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = purchaseRequest.TenderType;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            // Set after the cancel handling, so cancelled offline responses also carry the
            // request's amounts.
            response.AmountBreakdown = purchaseRequest.AmountBreakdown;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            lastTransactionResponse = response;

            return response;
        }

        /// <summary>
        /// Voids only the last stored transaction, and only when both the total amount and the EFT
        /// transaction ID match it. A void that completes, cancelled or not, replaces it as the
        /// last transaction.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            PublishProgressUpdate("Processing void request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(VoidAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(voidRequest.AmountBreakdown.TotalAmount);
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + voidRequest);

            // With nothing stored, a void fails with TransactionNotFound, and canCancel stays true
            // after the throw.
            if (lastTransactionResponse == null)
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "Transaction not found, please do a purchase before you do a void");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound,
                    "Transaction not found, please do a purchase before you do a void.");
            }

            // Example: a last purchase with total 10.00 and ID "0042" is voided only by a request
            // with total 10.00 and OriginalIds.EFTTransactionId "0042". A null OriginalIds yields
            // null, Equals returns false, and the method throws below.
            if (lastTransactionResponse.AmountBreakdown.TotalAmount.Equals(voidRequest.AmountBreakdown.TotalAmount) &&
                lastTransactionResponse.Ids.EFTTransactionId.Equals(voidRequest.OriginalIds?.EFTTransactionId))
            {
                PublishProgressUpdate("Processing void response");
                var response = MockData.GetVoidTransactionResponse(voidRequest);

                // There is no second delay before this check, so only a cancel raised during the
                // first delay, or one already pending, affects the void.
                if (processCancelled)
                {
                    response.EftMessage = "Process cancelled";
                    response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    response.TenderType = voidRequest.TenderType;
                    response.MerchantReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Merchant);
                    response.CustomerReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Customer);
                    processCancelled = false;
                }
                else
                {
                    canCancel = false;
                    await Task.Delay(delayTime / 2);
                }

                // Because the void replaces the purchase, a second void of the same purchase is
                // compared against this void response instead.
                lastTransactionResponse = response;
                eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
                return response;
            }
            // Reached when the amount or the ID differs; the last transaction stays unchanged.
            eam.PluginLogger.Log(LoggingLevel.ERROR, "Last purchase transaction needs to have the same TotalAmount and EFTTransactionId as the Void Request.");
            throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Last purchase transaction needs to have the same TotalAmount and EFTTransactionId as the Void Request.");
        }

        /// <summary>
        /// Refunds need no earlier transaction. The refund response comes from MockData and becomes
        /// the last transaction whether or not it was cancelled.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            PublishProgressUpdate("Processing refund request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(RefundAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(refundRequest.AmountBreakdown.TotalAmount);
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + refundRequest);

            PublishProgressUpdate("Processing refund response");
            var response = MockData.GetRefundTransactionResponse(refundRequest);
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = refundRequest.TenderType;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(refundRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(refundRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            // Stored even when cancelled, replacing any earlier purchase, so a later void of that
            // purchase no longer matches.
            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Returns the stored last transaction itself, after the usual cancel window. A cancel
        /// returns a fresh cancelled response instead and leaves the stored one alone.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            PublishProgressUpdate("Getting last transaction");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetLastTransactionAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            // Used only on the cancelled path; otherwise it is replaced by the stored object
            // further down.
            var response = new TransactionResponse();
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Unknown;
                processCancelled = false;
                return response;
            }

            canCancel = false;
            // With nothing stored, the call throws TransactionNotFound after canCancel has already
            // been lowered.
            if (lastTransactionResponse != null)
            {
                eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
                await Task.Delay(delayTime / 2);
            }
            else
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "Transaction not found. Only possible to get last transaction");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found. Only possible to get last transaction");
            }

            // Callers receive the shared instance, so changes they make to it alter what later
            // calls see.
            response = lastTransactionResponse;
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Completes synchronously with the stored response's ToString text, or with an empty
        /// string when nothing is stored. There is no delay and no cancel window.
        /// </summary>
        public Task<string> GetLastRawTransactionDataAsync()
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetLastRawTransactionDataAsync)}()");
            return Task.FromResult(lastTransactionResponse == null ? string.Empty : lastTransactionResponse.ToString());
        }

        /// <summary>
        /// Only records the request; the running operation notices it at its next cancel check. The
        /// returned task is already complete in both branches.
        /// </summary>
        public Task CancelAsync()
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(CancelAsync)}()");
            if (canCancel)
            {
                PublishProgressUpdate("Canceling");
                // Stays raised until an operation's check clears it. If no operation is running,
                // the next operation that reaches a cancel check is cancelled.
                processCancelled = true;
            }
            else
            {
                PublishProgressUpdate("Failed to cancel");
            }
            // Task.FromResult(0) gives an already completed task, which fits the non-generic Task
            // return type.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Waits one delay and returns a fixed base64 image with the MIME type image/bmp as
        /// SignatureData. There is no cancel window and no change to the last transaction.
        /// </summary>
        public async Task<Signature> SignatureCapture(string displayText)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(SignatureCapture)}()");

            await Task.Delay(delayTime);
            var response = new Signature
            {
                SignatureData = "Qk3CCQAAAAAAAD4AAAAoAAAAyAAAAFcAAAABAAEAAAAAAIQJAAAAAAAAAAAAAAAAAAAAAAAAAAAAAP///wD/////////////////////////////////////v////////////////////////////////////5/////////////////////////////////////P//////////+/////////////////////////z///////////T///9//g/////////////////+f//////////3P///v/HwP////////////////n////H/////99///7/v/8f///////////////6///8O//////fv//+/7//5///8////w///////P//4/z//A//79///v/P//n//4z///7x//////1//9//f/Pz/+/v//9/8H/+f/9/H//9/n/////+v//f/7/3/f/v9///f/+H/r/+/+f/+/+//////z//v//f7/7/9/v//3//+AG//v/7//v///////+f/3//7+//f/f7//9/////3/7//f/7////////z/7//+/v/7/7/f//f////+/+//7/+////////8/9///33//f+/7//3/////3/v//f/v////////n8///+9//7/3+//9/////9/7//7/7////////8+////3f//f9/3//f/////f+///f+/////////nf///+3//3/v+//3/////3/35/7/v////////8v////t//+/7/v/9/////9/99P/f7/////////n////9f//v/f9//v/////f/fT/7+/////////9/////X//9/7/f/7/////v/73/+/3/////////f////6///f+/7/+/////7/+9//39/////////7////+v//3/3+//v////9//3f/+/f////////+/////z//9/9/3/7/////f/93//v7/////////3////8///f/v9/+/////v//t//9+/////////9/////P//3/7/v/v////3//7f//nv/////////v////1//9/+/9/9////7///b//+7/////////7////+f//f/3/f/f///5///6///3f/////////f////n//7/9/7/3///x////P//93/////////3////9//+//f+/9///7////1///u/////////+/////v//v/7/3/f//5////+f//8v/////////v////7//3/+/9/3//5/////z///z/////////9/////f/9//v/v9//9/////+f//+f/////////f////3//f/9/7/f//f/////z///r/////////7////+//3//f+/z//7/////+///9d////////+/////v/9//7/3v///f/////3///if////////3////9/+//+/9n///7/////+///+P////////9////+f/v//3/X////f/////z///j/////////v////z/7//9/1////44////+f//4/////////7////8/+///f9f////w/////z//+v/////////f////n/f//7/v//////////+P//b/////////3////6/v//+/////////////0//t/////////+/////Xn///3////////////+z/Hf/////////v////4H///9/////////////zAP3/////////7/////x/P//P/////////////f/7//////////f/////gP////////////////5/+//////////3////////////////////////v/f/////////+////////////////////////8fv//////////v////////////////////////4D//////////7/////////////////////////////////////f////////////////////////////////////3////////////////////////////////////+/////////////////////////////////////v////////////////////////////////////7/////////////////////////////////////f////////////////////////////////////3///////////v////////////////////////+///////////7/////////////////////////v//////////+/////////////////////////9///////////v/////////////////////////f//////////9/////////////////////////7///////////f////////////////////////+///////////3/////////////////////////v//////////9/////////////////////////9///////////f/////////////////////////f//////////3/////////////////////////3//////////9/////////////////////////9///////////f/////////////////////////v//////////3/////////////////////////7//////////9/////////////////////////+///////////f/////////////////////////v//////////3/////////////////////////9//////////+//////////////////////////f//////////v/////////////////////////3//////////7/////////////////////////9///////////f/////////////////////////f////////////////////////////////////3////////////////////////////////////9/////////////////////////////////////f////////////////////////////////////3////////////////////////////////////9/////////////////////////////////////f////////////////////////////////////3////////////////////////////////////9/////////////////////////////////////f///////////////////////////////////////////////////////////////////8A",
                MimeType = "image/bmp"
            };

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Response:\n" + response);

            return response;
        }

        /// <summary>
        /// Sessions are not needed by the simulated terminal, so start and finish both report
        /// Success.
        /// </summary>
        public Task<SessionResponse> StartSessionAsync(string clientReferenceId)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(StartSessionAsync)}()");
            return Task.FromResult(SessionResponse.Success);
        }

        public Task<SessionResponse> FinishSessionAsync()
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(FinishSessionAsync)}()");
            return Task.FromResult(SessionResponse.Success);
        }

        /// <summary>
        /// Always answers with PreAuth type and Credit tender, and handles tokens the same way as
        /// PurchaseAsync. Finalize, update and cancel requests later copy their EFT transaction ID
        /// from their own OriginalIds rather than checking it against this stored pre-auth.
        /// </summary>
        public async Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest)
        {
            PublishProgressUpdate("Processing pre-auth request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "PreAuth()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(purchaseRequest.AmountBreakdown.TotalAmount);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + purchaseRequest);

            var response = MockData.GetBaseTransactionResponse(purchaseRequest);

            // A new four-digit ID, which follow-up pre-auth requests are expected to send back in
            // OriginalIds.
            response.Ids.EFTTransactionId = new Random().Next(0, 9999).ToString("D4");
            response.AmountBreakdown = purchaseRequest.AmountBreakdown;
            response.MerchantReceipt = MockData.CreateMockMerchantReceipt(purchaseRequest);
            response.CustomerReceipt = MockData.CreateMockCustomerReceipt(purchaseRequest);

            response.TransactionType = TransactionType.PreAuth;
            // Tender is always Credit, whatever the request says.
            response.TenderType = TenderType.Credit;

            if (IsRequestingToken(purchaseRequest.TokenData))
            {
                response.TokenData.Value = GenerateTokenValue(purchaseRequest.TokenData.Value);
                response.TokenData.Id = GenerateTokenId(purchaseRequest.TokenData.Id);
            }


            // Publishes the same text as the opening update again before the second delay.
            PublishProgressUpdate("Processing pre-auth request");
            await Task.Delay(delayTime);
            // Reassigns PreAuth type and Credit tender, the values already set above, along with
            // the cancelled status and receipts.
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.TransactionType = TransactionType.PreAuth;
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Credit;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Does no lookup against the stored pre-auth. The ID is copied from OriginalIds, or left
        /// null when OriginalIds is null, and the amounts come from the request.
        /// </summary>
        public async Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            PublishProgressUpdate("Processing finalize pre-authorization request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "PreAuth()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(finalizePreAuthRequest.AmountBreakdown.TotalAmount);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + finalizePreAuthRequest);

            var response = MockData.GetBaseTransactionResponse(finalizePreAuthRequest);

            response.Ids.EFTTransactionId = finalizePreAuthRequest.OriginalIds?.EFTTransactionId;
            response.AmountBreakdown = finalizePreAuthRequest.AmountBreakdown;
            response.MerchantReceipt = MockData.CreateMockMerchantReceipt(finalizePreAuthRequest);
            response.CustomerReceipt = MockData.CreateMockCustomerReceipt(finalizePreAuthRequest);

            response.TransactionType = TransactionType.FinalizePreAuth;
            response.TenderType = TenderType.Credit;

            PublishProgressUpdate("Processing finalize pre-authorization response");
            // Two full delays plus the half-delay tail, as in PreAuthAsync; cancels are checked
            // only after the second full delay.
            await Task.Delay(delayTime);
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.TransactionType = TransactionType.FinalizePreAuth;
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Credit;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(finalizePreAuthRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(finalizePreAuthRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            // Replaces the pre-auth as the last transaction, so a void afterwards is compared
            // against this response's amount and copied ID.
            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Has the same shape as FinalizePreAuthAsync, differing only in the transaction type and
        /// the progress texts. It takes a PurchaseRequest and reads its OriginalIds.
        /// </summary>
        public async Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest)
        {
            PublishProgressUpdate("Processing update pre-authorization request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(UpdatePreAuthAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(purchaseRequest.AmountBreakdown.TotalAmount);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + purchaseRequest);

            var response = MockData.GetBaseTransactionResponse(purchaseRequest);

            response.Ids.EFTTransactionId = purchaseRequest.OriginalIds?.EFTTransactionId;
            response.AmountBreakdown = purchaseRequest.AmountBreakdown;
            response.MerchantReceipt = MockData.CreateMockMerchantReceipt(purchaseRequest);
            response.CustomerReceipt = MockData.CreateMockCustomerReceipt(purchaseRequest);

            response.TransactionType = TransactionType.UpdatePreAuth;
            response.TenderType = TenderType.Credit;

            PublishProgressUpdate("Processing update pre-authorization response");
            await Task.Delay(delayTime);
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.TransactionType = TransactionType.UpdatePreAuth;
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Credit;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(purchaseRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Gives cancelled receipts even when nothing was cancelled. Tender is set to Credit only
        /// on the cancelled path; otherwise it is whatever the base response holds.
        /// </summary>
        public async Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest)
        {
            PublishProgressUpdate("Processing cancel pre-authorization request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(CancelPreAuthAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            ErrorCodes.CheckAmountForExceptionHandling(voidRequest.AmountBreakdown.TotalAmount);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, "Request:\n" + voidRequest);

            var response = MockData.GetBaseTransactionResponse(voidRequest);

            response.Ids.EFTTransactionId = voidRequest.OriginalIds?.EFTTransactionId;
            response.AmountBreakdown = voidRequest.AmountBreakdown;
            response.MerchantReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Merchant);
            response.CustomerReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Customer);
            response.TransactionType = TransactionType.CancelPreAuth;

            PublishProgressUpdate("Processing cancel pre-authorization response");
            await Task.Delay(delayTime);
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Credit;
                response.MerchantReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Merchant);
                response.CustomerReceipt = MockData.CreateMockCancelledReceipt(voidRequest, ReceiptType.Customer);
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Checks the arguments inside the task, then lets each verification downgrade the last
        /// transaction to Declined. The stored object is modified in place and returned.
        /// </summary>
        public Task<TransactionResponse> VerifyAsync(List<Verification> verificationList, TransactionIdentification ids)
        {
            try
            {
                eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(VerifyAsync)}()");
                eam.PluginLogger.Log(LoggingLevel.TRACE, "VerificationList: [" + string.Join(",", verificationList) + "]");
                eam.PluginLogger.Log(LoggingLevel.TRACE, $"TransactionIdentification: {ids}");

                // Validation and matching run on a thread-pool thread, and exceptions thrown there
                // fault the returned task.
                return Task.Run(() =>
                {
                    PublishProgressUpdate("Verifying");

                    // An empty list is rejected: a Count of 0 throws UnableToProcessRequest.
                    if (verificationList == null || verificationList.Count <= 0)
                    {
                        eam.PluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyAsync: Empty VerificationList.");
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Error in VerifyAsync: Empty VerificationList.");
                    }

                    if (ids == null)
                    {
                        eam.PluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyAsync: Empty TransactionIdentification.");
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Error in VerifyAsync: Empty TransactionIdentification.");
                    }

                    // A missing transaction is reported as a response with ResultCode Error, not
                    // as an exception.
                    if (lastTransactionResponse == null)
                    {
                        var lostResponse = new TransactionResponse
                        {
                            ResultCode = ResultCode.Error,
                            EftMessage =
                                "Last Mock transaction was lost. Please make a new transaction."
                        };
                        eam.PluginLogger.Log(LoggingLevel.TRACE, lostResponse.ToString());
                        return lostResponse;
                    }

                    // Only the last transaction can be verified. It is matched on TransactionId,
                    // not on the EFT transaction ID that voids use.
                    if (lastTransactionResponse.Ids.TransactionId != ids.TransactionId)
                    {
                        eam.PluginLogger.Log(LoggingLevel.ERROR, "Error in VerifyAsync: TransactionIdentification.TransactionId does not match last transaction. Only last transaction can be verified.");
                        throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Error in VerifyAsync: TransactionIdentification.TransactionId does not match last transaction.");
                    }

                    // response and lastTransactionResponse are the same object, so every change
                    // below, including replacing Ids with the caller's ids, already affects the
                    // stored transaction. It starts as Approved and Success; any mismatch below
                    // turns it Declined, and nothing sets it back.
                    var response = lastTransactionResponse;
                    response.Ids = ids;
                    response.AuthorizationStatus = AuthorizationStatus.Approved;
                    response.ResultCode = ResultCode.Success;
                    response.VerificationInfo = new List<Verification>();
                    response.TransactionType = lastTransactionResponse.TransactionType;
                    // Checks run in list order and do not stop on a decline. A later failing check
                    // or a single selection overwrites EftMessage, so the message reflects the
                    // last entry that set one.
                    foreach (var verification in verificationList)
                    {
                        if (verification.VerificationType == VerificationType.TotalAmount)
                        {
                            // The verification value is converted to a string and parsed to
                            // decimal before being compared with the stored total. If it parses
                            // "12.5" to 12.5, that equals a stored 12.50, because decimal equality
                            // ignores trailing zeros.
                            if (lastTransactionResponse.AmountBreakdown.TotalAmount !=
                                AmountService.ParseStringToDecimal(verification.Value.ToString()))
                            {
                                response.AuthorizationStatus = AuthorizationStatus.Declined;
                                response.EftMessage = "Transaction declined due to Total Amount verification mismatch.";
                            }
                        }
                        else if (verification.VerificationType == VerificationType.Signature)
                        {
                            // A value that VerificationService.ParseBoolean reads as false counts
                            // as a rejected signature.
                            if (!VerificationService.ParseBoolean(verification.Value))
                            {
                                response.AuthorizationStatus = AuthorizationStatus.Declined;
                                response.EftMessage = "Transaction declined due to signature rejected.";
                            }
                        }
                        else if (verification.VerificationType == VerificationType.CardData)
                        {
                            // Compares the value with the last four characters of the stored card
                            // number: a 16-character number uses Substring(12, 4), so a number
                            // ending in 1234 needs the value "1234". Empty numbers, or numbers
                            // shorter than four characters, skip the check and cannot decline.
                            var ln = lastTransactionResponse.CardDetails.CardNumber;
                            if (!string.IsNullOrEmpty(ln) && ln.Length >= 4 &&
                                verification.Value.ToString() != ln.Substring(ln.Length - 4, 4))
                            {
                                response.AuthorizationStatus = AuthorizationStatus.Declined;
                                response.EftMessage = "Transaction declined due to CardNumber verification mismatch.";
                            }
                        }
                        else if (verification.VerificationType == VerificationType.SingleSelection)
                        {
                            eam.PluginLogger.Log(LoggingLevel.TRACE, $"Verification: {verification}");
                            try
                            {
                                // Parses the value as an int and looks it up among AcceptedValues.
                                // A non-integer value throws in int.Parse, and a value with no
                                // entry makes Find return null so reading DisplayText throws; the
                                // catch logs and rethrows.
                                response.EftMessage = $"Freebie selected: {verification.AcceptedValues.Find(i => i.Value == int.Parse(verification.Value.ToString())).DisplayText}";
                            }
                            catch (Exception e)
                            {
                                eam.PluginLogger.Log(LoggingLevel.ERROR, $"Could not complete single selection: {e}");
                                throw;
                            }
                        }
                    }

                    // Blocks the pool thread for delayTime. Verification has no cancel check.
                    Task.Delay(delayTime).Wait();

                    lastTransactionResponse = response;
                    eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
                    return response;
                });
            }
            catch(EngineException)
            { throw; }
            catch (Exception ex)
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "Exception in VerifyAsync(): " + ex.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, ex.Message);
            }
        }

        /// <summary>
        /// Takes over the stored last transaction when one exists and sets its verification method
        /// to Signature, leaving its status unchanged. Only when nothing is stored is the default
        /// response below used.
        /// </summary>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            PublishProgressUpdate("Processing signature verification request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(VerifySignatureAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            // The default used when no transaction is stored: fixed IDs and card details, no
            // amount breakdown, and an approved credit purchase with a new four-digit EFT
            // transaction ID.
            var response = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = "123ABC",
                    EFTTransactionId = new Random().Next(0, 9999).ToString("D4")
                },
                CardDetails = new CardDetails
                {
                    CardNumber = "455262******0000",
                    CardExpiryDate = "2022-01-01",
                    CardIssuer = "American Express",
                    PAR = "1234567890"
                },
                AmountBreakdown = null,
                AuthorizationStatus = AuthorizationStatus.Approved,
                VerificationMethod = EFTVerificationMethod.Signature,
                ResultCode = ResultCode.Success,
                TenderType = TenderType.Credit,
                TransactionType = TransactionType.Purchase
            };

            if (lastTransactionResponse != null)
            {
                // This is the stored object itself, so the VerificationMethod change is visible
                // there at once, even if the call is cancelled afterwards.
                response = lastTransactionResponse;
                response.VerificationMethod = EFTVerificationMethod.Signature;
            }

            PublishProgressUpdate("Processing signature verification request");
            await Task.Delay(delayTime);
            // A cancel marks the response Cancelled with Unknown tender; when the response was
            // taken over above, that is the stored transaction itself. Receipts are not replaced
            // here.
            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Unknown;
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Follows the same pattern as VerifySignatureAsync, with VoiceAuthentication as the method
        /// and the number echoed in EftMessage; "12345" gives "AuthCode: 12345".
        /// </summary>
        public async Task<TransactionResponse> ConfirmVoiceAuthenticationAsync(string authorisationNumber)
        {
            PublishProgressUpdate("Processing voice authentication request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(ConfirmVoiceAuthenticationAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            var response = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = "123ABC",
                    EFTTransactionId = new Random().Next(0, 9999).ToString("D4")
                },
                CardDetails = new CardDetails
                {
                    CardNumber = "455262******0000",
                    CardExpiryDate = "2022-01-01",
                    CardIssuer = "American Express",
                    PAR = "1234567890"
                },
                AuthorizationStatus = AuthorizationStatus.Approved,
                VerificationMethod = EFTVerificationMethod.VoiceAuthentication,
                ResultCode = ResultCode.Success,
                TenderType = TenderType.Credit,
                TransactionType = TransactionType.Purchase,
                EftMessage = "AuthCode: " + authorisationNumber
            };

            if (lastTransactionResponse != null)
            {
                response = lastTransactionResponse;
                response.VerificationMethod = EFTVerificationMethod.VoiceAuthentication;
                // Overwrites any message the stored transaction had; a later cancel overwrites it
                // again with "Process cancelled".
                response.EftMessage = "AuthCode: " + authorisationNumber;
            }

            PublishProgressUpdate("Processing voice authentication request");
            await Task.Delay(delayTime);

            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Unknown;
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Follows the same pattern, recording the cashback amount's default string form in
        /// EftMessage. No other field of amountBreakdown is applied to the stored transaction.
        /// </summary>
        public async Task<TransactionResponse> ConfirmAmountAsync(AmountBreakdown amountBreakdown)
        {
            PublishProgressUpdate("Processing amount confirmation request");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(ConfirmAmountAsync)}()");
            canCancel = true;
            await Task.Delay(delayTime);
            var response = new TransactionResponse
            {
                Ids = new TransactionIdentification
                {
                    TransactionId = "123ABC",
                    EFTTransactionId = new Random().Next(0, 9999).ToString("D4")
                },
                CardDetails = new CardDetails
                {
                    CardNumber = "455262******0000",
                    CardExpiryDate = "2022-01-01",
                    CardIssuer = "American Express",
                    PAR = "1234567890"
                },
                AmountBreakdown = null,
                AuthorizationStatus = AuthorizationStatus.Approved,
                VerificationMethod = EFTVerificationMethod.None,
                ResultCode = ResultCode.Success,
                TenderType = TenderType.Credit,
                TransactionType = TransactionType.Purchase,
                EftMessage = "Cashback Amount: " + amountBreakdown.CashbackAmount
            };

            if (lastTransactionResponse != null)
            {
                response = lastTransactionResponse;
                response.EftMessage = "Cashback Amount: " + amountBreakdown.CashbackAmount;
            }

            PublishProgressUpdate("Processing amount confirmation response");
            await Task.Delay(delayTime);

            if (processCancelled)
            {
                response.EftMessage = "Process cancelled";
                response.AuthorizationStatus = AuthorizationStatus.Cancelled;
                response.TenderType = TenderType.Unknown;
                processCancelled = false;
            }
            else
            {
                canCancel = false;
                await Task.Delay(delayTime / 2);
            }

            lastTransactionResponse = response;
            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            return response;
        }

        /// <summary>
        /// Builds a receipt with a single ReceiptLine holding four newline-separated "X REPORT"
        /// lines, then waits one delay. There is no cancel window and no effect on the last
        /// transaction.
        /// </summary>
        public async Task<ReportResponse> XReportAsync()
        {
            PublishProgressUpdate("Processing X report");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            var report = new ReportResponse()
            {
                Receipt = new Receipt(ReceiptType.XReport)
            };
            var x = new ReceiptLine()
            {
                Line = "X REPORT\nX REPORT\nX REPORT\nX REPORT\n"
            };
            report.Receipt.Lines.Add(x);
            await Task.Delay(delayTime);
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"GetXReportAsync() {report}");
            return report;
        }

        /// <summary>
        /// The Z report counterpart of XReportAsync, with the same shape and timing.
        /// </summary>
        public async Task<ReportResponse> ZReportAsync()
        {
            PublishProgressUpdate("Processing Z report");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");
            var report = new ReportResponse()
            {
                Receipt = new Receipt(ReceiptType.ZReport)
            };
            var x = new ReceiptLine()
            {
                Line = "Z REPORT\nZ REPORT\nZ REPORT\nZ REPORT\n"
            };
            report.Receipt.Lines.Add(x);
            await Task.Delay(delayTime);

            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"GetZReportAsync() {report}");
            return report;
        }

        /// <summary>
        /// Returns a new gift card service on each call. It receives the delay as an int read at
        /// this moment, so later setting changes do not reach an instance that already exists.
        /// </summary>
        public IGiftCardService GetGiftCardService()
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetGiftCardService)}");
            return new GiftCard(delayTime, eam.PluginLogger);
        }

        /// <summary>
        /// Uses the identification only for logging and returns the stored last transaction, which
        /// is null when none exists. The lambda reads the static field when it runs, so a
        /// transaction stored in the meantime can be returned.
        /// </summary>
        public Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetTransactionAsync)}()");
            eam.PluginLogger.Log(LoggingLevel.DEBUG, transactionIdentification.ToString());
            return Task.Run(() => lastTransactionResponse);
        }

        /// <summary>
        /// The null check happens before the task starts, while the lambda below reads the field
        /// again when it runs.
        /// </summary>
        public Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetRawTransactionAsync)}()");

            if (lastTransactionResponse == null)
            {
                return Task.Run(() => { return string.Empty; });
            }

            return Task.Run(() => { return lastTransactionResponse.ToString(); });
        }

        /// <summary>
        /// Fixed card data with three entries, built fresh on each call so each caller gets its own
        /// dictionary.
        /// </summary>
        public Task<Dictionary<string, string>> GetCardData()
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetCardData)}()");

            var cardData = new Dictionary<string, string>();
            cardData.Add("CardName", "MasterCard");
            cardData.Add("pan", "12344567898765432");
            cardData.Add("AID", "A0000000049999");

            return Task.Run(() => { return cardData; });
        }

        /// <summary>
        /// Puts the same fixed values as GetCardData into a CardReadDetails; only the entry method
        /// comes from the notification.
        /// </summary>
        public Task<CardReadDetails> GetCardDetails(Notification notification)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(GetCardDetails)}()");

            var cardData = new Dictionary<string, string>();
            cardData.Add("CardName", "MasterCard");
            cardData.Add("pan", "12344567898765432");
            cardData.Add("AID", "A0000000049999");

            var cardReadDetails = new CardReadDetails()
            {
                CardNumber = "12344567898765432",
                CardExpiryDate = "1225",
                CardIssuer = "MasterCard",
                PAR = "123456",
                EntryMethod = notification.EntryMethod,
                KeyValuePairs = cardData
            };

            return Task.Run(() => { return cardReadDetails; });
        }

        /// <summary>
        /// Throws synchronously when nothing is stored, before any task exists. Otherwise it
        /// returns the stored transaction unchanged.
        /// </summary>
        public Task<TransactionResponse> VerifyCardDataAsync(string cardData)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(VerifyCardDataAsync)}()");

            if (lastTransactionResponse == null)
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "Last transaction is null, VerifyCardData does not work without doing a purchase first.");
                throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Last transaction is null, this function does not work without doing a purchase first.");
            }

            return Task.Run(() => lastTransactionResponse);
        }

        /// <summary>
        /// Returns a new TokenService on each call.
        /// </summary>
        public ITokenService GetTokenService()
        {
            return new TokenService();
        }

        /// <summary>
        /// Has no cancel window and never touches canCancel. Both initiator fields must be known,
        /// and the response becomes the last transaction.
        /// </summary>
        public async Task<TransactionResponse> CreateTokenAsync(TokenRequest tokenRequest)
        {
            eam.PluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(CreateTokenAsync)}()");
            eam.PluginLogger.Log(LoggingLevel.TRACE, tokenRequest.ToString());
            PublishProgressUpdate("Processing create token request");
            await Task.Delay(delayTime);

            if (tokenRequest.TokenData.Initiator == Initiator.Unknown)
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "Initiator cannot be Unknown");
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "Initiator cannot be Unknown");
            }

            if (tokenRequest.TokenData.InitiatorReason == Domain.EFT.Token.Enums.InitiatorReason.Unknown)
            {
                eam.PluginLogger.Log(LoggingLevel.ERROR, "InitiatorReason cannot be Unknown");
                throw new EFTException(EFTException.EFTErrorCode.RequestArgumentError, "InitiatorReason cannot be Unknown");
            }

            // Only the token data, amounts and transaction ID are carried into the request passed
            // to MockData; other fields of the token request are not passed.
            var response = MockData.GetBaseTransactionResponse(new BaseRequest{ 
                TokenData = tokenRequest.TokenData, AmountBreakdown = tokenRequest.AmountBreakdown, TransactionId = tokenRequest.TransactionId});
            response.TokenData.Value = GenerateTokenValue(tokenRequest.TokenData.Value);
            response.TokenData.Id = GenerateTokenId(tokenRequest.TokenData.Id);

            eam.PluginLogger.Log(LoggingLevel.TRACE, "Response:\n" + response);
            lastTransactionResponse = response;
            return response;
        }

        /// <summary>
        /// Keeps a supplied value. Otherwise a new GUID in "N" format, which is 32 hex digits
        /// without hyphens, is upper-cased and cut to its first 29 characters.
        /// </summary>
        private string GenerateTokenValue(string tokenValue)
        {
            if (string.IsNullOrEmpty(tokenValue))
            {
                return Guid.NewGuid().ToString("N").ToUpper().Substring(0, 29);
            }

            return tokenValue;
        }

        /// <summary>
        /// Uses the same rule as GenerateTokenValue; each call draws its own GUID, so a generated
        /// id and value are produced independently.
        /// </summary>
        private string GenerateTokenId(string tokenId)
        {
            if (string.IsNullOrEmpty(tokenId))
            {
                return Guid.NewGuid().ToString("N").ToUpper().Substring(0, 29);
            }

            return tokenId;
        }

        /// <summary>
        /// True only when both Initiator and InitiatorReason differ from Unknown. A known Initiator
        /// with an Unknown reason yields false, and no token is produced.
        /// </summary>
        private bool IsRequestingToken(TokenData tokenData)
        {
            if (tokenData.Initiator != Initiator.Unknown && tokenData.InitiatorReason != Domain.EFT.Token.Enums.InitiatorReason.Unknown)
            {
                return true;
            }

            return false;
        }
    }
}
