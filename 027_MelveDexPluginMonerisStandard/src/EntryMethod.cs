/*
 * Holds short string codes for card entry methods and cashback permission.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class EntryMethod
    {
        public const string SwipedInserted = "";
        public const string ManualEntered = "M";
        public const string CashbackAllowed = "B";
    }
}
