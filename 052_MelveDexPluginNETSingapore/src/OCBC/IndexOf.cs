/*
 * Zero-based positions of the fields in an OCBC transaction message, running from 0 to 24 with no
 * gaps. Positions 0 to 4 are the same as in ReceiptIndexOf and ReportIndexOf, and from 5 on the
 * three layouts differ, so ResponseCode sits at 7 here, at 10 in receipts and at 9 in reports.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class IndexOf
    {
        internal const int STX = 0;
        internal const int DataLength = 1;
        internal const int SenderIndicator = 2;
        internal const int TransactionType = 3;
        internal const int MessageVersion = 4;
        internal const int ECN = 5;
        internal const int Amount = 6;
        internal const int ResponseCode = 7;
        internal const int MerchantID = 8;
        internal const int TerminalID = 9;
        internal const int PAN = 10;
        internal const int CardExpDate = 11;
        internal const int ApprovalCode = 12;
        internal const int CardLabel = 13;
        internal const int RRN = 14;
        internal const int TimeStamp = 15;
        internal const int BatchNumber = 16;
        internal const int CardType = 17; //Card Scheme
        internal const int CardholderName = 18;
        internal const int SignatureRequired = 19;
        internal const int EntryMode = 20;
        internal const int TerminalRefNumber = 21;
        internal const int RedemptionAmount = 22; //Redeemed Amount
        internal const int NetAmount = 23;
        internal const int AdditionalData = 24;
    }
}
