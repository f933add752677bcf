/*
 * Holds the string and numeric codes that the terminal web service uses in its JSON: host response
 * codes, transaction type names and terminal status numbers. The response handler compares a
 * reply's response code and transaction type against the string constants here. The request
 * handler writes the transaction type constants into the request body. All string codes are
 * compared as exact, case-sensitive strings, so a reply must use the same letter case as these
 * constants to match.
 */
namespace Dalmero.Weblink.PAX.Standard.Com.Objects
{
    /// <summary>
    /// Two-character host response codes, numeric ones first and then letter-prefixed groups. When
    /// a transaction reply carries a response code, the response handler acts on Approval and Error
    /// only; any other value, listed here or not, falls through and is copied into the EFT message
    /// as text.
    /// </summary>
    internal static class DalmeroResponseCode
    {
        /// <summary>
        /// Approval makes the response-code check return at once, after which the reply's
        /// TransApproved and TransCancelled flags decide the outcome.
        /// </summary>
        public const string Approval = "00";
        public const string ReferToCardIssuer = "01";
        public const string InvalidMerchantOrServiceProvider = "03";
        public const string PickupCard = "04";
        /// <summary>
        /// The response-code check does not act on DoNotHonor; a decline with this code reaches the
        /// till through the reply's approval flags, with the code recorded in the EFT message.
        /// </summary>
        public const string DoNotHonor = "05";
        /// <summary>
        /// This is the only code that throws, and it is reported as UnexpectedResultReceived.
        /// </summary>
        public const string Error = "06";
        public const string PickUpCardSpeciaCondition = "07";
        public const string HonorWithId = "08";
        /// <summary>
        /// The code check does not single out a partial approval, so whether it counts as approved
        /// depends only on the reply's TransApproved flag.
        /// </summary>
        public const string PartialApproval = "10";
        public const string VIPApproval = "11";
        public const string InvalidTransaction = "12";
        public const string InvalidTransactionAmount = "13";
        public const string InvalidAccountNumber = "14";
        public const string InvalidIssuer = "15";
        public const string ReEnterTransaction = "19";
        public const string NoActionTaken = "21";
        public const string UnableToLocate = "25";
        public const string FileIsTemporarilyUnavailable = "28";
        public const string FormatError = "30";
        public const string NoCreditAccount = "39";
        public const string PickupLostCard = "41";
        public const string PickupStolenCard = "43";
        /// <summary>
        /// StolenCard and PickupStolenCard share the value 43, so a reply with that code equals
        /// both constants and the two cannot be told apart.
        /// </summary>
        public const string StolenCard = "43";
        public const string ClosedAccount = "46";
        public const string InsufficientFunds = "51";
        public const string NoCheckingAccount = "52";
        public const string NoSavingsAccount = "53";
        public const string ExpiredCard = "54";
        public const string IncorrectPin = "55";
        public const string TransNotPermittedToCardholder = "57";
        public const string TransNotAllowedAtTerminal = "58";
        public const string SuspectedFraud = "59";
        public const string ExceedsWithdrawalAmountLimit = "61";
        public const string RestrictedCard = "62";
        public const string SecurityViolation = "63";
        public const string TransactionDoesNotFulfillAMLRequirement = "64";
        public const string AdditionalCustomerAuthRequired = "65";
        public const string PinDataRequired = "70";
        public const string PinNotChanged = "71";
        public const string PinTriesExceeded = "75";
        public const string NoMatchOnTransactionId = "76";
        public const string TransactionMatchReversalDataInconsistent = "77";
        public const string CardNotProperlyUnblocked = "78";
        public const string TransactionReversed = "79";
        public const string CreditIssuerUnavailable = "80";
        public const string DebitTransactionAllowed = "81";
        public const string AuthenticationInterrupted = "82";
        public const string InvalidAuthoriationLifeCycle = "84";
        public const string NotDeclined = "85";
        public const string CannotVerifyPin = "86";
        public const string CashbackNotAllowed = "87";
        public const string CryptogaphicFailure = "88";
        public const string UnacceptablePin = "89";
        public const string IssuerUnavailable = "91";
        public const string UnableToRouteTransaction = "92";
        public const string TransactionCannotBeCompleted = "93";
        public const string DuplicateTransmissionDetected = "94";
        public const string SystemError = "96";
        /// <summary>
        /// 1A is the only code that starts with a digit and ends with a letter; the codes after it
        /// start with a letter and are listed in groups by that letter.
        /// </summary>
        public const string AdditionalCustomerIdRequired = "1A";
        public const string UserCannotBeAuthenticated = "A1";
        public const string InvalidCategoryCode = "A2";
        public const string InvalidId = "A3";
        public const string InvalidMessageId = "A4";
        public const string InvalidCardNumber = "A5";
        public const string InvalidCardExpirationDate = "A6";
        public const string InvalidMessageUtc = "A7";
        public const string InvalidCurrency = "A8";
        public const string InvalidAmount = "A9";
        public const string InvalidMessageType = "AA";
        public const string InvalidTransactionType = "AB";
        public const string InvalidCardType = "AC";
        public const string Invalid3DSecureData = "AD";
        public const string WrongCardVDValue = "AE";
        public const string InvalidCardVerificationData = "AF";
        public const string InvalidAddressVerificationData = "AG";
        public const string InvalidCashbackAmount = "AH";
        public const string InvalidAdditionalData = "AI";
        public const string InvalidCard = "AJ";
        public const string InvalidTransactionDate = "AK";
        public const string InvalidCardSequuenceNumber = "AL";
        public const string InvalidTerminalCapabilityType = "AM";
        public const string InvalidTransactionTime = "AN";
        public const string InvalidTransactionXid = "AO";
        public const string InvalidAuthorizationCode = "AP";
        public const string InvalidTrack2 = "AQ";
        public const string Invalid3DSecureElectronicCommerceField = "AR";
        public const string InvalidIccCard = "AS";
        public const string ConnectionToGatewayTempUnavailable = "AV";
        public const string TimeOut = "AW";
        public const string BlockedByFirewall = "AX";
        public const string UnexpectedError = "AY";
        public const string InvalidInputData = "AZ";
        public const string MerchantIdNotFound = "M0";
        public const string MchantAccountClosed = "M1";
        public const string TerminalIdNotFound = "M2";
        public const string TerminalClosed = "M3";
        /// <summary>
        /// C# needs distinct member names, so these two carry a 2; their values M4 and M5 differ
        /// from A2 and A8, which bear the same base names.
        /// </summary>
        public const string InvalidCategoryCode2 = "M4";
        public const string InvalidCurrency2 = "M5";
        public const string MissingCVV2orCVC2 = "M6";
        public const string MerchantNotRegisteredforVisa = "M8";
        public const string MerchantNotRegisteredforAmex = "M9";
        public const string TransactionNotPermittedAtTerminal = "MA";
        public const string AgreementAndTerminalAreNotRelated = "MB";
        public const string InvalidProcessorId = "MC";
        public const string InvalidMerchantData = "MD";
        public const string SubMerchantAccountClosed = "ME";
        public const string ForceStopSTIP = "N0";
        public const string CashServiceNotAvaiable = "N3";
        public const string CashbackRequestExceedsIssuerLimit = "N4";
        public const string DeclineForCVV2Failure = "N7";
        public const string TransactionAmountExceedsPreAuthApprovalAmount = "N8";
        public const string StopPaymentOrder2 = "R0";
        public const string RevocationOfAuthorization3 = "R1";
        /// <summary>
        /// RevocationOfAuthorization3 and RevocationOfAllAuthorization3 both hold R1, so a reply of
        /// R1 matches either constant.
        /// </summary>
        public const string RevocationOfAllAuthorization3 = "R1";
        public const string UnableToLocatePreviousMessage = "T0";
        public const string ReversalDataInconsistentWithOriginalMessage = "T1";
        public const string AuthorizationAlreadyFinalized = "T2";
        public const string DuplicateTransaction = "T3";
        public const string UnableToConfirmOnlinePin = "T4";
        public const string InitiationreasonMissingOrInvalid = "T5";
        public const string InitiatorMissingOrInvalid = "T6";
        public const string DDCNotAllowedOnCard = "T7";
        public const string SCAExemtionFailedValidation = "T8";
        public const string TransStatusNotAllowedForTransaction = "T9";
        public const string UnsupportedBIN = "TA";
        public const string AcquirerDeclinedSCAExemption = "TB";
        public const string NoNeedToReverse = "TC";
        public const string CardAuthenticationFailed = "Q1";
        /// <summary>
        /// ForwardToIssuer and ForwardToIssuer2 have different values, XA and XD, so a test for a
        /// forward must check both.
        /// </summary>
        public const string ForwardToIssuer = "XA";
        public const string ForwardToIssuer2 = "XD";
        public const string UnableToGoOnline = "Z3";
    }

