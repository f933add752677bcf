/*
 * Holds account type names as string constants; note that CreditCard's value contains a space.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class AccountType
    {
        public const string Default_ = "Default";
        public const string Chequing = "Chequing";
        public const string Savings = "Savings";
        public const string CreditCard = "Credit Card";
        public const string Unknown = "Unknown";
    }
}
