/*
 * Two timeout constants of 2000 and the largest allowed amount, a twelve-digit decimal of nines.
 */
namespace MelveDex.Plugin.Redeban
{
    internal static class RedebanConstants
    {
        internal const short purchAddTimeout = 2000;

        internal const short voidAddTimeout = 2000;

        internal static readonly decimal maxAllowedAmount = 999999999999m;
    }
}
