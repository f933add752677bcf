/*
 * Names five credit term kinds by integer code, as assembly-internal static fields, so callers
 * avoid bare numbers.
 */
namespace Ixdara.Israel.Standard.COM.Objects
{
    internal class IxdaraCreditTerm
    {
        internal static int Regular = 1;
        internal static int IsraCredit = 2;
        internal static int Immediate = 3;
        internal static int Credit = 6;
        internal static int Installments = 8;
    }
}
