/*
 * Names nine transaction kinds by integer code as assembly-internal static fields; the codes are
 * not consecutive, so compare against these fields rather than computing one code from another.
 */
namespace Ixdara.Israel.Standard.COM.Objects
{
    internal class IxdaraTransactionType
    {
        internal static int Charge = 1;
        internal static int Unloading = 2;
        internal static int ForcedTransaction = 3;
        internal static int Cashback = 6;
        internal static int Cash = 7;
        internal static int StandingOrder = 11;
        internal static int BalanceCheck = 30;
        internal static int Refund = 53;
        internal static int Loading = 55;
    }
}
