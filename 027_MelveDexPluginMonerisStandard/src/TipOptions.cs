/*
 * Holds two-letter string codes that choose whether tips are taken and how.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class TipOptions
    {
        public const string ByDollarAmount = "TB";
        public const string Disabled = "TF";
        public const string ByPercentage = "TC";
        public const string ByAmountOrPercentage = "TH";
    }
}
