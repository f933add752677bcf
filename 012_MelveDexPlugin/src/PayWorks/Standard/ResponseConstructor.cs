/*
 * Turns a finished Payworks transaction, or the library error that ended it, into the host's
 * TransactionResponse. CreateTransactionResponse first sets ReceiptConstructor's static width. It
 * then copies the amount, ids, card data and the mapped status and verification method, and builds
 * both receipts last. A null transaction becomes a successful result with Cancelled authorization,
 * and an error becomes ResultCode.Error with no authorization.
 */
using Payworks.PayClient.Transactions;
using System;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PayWorks.Standard.http;
using Payworks.PayClient.Errors;
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.PayWorks.Standard
{
    class ResponseConstructor
    {
        public TransactionResponse CreateTransactionResponse (Transaction transaction, TransactionProcessDetails transactionProcessDetails, int receiptWidth, PluginLogger pluginLogger)
        {
            pluginLogger.Log(LoggingLevel.TRACE, "CreateTransactionResponse()");
            // The message is the first Information entry, or null when Information is null. An
            // empty array throws, which TransactionEvents catches and turns into an error
            // response.
            if (transaction == null)
            {
                return new TransactionResponse()
                {
                    AmountBreakdown = new AmountBreakdown(),
                    ResultCode = ResultCode.Success,
                    AuthorizationStatus = AuthorizationStatus.Cancelled,
                    EftMessage = transactionProcessDetails.Information?[0]
                };
            }
            // Must precede the receipt calls below, which read this static width when laying out
            // lines.
            http.ReceiptConstructor.ReceiptWidth = receiptWidth;
            TransactionResponse response = new TransactionResponse();

            // Rounded to two places with halves away from zero, e.g. 12.345 becomes 12.35 and
            // -12.345 becomes -12.35. The currency is looked up by the Payworks enum name.
            response.AmountBreakdown = new AmountBreakdown()
            {
                TotalAmount = decimal.Round(transaction.Amount, 2, MidpointRounding.AwayFromZero),
                CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(transaction.Currency.ToString())
            };
            // CustomIdentifier returns the host id that RequestConstructor set, and the library's
            // own Identifier becomes EFTTransactionId.
            response.Ids.TransactionId = transaction.CustomIdentifier;
            response.Ids.EFTTransactionId = transaction.Identifier;
            response.CardDetails.CardNumber = transaction.PaymentDetails.MaskedAccountNumber;
            response.AuthorizationStatus = GetAuthStatus(transaction.Status, pluginLogger);
            response.CardDetails.CardIssuer = transaction.PaymentDetails.Scheme.ToString();
            // Success on every status here, so a declined payment reads as Success with Declined
            // authorization.
            response.ResultCode = Domain.EFT.ResultCode.Success;
            response.VerificationMethod = GetVerificationMethod(transaction.Mode);
            // Receipts come last because the mandatory-print checks are given the response as
            // filled so far.
            response.MerchantReceipt = http.ReceiptConstructor.GetMerchantReceipt(transaction.MerchantReceipt, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response), pluginLogger);
            response.CustomerReceipt = http.ReceiptConstructor.GetCustomerReceipt(transaction.CustomerReceipt, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(response), pluginLogger);

            return response;
        }

        public static TransactionResponse CreateErrorResponse (Transaction transaction, Error error)
        {
            TransactionResponse response = new TransactionResponse()
            {
                AmountBreakdown = new AmountBreakdown(),
                AuthorizationStatus = Domain.EFT.AuthorizationStatus.None,
                EftMessage = error.Message,
                ResultCode = Domain.EFT.ResultCode.Error
            };
            return response;
        }

        /// <summary>
        /// Only card mode maps to a known method; every other mode is reported as Unknown.
        /// </summary>
        public static EFTVerificationMethod GetVerificationMethod (TransactionMode mode)
        {
            if(mode == TransactionMode.Card)
            {
                return EFTVerificationMethod.OnlinePIN;
            }
            return EFTVerificationMethod.Unknown;
        }

        /// <summary>
        /// The default branch logs the unmatched status at WARNING before returning.
        /// </summary>
        public static AuthorizationStatus GetAuthStatus (TransactionStatus status, PluginLogger pluginLogger)
        {
            switch(status)
            {
                case TransactionStatus.Approved: return Domain.EFT.AuthorizationStatus.Approved;
                case TransactionStatus.Declined: return Domain.EFT.AuthorizationStatus.Declined;
                // A terminal-side error is reported as Cancelled, while unrecognised statuses become
                // None.
                case TransactionStatus.Error: return Domain.EFT.AuthorizationStatus.Cancelled;
                default:
                    pluginLogger.Log(LoggingLevel.WARNING, "Unknown auth status: " + status);
                    return Domain.EFT.AuthorizationStatus.None;
            }
        }
    }
}
