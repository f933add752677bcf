/*
 * Defines fixed text labels and three integer enums: action ids, response codes and status codes.
 * Every enum member has an explicit number, so reordering members leaves their values unchanged,
 * while renumbering one changes which integer it converts to and from. Several names, such as
 * ChangeCard, Declined, CardError and LoginRequired, occur in more than one enum with different
 * numbers. An integer must therefore be read through the enum it came from, because casting it to
 * another enum gives an unrelated member or an unnamed value.
 */
namespace MelveDex.Plugin.Ixdara.UK.Standard.Communication
{
    internal class Constants
    {
        /// <summary>
        /// The labels are lowercase phrases with spaces, and == on C# strings is ordinal and
        /// case-sensitive, so text compared that way must match them exactly.
        /// </summary>
        public const string Contactless = "contactless";
        public const string Swiped = "swiped";
        /// <summary>
        /// The six ICC labels share the "icc " prefix and some share longer prefixes, so only a
        /// full comparison tells them apart.
        /// </summary>
        public const string ICCUnknownReservedCVM = "icc unknown reserved cvm";
        public const string ICCNoCVM = "icc no cvm";
        public const string ICCPinOnly = "icc pin only";
        public const string ICCPinAndSignature = "icc pin and signature";
        public const string ICCFallbackToSignature = "icc fallback to signature";
        public const string ICCFallbackToSwipe = "icc fallback to swipe";
        public const string KeyedCustomerPresent = "keyed customer present";

        /// <summary>
        /// Numbers run from 2 to 78 with gaps. An integer outside the list still casts to ActionIds
        /// without error, and Enum.IsDefined can detect it. Opposing choices mostly sit on
        /// consecutive numbers, such as 3 and 4 for confirming or rejecting a signature.
        /// </summary>
        public enum ActionIds
        {
            ContinueTransaction = 2,
            ConfirmSignature = 3,
            RejectSignature = 4,
            Reprint = 5,
            VoiceReferralAuthorised = 7,
            VoiceReferralRejected = 8,
            Cancel = 12,
            ChangeCard = 19,
            ConfirmAuthCode = 20,
            RejectAuthCode = 21,
            RetryDevice = 24,
            CashbackRequired = 29,
            CashbackNotRequired = 30,
            ReplaceAccount = 34,
            CancelReplaceAccount = 35,
            AccountOnFileRegistrationRequired = 38,
            AccountOnFileRegistrationNotRequired = 39,
            ReconnectToServer = 40,
            AbortReconnectToServer = 41,
            NoTxnValueUpdateRequired = 55,
            TxnValueUpdateRequired = 56,
            MerchantRefEntered = 59,
            AcceptCustomerReceipt = 73,
            RejectCustomerReceipt = 74,
            ContinueWithoutVgis = 78
        }

        /// <summary>
        /// Outcome codes are zero or positive (0, 2, 5, 6, 7, 8) and every other code is negative,
        /// from -1 down to -1000, so the sign alone separates the two groups.
        /// </summary>
        public enum ResponseCodes
        {
            //Successful Transaction
            Success = 0,

            //Referred Transaction
            Referred = 2,

