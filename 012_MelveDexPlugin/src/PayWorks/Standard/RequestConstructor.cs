/*
 * Builds Payworks PayClient transaction parameters for purchases and refunds from host requests,
 * and checks a request's amounts. Both builders that carry an amount pass the host currency
 * through ConvertCurrencyCode. It throws an argument exception when no Payworks currency has the
 * same name, so an unsupported currency fails while the request is being built. VerifyRequestData
 * is a separate step for the caller, and none of the builders call it.
 */
using Payworks.PayClient.Transactions;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PayWorks.Standard;
using MelveDex.Core;

namespace MelveDex.Plugin.PayWorks.Standard
{
    class RequestConstructor
    {
        /// <summary>
        /// Only TotalAmount is charged; cashback and tip are not passed on. The host TransactionId
        /// goes in as custom identifier, which ResponseConstructor copies back into the response's
        /// TransactionId.
        /// </summary>
        public static TransactionParameters CreatePurchaseRequest (PurchaseRequest purchaseRequest)
        {
            var request = new TransactionParameters.Builder()
                .Charge(purchaseRequest.AmountBreakdown.TotalAmount, ConvertCurrencyCode(purchaseRequest.AmountBreakdown.CurrencyCode))
                .Subject("Purchase from MelveDex")
                .CustomIdentifier(purchaseRequest.TransactionId)
                .Build();
            return request;
        }

            
        /// <summary>
        /// Same shape as the purchase builder but as a refund, tagged with the given transaction id
        /// instead of one taken from a request.
        /// </summary>
        public static TransactionParameters CreateRefundRequest (AmountBreakdown amountBreakdown, string transactionId)
        {
            var request = new TransactionParameters.Builder()
                .Refund(amountBreakdown.TotalAmount, ConvertCurrencyCode(amountBreakdown.CurrencyCode))
                .Subject("Refund from MelveDex")
                .CustomIdentifier(transactionId)
                .Build();
            return request;
        }
        /// <summary>
        /// Refund keyed only on a transaction id, with no amount, currency, subject or custom
        /// identifier set.
        /// </summary>
        public static TransactionParameters CreateRefundRequest (string transactionId)
        {
            var request = new TransactionParameters.Builder()
                .Refund(transactionId)
                .Build();
            return request;
        }
        /// <summary>
        /// Logs an error and throws EFTArgumentException on the first broken rule, in this order:
        /// missing breakdown, zero total, then a negative total, cashback or tip. The null check
        /// must come first because every later check reads AmountBreakdown.
        /// </summary>
        public static void VerifyRequestData (BaseRequest request, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "EFT.VerifyRequestData");
            if(request.AmountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "AmountBreakdown needs to have a value");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.AmountBreakdown, "AmountBreakdown needs to have a value");
            }
            // Zero is rejected here because VerifyAmount lets zero through; e.g. total 0 with tip
            // 5 fails, while total 10 with cashback 0 passes.
            if (request.AmountBreakdown.TotalAmount == 0)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be equal to 0");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.TotalAmount, "TotalAmount can't be equal to 0");
            }
            VerifyAmount(request.AmountBreakdown.TotalAmount, ParamName.TotalAmount, pluginLogger);
            VerifyAmount(request.AmountBreakdown.CashbackAmount, ParamName.CashbackAmount, pluginLogger);
            VerifyAmount(request.AmountBreakdown.TipAmount, ParamName.TipAmount, pluginLogger);
        }
        /// <summary>
        /// Zero returns at once and a negative amount throws under the given parameter name. An
        /// amount of int.MaxValue (2147483647) or more only logs a warning and is still accepted.
        /// </summary>
        private static void VerifyAmount(decimal amount, ParamName paramName, PluginLogger pluginLogger)
        {
            if (amount == decimal.Zero)
            {
                return;
            }

            if (amount < decimal.Zero)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Amount can't be less than zero");
                throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, paramName, "Amount can't be less than zero.");
            }

            if (amount >= int.MaxValue)
            {
                pluginLogger.Log(LoggingLevel.WARNING, "Amount is larger than " + int.MaxValue);
            }
        }
        /// <summary>
        /// Maps by enum member name, so a host currency with no member of the same name in the
        /// Payworks enum is rejected with an argument exception.
        /// </summary>
        private static Payworks.PayClient.Currency ConvertCurrencyCode(CurrencyCode melveDexCode)
        {
            // Enum.TryParse without the ignore-case flag matches names exactly, including case.
            if (System.Enum.TryParse(melveDexCode.ToString(), out Payworks.PayClient.Currency code))
            {
                return code;
            }
            throw new EFTArgumentException(EFTException.EFTErrorCode.RequestArgumentError, ParamName.CurrencyCode, "Currency " + melveDexCode + " is not supported.");
        }
    }
}
