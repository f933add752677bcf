/*
 * Holds the text fragments the plugin recognises in terminal messages. Most are a Keys tag joined
 * to a value with "=", so SignatureVerification is "2=401" and MerchantReceiptResponse is "3=42".
 * The others are "info:" status markers. BaseResponse carries one static transaction-type string.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Worldpay.Standard.WorldpayResponse
{
    internal class WPResponse
    {
        /// <summary>
        /// Includes the trailing newline, so it only matches a line that ends there.
        /// </summary>
        public const string Ping = "2=24\n";
        public const string CNP = Keys.POSEntryMode + "=81";
        public const string TokenSale = Keys.TransactionType + "=12";
        public const string TokenRefund = Keys.TransactionType + "=13";
        public const string VoiceAuthentication = Keys.TransactionType + "=400";
        public const string SignatureVerification = Keys.TransactionType + "=401";
        public const string FallbackConfirmation = Keys.TransactionType + "=402";
        public const string CNPDetailsConfirmation = Keys.TransactionType + "=403";
        public const string CashbackConfirmation = Keys.TransactionType + "=405";
        public const string MerchantReceiptResponse = Keys.AuthorizationStatus + "=42";
        public const string EndOfMessage = Keys.EndOfMessage + "=0";
        public const string CardRemoved = "info:CardRemoved";
        /// <summary>
        /// No "=" is inserted, so the text is "chipCardInserted" followed directly by "99".
        /// </summary>
        public const string CardInserted = "chipCardInserted" + Keys.EndOfMessage;
        /// <summary>
        /// Concatenates to "R_approved99=0".
        /// </summary>
        public const string TransactionApproved = "R_approved" + Keys.EndOfMessage + "=0";
        public const string VoidTransactionApproved = "info:R_CancelApproved";
        public const string VoidTransactionDeclined = "info:cancel_declined";
        public const string TransactionCancelled = "info:cancelled";
        public const string InvalidRequestReceived = "info:InvalidReq";
        public const string AuthCode = "info:R_authCode";
        public const string RemoveCard = "info:plsRemoveCard";
    }

    public class BaseResponse
    {
        /// <summary>
        /// Static, so one value is shared by all code in the process, not stored per response.
        /// </summary>
        public static string TransactionType { get; set; }

    }
}
