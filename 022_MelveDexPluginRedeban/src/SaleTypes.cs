/*
 * Short numeric codes for credit, debit and reversal sales.
 */
namespace MelveDex.Plugin.Redeban
{
    static class SaleTypes
    {
      internal const short Credit = 1;
      internal const short Debit = 2;
      internal const short Reversal = 3;
    }
}
