/*
 * Two-digit OCBC codes for how card data was captured. They differ from NETS.CardEntryMode, where
 * chip is "10" instead of "05".
 */
namespace MelveDex.Plugin.NETSingapore.OCBC
{
    static class EntryMode
    {
        internal const string ChipInsert = "05";
        internal const string ContactlessChip = "07";
        internal const string ContactlessMagStripe = "91";
        internal const string MagStripe = "02";
        internal const string FallbackMagStripe = "80";
        internal const string ManualEntry = "01";
        internal const string QRCode = "03";
    }
}