            Declined = 5,
            Authorised = 6,
            RejectedOrReversed = 7,
            CommunicationsFailure = 8,
            /// <summary>
            /// Unspecified (-1) and UnspecifiedError (-30) are distinct values, so a check for one
            /// does not catch the other.
            /// </summary>
            Unspecified = -1,
            InvalidCard = -3,
            CardSchemeNotAccepted = -5,
            ExpiredCard = -9,
            EFTNotConfigured = -21,
            ConfigFileInvalid = -24,
            InvalidChannel = -26,
            TransactionStoreUnavailable = -29,
            UnspecifiedError = -30,
            RequestValueMissing = -40,
            LoginFailed = -78,
            PrintReportFailed = -81,
            InvalidRecord = -83,
            AlreadyLoggedIn = -84,
            LoginRequired = -85,
            NetworkError = -87,
            ServiceNotAllowed = -90,
            CardError = -96,
            /// <summary>
            /// Canceled is -99 here while StatusCodes.Cancelled is 49, and CardError is -96 here
            /// but 96 in StatusCodes.
            /// </summary>
            Canceled = -99,
            EncryptionFailure = -110,
            UnknownTerminal = -113,
            InvalidMerchant = -132,
            CardWaitTimeout = -135,
            Timeout = -139,
            InvalidMerchantStore = -180,
            /// <summary>
            /// The eight MiFare codes form the contiguous block -200 to -207, so one range test
            /// covers all of them.
            /// </summary>
            MiFareUnspecified = -200,
            MiFareUnsupported = -201,
            MiFareInvalidKey = -202,
            MiFareWrongCardDataArea = -203,
            MiFareProcessingError = -204,
            MiFareInvalidUIDRange = -205,
            MiFareEncryptionFailure = -206,
            MiFareEncryptionInvalidKey = -207,
            /// <summary>
            /// GenericError, at -1000, is the lowest member and sits well apart from every other
            /// code.
            /// </summary>
            GenericError = -1000
        }
        /// <summary>
        /// Unknown (-1) is the only negative status; the rest run from 1 upward with gaps, up to
        /// 1101.
        /// </summary>
        public enum StatusCodes
        {
            Unknown = -1,
            WaitingForGratuity = 1,
            GratuityInProgress = 2,
            WaitingForCard = 3,
            SwipeCard = 4,
            CardInserted = 5,
            CardRemoved = 6,
            CardProcessing = 7,
            ChangeCard = 8,
            KeyInCardDetailsEntry = 10,
            WaitingForCashback = 11,
            EnterPin = 12,
            RiskManagementComplete = 13,
            Authorising = 14,
            WaitingForResult = 15,
            AuthReceived = 16,
            PrintingMerchantReceipt = 17,
            VerifySignature = 18,
            ContinueRequired = 19,
            VoiceAuthenticationRequired = 20,
            ConfirmingTransaction = 21,
            Declined = 22,
            FinalResultReceived = 23,
            VoiceReferral = 24,
            RemoveCard = 25,
            DownloadingFile = 28,
            Updating = 29,
            CardDataRetrieval = 31,
            StartingTransaction = 32,
            Downloading = 33,
            RequestingReport = 34,
            ExpiryDateRequired = 36,
            StartDateRequired = 37,
            AVSHouseNumberRequired = 39,
            AVSPostCodeRequired = 40,
            CSCRequired = 41,
            LoginRequired = 45,
            Ready = 46,
            CardNotAccepted = 47,
            Cancelled = 49,
            PrintingCustomerReceipt = 53,
            Initializing = 54,
            TerminalUnavailable = 55,
            CardApplicationSelection = 56,
            RetryDownload = 57,
            RestartAfterUpdate = 58,
            UnsafeDownload = 62,
            UnexpectedLogin = 63,
            RegisterForAccountOnFileDecision = 68,
            WaitingForTokenID = 69,
            DownloadComplete = 74,
            DownloadPreparing = 75,
            ServerConnectionFailed = 76,
            ResumeDownload = 77,
            CardError = 96,
            UpdateTransactionValue = 137,
            InvalidAmount = 145,
            MerchantReferenceRequired = 146,
            EnterAmount = 151,
            ConfirmAuthorisation = 152,
            CardExpired = 153,
            InvalidAccount = 156,
            InvalidCaptureMethod = 157,
            InvalidCardNumber = 158,
            InvalidConfiguration = 159,
            InvalidExpiryDate = 160,
            InvalidTrack2Format = 161,
            InvalidTransactionType = 162,
            KeyedEntryNotAllowed = 163,
            CardSchemeNotRecognised = 165,
            TransactionTypeNotAllowed = 166,
            IncalidCardSecurityCode = 169,
            MerchantReceipt = 170,
            InvalidAuthCode = 171,
            PinBlocked = 173,
            PinTryLimitExceeded = 174,
            CantContinue = 180,
            PromptAuthCode = 185,
            /// <summary>
            /// InvalidAuthCode (171) and InvalidAuthCode2 (186) are separate members, so a check
            /// against one does not match the other.
            /// </summary>
            InvalidAuthCode2 = 186,
            OfflineTxnFailed = 187,
            ContactlessInitSuccess = 190,
            PinEntered = 191,
            CardSwiped = 192,
            Cancelling = 194,
            CardPresented = 195,
            ServerError = 196,
            OptionalDownloadAvailable = 204,
            CardNotRecognised = 205,
            CardSchemeNotAllowed = 206,
            ConnectionFailedDownload = 208,
            SubmittingOfflineTxns = 209,
            OfflineStoreFull = 210,
            VigisReferenceRequired = 211,
            /// <summary>
            /// The barcode statuses occupy the contiguous block 250 to 253.
            /// </summary>
            BarcodeInit = 250,
            BarcpdeResult = 251,
            BarcodeClosed = 252,
            BarcodeScanItem = 253,
            AwaitingKBDCapture = 254,
            AwaitingNFCSmartCard = 255,
            CustomerReceiptRequired = 256,
            OutOfPaperConfirmationRequired = 257,
            CustomerReceipt = 530,
            /// <summary>
            /// Disconnect (1001) and ReportReceipt (1101) sit far above the other statuses, so a
            /// range check on the lower codes leaves them out.
            /// </summary>
            Disconnect = 1001,
            ReportReceipt = 1101
        }
    }
}
