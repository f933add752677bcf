/*
 * Command and reply names for the terminal's text protocol. Entries ending in "()" are complete
 * commands, while the others are prefixes that get a JSON body or a bracketed argument appended;
 * Error is compared against the header of incoming replies.
 */
namespace MelveDex.Plugin.NetworkInternational
{
    class Header
    {
        public static string Connect = "connect()";
        public static string GetServerInfo = "getServerInfo()";
        public static string GetTransactionAndTypes = "getTransactionAndTypes()";
        public static string StartTransaction = "startTransaction";
        public static string CancelTransaction = "cancelTransaction()";
        public static string GetStatus = "getStatus()";
        public static string UpdatePed = "updatePed()";
        public static string GetResult = "getResult";
        public static string Report = "report";
        public static string UpdateTransaction = "updateTransaction";
       
        public static string Error = "error";
    }
}
