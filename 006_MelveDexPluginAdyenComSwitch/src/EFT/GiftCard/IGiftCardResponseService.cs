/*
 * Declares how a terminal response becomes a gift card response. The gift card transaction type is
 * passed in with the response.
 */
using Adyen.Model.TerminalApi;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    internal interface IGiftCardResponseService
    {
        GiftCardResponse ConstructGiftCardResponse(SaleToPOIResponse adyenResponse, GiftCardTransactionType transactionType);
    }
}
