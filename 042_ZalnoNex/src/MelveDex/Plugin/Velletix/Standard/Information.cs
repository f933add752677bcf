/*
 * Translates an integer status or reason code into one of the Message strings, and returns an
 * empty string for any code it does not map.
 */
using ZalnoNex;

namespace MelveDex.Plugin.Velletix.Standard
{
    internal class Information
    {
        /// <summary>
        /// Pure lookup with no state; ManagerInfo passes the numeric value of a ReasonCode enum
        /// here, so those enum values must equal these case labels for a message to be found.
        /// </summary>
        public static string GetMessage(int code)
        {
            // Mapped codes are -1 and 1 to 85 except 0, 3, 9 and 11; those gaps, and anything
            // below -1 or above 85, reach the default branch.
            switch (code)
            {
                // -1 is the only negative code with its own message; -2 or lower returns an empty
                // string.
                case -1:
                    return Message.Unknown;
                case 1:
                    return Message.TransactionStarted;
                // Example: GetMessage(2) yields Message.PresentCard, while GetMessage(3) yields an
                // empty string because 3 has no case.
                case 2:
                    return Message.PresentCard;
                case 4:
                    return Message.CardPresented;
                case 5:
                    return Message.CardNotAccepted;
                case 6:
                    return Message.SelectAcquirerID;
                case 7:
                    return Message.RemoveCard;
                // 8 is followed directly by 10; a code of 9 has no case and returns empty.
                case 8:
                    return Message.PaymentRequired;
                case 10:
                    return Message.CardRemoved;
                // 12 to 19 come in pairs, a prompt code followed by its completed counterpart,
                // first for gratuity and then for charity amounts and decisions.
                case 12:
                    return Message.GratuityDecision;
                case 13:
                    return Message.GratuityDecisionMade;
                case 14:
                    return Message.GratuityAmount;
                case 15:
                    return Message.GratuityAmountEntered;
                case 16:
                    return Message.CharityAmount;
                case 17:
                    return Message.CharityAmountEntered;
                case 18:
                    return Message.CharityDecision;
                case 19:
                    return Message.CharityDecisionMade;
                case 20:
                    return Message.CardValidationFail;
                // 21 to 26 likewise pair each request or check with its completion code.
                case 21:
                    return Message.AuthorizationRequest;
                case 22:
                    return Message.AuthorizationRequestComplete;
                case 23:
                    return Message.SignatureVerification;
                case 24:
                    return Message.SignatureVerificationComplete;
                case 25:
                    return Message.AVSandCSCResult;
                case 26:
                    return Message.AVSandCSCResultComplete;
                // 27 to 38 cover payment outcomes: authorized, not authorized, referred, voided,
                // reversed and completed.
                case 27:
                    return Message.CompletedAsAuthorized;
                case 28:
                    return Message.PaymentAuthorized;
                case 29:
                    return Message.CompletedAsNotAuthorized;
                case 30:
                    return Message.VoiceReferral;
                case 31:
                    return Message.VoiceReferralResult;
                case 32:
                    return Message.PaymentNotAuthorized;
                case 33:
                    return Message.PaymentVoided;
                case 34:
                    return Message.RequestingReversal;
                case 35:
                    return Message.ReversalComplete;
                case 36:
                    return Message.ProcessingPayment;
                case 37:
                    return Message.Completed;
                case 38:
                    return Message.PaymentCompletedAsVoid;
                case 39:
                    return Message.GettingReceipt;
                case 40:
                    return Message.TransactionReceipt;
                // 41 ReadyForNext is followed by 42 to 47, which mix card-detail failure, device
                // connectivity and payment start codes.
                case 41:
                    return Message.ReadyForNext;
                case 42:
                    return Message.CardDetailsFail;
                case 43:
                    return Message.PaymentDeviceConnectivity;
                case 44:
                    return Message.PaymentDeviceConnected;
                case 45:
                    return Message.StartedPayment;
                case 46:
                    return Message.VoiceReferralInvalid;
                case 47:
                    return Message.CardIdentified;
                // 48 and 49 form another prompt and completion pair, for PIN entry.
                case 48:
                    return Message.EnterPin;
                case 49:
                    return Message.PinEntered;
                // 50 and 51 are ICC failure codes; 52 and 53 concern inserting or not presenting a
                // card.
                case 50:
                    return Message.ICCRestartFail;
                case 51:
                    return Message.ICCContinueFail;
                case 52:
                    return Message.InsertCard;
                case 53:
                    return Message.NoCardPresented;
                case 54:
                    return Message.DataBaseNotAvailable;
                case 55:
                    return Message.NetworkError;
                case 56:
                    return Message.RecordSubmissionNeeded;
                case 57:
                    return Message.ServiceError;
                case 58:
                    return Message.PaymentRejected;
                case 59:
                    return Message.CardholderConfirm;
                case 60:
                    return Message.CardholderConfirming;
                case 61:
                    return Message.MagneticStripeFallback;
                // 61 to 64 deal with magnetic stripe fallback, contactless start-up and the
                // contact requirement.
                case 62:
                    return Message.ContactlessStarting;
                case 63:
                    return Message.ContactlessStarted;
                case 64:
                    return Message.ContactRequired;
                case 65:
                    return Message.FailedToStartPayment;
                case 66:
                    return Message.PaymentNeedsToBeConfirmed;
                case 67:
                    return Message.PaymentDecisionResult;
                // 68 to 71 are the refusal codes for keyed, swiped and contact entry and for too
                // many attempts.
                case 68:
                    return Message.KeyedNotAllowed;
                case 69:
                    return Message.SwipeNotAllowed;
                case 70:
                    return Message.ContactNotAllowed;
                case 71:
                    return Message.TooManyAttempts;
                case 72:
                    return Message.Processing;
                case 73:
                    return Message.ElectronicReceiptDecision;
                case 74:
                    return Message.ElectronicReceiptDecided;
                case 75:
                    return Message.OnlinePINFail;
                case 76:
                    return Message.StorageIssue;
                case 77:
                    return Message.DeviceIssue;
                // 78 to 81 cover the vend decision flow and its failure cases.
                case 78:
                    return Message.VendDecision;
                case 79:
                    return Message.VendDecided;
                case 80:
                    return Message.VendInvalid;
                case 81:
                    return Message.VendFail;
                case 82:
                    return Message.PaymentManagerFail;
                case 83:
                    return Message.ReceiptRequired;
                case 84:
                    return Message.ReceiptPrinted;
                // 85 is the highest mapped code; any larger value falls through to the default.
                case 85:
                    return Message.DeclinedCancel;
                // The empty string signals an unmapped code; callers such as
                // ManagerInfo.GetProgressMessage pass it on unchanged rather than raising an
                // error.
                default:
                    return string.Empty;
            }
        }
    }
}
