/*
 * Sale-type codes for IniciarTransaccion; refunds and voids both use Reversal.
 */
namespace MelveDex.Plugin.Transbank.Standard
{
    internal static class SaleTypes
    {
        internal static short Credit = 1;
        internal static short Debit = 2;
        internal static short Reversal = 3;
    }
}
