/*
 * Declares how pre-authorisation results become transaction responses. They can come from a
 * terminal response or from a notification item. They can also be built for timed-out finalize,
 * update and cancel calls, where each builder pairs the domain request with the initial response
 * type of that call.
 */
using Adyen.Model.Checkout;
using Adyen.Model.Notification;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth
{
    internal interface IPreAuthResponseService
    {
        TransactionResponse ConstructPreAuthResponse(SaleToPOIResponse adyenResponse, MelveDex.Domain.EFT.TransactionType type, BaseRequest baseRequest);
        /// <summary>
        /// Builds the response from a notification item together with the original request.
        /// </summary>
        TransactionResponse ProcessPreAuthResponse(NotificationRequestItem paymentCaptureResponse, BaseRequest baseRequest);
        TransactionResponse ConstructTimedOutFinalizePreAuthResponse(FinalizePreAuthRequest finalizePreAuthRequest, PaymentCaptureResponse initialResponse);
        TransactionResponse ConstructTimedOutUpdatePreAuthResponse(PurchaseRequest purchaseRequest, PaymentAmountUpdateResponse initialResponse);
        TransactionResponse ConstructTimedOutCancelPreAuthResponse(VoidRequest voidRequest, Adyen.Model.Payment.ModificationResult initialResponse);
    }
}
