/*
 * Names each kind of remote call with a fixed string, several of them slash-separated paths;
 * IDal.SendAsync takes such a request type string.
 */
namespace MelveDex.Plugin.RazorPay.Constants
{
    internal static class RequestType
    {
        public const string Pay = "pay";
        public const string Refund = "payment/unified/refund";
        public const string Void = "payment/void";
        public const string Status = "status";
        public const string Cancel = "cancel";
        public const string GetLastTrans = "txn/details";
        public const string GetReceipt = "ca/portal/fetch/data";
    }
}
