/*
 * Maps five credit term kinds to the display strings they carry, as static fields that any code in
 * the assembly can read.
 */
namespace Ixdara.Israel.Standard.COM.Objects
{
    internal class CreditTermString
    {
        internal static string Regular = "Regular Term";
        internal static string Special = "Special Term (Adif / +30)";
        internal static string Debit = "Debit";
        internal static string CreditInstallments = "Credit Installment";
        internal static string Installments = "Installment";
    }
}
