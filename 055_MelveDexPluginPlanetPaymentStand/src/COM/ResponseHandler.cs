/*
 * Turns the terminal's XML answers into Domain results. Parse deserializes a Response document
 * into a PlanetPaymentResponse. ProcessTransactionResponse and ProcessReportResponse then copy its
 * fields into a TransactionResponse or ReportResponse, mapping the result code, verification
 * method and amount, and splitting receipt text into lines no wider than the receipt width.
 * GetTransactionType turns a settlement or authorization type, such as the one kept in
 * AdditionalId, back into a TransactionType. The class has no state, and all its members are
 * static.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MelveDex.Core;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PlanetPayment.Standard.COM.Model;

namespace MelveDex.Plugin.PlanetPayment.Standard.COM
{
    /// <summary>
    /// Reads the terminal's Response documents and maps them onto the Domain responses.
    /// </summary>
    internal class ResponseHandler
    {
        /// <summary>
        /// ResultCode strings are compared exactly; any other value, null included, is treated as
        /// an error.
        /// </summary>
        internal const string Approved = "0";
        internal const string Declined = "1";
        internal const string Cancelled = "2";

        public static PlanetPaymentResponse Parse(string xml)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(PlanetPaymentResponse));
                // Trim drops surrounding whitespace before parsing; a null string fails at Trim
                // with NullReferenceException, which the catch below does not cover.
                using (var reader = new StringReader(xml.Trim()))
                {
                    return (PlanetPaymentResponse)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException,
                // which is rethrown as CouldNotParseData with the original as inner exception.
                throw new EAException(EAException.EAErrorCode.CouldNotParseData, "Could not read the terminal's response", e);
            }
        }

        /// <summary>
        /// Fills the response from the terminal's answer. AdditionalId carries the transaction's
        /// settlement or authorization type, which a later void sends back to pick the reversal type.
        /// </summary>
        public static TransactionResponse ProcessTransactionResponse(PlanetPaymentResponse terminalResponse, TransactionResponse response, int receiptWidth)
        {
            response.AuthorizationStatus = GetAuthorizationStatus(terminalResponse.ResultCode);
            // Declined and Cancelled still count as Success because the terminal gave a known
            // answer; only None, e.g. ResultCode "9" or a missing one, becomes Error.
            response.ResultCode = response.AuthorizationStatus == AuthorizationStatus.None ? ResultCode.Error : ResultCode.Success;
            response.EftMessage = terminalResponse.ResultText ?? string.Empty;

            response.Ids.EFTTransactionId = terminalResponse.TransRefNum;
            response.Ids.AuthCode = terminalResponse.BankAuthCode;
            // For example, a sale stores Sale-Terminal, which GetTransactionType later reads as
            // Purchase.
            response.Ids.AdditionalId = terminalResponse.TransType;
            response.Ids.TransactionDateTime = terminalResponse.TimeStamp;

            response.CardDetails.CardNumber = terminalResponse.CardNumber;
            response.CardDetails.CardExpiryDate = terminalResponse.CardExpiryDate;
            response.CardDetails.CardIssuer = terminalResponse.CardType;
            response.VerificationMethod = GetVerificationMethod(terminalResponse.Cvm);

            // Invariant culture with NumberStyles.Number reads "12.50" as 12.50 on any machine
            // locale, and treats a comma as a thousands separator, so "1,250.00" gives 1250.00; an
            // empty or unparsable amount leaves TotalAmount unchanged.
            if (!string.IsNullOrEmpty(terminalResponse.Amount) && decimal.TryParse(terminalResponse.Amount, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal amount))
            {
                response.AmountBreakdown.TotalAmount = amount;
            }

            // Token fields are set only when the terminal returns a token, and SCATransRef becomes
            // the token's Id.
            if (!string.IsNullOrEmpty(terminalResponse.Token))
            {
                response.Token = terminalResponse.Token;
                response.TokenData.Value = terminalResponse.Token;
                response.TokenData.Id = terminalResponse.SCATransRef;
            }

            // Both receipts are always created, with no lines when the text is missing, so the
            // Mandatory assignments below always have an object.
            response.CustomerReceipt = CreateReceipt(terminalResponse.Receipt, ReceiptType.Customer, receiptWidth);
            response.MerchantReceipt = CreateReceipt(terminalResponse.MerchantReceipt, ReceiptType.Merchant, receiptWidth);
            // Set last, after status, ids and card details are filled, because ReceiptService is
            // given the whole response.
            response.CustomerReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(response);
            response.MerchantReceipt.Mandatory = ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(response);
            return response;
        }

        public static ReportResponse ProcessReportResponse(PlanetPaymentResponse terminalResponse, int receiptWidth)
        {
            // Any result other than "0", a missing one included, throws with the terminal's text,
            // and no ReportResponse is returned.
            if (terminalResponse.ResultCode != Approved)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Z-report refused: " + terminalResponse.ResultText);
            }
            return new ReportResponse { Receipt = CreateReceipt(terminalResponse.Receipt, ReceiptType.ZReport, receiptWidth) };
        }

        /// <summary>
        /// The transaction type named by a settlement or authorization type, as the request builders send them.
        /// </summary>
        public static TransactionType GetTransactionType(string transType)
        {
            // Exact string match against the names the request builders send; the three reversal
            // types all map to Void, and any other string, including a difference in case, gives
            // Unknown.
            switch (transType)
            {
                case "Sale-Terminal": return TransactionType.Purchase;
                case "Refund-Terminal": return TransactionType.Refund;
                case "Sale-Reversal":
                case "Refund-Reversal":
                case "Completion-Reversal": return TransactionType.Void;
                case "PreAuth-Terminal": return TransactionType.PreAuth;
                case "TopUp": return TransactionType.UpdatePreAuth;
                case "Completion-Terminal": return TransactionType.FinalizePreAuth;
                case "PreAuth-Reversal": return TransactionType.CancelPreAuth;
                default: return TransactionType.Unknown;
            }
        }

        private static AuthorizationStatus GetAuthorizationStatus(string resultCode)
        {
            switch (resultCode)
            {
                case Approved: return AuthorizationStatus.Approved;
                case Declined: return AuthorizationStatus.Declined;
                case Cancelled: return AuthorizationStatus.Cancelled;
                default: return AuthorizationStatus.None;
            }
        }

        private static EFTVerificationMethod GetVerificationMethod(string cvm)
        {
            switch (cvm)
            {
                // Only P, S and N are known, and P maps to OnlinePIN; any other letter, or null,
                // gives Unknown.
                case "P": return EFTVerificationMethod.OnlinePIN;
                case "S": return EFTVerificationMethod.Signature;
                case "N": return EFTVerificationMethod.None;
                default: return EFTVerificationMethod.Unknown;
            }
        }

        private static Receipt CreateReceipt(string text, ReceiptType receiptType, int receiptWidth)
        {
            var receipt = new Receipt(receiptType);
            // Missing text gives a receipt with no lines rather than null.
            if (string.IsNullOrEmpty(text))
            {
                return receipt;
            }
            // CRLF is normalized to LF and trailing newlines are dropped before splitting, so
            // "A\r\nB\r\n" yields two lines with no empty last one; blank lines in the middle are
            // kept.
            foreach (var line in text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
            {
                // With width 32, a 32-character line stays whole, while a 33-character one goes to
                // SplitStringOnSpace.
                if (line.Length <= receiptWidth)
                {
                    receipt.Lines.Add(new ReceiptLine(line));
                }
                else
                {
                    receipt.Lines.AddRange(ReceiptService.SplitStringOnSpace(line, receiptWidth));
                }
            }
            return receipt;
        }
    }
}
