/*
 * Declares builders for pre-authorisation. The initial request is a terminal request. Capture,
 * amount update and cancel each return a request body paired with a reference string.
 */
using Adyen.Model.Checkout;
using Adyen.Model.Payment;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth
{
    internal interface IPreAuthRequestService
    {
        /// <summary>
        /// The shopper reference parameter is optional, so callers may pass only the purchase
        /// request.
        /// </summary>
        SaleToPOIRequest ConstructPreAuthRequest(PurchaseRequest requestData, string shopperReference = "");
        (PaymentCaptureRequest, string pspReference) ConstructCaptureRequest(FinalizePreAuthRequest requestData);
        (PaymentAmountUpdateRequest, string pspReference) ConstructUpdatePreAuthRequest(PurchaseRequest requestData);
        (Adyen.Model.Payment.CancelOrRefundRequest, string pspReference) ConstructCancelPreAuthRequest(VoidRequest requestData);
    }
}
