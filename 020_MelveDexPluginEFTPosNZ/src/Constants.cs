/*
 * Three-letter transaction type codes for the EFTPosNZ terminal messages. EFT stores and compares
 * PURCHASE, CASH and REFUND against the last-transaction record in LocalStore; the other codes are
 * kept here next to them.
 */
namespace MelveDex.Plugin.EFTPosNZ
{
    /// <summary>
    /// Holds constants used in EFTPosNZ plugin 
    /// for example different transaction type names and constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// GetTransactionAsync and GetLastTransactionAsync treat PURCHASE and CASH the same way and
        /// replay both through PurchaseAsync.
        /// </summary>
        public const string PURCHASE = "PUR";
        public const string CASH = "CSH";
        /// <summary>
        /// RefundAsync saves this code directly as the last transaction type, whatever request
        /// string was built.
        /// </summary>
        public const string REFUND = "REF";
        public const string DISPLAY_PROMPT = "DSP";
        public const string SETTLEMENT_ENQUIRY = "ENQ";
        public const string SETTTLEMENT_CUTOVER = "SET";
        public const string TERMINAL_TOTALS = "TOL";
        public const string REPRINT = "REP";
        public const string LOGON = "LOG";
        public const string CANCEL = "CAN";
        public const string SIGNATURE_AUTH = "SIG";
        public const string ERROR = "ERR";
        public const string OPEN_TAB_STORE = "OTS";
        public const string OPEN_TAB_STORE_MANUAL_PAN = "OTM";
        public const string OPEN_TAB_RECALL = "OTR";
        public const string OPEN_TAB_DELETE = "OTD";
        public const string ASK = "ASK";
        public const string PRINT = "PRP";
        public const string POLL = "POL";

    }
}
