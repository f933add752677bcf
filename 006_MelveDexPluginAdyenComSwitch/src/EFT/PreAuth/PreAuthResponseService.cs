/*
 * Turns replies from the payment platform into TransactionResponse objects for the pre-auth flow.
 * The terminal's initial pre-auth reply goes straight to the shared EFT response service, while
 * capture, amount-update and cancel results arrive as webhook notifications and are mapped here.
 * When no webhook arrives in time, the timed-out builders make an error response that still
 * carries the PSP reference from the synchronous reply, so the transaction can be traced.
 */
using Adyen.Model.Checkout;
using Adyen.Model.Notification;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;
using System;
using TransactionType = MelveDex.Domain.EFT.TransactionType;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth
{
    internal class PreAuthResponseService : IPreAuthResponseService
    {
        private readonly IEFTResponseService _eftResponseService;

        public PreAuthResponseService(IEFTResponseService eftResponseService)
        {
            _eftResponseService = eftResponseService;
        }

        public TransactionResponse ConstructPreAuthResponse(SaleToPOIResponse adyenResponse, TransactionType type, BaseRequest baseRequest)
        {
            return _eftResponseService.ConstructTransactionResponse(adyenResponse, type, baseRequest);
        }

        /// <summary>
        /// Picks the response type from the request's runtime type, tested in the order finalize,
        /// purchase, void; any other request keeps the generic response built first. Finalize
        /// responses keep the transaction type their constructor gives them, while purchase and
        /// void responses are stamped UpdatePreAuth and CancelPreAuth.
        /// </summary>
        public TransactionResponse ProcessPreAuthResponse(NotificationRequestItem webhookResult, BaseRequest baseRequest)
        {
            var transactionResponse = new TransactionResponse(baseRequest);

            if (baseRequest is FinalizePreAuthRequest finalizePreAuthRequest)
            {
                transactionResponse = new TransactionResponse(finalizePreAuthRequest);
            }
            else if (baseRequest is PurchaseRequest purchaseRequest)
            {
                transactionResponse = new TransactionResponse(purchaseRequest);
                transactionResponse.TransactionType = TransactionType.UpdatePreAuth;
            }
            else if (baseRequest is VoidRequest voidRequest)
            {
                transactionResponse = new TransactionResponse(voidRequest);
                transactionResponse.TransactionType = TransactionType.CancelPreAuth;
            }

            transactionResponse.Ids.EFTTransactionId = webhookResult.PspReference;
            transactionResponse.Ids.TransactionDateTime = DateTime.Now.ToString();

            // Any unsuccessful notification is reported as Cancelled; there is no separate
            // declined status here.
            transactionResponse.AuthorizationStatus = webhookResult.Success ? 
                AuthorizationStatus.Approved : AuthorizationStatus.Cancelled;

            transactionResponse.EftMessage = webhookResult.Reason;

            // The webhook amount is in minor units, so a value of 1234 becomes 12.34M.
            transactionResponse.AmountBreakdown.TotalAmount = (decimal)webhookResult.Amount.Value / 100.0M;
            return transactionResponse;
        }

        public TransactionResponse ConstructTimedOutFinalizePreAuthResponse(FinalizePreAuthRequest finalizePreAuthRequest, PaymentCaptureResponse paymentCaptureResponse)
        {
            var transactionResponse = new TransactionResponse(finalizePreAuthRequest);
            transactionResponse.Ids.EFTTransactionId = paymentCaptureResponse.PspReference;

            return ConstructBaseTimedOutResponse(transactionResponse, TransactionType.FinalizePreAuth);
        }

        public TransactionResponse ConstructTimedOutUpdatePreAuthResponse(PurchaseRequest purchaseRequest, PaymentAmountUpdateResponse paymentAmountUpdateResponse)
        {
            var transactionResponse = new TransactionResponse(purchaseRequest);
            transactionResponse.Ids.EFTTransactionId = paymentAmountUpdateResponse.PspReference;

            return ConstructBaseTimedOutResponse(transactionResponse, TransactionType.UpdatePreAuth);
        }

        public TransactionResponse ConstructTimedOutCancelPreAuthResponse(VoidRequest voidRequest, ModificationResult modificationResult)
        {
            var transactionResponse = new TransactionResponse(voidRequest);
            transactionResponse.Ids.EFTTransactionId = modificationResult.PspReference;

            return ConstructBaseTimedOutResponse(transactionResponse, TransactionType.CancelPreAuth);
        }

        // Helper methods

        internal TransactionResponse ConstructBaseTimedOutResponse(TransactionResponse transactionResponse, TransactionType transactionType)
        {
            // Shared tail of the three timed-out builders: it stamps local time, the given type,
            // an Error result and a Cancelled status, plus a message naming the type, such as "The
            // FinalizePreAuth request has been sent…".
            transactionResponse.Ids.TransactionDateTime = DateTime.Now.ToString();
            transactionResponse.TransactionType = transactionType;
            transactionResponse.ResultCode = ResultCode.Error;
            transactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
            transactionResponse.EftMessage = $"The {transactionType} request has been sent to the terminal but no response was received within the time limit.";

            return transactionResponse;
        }
    }
}
