/*
 * Declares builders of terminal requests for gift cards. Activation, adding value, balance
 * enquiry, closing and deactivation each take a gift card request. Purchase takes a purchase
 * request together with an existing terminal request and returns a terminal request.
 */
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    internal interface IGiftCardRequestService
    {
        SaleToPOIRequest PurchaseRequest(PurchaseRequest purchaseRequest, SaleToPOIRequest request);
        SaleToPOIRequest ActivateGiftCardRequest(GiftCardRequest requestData);
        SaleToPOIRequest AddValueGiftCardRequest(GiftCardRequest requestData);
        SaleToPOIRequest GiftCardBalanceRequest(GiftCardRequest requestData);
        SaleToPOIRequest CloseGiftCardRequest(GiftCardRequest requestData);
        SaleToPOIRequest DeactivateGiftCardRequest(GiftCardRequest requestData);
    }
}
