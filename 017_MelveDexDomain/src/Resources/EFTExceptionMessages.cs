/*
 * Fixed English messages for failed payment operations: request and response parsing, purchases,
 * refunds, voids, the pre-auth steps, reports, verifications, QR, gift card and token calls. As
 * constants, their text is compiled into every caller, so a change needs those callers rebuilt.
 */
namespace MelveDex.Domain.Resources
{
    public static class EFTExceptionMessages
    {
        /// <summary>
        /// Parsing failures are split by direction: this message is for the outgoing request, and
        /// ResponseParseFailed is for the terminal's reply.
        /// </summary>
        public const string RequestParseFailed = "Could not parse the request";
        /// <summary>
        /// Text for having no active session, the condition that SessionResponse.NoSessionStarted
        /// also names.
        /// </summary>
        public const string NoSession = "No active session";
        public const string TransactionNotFound = "Transaction not found";
        public const string ResponseParseFailed = "Could not parse the response from the terminal";
        public const string UnexpectedResult = "Unexpected result received";
        public const string UnexpectedData = "Unexpected data received";
        /// <summary>
        /// Plain timeout text; TimeoutTransactionCancelled at the end also states that the
        /// transaction was cancelled.
        /// </summary>
        public const string Timeout = "Transaction timed out while waiting";
        /// <summary>
        /// The NotSupported pair states that a capability is absent, while the Exception pair
        /// further down states that an attempt at the same call failed.
        /// </summary>
        public const string GetLastTransactionNotSupported = "Get last transaction is not supported";
        public const string GetLastRawTransactionNotSupported = "Get last raw transaction is not supported";
        public const string RequestArgument = "Request parameter invalid";
        /// <summary>
        /// One message per transaction kind, following the TransactionType members Purchase, Refund
        /// and Void and the PreAuth family.
        /// </summary>
        public const string PurchaseException = "Could not complete the purchase";
        public const string RefundException = "Could not complete the refund";
        public const string VoidException = "Could not void the transaction";
        public const string PreAuthException = "Could not complete the pre-auth";
        public const string UpdatePreAuthException = "Could not update the pre-auth";
        public const string CancelPreAuthException = "Could not cancel the pre-auth";
        public const string FinalizePreAuthException = "Could not finalize the pre-auth";
        public const string GetLastTransactionException = "Could not get last transaction";
        public const string GetLastRawTransactionException = "Could not get last raw transaction data";
        public const string GetTransactionException = "Could not get the transaction";
        public const string GetRawTransactionException = "Could not get the raw transaction data";
        /// <summary>
        /// Named for the X and Z reports listed in ReceiptType.
        /// </summary>
        public const string XReportException = "Could not complete X-report";
        public const string ZReportException = "Could not complete Z-report";
        public const string ConfirmVoiceAuthException = "Could not complete voice authentication";
        public const string VerificationException = "Could not complete the verification";
        public const string GetTokenSubscriptionException = "Could not get token for subscription";
        public const string PairException = "Could not pair with the terminal";
        public const string SignatureVerificationException = "Could not verify the signature";
        public const string VoiceAuthException = "Could not verify the signature";
        public const string AmountConfirmException = "Could not confirm the amount";
        /// <summary>
        /// QR counterparts of the purchase, refund and void messages above.
        /// </summary>
        public const string QRPurchaseException = "Could not complete the QR purchase";
        public const string QRRefundException = "Could not complete the QR refund";
        public const string QRVoidException = "Could not void the QR transaction";
        /// <summary>
        /// Generic fallback text that names no particular operation.
        /// </summary>
        public const string UnableToProcessRequest = "Unable to process the request";
        public const string GetCardDataException = "Could not get card data";
        public const string GetCardDetailsException = "Could not get card details";
        public const string OfflinePurchaseException = "Could not complete the offline purchase";
        public const string CancelException = "Could not cancel the transaction";
        public const string ReprintLastException = "Could not get or print out the last receipt";
        public const string PingException = "Could not get Ping result";
        public const string SignatureCaptureException = "Could not Capture Signature";
        public const string SendTransactionDetailsException = "Could not send transaction details";
        public const string SetTransactionTypeException = "Could not set transaction type";
        /// <summary>
        /// Gift card lifecycle messages: activate, add value, balance, close and deactivate.
        /// </summary>
        public const string ActivateGiftCardException = "Could not activate gift card";
        public const string AddValueGiftCardException = "Could not add value to gift card";
        public const string BalanceInquiryGiftCardException = "Could not get balance of gift card";
        public const string GiftCardCloseCardException = "Could not close gift card";
        public const string GiftCardDeactivateException = "Could not deactivate gift card";
        /// <summary>
        /// Named for CreateTokenAsync, the only method IStoredCredential declares.
        /// </summary>
        public const string CreateTokenException = "Could not create Token";
        public const string TimeoutTransactionCancelled = "Timeout occurred - Transaction was cancelled";
    }
}
