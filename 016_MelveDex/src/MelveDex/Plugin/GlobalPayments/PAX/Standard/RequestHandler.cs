/*
 * Builds the JSON request strings sent to the terminal. Each public method fills a GPBaseRequest
 * with the merchant credentials, a transaction type and the fields that operation needs, then
 * serializes it and leaves unset fields out. Purchase and refund requests first validate the
 * amount breakdown, and every amount-bearing request converts the decimal total to whole minor
 * units. For every builder that takes a request, the static UseUniquePOSId switch decides whether
 * the caller's TransactionId is passed on as pos_transaction_id.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using GlobalPayments.PAX.Standard.COM.Model;
using System;
using Newtonsoft.Json;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    internal class RequestHandler
    {
        /// <summary>
        /// These are the transaction-type words written into transaction_type. Voids reuse REFUND,
        /// and lookups and reprints use INQYIRY.
        /// </summary>
        private static readonly string PURCHASE = "CHARGE";
        private static readonly string REFUND = "REFUND";
        private static readonly string INQYIRY = "INQUIRY";

        /// <summary>
        /// Because this is static, its setting applies to all calls. When it is false,
        /// pos_transaction_id is never sent, even if the request carries a TransactionId.
        /// </summary>
        public static bool UseUniquePOSId { get; set; }

        public static string CreatePurchaseRequest(
            PurchaseRequest request,
            string merchantId, string merchantKey,
            PluginLogger pluginLogger)
        {
            // Throws before the initializer below dereferences AmountBreakdown, so a null
            // breakdown surfaces as EFTArgumentException rather than a null reference.
            ValidateAmountBreakdown(request.AmountBreakdown, pluginLogger);

            var gpRequest = new GPBaseRequest
            {
                MerchantId = merchantId,
                MerchantKey = merchantKey,
                TransactionType = PURCHASE,
                Amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger),
                Subject = "Purchase from MelveDex",
                Currency = request.AmountBreakdown.CurrencyCode.ToString()
            };
            // A null or empty TransactionId is skipped, so the key is omitted rather than sent
            // blank.
            if (UseUniquePOSId && !string.IsNullOrEmpty(request.TransactionId))
            {
                gpRequest.PosTransactionId = request.TransactionId;
            }

            return JsonConvert.SerializeObject(gpRequest);
        }

        public static string CreateRefundRequest(
            RefundRequest request,
            string merchantId, string merchantKey,
            PluginLogger pluginLogger)
        {
            ValidateAmountBreakdown(request.AmountBreakdown, pluginLogger);
            // A non-empty original EFT transaction id makes this a linked refund that carries that
            // id as Identifier. A null OriginalIds or an empty id falls to the unlinked branch,
            // which differs only in omitting Identifier and in its subject text.
            if (!string.IsNullOrEmpty(request.OriginalIds?.EFTTransactionId))
            {
                var gpRequest = new GPBaseRequest
                {
                    MerchantId = merchantId,
                    MerchantKey = merchantKey,
                    TransactionType = REFUND,
                    Amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger),
                    Identifier = request.OriginalIds.EFTTransactionId,
                    Subject = "Linked Refund from MelveDex",
                    Currency = request.AmountBreakdown.CurrencyCode.ToString()
                };
                if (UseUniquePOSId && !string.IsNullOrEmpty(request.TransactionId))
                {
                    gpRequest.PosTransactionId = request.TransactionId;
                }

                return JsonConvert.SerializeObject(gpRequest);
            }
            else
            {
                var gpRequest = new GPBaseRequest
                {
                    MerchantId = merchantId,
                    MerchantKey = merchantKey,
                    TransactionType = REFUND,
                    Amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger),
                    Subject = "Refund from MelveDex",
                    Currency = request.AmountBreakdown.CurrencyCode.ToString()
                };
                if (UseUniquePOSId && !string.IsNullOrEmpty(request.TransactionId))
                {
                    gpRequest.PosTransactionId = request.TransactionId;
                }

                return JsonConvert.SerializeObject(gpRequest);
            }
        }

        /// <summary>
        /// Builds the same REFUND body as a linked refund and sends the original EFT id as
        /// Identifier. A null OriginalIds leaves Identifier null, so that key is dropped from the
        /// JSON.
        /// </summary>
        public static string CreateVoidRequest(
            VoidRequest request,
            string merchantId, string merchantKey,
            PluginLogger pluginLogger)
        {
            var gpRequest = new GPBaseRequest
            {
                MerchantId = merchantId,
                MerchantKey = merchantKey,
                TransactionType = REFUND,
                Amount = ParseAmount(request.AmountBreakdown.TotalAmount, pluginLogger),
                Identifier = request.OriginalIds?.EFTTransactionId,
                Subject = "Linked Refund from MelveDex",
                Currency = request.AmountBreakdown.CurrencyCode.ToString()
            };
            
            if (UseUniquePOSId && !string.IsNullOrEmpty(request.TransactionId))
            {
                gpRequest.PosTransactionId = request.TransactionId;
            }

            return JsonConvert.SerializeObject(gpRequest);
        }

        /// <summary>
        /// Looks up one transaction by the reference id and the EFT id. Either id may be null and
        /// is then omitted; only the identification object itself is required.
        /// </summary>
        public static string CreateGetTransactionRequest(
            TransactionIdentification transactionIdentification,
            string merchantId, string merchantKey,
            PluginLogger pluginLogger)
        {
            ValidateTransactionIdentificatin(transactionIdentification, pluginLogger);

            var gpRequest = new GPBaseRequest()
            {
                MerchantId = merchantId,
                MerchantKey = merchantKey,
                TransactionType = INQYIRY,
                ReferenceId = transactionIdentification.AdditionalId,
                Identifier = transactionIdentification.EFTTransactionId,
                Subject = "Inquiry from MelveDex"
            };
            if (UseUniquePOSId && !string.IsNullOrEmpty(transactionIdentification.TransactionId))
            {
                gpRequest.PosTransactionId = transactionIdentification.TransactionId;
            }

            return JsonConvert.SerializeObject(gpRequest);
        }

        /// <summary>
        /// Asks for the most recent transaction through scope "last", with no amount or POS id.
        /// </summary>
        public static string CreateGetLastTransactionRequest(string merchantId, string merchantKey)
        {
            var request = new GPBaseRequest()
            {
                MerchantId = merchantId,
                MerchantKey = merchantKey,
                TransactionType = INQYIRY,
                Scope = "last"
            };

            return JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Same lookup as CreateGetLastTransactionRequest plus action "print".
        /// PrinterService.PrintAsync sends it to print the last transaction.
        /// </summary>
        public static string CreatePrintLastTransactionRequest(string merchantId, string merchantKey)
        {
            var request = new GPBaseRequest()
            {
                MerchantId = merchantId,
                MerchantKey = merchantKey,
                TransactionType = INQYIRY,
                Scope = "last",
                Action = "print"
            };

            return JsonConvert.SerializeObject(request);
        }

        #region Helpers

        /// <summary>
        /// Converts a major-unit decimal to an integer string of minor units: 12.34 gives 1234 and
        /// then "1234". The int cast drops any fraction beyond cents, so 12.345 also gives "1234".
        /// </summary>
        private static string ParseAmount(decimal amount, PluginLogger pluginLogger)
        {
            decimal convertedAmount = amount * 100;
            // A total above int.MaxValue / 100 (about 21,474,836.47) would overflow the int cast,
            // so it is logged and rejected as a TotalAmount argument error.
            if (convertedAmount > int.MaxValue)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Parsing amount " + amount + " failed");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.TotalAmount,
                    "TotalAmount exceeds the max value");
            }

            return ((int)convertedAmount).ToString();
        }

        /// <summary>
        /// Check the existing of necessary transaction ids
        /// </summary>
        /// <param name="transactionIdentification"></param>
        /// <param name="pluginLogger"></param>
        /// <exception cref="EFTArgumentException"></exception>
        private static void ValidateTransactionIdentificatin(
            TransactionIdentification transactionIdentification, PluginLogger pluginLogger)
        {
            // Only the container is checked. Missing ids inside it are allowed through to the
            // request.
            if (transactionIdentification == null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "Transaction ids are missing");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.OriginalIds, "Transaction ids are missing");
            }
        }

        private static void ValidateAmountBreakdown(AmountBreakdown amountBreakdown, PluginLogger pluginLogger)
        {
            if (amountBreakdown == null)
            {
                pluginLogger.Log(LoggingLevel.ERROR, "AmountBreakdown can't be null");
                throw new EFTArgumentException(
                    EFTException.EFTErrorCode.RequestArgumentError,
                    ParamName.AmountBreakdown,
                    "AmountBreakdown can't be null");
            }

            // The range check on the total and the checks on surcharge and cashback are delegated
            // to AmountService, and its exceptions propagate to the caller.
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);

            AmountService.ValidateAmountNotIncluded(ParamName.SurchargeAmount, amountBreakdown.SurchargeAmount);
            AmountService.ValidateAmountNotIncluded(ParamName.CashbackAmount, amountBreakdown .CashbackAmount);
        }

        #endregion Helpers
    }
}
