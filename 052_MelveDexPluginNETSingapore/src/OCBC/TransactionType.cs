/*
 * OCBC transaction type codes as ASCII bytes, some with string forms.
 */
using System;

namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class TransactionType
    {
        /// <summary>
        /// Each byte is the ASCII code of the character in its trailing comment, so 48 is '0' and
        /// must stay in step with PurchaseString.
        /// </summary>
        internal const byte Purchase = 48; //0
        internal const string PurchaseString = "0";
        internal const byte Installment = 49; //1
        internal const string InstallmentString = "1";
        internal const byte Void = 52; //4
        internal const string VoidString = "4";
        internal const byte Refund = 53; //5
        internal const string RefundString = "5";
        internal const byte Settlement = 83; //S
        internal const byte PrintReceipt = 86; //V
    }
}
