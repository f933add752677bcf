/*
 * Holds the service path segments that RequestUrl appends to the host address, and that are stored
 * as the last transaction type.
 */
namespace MelveDex.Plugin.MELVITO
{
    /// <summary>
    /// Services Name of the transactions
    /// </summary>
    internal class MX51ServiceName
    {
        internal const string Purchase = "purchase";
        internal const string Moto = "moto";
        internal const string Refund = "refund";
        internal const string Settlement = "settlement";
        internal const string SettlementEnq = "settlement_enquiry";
    }
}
