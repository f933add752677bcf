/*
 * Turns an Adyen SaleToPOIResponse from a gift-card operation into the domain GiftCardResponse.
 * ConstructGiftCardResponse dispatches on the runtime type of the payload: balance inquiry,
 * payment or stored-value response. It maps the result, error condition, amounts, receipt and card
 * details, with GetGiftCardResultCode and the enum parsing service deriving the two result fields.
 * Any exception raised while mapping, including the one thrown for an unrecognised payload, is
 * handed to the error service with the raw response, and null is returned. The verification method
 * comes from the swipe setting, not from the response.
 */
using System;
using Adyen.Model.TerminalApi;
using AdyenMessage = Adyen.Model.TerminalApi.Message;
using System.Linq;
using Adyen.Model.Terminal;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.Services;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard
{
    internal class GiftCardResponseService : IGiftCardResponseService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IReceiptParsingService _receiptParsingService;
        private readonly IErrorService _errorService;
        private readonly IEnumParsingService _enumParsingService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Read from settings on every access, so each mapped response reflects the setting's value
        /// at that moment. True gives Swiped and false gives Keyed.
        /// </summary>
        private bool SwipeGiftCard => _settingsService.GetValueBool(ExternalAccessoryManagement.SettingType.SwipeGiftCard);


        public GiftCardResponseService(
            ISettingsService settingsService,
            IPluginLogger pluginLogger,
            IReceiptParsingService receiptParsingService,
            IErrorService errorService,
            IEnumParsingService enumParsingService)
        {
            _pluginLogger = pluginLogger;
            _receiptParsingService = receiptParsingService;
            _errorService = errorService;
            _enumParsingService = enumParsingService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// transactionType is copied into the result, and for stored-value responses it decides
        /// whether amounts and receipt are filled in. Callers get null rather than an exception
        /// when mapping fails.
        /// </summary>
        public GiftCardResponse ConstructGiftCardResponse(SaleToPOIResponse adyenResponse, GiftCardTransactionType transactionType)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"ResponseConstructor.ConstructGiftCardResponse()");

            try
            {
                var response = adyenResponse.MessagePayload;

                switch (response)
                {
                    // If PaymentAccountStatus is missing, the available amount becomes 0 and the
                    // currency is looked up from an empty string.
                    case BalanceInquiryResponse balanceInquiry:
                        return new GiftCardResponse()
                        {
                            GiftCardMessage = balanceInquiry.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(balanceInquiry.Response.Result, balanceInquiry.Response.ErrorCondition),
                            ResultCode = _enumParsingService.GetResultCode(balanceInquiry.Response.Result, balanceInquiry.Response.ErrorCondition),
                            TenderType = TenderType.GiftCard,
                            VerificationMethod = SwipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            AvailableAmount = balanceInquiry.PaymentAccountStatus?.CurrentBalance ?? 0.0M,
                            CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(balanceInquiry.PaymentAccountStatus?.Currency ?? string.Empty),
                            TransactionType = transactionType
                        };


                    // Handles every PaymentResponse, whatever operation produced it.
                    // ApprovedAmount falls back to 0 when the terminal reports no authorized
                    // amount.
                    case PaymentResponse purchaseRefundResponse:
                        decimal approvedAmount = purchaseRefundResponse.PaymentResult?.AmountsResp?.AuthorizedAmount ?? 0.0M;

                        var result = new GiftCardResponse()
                        {
                            GiftCardMessage = purchaseRefundResponse.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(purchaseRefundResponse.Response.Result, purchaseRefundResponse.Response.ErrorCondition),
                            ResultCode = _enumParsingService.GetResultCode(purchaseRefundResponse.Response.Result, purchaseRefundResponse.Response.ErrorCondition),
                            GiftCardTransactionId = purchaseRefundResponse.SaleData?.SaleTransactionID?.TransactionID ?? string.Empty,
                            TenderType = TenderType.GiftCard,
                            MaskedCardNumber = purchaseRefundResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.StoredValueID ?? string.Empty,
                            VerificationMethod = SwipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            ApprovedAmount = approvedAmount,
                            CustomerReceipt = _receiptParsingService.CreateCustomerReceipt(purchaseRefundResponse.PaymentReceipt, false),
                            ProcessId = purchaseRefundResponse.PaymentResult?.PaymentAcquirerData?.AcquirerTransactionID?.TransactionID ?? string.Empty,
                            Cardholder = purchaseRefundResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.StoredValueProvider ?? string.Empty,
                            CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(purchaseRefundResponse.PaymentResult?.AmountsResp?.Currency ?? string.Empty),
                            TransactionType = transactionType
                        };

                        // The expiry is split only when it is exactly four characters, read as
                        // month then year. For example, "0927" gives month "09" and year "27". Any
                        // other length, including the empty fallback, leaves both fields unset.
                        var expDate = purchaseRefundResponse.PaymentResult?.PaymentInstrumentData?.StoredValueAccountID?.ExpiryDate ?? string.Empty;
                        if (expDate?.Length == 4)
                        {
                            result.ExpirationMonth = expDate.Substring(0, 2);
                            result.ExpirationYear = expDate.Substring(2, 2);
                        }

                        return result;

                    case StoredValueResponse storedValueResponse:
                        var responseData = new GiftCardResponse
                        {
                            GiftCardMessage = storedValueResponse.Response.ErrorCondition?.ToString(),
                            ProcessResult = GetGiftCardResultCode(storedValueResponse.Response.Result, storedValueResponse.Response.ErrorCondition),
                            ResultCode = _enumParsingService.GetResultCode(storedValueResponse.Response.Result, storedValueResponse.Response.ErrorCondition),
                            TenderType = TenderType.GiftCard,
                            VerificationMethod = SwipeGiftCard ? GiftCardVerificationMethod.Swiped : GiftCardVerificationMethod.Keyed,
                            TransactionType = transactionType,
                        };

                        // Only activation responses get an approved amount, balance, receipt, IDs
                        // and currency. For other transaction types the result carries just the
                        // status fields set above.
                        if (transactionType == GiftCardTransactionType.Activate)
                        {
                            // Reads the first StoredValueResult entry. If the array is present but
                            // empty, the index throws, and the catch below turns that into a null
                            // return.
                            decimal closeActivateLAmount = storedValueResponse.StoredValueResult?[0].ItemAmount ?? 0.0M;

                            responseData.GiftCardTransactionId = storedValueResponse.SaleData?.SaleTransactionID?.TransactionID ?? string.Empty;
                            responseData.ApprovedAmount = closeActivateLAmount;
                            responseData.AvailableAmount = storedValueResponse.StoredValueResult?[0].StoredValueAccountStatus.CurrentBalance ?? 0.0M;
                            responseData.CustomerReceipt = _receiptParsingService.CreateCustomerReceipt(storedValueResponse.PaymentReceipt, false);
                            // ProcessId and GiftCardTransactionId both come from the sale
                            // transaction ID in the response, so they hold the same value.
                            responseData.ProcessId = storedValueResponse.SaleData?.SaleTransactionID?.TransactionID ?? string.Empty;
                            responseData.CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(storedValueResponse?.StoredValueResult?[0].Currency ?? string.Empty);
                        }


                        return responseData;

                    default:
                        // Reached for any other payload type. The exception thrown here is caught
                        // by the handler below like any other failure.
                        _pluginLogger.Log(LoggingLevel.ERROR, "Received unexpected response from the device, got: " + adyenResponse.MessagePayload.GetType()
                                                                                       + " Expected: BalanceInquiryResponse or PaymentResponse");
                        throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not parse the response from the terminal");
                }
            }
            catch (Exception ex)
            {
                // The error service receives both the exception and the raw response. The method
                // then returns null, so callers must check for it.
                _errorService.HandleError(ex, adyenResponse);
                return null;
            }
        }

        /// <summary>
        /// Success maps to Approved whatever the error condition. Otherwise only a Refusal error
        /// gives Declined. Every other outcome, such as Failure with Cancel or Failure with no
        /// error condition, gives Unknown.
        /// </summary>
        private GiftCardResultCode GetGiftCardResultCode(ResultType code, ErrorConditionType? errorCode)
        {
            if (code == ResultType.Success)
            {
                return GiftCardResultCode.Approved; 
            }

            if (errorCode == ErrorConditionType.Refusal)
            {
                return GiftCardResultCode.Declined;
            }

            return GiftCardResultCode.Unknown;
        }
    }
}
