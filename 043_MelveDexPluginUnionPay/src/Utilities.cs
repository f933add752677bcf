/*
 * Holds the fixed codes exchanged with the terminal, plus two generated values. RequestItems
 * supplies the codes that RequestHandler writes into requests, and ResponseItems supplies the
 * codes that ResponseHandler compares replies against.
 */
namespace MelveDex.Plugin.UnionPay
{
    static class RequestItems
    {

        /// <summary>
        /// Current local date as yyyyMMdd, recomputed on every read.
        /// </summary>
        public static string TransactionDate
        {
            get
            {
                return System.DateTime.Now.ToString("yyyyMMdd");
            }
        }

        /// <summary>
        /// Creates a new Random on each read; the upper bound of Next is exclusive, so values run
        /// from 100 to 998.
        /// </summary>
        public static string Verification {
            get{
                var rand = new System.Random();
                return rand.Next(100, 999).ToString();
            }

        }

        /// <summary>
        /// RequestHandler sets QRCode for QR requests and BankCard for bank-card transaction
        /// lookups.
        /// </summary>
        public static class ApplicationType
        {
            public const string BankCard = "00";
            public const string QRCode = "01";
        }

        /// <summary>
        /// Of these codes, RequestHandler uses Payment, Void, Refund, Reprint, Settlement and
        /// GetTransaction.
        /// </summary>
        public static class UMSTransactionType
        {
            public const string Payment = "00";
            public const string Void = "01";
            public const string Refund = "02";
            public const string Balance = "03";
            public const string Reprint = "04";
            public const string CheckIn = "05";
            public const string Settlement = "06";
            public const string ReprintSettlement = "07";
            public const string GetTransaction = "10";
        }
    }

    class ResponseItems
    {
        /// <summary>
        /// Card type codes, mapped to TenderType by ResponseHandler.GetTenderType.
        /// </summary>
        public static class CardType
        {
            public const string Credit = "00";
            public const string Debit = "01";
            public const string Other = "02";
        }

        public static class InstiutionID
        {
            public const string Alipay = "OZFB";
            public const string Wechat = "WXZF";
            public const string UnionPay = "YLSM";
        }

        /// <summary>
        /// Success is "0" while ReportSuccess is "00". ProcessResponse compares against the literal
        /// "00", and ValidateZReportResponse compares against ReportSuccess.
        /// </summary>
        public static class ResponseCode
        {
            public const string Success = "0";
            public const string ReportSuccess = "00";
            public const string UserCanceled = "XY";
            public const string OriginalTransactionDoesNotExist = "Y4";
            public const string CommunicationNotSuccessful = "Y5";
            public const string MessageError = "Y6";
            public const string HostNetworkError = "XO";
            public const string Recover = "M5";
            public const string NeedRecover = "Z0";
        }

        /// <summary>
        /// Single-character status codes read by GetAuthStatus and GetResponseCode in
        /// ResponseHandler.
        /// </summary>
        public static class TransactionStatus
        {
            public const string Success = "0";
            public const string Timeout = "1";
            public const string Voided = "2";
            public const string Refunded = "3";
            public const string Reversed = "4";
            public const string Failed = "5";
        }
    }
}
