/*
 * Two-digit NETS transaction types: plain purchase or purchase with cashback.
 */
namespace MelveDex.Plugin.NETSingapore.NETS
{
    static class NETSTransactionType
    {
        internal const string Purchase = "01";
        internal const string PurchaseWithCashback = "02";
    }
}
