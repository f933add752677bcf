// ResponseHandler of the LorsaDex PAX plugin, which the folder lacks: maps the transaction details
// the API returns (Responses.Details) to the Domain TransactionResponse. The amounts come back in the
// same unit RequestHandler sends them in; the receipts are text, one receipt line a text line.
using System;
using System.Globalization;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.LorsaDex.PAX.Responses;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    /// <summary>
    /// Maps API details onto a TransactionResponse with no scaling of amounts, and splits the
    /// receipt text into receipt lines.
    /// </summary>
    internal static class ResponseHandler
    {
        /// <summary>
        /// Fills and returns the same instance it is given, so fields set by the caller survive
        /// unless overwritten here.
        /// </summary>
        internal static TransactionResponse ProcessTransactionResponse(Details details, TransactionResponse response)
        {
            var transactionDetails = details?.transactionDetails;
            // Without details the response becomes Error with no authorisation, and it takes the
            // API message or a fixed text.
            if (transactionDetails == null)
            {
                response.ResultCode = ResultCode.Error;
                response.AuthorizationStatus = AuthorizationStatus.None;
                response.EftMessage = details?.message ?? "No transaction details in the response";
                return response;
            }

            // The numeric id is written as an invariant string, for example 4711 becomes "4711".
            response.Ids.EFTTransactionId = transactionDetails.transactionId.ToString(CultureInfo.InvariantCulture);
            // A response made from a request keeps its TransactionId (a void's details are its sale's).
            if (!string.IsNullOrEmpty(transactionDetails.posTransactionId) && string.IsNullOrEmpty(response.Ids.TransactionId))
                response.Ids.TransactionId = transactionDetails.posTransactionId;
            response.Ids.AuthCode = transactionDetails.authCode;
            // The round-trip "o" format keeps fractional seconds and the offset or kind
            // information.
            response.Ids.TransactionDateTime = transactionDetails.createDate.ToString("o", CultureInfo.InvariantCulture);

            response.AmountBreakdown.TotalAmount = transactionDetails.totalAmount;
            response.AmountBreakdown.TipAmount = transactionDetails.tipAmount;
            // Parsing ignores case; an unrecognised currency leaves the code the response already
            // held.
            if (Enum.TryParse(transactionDetails.currency, true, out CurrencyCode currency))
                response.AmountBreakdown.CurrencyCode = currency;

            // Null card fields become empty strings.
            response.CardDetails.CardNumber = transactionDetails.cardMaskedNumber ?? string.Empty;
            response.CardDetails.CardIssuer = transactionDetails.cardSchemeName ?? string.Empty;
            response.VerificationMethod = GetVerificationMethod(transactionDetails.cardVerificationType);

            response.AuthorizationStatus = GetAuthorizationStatus(transactionDetails.state);
            // Every end state counts as Success, Declined and Cancelled included; only a state
            // with no outcome, such as "Pending", gives Error.
            response.ResultCode = response.AuthorizationStatus == AuthorizationStatus.None ? ResultCode.Error : ResultCode.Success;
            // The API message wins; when it is empty the raw state text is shown instead.
            response.EftMessage = string.IsNullOrEmpty(details.message) ? transactionDetails.state : details.message;

            // A missing receipt text gives a null receipt, not an empty one.
            response.MerchantReceipt = GetReceipt(ReceiptType.Merchant, transactionDetails.cardAcceptorReceipt);
            response.CustomerReceipt = GetReceipt(ReceiptType.Customer, transactionDetails.cardHolderReceipt);
            return response;
        }

        /// <summary>
        /// The end states of a transaction once it is no longer Pending; any other state is no
        /// outcome.
        /// </summary>
        internal static AuthorizationStatus GetAuthorizationStatus(string state)
        {
            // The match is case-sensitive, and both spellings of cancelled are accepted.
            switch (state)
            {
                case "Approved":
                case "Completed":
                case "Reversed":
                    return AuthorizationStatus.Approved;
                case "Declined":
                    return AuthorizationStatus.Declined;
                case "Cancelled":
                case "Canceled":
                    return AuthorizationStatus.Cancelled;
                default:
                    return AuthorizationStatus.None;
            }
        }

        private static EFTVerificationMethod GetVerificationMethod(string cardVerificationType)
        {
            // An absent value maps to None, while an unrecognised one maps to Unknown, so the two
            // cases stay apart.
            switch (cardVerificationType)
            {
                case "PIN":
                    return EFTVerificationMethod.OnlinePIN;
                case "OfflinePIN":
                    return EFTVerificationMethod.OfflinePIN;
                case "Signature":
                    return EFTVerificationMethod.Signature;
                case null:
                case "":
                case "None":
                    return EFTVerificationMethod.None;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        private static Receipt GetReceipt(ReceiptType receiptType, string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            var receipt = new Receipt(receiptType);
            // "\r\n" is normalised first so each line splits once. A trailing newline yields a
            // final empty line, and a lone "\r" is not split.
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
                receipt.Lines.Add(new ReceiptLine { Line = line });
            return receipt;
        }
    }
}
