/*
 * Two-digit string codes for how a card was read: chip, contactless or swipe.
 */
namespace MelveDex.Plugin.NETSingapore.NETS
{
    static class CardEntryMode
    {
        internal const string Chip = "10";
        internal const string Contactless = "20";
        internal const string Swipe = "30";
    }
}
