/*
 * Checks requests before they are sent and fills empty response fields from the request's original
 * ids. Each VerifyRequestData overload is chosen at compile time from the argument's declared
 * type; it logs and throws EFTArgumentException on the first missing or out-of-range value, while
 * a missing card expiry date is only logged. VerifyAmount holds the range rule shared by every
 * money field. VerifyOriginalIdData copies ids and card details from the request into the response
 * wherever the response has none.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using static MelveDex.Domain.EFT.EFTException;

namespace MelveDex.Plugin.Worldpay.Standard
{
    internal static class DataValidation
    {
        /// <summary>
        /// TotalAmount must be present and positive, and then all three amounts go through
        /// VerifyAmount, which accepts a zero cash-back or tip but applies the upper limit to each;
        /// for example, a total of 10.00 with a tip of -1 passes the total checks and fails on the
        /// tip.
        /// </summary>
        public static void VerifyRequestData(BaseRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");

            if (request.AmountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"AmountBreakdown needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.DataMissing, ParamName.AmountBreakdown, "Needs to have a value");
            }

            // Zero and negative totals are rejected separately, each with its own message, because
            // VerifyAmount on its own would accept a zero total.
            if (request.AmountBreakdown.TotalAmount == 0M)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Amount can't be equal to 0");
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "Amount can't be equal to 0");
            }

            if (request.AmountBreakdown.TotalAmount < 0M)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"TotalAmount cannot be lower than zero");
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount cannot be lower than zero");
            }

            VerifyAmount(request.AmountBreakdown.TotalAmount, ParamName.TotalAmount, pluginLogger);
            VerifyAmount(request.AmountBreakdown.CashbackAmount, ParamName.CashbackAmount, pluginLogger);
            VerifyAmount(request.AmountBreakdown.TipAmount, ParamName.TipAmount, pluginLogger);
        }

        /// <summary>
        /// Requires the original EFT transaction id and a card number, checked in that order, so
        /// only the first missing item is reported.
        /// </summary>
        public static void VerifyRequestData(VoidRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");

            if (request.OriginalIds == null || string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Original EFTTransactionId is missing from request");
                throw new EFTArgumentException(EFTErrorCode.DataMissing, ParamName.OriginalIds, "EFTTransactionId can not be empty");
            }

            if (request.CardDetails == null || string.IsNullOrEmpty(request.CardDetails?.CardNumber))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"CardNumber is missing from request");
                throw new EFTArgumentException(EFTErrorCode.DataMissing, ParamName.Other, "CardNumber can not be empty");
            }

            // A missing expiry date is only logged, and the method returns normally.
            if (request.CardDetails == null || string.IsNullOrEmpty(request.CardDetails?.CardExpiryDate))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"CardExpiryDate is missing from request: date will be set to 01/01 as default");
            }
        }

        /// <summary>
        /// Requires both original ids and a card number, checked in that order, each with its own
        /// error message.
        /// </summary>
        public static void VerifyRequestData(FinalizePreAuthRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");
            if (request.OriginalIds == null || string.IsNullOrEmpty(request.OriginalIds?.TransactionId))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Original TransactionId is missing from request");
                throw new EFTArgumentException(EFTErrorCode.DataMissing, ParamName.OriginalIds, "Original TransactionId can not be empty");
            }
            if (request.OriginalIds == null || string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Original EFTTransactionId is missing from request");
                throw new EFTArgumentException(EFTErrorCode.DataMissing, ParamName.OriginalIds, "Original EFTTransactionId can not be empty");
            }
            if (request.CardDetails == null || string.IsNullOrEmpty(request.CardDetails?.CardNumber))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"CardNumber is missing from request");
                throw new EFTArgumentException(EFTErrorCode.DataMissing, ParamName.Other, "CardNumber can not be empty");
            }

            if (request.CardDetails == null || string.IsNullOrEmpty(request.CardDetails?.CardExpiryDate))
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"CardExpiryDate is missing from request: date will be set to 01/01 as default");
            }
        }

        /// <summary>
        /// Fills only response fields that are null or empty, so values already in the response are
        /// kept. Ids come from the OriginalIds of a PurchaseRequest or FinalizePreAuthRequest, and
        /// any other request type leaves them empty; for example, a response with no TransactionId
        /// after a FinalizePreAuthRequest takes the request's original TransactionId, or null if
        /// OriginalIds is null. response.Ids is read directly, so it must not be null.
        /// </summary>
        public static void VerifyOriginalIdData(BaseRequest request, TransactionResponse response)
        {
            if (string.IsNullOrEmpty(response.Ids.TransactionId))
            {
                if (request is PurchaseRequest)
                    response.Ids.TransactionId = ((PurchaseRequest)request).OriginalIds?.TransactionId;
                else if (request is FinalizePreAuthRequest)
                    response.Ids.TransactionId = ((FinalizePreAuthRequest)request).OriginalIds?.TransactionId;
            }
            if (string.IsNullOrEmpty(response.Ids.EFTTransactionId))
            {
                if (request is PurchaseRequest)
                    response.Ids.EFTTransactionId = ((PurchaseRequest)request).OriginalIds?.EFTTransactionId;
                else if (request is FinalizePreAuthRequest)
                    response.Ids.EFTTransactionId = ((FinalizePreAuthRequest)request).OriginalIds?.EFTTransactionId;
            }
            if (string.IsNullOrEmpty(response.Ids.AdditionalId))
            {
                if (request is PurchaseRequest)
                    response.Ids.AdditionalId = ((PurchaseRequest)request).OriginalIds?.AdditionalId;
                else if (request is FinalizePreAuthRequest)
                    response.Ids.AdditionalId = ((FinalizePreAuthRequest)request).OriginalIds?.AdditionalId;
            }
            // Card number and expiry date are copied together, and only when the response has no
            // card number; CardDetails is read with ?. but written without it, so the response
            // must already carry a CardDetails object.
            if (request is FinalizePreAuthRequest)
            {
                if (string.IsNullOrEmpty(response.CardDetails?.CardNumber))
                {
                    var finalizePreAuthRequest = request as FinalizePreAuthRequest;
                    response.CardDetails.CardNumber = finalizePreAuthRequest.CardDetails?.CardNumber;
                    response.CardDetails.CardExpiryDate = finalizePreAuthRequest.CardDetails?.CardExpiryDate;
                }
            }


        }

        /// <summary>
        /// Zero is accepted at once, while negative values and values of 21474836 or more throw;
        /// for example, 21474835.99 passes and 21474836.00 fails.
        /// </summary>
        public static void VerifyAmount(decimal amount, ParamName paramName, PluginLogger pluginLogger)
        {
            if (amount == 0)
                return;

            if (amount < 0)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Amount can't be less than zero");
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, paramName, "Amount can't be less than zero.");
            }

            if (amount >= 21474836)
            {
                pluginLogger.Log(LoggingLevel.ERROR, $"Amount can't be larger than {21474836}");
                throw new EFTArgumentException(EFTErrorCode.RequestArgumentError, paramName, $"Amount can't be larger than {21474836}");
            }
        }
    }
}
