/*
 * Builds the outgoing messages for the pre-authorisation flow. One is a Terminal API
 * SaleToPOIRequest that asks the terminal for a manual-capture pre-auth; the others are Checkout
 * API requests that capture, change the amount of, or cancel an existing pre-auth. Each of the
 * three follow-up builders looks up the PSP reference of the original transaction through the base
 * request service and returns it beside the request, since it is not set on the capture or
 * amount-update request objects. Settings supply the merchant account and decide whether cashback
 * is sent.
 */
using Adyen.Model.Checkout;
using Adyen.Model.Payment;
using Adyen.Model.Terminal;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using System;
using System.Collections.Generic;
using Amount = Adyen.Model.Checkout.Amount;
using LineItem = Adyen.Model.Checkout.LineItem;
using PaymentCaptureRequest = Adyen.Model.Checkout.PaymentCaptureRequest;
using PaymentRequest = Adyen.Model.TerminalApi.PaymentRequest;
using SaleToPOIRequest = Adyen.Model.TerminalApi.Message.SaleToPOIRequest;
using TransactionIdentification = Adyen.Model.TerminalApi.TransactionIdentification;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.PreAuth
{
    internal class PreAuthRequestService : IPreAuthRequestService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IBaseRequestService _baseRequestService;

        public PreAuthRequestService(IPluginLogger pluginLogger, ISettingsService settingsService, IBaseRequestService baseRequestService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _baseRequestService = baseRequestService;
        }

        /// <summary>
        /// Starts from the shared default request and acquirer data, marks them as a manual-capture
        /// pre-auth, then fills the sale and payment sections from the purchase data. The requested
        /// amount is passed in major units as it stands, unlike the Checkout builders below, which
        /// convert to minor units.
        /// </summary>
        public SaleToPOIRequest ConstructPreAuthRequest(PurchaseRequest requestData, string shopperReference = "")
        {
            try
            {
                var saleToPoiRequest = _baseRequestService.DefaultRequest();
                saleToPoiRequest.MessageHeader.MessageCategory = MessageCategoryType.Payment;

                var saleToAcquirerData = _baseRequestService.GetAcquirerData();
                // With the authorisation type "PreAuth" and manualCapture set to "true", the
                // authorised funds stay uncaptured until a separate capture request is sent.
                saleToAcquirerData.AuthorisationType = "PreAuth";
                saleToAcquirerData.AdditionalData = new Dictionary<string, string>
                {
                    { "manualCapture", "true" }
                };

                // A null or empty shopper reference leaves the field unset, and the default
                // argument is empty, so callers that pass nothing send no shopper reference.
                if (!string.IsNullOrEmpty(shopperReference))
                {
                    saleToAcquirerData.ShopperReference = shopperReference;
                }

                saleToPoiRequest.MessagePayload = new PaymentRequest
                {
                    SaleData = new SaleData
                    {
                        SaleToAcquirerData = saleToAcquirerData,
                        SaleTransactionID = new TransactionIdentification
                        {
                            TransactionID = requestData.TransactionId,
                            TimeStamp = DateTime.Now.ToUniversalTime()
                        }
                    },
                    PaymentTransaction = new PaymentTransaction
                    {
                        AmountsReq = new AmountsReq
                        {
                            Currency = requestData.AmountBreakdown.CurrencyCode.ToString(),
                            RequestedAmount = requestData.AmountBreakdown.TotalAmount
                        }                        
                    }                    
                };

                // cashback
                if (requestData.AmountBreakdown.CashbackAmount > 0 &&
                    _settingsService.GetValueBool(SettingType.EnableCashback))
                {
                    ((PaymentRequest)saleToPoiRequest.MessagePayload).PaymentTransaction.AmountsReq.CashBackAmount = requestData.AmountBreakdown.CashbackAmount;
                }

                // When AskGratuity and the MOTO tender type both apply, MOTO is written second and
                // overwrites AskGratuity, because there is only one TenderOption.
                if (requestData.AskGratuity)
                {
                    ((PaymentRequest)saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.TenderOption = "AskGratuity";
                }

                if (requestData.TenderType.Equals(TenderType.MOTO))
                {
                    ((PaymentRequest)saleToPoiRequest.MessagePayload).SaleData.SaleToAcquirerData.TenderOption = "MOTO";
                }

                return saleToPoiRequest;
            }
            catch (Exception e)
            {
                // Only the message is logged; the bare throw then rethrows the same exception with
                // its original stack trace.
                _pluginLogger.Log(LoggingLevel.ERROR, e.Message);
                throw;
            }
        }

        public (PaymentCaptureRequest, string pspReference) ConstructCaptureRequest(FinalizePreAuthRequest requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, requestData.ToString());
            // Converts the major-unit total to minor units, so 12.34 × 100 gives 1234; the uint
            // cast drops any fraction below a cent, so 12.345 also gives 1234. The parse always
            // succeeds because it reads back a uint's own digits.
            long.TryParse(((uint)(requestData.AmountBreakdown.TotalAmount * 100)).ToString(), out long amountValue);
            var captureAmount = new Amount(requestData.AmountBreakdown.CurrencyCode.ToString(), amountValue);

            // The PSP reference is looked up from the original transaction's EFT id, not from this
            // request's own transaction id.
            var pspReference = _baseRequestService.GetPspReference(requestData.OriginalIds.EFTTransactionId);

            var captureRequest = new PaymentCaptureRequest
            {
                Reference = requestData.TransactionId,
                Amount = captureAmount,
                MerchantAccount = _settingsService.GetValueString(SettingType.MerchantID)
            };

            return (captureRequest, pspReference);
        }

        /// <summary>
        /// Uses the same minor-unit conversion and PSP lookup as the capture builder, and flags the
        /// request with the DelayedCharge industry usage.
        /// </summary>
        public (PaymentAmountUpdateRequest, string pspReference) ConstructUpdatePreAuthRequest(PurchaseRequest requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, requestData.ToString());
            long.TryParse(((uint)(requestData.AmountBreakdown.TotalAmount * 100)).ToString(), out long amountValue);
            var amount = new Amount(requestData.AmountBreakdown.CurrencyCode.ToString(), amountValue);

            var pspReference = _baseRequestService.GetPspReference(requestData.OriginalIds.EFTTransactionId);

            var updateRequest = new PaymentAmountUpdateRequest
            {
                Reference = requestData.TransactionId,
                Amount = amount,
                MerchantAccount = _settingsService.GetValueString(SettingType.MerchantID),
                IndustryUsage = PaymentAmountUpdateRequest.IndustryUsageEnum.DelayedCharge
            };

            return (updateRequest, pspReference);
        }

        /// <summary>
        /// Sends no amount; the original merchant reference and the looked-up PSP reference
        /// identify which authorisation is cancelled.
        /// </summary>
        public (CancelOrRefundRequest, string pspReference) ConstructCancelPreAuthRequest(VoidRequest requestData)
        {
            _pluginLogger.Log(LoggingLevel.INFO, requestData.ToString());

            var pspReference = _baseRequestService.GetPspReference(requestData.OriginalIds.EFTTransactionId);

            var cancelRequest = new CancelOrRefundRequest()
            {
                Reference = requestData.TransactionId,
                OriginalMerchantReference = requestData.OriginalIds.TransactionId,
                OriginalReference = pspReference,
                MerchantAccount = _settingsService.GetValueString(SettingType.MerchantID)
            };

            return (cancelRequest, pspReference);
        }
    }
}
