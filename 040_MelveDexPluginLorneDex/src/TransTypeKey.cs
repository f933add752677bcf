/*
 * Holds the transaction type codes, as strings, for sales, refunds, pre-authorisations and their
 * cancellations, store and POS totals and end of day, the last-operation lookup and DCC sale.
 */
namespace MelveDex.Plugin.LorneDex
{
    internal static class TransTypeKey
    {
        internal const string Sale = "1";
        internal const string Refund = "2";
        internal const string PreAuthorization = "4";
        internal const string ConfirmPreAuth = "5";
        /// <summary>
        /// Each cancel code is its operation's code plus 10: Sale 1 becomes 11, Refund 2 becomes
        /// 12, PreAuthorization 4 becomes 14 and ConfirmPreAuth 5 becomes 15.
        /// </summary>
        internal const string CancelSale = "11";
        internal const string CancelRefund = "12";
        internal const string CancelPreAuth = "14";
        internal const string CancelConfirmation = "15";
        internal const string StoreTotal = "22";
        internal const string POSTotal = "23";
        /// <summary>
        /// The end-of-day codes are the total codes plus 10: StoreTotal 22 becomes 32 and POSTotal
        /// 23 becomes 33.
        /// </summary>
        internal const string StoreEndOfDay = "32";
        internal const string POSEndOfDay = "33";
        internal const string LastOperationData = "42";
        internal const string DCCSale = "46";
    }
}
