/*
 * Declares builders for token flows. It builds a terminal card acquisition request from any base
 * request and a checkout payment request from a purchase request.
 */
using Adyen.Model.Checkout;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    internal interface ITokenRequestService
    {
        SaleToPOIRequest ConstructCardAcquisitionRequest(BaseRequest requestData);
        Adyen.Model.Checkout.PaymentRequest ConstructTokenPaymentRequest(PurchaseRequest purchaseRequest);
    }
}
