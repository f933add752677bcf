/*
 * Zero-based positions of the fields in an OCBC receipt-printing message. PrintingDataLength at 9
 * comes before ResponseCode at 10, and PrintingData is last, at 11.
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class ReceiptIndexOf
    {
        internal const int STX = 0;
        internal const int DataLength = 1;
        internal const int SenderIndicator = 2;
        internal const int TransactionType = 3;
        internal const int MessageVersion = 4;
        internal const int POSDateTime = 5;
        internal const int POSID = 6;
        internal const int HostNumber = 7;
        internal const int BlockNumber = 8;
        internal const int PrintingDataLength = 9;
        internal const int ResponseCode = 10;
        internal const int PrintingData = 11;
    }
}