    /// <summary>
    /// Transaction type names as they are sent and received on the wire. The request handler sends
    /// SALE for a purchase, REFUND for a refund and REVERSAL for any other request, and the
    /// response handler maps these back to the till's transaction types.
    /// </summary>
    internal static class DalmeroTransactionType
    {
        public const string Sale = "SALE";
        public const string Refund = "REFUND";
        public const string Reversal = "REVERSAL";
        /// <summary>
        /// The request handler never sends Cashback; it sends a purchase with cashback as SALE with
        /// a cashback amount. A reply typed CASHBACK is still mapped to a purchase.
        /// </summary>
        public const string Cashback = "CASHBACK";
    }

    /// <summary>
    /// Numbered terminal status codes, each given an explicit value from 1 to 67 in declaration
    /// order with no gaps. No member is 0, so a zero-initialised value of this enum matches no
    /// name.
    /// </summary>
    internal enum DalmeroStatusCode
    {
        TransactionStarted = 1,
        TransactionApproved = 2,
        TransactionDeclined = 3,
        CardTypeMSR = 4,
        MSRTransactionDeclined = 5,
        CardTypeEMV = 6,
        CardTypeCTLS = 7,
        CTLSTransactionDeclined = 8,
        CardTypeManual = 9,
        TransactionCancelled = 10,
        TransactionReferred = 11,
        TransactionFinished = 12,
        GetCardScreenDisplay = 13,
        ManualPanScreenDisplayed = 14,
        PinRequestedOffline = 15,
        PinRequestedOnline = 16,
        HostApproved = 17,
        DeferredAuth = 18,
        ReversalApproved = 19,
        ReversalDeclined = 20,
        /// <summary>
        /// TransactionDeclined2 (21) is a separate value from TransactionDeclined (3), so a test
        /// for a decline by number must check both.
        /// </summary>
        TransactionDeclined2 = 21,
        CardUserCancelled = 22,
        GENAC2Failed = 23,
        PrinterGeneralError = 24,
        PrinterOutOfPaper = 25,
        AmountHigh = 26,
        AmountLow = 27,
        CardBlocked = 28,
        CardExpired = 29,
        CardTypeNotAllowed = 30,
        InvalidCardNumber = 31,
        PinInvalidRetry = 32,
        PinInvalidLastTry = 33,
        CashbackTooHigh = 34,
        PinCvmRequired = 35,
        SignatureCvmRequired = 36,
        LocallyDeclined = 37,
        HostDeclined = 38,
        IssuerDeclined = 39,
        IssuerUnavailable = 40,
        UpdateInProgressError = 41,
        UpdateRequiredError = 42,
        ReversalNotPossibleError = 43,
        TransactionTypeNotAllowed = 44,
        LoginFailed = 45,
        ChipUnreadable = 46,
        ChipAppUnsupportedPleaseSwipe = 47,
        ChipRidUnsupportedPleaseSwipe = 48,
        ChipInvalidPleaseSwipe = 49,
        ChipNotAllowedPleaseSwipe = 50,
        ChipDetectedPleaseInsert = 51,
        ChipDetectedPleaseInsertOrForceFallback = 52,
        InsertOrSwipeCard = 53,
        MagneticStripUnreadable = 54,
        MagneticStripeInvalid = 55,
        MagneticStripeNotAllowed = 56,
        ManualInputInvalid = 57,
        ManualInputInvalidLenght = 58,
        ManualInputInvalidDate = 59,
        CashbackOnlyAllowedOnline = 60,
        TransactionOnlyAllowedOnline = 61,
        ApprovalCodeInvalid = 62,
        PasswordInvalid = 63,
        CloseBatchRequired = 64,
        CloseBatchNotRquired = 65,
        TechnicalError = 66,
        HardwareError = 67,
    }
}
