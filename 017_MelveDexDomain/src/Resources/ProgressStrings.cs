/*
 * Holds fixed English status messages, as compile-time string constants, that describe stages of
 * payment operations such as purchases, refunds, voids, pre-authorizations, gift cards, reports,
 * sessions, pings and tokens. The class keeps no state and has no methods, so callers only read
 * values. Most operations have one constant for sending a request and another for handling its
 * response.
 */
namespace MelveDex.Domain.Resources
{
    /// <summary>
    /// Because these are const, each value is compiled into every assembly that references it, so
    /// changing a text here reaches those callers only after they are rebuilt.
    /// </summary>
    public static class ProgressStrings
    {
        /// <summary>
        /// In each Request/Response pair the two texts differ only in their last word, for example
        /// purchase request against purchase response.
        /// </summary>
        public const string ProcessingPurchaseRequest = "Processing purchase request";
        public const string ProcessingPurchaseResponse = "Processing purchase response";
        public const string ProcessingRefundRequest = "Processing refund request";
        public const string ProcessingRefundResponse = "Processing refund response";
        public const string ProcessingVoidRequest = "Processing void request";
        public const string ProcessingVoidResponse = "Processing void response";
        public const string GettingLastTransaction = "Getting last transaction";
        public const string GettingTransaction = "Getting transaction";
        public const string ProcessingGetTransaction = "Processing Get transaction";
        public const string ProcessingGiftCardActivation = "Processing gift card activation";
        public const string ProcessingGiftCardDeactivation = "Processing gift card deactivation";
        public const string ProcessingGiftCardCancel = "Processing gift card cancel";
        public const string ProcessingGiftCardBalance = "Processing gift card balance";
        public const string ProcessingGiftCardAddValue = "Processing gift card add value";
        /// <summary>
        /// This generic text is not tied to any one operation, unlike the paired constants above.
        /// </summary>
        public const string ProcessingResponse = "Processing response";
        /// <summary>
        /// These three cancel texts cover the start of a cancel attempt and its two possible
        /// outcomes, failure and success.
        /// </summary>
        public const string Canceling = "Canceling";
        public const string CancelFailiure = "Failed to cancel";
        public const string CancelSuccess = "Canceled successfully";
        public const string ProcessingPreAuthRequest = "Processing pre-authorization request";
        public const string ProcessingPreAuthResponse = "Processing pre-authorization response";
        public const string ProcessingFinalizePreAuthRequest = "Processing finalize pre-authorization request";
        public const string ProcessingFinalizePreAuthResponse = "Processing finalize pre-authorization response";
        public const string ProcessingUpdatePreAuthRequest = "Processing update pre-authorization request";
        public const string ProcessingUpdatePreAuthResponse = "Processing update pre-authorization response";
        public const string ProcessingCancelPreAuthRequest = "Processing cancel pre-authorization request";
        public const string ProcessingCancelPreAuthResponse = "Processing cancel pre-authorization response";
        public const string ProcessingCardRead = "Processing card reading";
        public const string ProcessingXReport = "Processing X report";
        public const string ProcessingZReport = "Processing Z report";
        /// <summary>
        /// These three describe the exchange of data rather than a specific operation.
        /// </summary>
        public const string SendingData = "Sending data";
        public const string DataReceived = "Data received";
        public const string Waiting = "Waiting for response";
        public const string ProcessingVerifyingSignature = "Processing signature verification request";
        public const string ProcessingVoiceAuthentication = "Processing voice authentication request";
        public const string ProcessingAmountConfirmation = "Processing amount confirmation request";
        public const string ProcessingAmountConfirmationResponse = "Processing amount confirmation response";
        /// <summary>
        /// This is a separate value from ProcessingPreAuthRequest because its text says pre-auth
        /// rather than pre-authorization, so the two strings are not equal.
        /// </summary>
        public const string ProcessingPreAuth = "Processing pre-auth request";
        public const string ProcessinFinalizePreAuth = "Processing finalize pre-auth request";
        public const string ProcessOfflinePurchase = "Process offline purchase request";
        public const string ProcessingOfflinePurchaseResponse = "Process offline purchase response";
        public const string StartSession = "Starting session";
        public const string FinishSession = "Finishing session";
        public const string ProcessingCreateTokenRequest = "Processing create token request";
        public const string ProcessingCreateTokenResponse = "Processing create token response";
        /// <summary>
        /// The completion text reports success, so it has no failure counterpart among these
        /// constants.
        /// </summary>
        public const string StartPing = "Starting Ping";
        public const string CompletePing = "Ping Successful";
        public const string ProcessingMOTORequest = "Processing MOTO request";
        public const string ProcessingMOTOResponse = "Processing MOTO response";
        public const string ProcessingSettlementRequest = "Processing settlement request";
        public const string ProcessingSettlementResponse = "Processing settlement response";
        /// <summary>
        /// This is separate from the create-token pair above and has no matching response constant.
        /// </summary>
        public const string ProcessingTokenRequest = "Processing token request";
    }
}
