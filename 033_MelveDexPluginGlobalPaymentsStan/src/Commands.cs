/*
 * Groups the fixed string codes exchanged with the payment terminal as constant classes, so
 * request builders and reply parsers concatenate and compare the same literals. RequestHandler
 * starts each request with a TransactionType code and appends PrintStatus.OK to the print code.
 * ResponseHandler matches reply values against TransactionStatus, TransactionCardType and
 * TransactionType to map them onto domain enums. Codes are compared as exact strings, so width
 * matters: "0" and "00" are different codes.
 */
namespace MelveDex.Plugin.GlobalPayments.Standard
{
    internal class CardEntryMode
    {
        public const string MagneticStripe = "0";
        public const string InsertChip = "1";
        public const string TapContactless = "2";
        public const string ManualEntry = "3";
        public const string ChipFallbackToSwipe = "4";
        public const string ChipFallbackToManual = "5";
        public const string CardNotPresentManual = "6";
    }

    internal class CardNotPresent
    {
        public const string NoCardPresent = "0";
        public const string PhoneOrder = "1";
        public const string MailOrder = "2";
        public const string ECommerce = "3";
    }

    internal class CustomerAccountType
    {
        public const string Default = "0";
        public const string Savings = "1";
        public const string Chequing = "2";
    }

    internal class CustomerLanguage
    {
        public const string English = "0";
        public const string French = "1";
        public const string Spanish = "2";
    }

    internal class CustomerVerificationMethod
    {
        public const string NoVerification = "0";
        public const string VerifiedByPin = "1";
        public const string SignatureRequired = "2";
        public const string PinAndSignature = "3";
    }


    /// <summary>
    /// Appended straight after the print transaction code with no separator, so a print
    /// confirmation reads "990".
    /// </summary>
    internal class PrintStatus
    {
        public const string OK = "0";
        public const string NOK = "1";
    }

    internal class TenderTypes
    {
        public const string AllCards = "0";
        public const string Debit = "1";
        public const string Credit = "2";
        public const string Cash = "7";
    }

    /// <summary>
    /// Two-digit values carried by the card type field of a reply; ResponseHandler turns each into
    /// an issuer name and, for some of them, a tender type.
    /// </summary>
    internal class TransactionCardType
    {
        public const string Debit = "00";
        public const string Visa = "01";
        public const string MasterCard = "02";
        public const string Amex = "03";
        public const string DinersClub = "04";
        public const string DiscoverCard = "05";
        public const string JCB = "06";
        public const string UnionPayCard = "07";
        public const string OtherCreditCard = "08";
        public const string GiftCard = "09";
        public const string Cash = "10";
        public const string EBTFoodStamp = "11";
        public const string EBTCashBenefit = "12";
    }

    /// <summary>
    /// Two-digit result codes. ResponseHandler maps the listed ones to Approved, Declined or
    /// Cancelled, and every other code, CommunicationError, BatchEmpty and BatteryLow included, to
    /// TerminalOffline.
    /// </summary>
    internal class TransactionStatus
    {
        public const string Approved = "00";
        public const string PartialApproved = "01";
        public const string DeclinedByAcquirer = "10";
        public const string CommunicationError = "11";
        public const string CancelledByUser = "12";
        public const string TimedOutOnUserInput = "13";
        public const string TransactionNotCompleted = "14";
        public const string BatchEmpty = "15";
        public const string DeclinedByMerchant = "16";
        public const string RecordNotFound = "17";
        public const string TransactionAlreadyVoided = "18";
        public const string InvalidECRParameter = "30";
        public const string BatteryLow = "31";
    }

    /// <summary>
    /// Two-digit codes that open every request string. Replies carry them too, but only Purchase,
    /// PreAuth, Refund, Void and Completion map to a domain transaction type.
    /// </summary>
    internal class TransactionType
    {
        public const string Purchase = "00";
        public const string PreAuth = "01";
        public const string Completion = "02";
        public const string Refund = "03";
        public const string Force = "04";
        public const string Void = "05";
        public const string Settlement = "20";
        public const string AutoSettlement = "21";
        public const string Reprint = "22";
        public const string RecallTransaction = "91";
        public const string Print = "99";
    }
}
