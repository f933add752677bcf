/*
 * Two-character field identifiers for NETS messages, mixing digits and letters such as "01", "9E"
 * and "CN". They are separate from OCBC.FieldCode, which uses different codes for the same field,
 * so TVR is "9E" here but "TR" there. Compare them as exact strings, because case and digit order
 * both matter.
 */
namespace MelveDex.Plugin.NETSingapore.NETS
{
    static class FieldCode
    {
        internal const string ApprovalCode = "01";
        internal const string ResponseText = "02";
        internal const string TransactionDate = "03";
        internal const string TransactionTime = "04";
        internal const string TerminalID = "16";
        internal const string CardNumber = "30";
        internal const string CardExpiryDate = "31";
        internal const string TransactionAmount = "40";
        internal const string ServiceFee = "41";
        internal const string CashbackAmount = "42";
        internal const string BatchNumber = "50";
        internal const string STAN = "65";
        internal const string LoyaltyTypeCredit = "93";
        internal const string LoyaltyInfo = "94";
        internal const string TVR = "9E";
        internal const string InvoiceNumber = "9H";
        internal const string POSID = "9I";
        internal const string CardType = "9M";
        internal const string SchemeCategory = "9Q";
        internal const string TransactionID = "A1";
        /// <summary>
        /// The field tag "CN" is not a card entry value; the values carried in this field are the
        /// "10", "20" and "30" listed in the CardEntryMode class.
        /// </summary>
        internal const string CardEntryMode = "CN";
        internal const string MerchantInfo = "D0";
        internal const string MerchantID = "D1";
        internal const string CardIssuerName = "D2";
        internal const string RRN = "D3"; //Retrieval Reference Number
        internal const string CardholderName = "D6";
        internal const string ProcessingGateway = "D7";
        internal const string CardDescription = "D8";
        internal const string HostResponseCode = "HC";
        internal const string EnhancedERN = "HD";
        /// <summary>
        /// R0 and R1 are two consecutive response message fields, kept apart from ResponseText
        /// "02".
        /// </summary>
        internal const string ResponseMessage1 = "R0";
        internal const string ResponseMessage2 = "R1";
        internal const string ReceiptTextFormat = "RP";
        /// <summary>
        /// The L-prefixed codes hold loyalty details, along with POSMessages (L5) and CardName
        /// (L7).
        /// </summary>
        internal const string LoyaltyProgramName = "L1";
        internal const string LoyaltyType = "L2";
        internal const string LoyaltyRedemption = "L3";
        internal const string LoyaltyBalance = "L4";
        internal const string POSMessages = "L5";
        internal const string CardName = "L7";
        internal const string LoyaltyProgramExpDate = "L8";
        internal const string LoyaltyMessage = "L9";
        internal const string OfflineTransaction = "O1";
        internal const string TransactionType = "T2";
    }
}
