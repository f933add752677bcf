/*
 * Builds the two requests of a tokenization flow. The card acquisition request goes to the
 * terminal; it reads a card and asks for a customer token. The token payment request is built for
 * the Checkout API rather than the terminal, and it charges a stored card later using token data
 * from an earlier response.
 */
using System;
using Adyen.Model.Checkout;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using PaymentRequest = Adyen.Model.Checkout.PaymentRequest;
using TransactionIdentification = Adyen.Model.TerminalApi.TransactionIdentification;
using CardDetails = Adyen.Model.Checkout.CardDetails;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    
    internal class TokenRequestService : ITokenRequestService
    {
        private readonly IBaseRequestService _baseRequestService;
        private readonly ISettingsService _settingsService;

        public TokenRequestService(IBaseRequestService baseRequestService, ISettingsService settingsService)
        {
            _baseRequestService = baseRequestService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Null request data or a null AmountBreakdown is rejected before anything is built,
        /// because TotalAmount is read from the breakdown. The merchant order id becomes
        /// SaleReferenceID, which TokenResponseService prefers as the transaction id. The timestamp
        /// is sent in UTC.
        /// </summary>
        public SaleToPOIRequest ConstructCardAcquisitionRequest(BaseRequest requestData)
        {
            if (requestData == null)
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.Other, "Request data cannot be null");
            if (requestData.AmountBreakdown == null)
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown cannot be null");
            var saleToPoiRequest = _baseRequestService.DefaultRequest();
            saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.CardAcquisition;
            saleToPoiRequest.MessagePayload = new CardAcquisitionRequest
            {
                //special header for Card acquisition
                SaleData = new SaleData
                {
                    SaleReferenceID = requestData.MerchantOrderId,
                    SaleTransactionID = new TransactionIdentification
                    {
                        TransactionID = requestData.TransactionId,
                        TimeStamp = DateTime.Now.ToUniversalTime(),
                    },
                    TokenRequestedType = TokenRequestedType.Customer,
                    SaleToAcquirerData = _baseRequestService.GetAcquirerData()
                },
                CardAcquisitionTransaction = new CardAcquisitionTransaction
                {
                    TotalAmount = requestData.AmountBreakdown.TotalAmount
                }
            };
            return saleToPoiRequest;
        }

        /// <summary>
        /// No arguments are checked here, so TokenData and AmountBreakdown must already be set.
        /// TokenData.Value is sent as the stored payment method id and TokenData.Id as the shopper
        /// reference. These are the same fields TokenResponseService fills from the tokenization
        /// data of a payment reply. The payment is marked as unscheduled card-on-file with
        /// continued-authority shopper interaction.
        /// </summary>
        public PaymentRequest ConstructTokenPaymentRequest(PurchaseRequest purchaseRequest)
        {
            var cardDetails = new CardDetails()
            {
                StoredPaymentMethodId = purchaseRequest.TokenData.Value,
                Type = CardDetails.TypeEnum.Scheme
            };

            var paymentRequest = new PaymentRequest()
            {
                Reference = purchaseRequest.TransactionId,
                Amount = new Amount()
                {
                    Currency = purchaseRequest.AmountBreakdown.CurrencyCode.ToString(),
                    Value = (long)(purchaseRequest.AmountBreakdown.TotalAmount * 100)
                },
                MerchantAccount = _settingsService.GetValueString(MelveDex.Domain.ExternalAccessoryManagement.SettingType.MerchantID),
                RecurringProcessingModel = PaymentRequest.RecurringProcessingModelEnum.UnscheduledCardOnFile,
                PaymentMethod = new CheckoutPaymentMethod(cardDetails),
                ShopperInteraction = PaymentRequest.ShopperInteractionEnum.ContAuth,
                ShopperReference = purchaseRequest.TokenData.Id
            };

            return paymentRequest;
        }
    }
}
