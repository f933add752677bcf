using Adyen.Model.TerminalApi;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    /// <summary>
    /// Service to handle all the Enum Parsing for Switch
    /// </summary>
    internal class EnumParsingService : IEnumParsingService
    {
        private readonly IPluginLogger _pluginLogger;

        public EnumParsingService(IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Parses the ErrorConditionType and returns the byMelveDex AuthorizationStatus enum
        /// </summary>
        /// <param name="authStatus"></param>
        /// <returns></returns>
        public AuthorizationStatus GetAuthStatus(ErrorConditionType? authStatus)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"EnumParsingService.GetAuthStatus() - authStatus={authStatus}");

            // A missing error condition counts as authorized, so a null here means the terminal
            // reported no failure.
            if (!authStatus.HasValue) return AuthorizationStatus.Approved;

            // Codes are grouped by kind of failure: local aborts and cancels give Cancelled,
            // unreachable device, service or host give TerminalOffline, and card or permission
            // refusals give Declined.
            switch (authStatus)
            {
                case ErrorConditionType.Aborted:
                case ErrorConditionType.Busy:
                case ErrorConditionType.Cancel:
                case ErrorConditionType.NotFound:
                    return AuthorizationStatus.Cancelled;
                case ErrorConditionType.UnavailableDevice:
                case ErrorConditionType.UnavailableService:
                case ErrorConditionType.UnreachableHost:
                    return AuthorizationStatus.TerminalOffline;
                case ErrorConditionType.NotAllowed:
                case ErrorConditionType.InvalidCard:
                case ErrorConditionType.WrongPIN:
                    return AuthorizationStatus.Declined;
                // Any condition not listed, including ones added to the library later, falls back
                // to Declined rather than to a success status.
                default:
                    // For all types not known
                    return AuthorizationStatus.Declined;
            }
        }

        /// <summary>
        /// Parses the Adyen.Model.PaymentType to MelveDex.TransactionType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public TransactionType GetTransactionType(PaymentType type)
        {
            // Only Refund and Normal have a mapping; every other payment type, such as a pre-auth,
            // comes back as Unknown.
            switch (type)
            {
                case PaymentType.Refund:
                    return TransactionType.Refund;
                case PaymentType.Normal:
                    return TransactionType.Purchase;
                default:
                    return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Parses the Adyen.Model.Verification array and returns the first known value as MelveDex.VerificationMethod enum
        /// </summary>
        /// <param name="methodArray"></param>
        /// <returns></returns>
        public EFTVerificationMethod GetVerificationMethod(string[] methodArray)
        {
            // A null or empty array means the terminal reported no verification, so this returns
            // Unknown rather than throwing.
            if (methodArray == null || methodArray.Length == 0)
            {
                return EFTVerificationMethod.Unknown;
            }

            // Only the first entry is read and it is compared without regard to case, so
            // "offlinePin" and "OFFLINEPIN" give the same result; later entries are never
            // inspected.
            switch (methodArray[0].ToUpper())
            {
                case "OFFLINEPIN":
                    return EFTVerificationMethod.OfflinePIN;
                case "SIGNATURECAPTURE":
                    return EFTVerificationMethod.Signature;
                case "CLESS_CHIP":
                    return EFTVerificationMethod.CNP;
                default:
                    return EFTVerificationMethod.Unknown;
            }
        }

        /// <summary>
        /// Parses the Adyen.Model.PaymentInstrumentData.EntryMode array and returns one of the valid VerificationMethods in order of importance
        /// </summary>
        /// <param name="paymentData"></param>
        /// <param name="online"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        public EFTVerificationMethod GetVerificationMethod(PaymentInstrumentData paymentData, bool online, bool signature)
        {
            if (paymentData == null)
            {
                return EFTVerificationMethod.Unknown;
            }

            // The loop overwrites this on each entry mode, so the last mode listed wins unless
            // Mobile or Scanned returns early.
            var result = EFTVerificationMethod.Unknown;

            // Without card data there are no entry modes to read, so Unknown is returned.
            if (paymentData.CardData == null) return result;

            foreach (var m in paymentData.CardData.EntryMode)
            {
                switch (m)
                {
                    case EntryModeType.Tapped:
                    case EntryModeType.Contactless:
                        result = EFTVerificationMethod.CTL;
                        break;
                    case EntryModeType.MagStripe:
                        result = signature ? EFTVerificationMethod.MagneticStripeAndSignature : EFTVerificationMethod.MagneticStripe;
                        break;
                    case EntryModeType.Keyed:
                    case EntryModeType.Manual:
                        result = EFTVerificationMethod.CNP;
                        break;
                    // Mobile and Scanned return at once, so any entry modes listed after them are
                    // ignored.
                    case EntryModeType.Mobile:
                        return EFTVerificationMethod.Mobile;
                    case EntryModeType.Scanned:
                        return EFTVerificationMethod.Mobile;
                    default:
                        // For any unlisted entry mode, the result depends on the two flags: online
                        // gives the Online variant, otherwise Offline, and signature picks
                        // Signature over PIN.
                        if (online)
                        {
                            result = signature ? EFTVerificationMethod.OnlinePINAndSignature : EFTVerificationMethod.OnlinePIN;
                        }
                        else
                        {
                            result = signature ? EFTVerificationMethod.OfflinePINAndSignature : EFTVerificationMethod.OfflinePIN;
                        }
                        break;
                }
            }
            

            return result;
        }

        /// <summary>
        /// Parses the Adyen.Model.ResultType and byMelveDex.ErrorCondition value and sees if a MelveDex.ResultCode can be returned 
        /// </summary>
        /// <param name="code"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        public ResultCode GetResultCode(ResultType code, ErrorConditionType? errorCode)
        {
            // Any result other than Success counts as Error unless the error condition is one of
            // those listed below.
            switch (code)
            {
                case ResultType.Success:
                    return ResultCode.Success;
                default:
                    // A Cancel, Aborted or Refusal condition means the terminal completed the
                    // exchange with a defined outcome, so the call itself reports Success and the
                    // decline is carried by the authorization status instead.
                    if (!errorCode.HasValue) return ResultCode.Error;
                    else if (errorCode == ErrorConditionType.Cancel || errorCode == ErrorConditionType.Aborted || errorCode == ErrorConditionType.Refusal)
                    {
                        return ResultCode.Success;
                    }
                    return ResultCode.Error;
            }
        }

        /// <summary>
        /// Parses the Adyen.Model.PaymentInstrumentData and returns the byMelveDex.TenderType enumeration
        /// </summary>
        /// <param name="paymentData"></param>
        /// <returns></returns>
        public TenderType GetTenderType(PaymentInstrumentData paymentData)
        {
            if (paymentData == null)
            {
                return TenderType.Unknown;
            }

            // A stored-value account takes precedence over the instrument type, so a gift card
            // read as a card still comes back as GiftCard.
            if (paymentData.StoredValueAccountID != null)
            {
                if (paymentData.StoredValueAccountID.StoredValueAccountType.Equals(StoredValueAccountType.GiftCard))
                {
                    return TenderType.GiftCard;
                }

                // The Other stored-value type is treated as a loyalty card; any other stored-value
                // type falls through to the instrument-type switch.
                if (paymentData.StoredValueAccountID.StoredValueAccountType.Equals(StoredValueAccountType.Other))
                {
                    return TenderType.Loyalty;
                }
            }

            switch (paymentData.PaymentInstrumentType)
            {
                case PaymentInstrumentType.Card:
                case PaymentInstrumentType.Mobile:
                    return TenderType.Credit;
                // Check and Cash are both reported as Cash.
                case PaymentInstrumentType.Check:
                case PaymentInstrumentType.Cash:
                    return TenderType.Cash;
                default:
                    return TenderType.Unknown;
            }
        }
    }
}
