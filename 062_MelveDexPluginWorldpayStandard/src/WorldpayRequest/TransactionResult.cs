/*
 * Holds two tables of string codes: the results the terminal reports, and the transaction types
 * that RequestConstructor writes into key 2 of each request.
 */
namespace MelveDex.Plugin.Worldpay.Standard.WorldpayRequest
{
    /// <summary>
    /// Codes are strings, so they match received values only by exact text. The numbering has gaps,
    /// such as 6 to 8 and 11 to 15.
    /// </summary>
    static class TransactionResult
    {
        public const string ApprovedOnline = "1";
        public const string ApprovedOffline = "2";
        public const string ApprovedManual = "3";
        public const string DeclinedOnline = "4";
        public const string DeclinedOffline = "5";
        public const string Cancelled = "9";
        public const string TransactionPerformed = "10";
        public const string CaptureCard_DeclinedOnline = "16";
        public const string TerminalRecovery = "17";
        public const string TransactionAborted = "19";
        public const string PreSaleCompleted = "20";
        public const string PreSaleRejected = "21";
        public const string CardNumberNotMatched = "22";
        public const string ExpiryDateNotMatched = "23";
        public const string InvalidTransactionState = "24";
        public const string TransactionNotValidForRequestedOperation = "25";
        public const string InvalidPGTR = "26";
        public const string InvalidMerchant = "27";
        public const string InvalidTerminal = "28";
        public const string MerchantStatusIsNotValid = "29";
        public const string InvalidCardNumber = "30";
        public const string ExpiredCard = "31";
        public const string PreValidCard = "32";
        public const string InvalidIssueNumber = "33";
        public const string InvalidCardExpiryDate = "34";
        public const string InvalidStartDate = "35";
        public const string CardNotAccepted = "36";
        public const string TransactionNotAllowed = "37";
        public const string CashBackNotAllowed = "38";
        public const string StatusBusy = "42";
        public const string StatusNotBusy = "43";
        public const string PinPadIsNotConnected = "44";
        public const string PinPadIsConnected = "45";
        public const string AVSDetailsRequired = "50";
    }

    /// <summary>
    /// These values are the key 2 codes. PreAuthCompletion serves both pre-auth confirmation and
    /// pre-auth cancel, and VoiceAuthentication serves both the accept and reject forms.
    /// Declaration order does not follow numeric order: Cancel "3" comes after TokenRefund "13".
    /// </summary>
    static class TransactionType
    {
        public const string Sale = "0";
        public const string PreAuth = "1";
        public const string PreAuthCompletion = "2";
        public const string TokenSale = "12";
        public const string TokenRefund = "13";
        public const string Cancel = "3";
        public const string Refund = "20";
        public const string PrintLastMerchantReceipt = "22";
        public const string PrintLastCuromerReceipt = "23";
        public const string Ping = "24";
        public const string GetLastTransaction = "35";
        public const string GetXReport = "36";
        public const string GetZReport = "37";
        public const string VoiceAuthentication = "400";
        public const string SignatureVerification = "401";
        public const string CashbackConfirmation = "405";
    }
}
