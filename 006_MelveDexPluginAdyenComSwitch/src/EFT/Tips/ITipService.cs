/*
 * Declares changes to a terminal payment request based on an amount breakdown. One adds a gratuity
 * prompt and the other adds a tip. Each returns a payment request.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Tips
{
    internal interface ITipService
    {
        Adyen.Model.TerminalApi.PaymentRequest AddAskGratuityToPaymentRequest(Adyen.Model.TerminalApi.PaymentRequest paymentRequest, AmountBreakdown amountBreakdown);
        Adyen.Model.TerminalApi.PaymentRequest AddTipToPaymentRequest(Adyen.Model.TerminalApi.PaymentRequest paymentRequest, AmountBreakdown amountBreakdown);
    }
}
