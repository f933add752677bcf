/*
 * Result codes as two-digit strings, with Approved the only one named as a success. Because they
 * are text, "0" and "00" are different values and only "00" equals Approved. Several meanings
 * appear twice under different codes, such as Declined as "25" and Declined2 as "51", so a check
 * for one meaning may need both constants. Codes not listed, such as "04", have no named constant.
 */
namespace MelveDex.Plugin.NetworkInternational.Communication.Objects
{
    public static class PEDResultCode
    {
        public const string Approved = "00";
        public const string CallIssuer = "01";
        public const string CallIssuer2 = "02";
        public const string InvalidMerchant = "03";
        public const string DoNotHonor = "05";
        public const string InvalidTransaction = "12";
        public const string InvalidAmount = "13";
        public const string InvalidCard = "14";
        public const string RetryTransaction = "19";
        public const string Declined = "25";
        public const string FormatError = "30";
        public const string UnsupportedTransaction = "31";
        public const string CallLC = "41";
        public const string CallCC = "43";
        public const string Declined2 = "51";
        public const string ExpiredCard = "54";
        public const string IncorrectPin = "55";
        public const string TransactionNotAllowed = "58";
        public const string PerformContactTransaction = "65";
        public const string TransactionUnavailable = "74";
        public const string InvalidAmount2 = "78";
        public const string InvalidTerminal = "89";
        public const string AuthTimedOut = "91";
        public const string AlreadyVoided = "94";
        public const string TransactionCanceled = "95";
        public const string DeclinedOffline = "96";
        public const string SignatureMismatch = "97";
        public const string CardRemoved = "98";
        public const string Error = "99";
    }
}
