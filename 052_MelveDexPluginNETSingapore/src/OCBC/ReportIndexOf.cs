/*
 * Zero-based positions of the fields in an OCBC report message, matching the receipt layout up to
 * HostNumber at 7. After that come a Reserved slot at 8, ResponseCode at 9 and ReportData at 10.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class ReportIndexOf
    {
        internal const int STX = 0;
        internal const int DataLength = 1;
        internal const int SenderIndicator = 2;
        internal const int TransactionType = 3;
        internal const int MessageVersion = 4;
        internal const int POSDateTime = 5;
        internal const int POSID = 6;
        internal const int HostNumber = 7;
        internal const int Reserved = 8;
        internal const int ResponseCode = 9;
        internal const int ReportData = 10;
    }
}
