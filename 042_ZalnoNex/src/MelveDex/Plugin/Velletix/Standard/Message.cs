/*
 * Holds the fixed status and prompt texts for a card payment, grouped by stage: transaction start,
 * card presentation, gratuity, charity, authorisation and completion, then failures, connectivity
 * and device prompts. Each text is a public static string field that callers read directly by
 * name. Nothing in this class decides which message applies to a given event; the code reading a
 * status makes that choice.
 */
namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// The fields are static but neither const nor readonly, so an assignment anywhere replaces the
    /// text for every later reader in the process. The class keeps no other state.
    /// </summary>
    internal class Message
    {
        // Defaults
        public static string Unknown = "The status is unknown";

        // Transaction Status
        public static string TransactionStarted = "Transaction started";

        // Card Details - opportunity
        public static string PresentCard = "Please present card";
        /// <summary>
        /// CardNotAccepted asks for a new card instead of reporting an end to the transaction.
        /// RemoveCard and CardRemoved form a prompt and its matching outcome.
        /// </summary>
        public static string CardPresented = "Card presented";
        public static string CardNotAccepted = "Presented card not accepted. Please insert a new card.";
        public static string SelectAcquirerID = "Select the required acquirer ID";
        public static string RemoveCard = "Please remove card";
        public static string PaymentRequired = "Transaction successfully started";
        public static string CardRemoved = "Card was removed";

        // Gratuity
        public static string GratuityDecision = "Waiting for a gratuity decision";
        /// <summary>
        /// Each waiting prompt in the gratuity and charity groups has a past-tense partner for when
        /// the answer arrives. For example, GratuityAmount is followed by GratuityAmountEntered.
        /// Gratuity and charity each have one pair for a decision and one pair for an entered
        /// amount.
        /// </summary>
        public static string GratuityDecisionMade = "Gratuity decision provided";
        public static string GratuityAmount = "Waiting for gratuity amount to be entered";
        public static string GratuityAmountEntered = "Gratuity amount entered";

        // Charity
        public static string CharityAmount = "Waiting for a charitable donation amount to be entered";
        public static string CharityAmountEntered = "Charitable donation amount entered";
        public static string CharityDecision = "Waiting for a charitable donation decision";
        public static string CharityDecisionMade = "Charitable donation decision provided";

        // Authorisation
        public static string CardValidationFail = "Card validation failure";        
        /// <summary>
        /// AuthorizationRequestComplete only says the request was made. Approval or refusal is
        /// reported by CompletedAsAuthorized or CompletedAsNotAuthorized.
        /// </summary>
        public static string AuthorizationRequest = "Requesting payment authorization";
        public static string AuthorizationRequestComplete = "Payment authorization requested";
        public static string SignatureVerification = "Waiting for signature verification";
        public static string SignatureVerificationComplete = "Signature verification decision provided";
        public static string AVSandCSCResult = "Waiting for the card acceptor to verify the AVS/CSC result";
        public static string AVSandCSCResultComplete = "AVS/CSC verification decision provided";
        /// <summary>
        /// CompletedAsAuthorized, PaymentAuthorized and Completed (below) all hold "Payment
        /// authorized". A reader of the screen cannot tell which of them was shown. Editing one
        /// field does not change the other two.
        /// </summary>
        public static string CompletedAsAuthorized = "Payment authorized";
        public static string PaymentAuthorized = "Payment authorized";
        /// <summary>
        /// CompletedAsNotAuthorized and PaymentNotAuthorized hold the same text. PaymentVoided and
        /// PaymentCompletedAsVoid also match each other.
        /// </summary>
        public static string CompletedAsNotAuthorized = "Payment not authorized";
        public static string VoiceReferral = "Waiting for a voice referral to be performed";
        public static string VoiceReferralResult = "Voice referral result provided";
        public static string PaymentNotAuthorized = "Payment not authorized";
        public static string PaymentVoided = "Payment voided";
        public static string RequestingReversal = "Payment reversal requested";
        public static string ReversalComplete = "Payment reversal complete";
                               
        public static string ProcessingPayment = "Processing payment";
        public static string Completed = "Payment authorized";
        public static string PaymentCompletedAsVoid = "Payment voided";
        /// <summary>
        /// GettingReceipt and TransactionReceipt differ only in naming a payment receipt or a
        /// transaction receipt.
        /// </summary>
        public static string GettingReceipt = "Getting payment receipt";
        public static string TransactionReceipt = "Getting transaction receipt";
        public static string ReadyForNext = "Ready for next transaction";

        /// <summary>
        /// Failure and connectivity messages. The ones that say to contact Velletix, or to check the
        /// network, point staff to where the fault probably lies rather than offering a retry.
        /// </summary>
        public static string CardDetailsFail = "Failed to retrieve card details";
        /// <summary>
        /// This is the wait and verified pair for reaching the cardholder payment device.
        /// DeviceIssue, further down, reports a cancellation caused by a communication problem with
        /// that device.
        /// </summary>
        public static string PaymentDeviceConnectivity = "Waiting for connectivity to the cardholder payment device";
        public static string PaymentDeviceConnected = "Connectivity to cardholder payment device verified";
        public static string StartedPayment = "Payment started";
        public static string VoiceReferralInvalid = "Supplied voice referral credentials are invalid";
        public static string CardIdentified = "Card identified";
        /// <summary>
        /// EnterPin and PinEntered cover PIN entry on the device. OnlinePINFail below reports a
        /// failure to obtain an online PIN.
        /// </summary>
        public static string EnterPin = "Waiting for cardholder to enter their PIN";
        public static string PinEntered = "Pin entry complete";
        public static string ICCRestartFail = "Failed to restart the ICC payment";
        public static string ICCContinueFail = "Failed to continue the ICC payment";
        public static string InsertCard = "Insert card into card reader";
        public static string NoCardPresented = "No card presented";
        /// <summary>
        /// DataBaseNotAvailable, ServiceError and FailedToStartPayment all send staff to Velletix
        /// support. NetworkError sends them to check the local internet connection.
        /// </summary>
        public static string DataBaseNotAvailable = "Database not available and needs to be checked. Contact Velletix for support";
        public static string NetworkError = "Service connectivity needing to be checked. Check network connection to internet";
        public static string RecordSubmissionNeeded = "Direct transaction record submission needs to be performed";
        public static string ServiceError = "Error in payment service. Contact Velletix for support";
        public static string PaymentRejected = "Payment amount details rejected by cardholder";
        public static string CardholderConfirm = "Confirm the payment amount details";
        public static string CardholderConfirming = "Payment amount details decision provided";
        public static string MagneticStripeFallback = "Swipe payment card";
        public static string ContactlessStarting = "Contactless payment starting";
        public static string ContactlessStarted = "Contactless payment started";
        /// <summary>
        /// ContactRequired and KeyedNotAllowed hold identical text, so staff see the same prompt in
        /// both cases. SwipeNotAllowed narrows the request to insertion only. ContactNotAllowed
        /// widens it to insert, swipe or manual entry.
        /// </summary>
        public static string ContactRequired = "Please insert or swipe card";
        public static string FailedToStartPayment = "Failed to start payment. Contact Velletix for support";
        public static string PaymentNeedsToBeConfirmed = "Payment needs to be confirmed by the card acceptor";
        public static string PaymentDecisionResult = "Payment result decision provided";
        public static string KeyedNotAllowed = "Please insert or swipe card";
        public static string SwipeNotAllowed = "Please insert card";
        public static string ContactNotAllowed = "Please insert, swipe or manually enter card";
        public static string TooManyAttempts = "Too many card attempts";
        public static string Processing = "Processing";
        public static string ElectronicReceiptDecision = "Waiting for electronic receipt decision";
        public static string ElectronicReceiptDecided = "Electronic receipt decision provieded";
        public static string OnlinePINFail = "Failed to obtain online PIN";
        /// <summary>
        /// StorageIssue, DeviceIssue, VendFail and DeclinedCancel all report that the transaction
        /// is being cancelled, and each names a different cause.
        /// </summary>
        public static string StorageIssue = "Transaction is being cancelled due to a payment storage issue";
        public static string DeviceIssue = "Transaction is being cancelled due to a cardholder payment device communication issue";
        public static string VendDecision = "Waiting for vend decision";
        public static string VendDecided = "Vend decision provided";
        public static string VendInvalid = "Vend decision details invalid";
        public static string VendFail = "Cancelling due to vend failure";
        public static string PaymentManagerFail = "Payment manager failed to initialize";
        /// <summary>
        /// ReceiptRequired and ReceiptPrinted form a wait and done pair, and both tie the receipt
        /// to an incorrect PIN.
        /// </summary>
        public static string ReceiptRequired = "Receipt printing required due to incorrect PIN";
        public static string ReceiptPrinted = "Payment receipt printed due to incorrect PIN";
        public static string DeclinedCancel = "Cancelling due to declined payment";
    }
}
