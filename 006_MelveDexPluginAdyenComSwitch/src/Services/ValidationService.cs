/*
 * Checks payment requests before they are sent and patches terminal responses afterwards. The
 * ValidateRequestData overloads choose their checks by request type. Through the private helpers,
 * they log an error and throw an EFTArgumentException for the first missing field, naming it with
 * a ParamName. ValidateResponseData works the other way: it fills the response fields the terminal
 * left empty or zero from the request that produced them. The remaining public methods each guard
 * one precondition, either original transaction ids for follow-up operations or the webhook
 * setting for operations that need it.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    /// <summary>
    /// Service to Validate request and response data
    /// </summary>
    internal class ValidationService : IValidationService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        public ValidationService(IPluginLogger pluginLogger, ISettingsService settingsService)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Validates the response data to a given baseRequest
        /// </summary>
        /// <param name="response"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public TransactionResponse ValidateResponseData(TransactionResponse response, BaseRequest request)
        {
            // When the response has no breakdown, the request's breakdown object is used itself,
            // not a copy, so the zero-fill steps below then write into the request's own
            // breakdown. A gift card refund may come without one; it then gets an empty one.
            if (response.AmountBreakdown == null)
            {
                response.AmountBreakdown = request.AmountBreakdown ?? new AmountBreakdown();
            }

            // A zero total counts as missing. A response total of 0 with a request total of 12.50
            // becomes 12.50, and with no request breakdown it stays 0.
            if (response.AmountBreakdown.TotalAmount == 0)
            {
                response.AmountBreakdown.TotalAmount = request.AmountBreakdown?.TotalAmount ?? Decimal.Zero;
            }

            // Cashback follows the same rule, so a real zero cashback in the response is replaced
            // by the request's cashback.
            if (response.AmountBreakdown.CashbackAmount == 0)
            {
                response.AmountBreakdown.CashbackAmount = request.AmountBreakdown?.CashbackAmount ?? Decimal.Zero;
            }

            if (response.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown || response.AmountBreakdown.CurrencyCode == CurrencyCode.Unknown)
            {
                // If the request has no breakdown or its currency is also Unknown, the response
                // keeps Unknown.
                response.AmountBreakdown.CurrencyCode = request.AmountBreakdown?.CurrencyCode ?? CurrencyCode.Unknown;
            }


            if (response.Ids == null)
            {
                // Created here so the id assignments below never hit a null Ids object.
                response.Ids = new TransactionIdentification();
            }

            if (string.IsNullOrEmpty(response.Ids?.TransactionId))
            {
                // The request always carries the host's own transaction id, so it is copied
                // whenever the response lacks one.
                response.Ids.TransactionId = request.TransactionId;
            }

            if (string.IsNullOrEmpty(response.Ids?.EFTTransactionId))
            {
                // Only purchase and finalize requests supply OriginalIds. Any other request type
                // leaves this empty string, and an absent OriginalIds gives null.
                var eftTransactionId = string.Empty;
                
                if (request is PurchaseRequest)
                {
                    eftTransactionId = ((PurchaseRequest)request).OriginalIds?.EFTTransactionId;
                }
                else if (request is FinalizePreAuthRequest)
                {
                    eftTransactionId = ((FinalizePreAuthRequest)request).OriginalIds?.EFTTransactionId;
                }
                
                response.Ids.EFTTransactionId = eftTransactionId;
            }

            if (string.IsNullOrEmpty(response.Ids?.AdditionalId))
            {
                // Same fallback as the EFT id above, taken from OriginalIds.AdditionalId.
                var additionalId = string.Empty;

                if (request is PurchaseRequest)
                {
                    additionalId = ((PurchaseRequest)request).OriginalIds?.AdditionalId;
                }
                else if (request is FinalizePreAuthRequest)
                {
                    additionalId = ((FinalizePreAuthRequest)request).OriginalIds?.AdditionalId;
                }

                response.Ids.AdditionalId = additionalId;
            }

            return response;
        }

        /// <summary>
        /// Validates the PaymentRequest made by a developer
        /// </summary>
        /// <param name="baseRequest"></param>
        public void ValidateRequestData(BaseRequest baseRequest)
        {
            // Overloads are chosen by compile-time type, so a purchase or refund passed as
            // BaseRequest gets both the amount and transaction id checks here.
            ValidateAmountBreakdown(baseRequest.AmountBreakdown);
            ValidateTransactionId(baseRequest.TransactionId);
        }

        /// <summary>
        /// Validates the FinalizePreAuthRequest made by a developer
        /// </summary>
        /// <param name="finalizePreAuthRequest"></param>
        public void ValidateRequestData(FinalizePreAuthRequest finalizePreAuthRequest)
        {
            // Amounts are checked before the id, so a request missing both reports the amount
            // problem.
            ValidateAmountBreakdown(finalizePreAuthRequest.AmountBreakdown);
            ValidateTransactionId(finalizePreAuthRequest.TransactionId);
        }

        /// <summary>
        /// Validates the PurchaseRequest made by a developer
        /// </summary>
        /// <param name="purchaseRequest"></param>
        public void ValidateRequestData(PurchaseRequest purchaseRequest)
        {
            // Purchase requests are checked only for their transaction id, and their amounts are
            // not validated here.
            ValidateTransactionId(purchaseRequest.TransactionId);
        }

        /// <summary>
        /// Validates the RefundRequest made by a developer
        /// </summary>
        /// <param name="refundRequest"></param>
        public void ValidateRequestData(RefundRequest refundRequest)
        {
             // Gift card refunds may have no amount breakdown, so they skip the amount checks. No
             // refund is checked for a transaction id.
             if (refundRequest.TenderType != TenderType.GiftCard)
             {
                    ValidateAmountBreakdown(refundRequest.AmountBreakdown);
             }
        }

        /// <summary>
        /// Validates whether originalIds has an EFTTransactionId
        /// </summary>
        /// <param name="originalIds"></param>
        public void ValidateOriginalEFTTransactionId(TransactionIdentification originalIds)
        {
            // Null and empty are reported separately with different ParamName values, so a caller
            // can tell a missing OriginalIds from a missing id inside it.
            if (originalIds == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "OriginalIds missing for the request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.OriginalIds, "OriginalIds missing for the request");
            }

            if (string.IsNullOrEmpty(originalIds.EFTTransactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "OriginalIds.EFTTransactionId missing for the request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.EFTTransactionId, "OriginalIds.EFTTransactionId missing for the request");
            }
        }

        /// <summary>
        /// Throws an error if the Webhook setting is not enabled
        /// </summary>
        /// <param name="operationName"></param>
        public void ThrowErrorIfWebhookNotEnabled(string operationName)
        {
            // The logged message says a webhook setup is needed, while the thrown message only
            // says the operation is not supported.
            if (!_settingsService.GetValueBool(SettingType.WebhooksEnabled))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"{operationName} not supported with the current setup. Webhook setup required.");
                throw new EFTException(EFTException.EFTErrorCode.NotSupported, $"{operationName} not supported with the current setup.");
            }
        }

        /// <summary>
        /// Validates the amountBreakdown
        /// </summary>
        /// <param name="amountBreakdown"></param>
        private void ValidateAmountBreakdown(AmountBreakdown amountBreakdown)
        {
            // A null breakdown fails at once, before any amount check can dereference it.
            if (amountBreakdown == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "AmountBreakdown needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.AmountBreakdown, "AmountBreakdown needs to have a value");
            }

            // Checks run in order and stop at the first one that throws, so the success log below
            // is written only after all of them, including the currency check, have passed.
            AmountService.ValidateIsMissing(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, amountBreakdown.SurchargeAmount);
            ValidateCurrencyCode(amountBreakdown.CurrencyCode);
            _pluginLogger.Log(LoggingLevel.INFO, "Validation of AmountBreakdown done successfully");
        }

        /// <summary>
        /// Validates the currency code is present
        /// </summary>
        /// <param name="currencyCode"></param>
        private void ValidateCurrencyCode(CurrencyCode currencyCode)
        {
            // Unknown is the value for an unset currency, so it counts as missing.
            if (currencyCode.Equals(CurrencyCode.Unknown))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Currency code is missing");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing , ParamName.CurrencyCode, "Currency code is missing");
            }
        }

        /// <summary>
        /// Validates the transactionId
        /// </summary>
        /// <param name="transactionId"></param>
        private void ValidateTransactionId(string transactionId)
        {
            // Null and the empty string both count as missing.
            if (string.IsNullOrEmpty(transactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "TransactionId missing for the request");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.TransactionId, "TransactionId missing for the request");
            }
        }
    }
}
