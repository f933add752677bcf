/*
 * Declares how transaction responses are built from a terminal card acquisition response and from
 * a checkout payment response. The second also takes the transaction type and the original
 * request.
 */
using Adyen.Model.Checkout;
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    internal interface ITokenResponseService
    {
        TransactionResponse ConstructCardAcquisitionResponse(SaleToPOIResponse adyenResponse);
        TransactionResponse ConstructTransactionResponse(Adyen.Model.Checkout.PaymentResponse adyenResponse, MelveDex.Domain.EFT.TransactionType type, BaseRequest baseRequest);
    }
}
