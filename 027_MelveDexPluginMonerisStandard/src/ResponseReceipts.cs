// The reply receipts of the cloud API that the plugin reads (missing from the first commit); the
// members are the fields the plugin's handlers read, as the API names them.
namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    /// Every field is a string exactly as the API sends it, so amounts, dates and TimedOut must be
    /// parsed by whoever reads them.
    /// </summary>
    public class MonerisTransBaseResponseReceipt : MonerisBaseResponseReceipt
    {
        public string TransId { get; set; }
        public string TransDate { get; set; }
        public string TipAmount { get; set; }
        public string TimedOut { get; set; }
        public string SurchargeAmount { get; set; }
        public string ResponseCode { get; set; }
        public string ReceiptId { get; set; }
        public string Pan { get; set; }
        public string EMVCashBackAmount { get; set; }
        public string CvmIndicator { get; set; }
        public string CardType { get; set; }
        public string Amount { get; set; }
    }

    /// <summary>
    /// Declares nothing of its own; only the members of MonerisBaseResponseReceipt are read from
    /// it.
    /// </summary>
    public class CashbackResponseReceipt : MonerisBaseResponseReceipt
    {
    }

    /// <summary>
    /// Like the cashback receipt, it adds no members to the base receipt.
    /// </summary>
    public class SurchargeResponseReceipt : MonerisBaseResponseReceipt
    {
    }

    /// <summary>
    /// Counts and totals come in Host and Device pairs for each transaction kind, all kept as
    /// strings; BatchNumber names the batch they belong to.
    /// </summary>
    public class BatchResponseReceipt : MonerisBaseResponseReceipt
    {
        public string TransTime { get; set; }
        public string TransDate { get; set; }
        public string TerminalId { get; set; }
        public string HostRefundTotal { get; set; }
        public string HostRefundCount { get; set; }
        public string HostPurchaseTotal { get; set; }
        public string HostPurchaseCount { get; set; }
        public string HostPaymentTotal { get; set; }
        public string HostPaymentCount { get; set; }
        public string HostPaymentCorrectionTotal { get; set; }
        public string HostPaymentCorrectionCount { get; set; }
        public string HostCreditCount { get; set; }
        public string HostCorrectionTotal { get; set; }
        public string HostCorrectionCount { get; set; }
        public string DeviceRefundTotal { get; set; }
        public string DeviceRefundCount { get; set; }
        public string DevicePurchaseTotal { get; set; }
        public string DevicePurchaseCount { get; set; }
        public string DevicePaymentTotal { get; set; }
        public string DevicePaymentCount { get; set; }
        public string DevicePaymentCorrectionTotal { get; set; }
        public string DevicePaymentCorrectionCount { get; set; }
        public string DeviceCreditCount { get; set; }
        public string DeviceCorrectionTotal { get; set; }
        public string DeviceCorrectionCount { get; set; }
        public string BatchNumber { get; set; }
    }

    /// <summary>
    /// Carries a ResponseCode and a ReceiptUrl, both left as text.
    /// </summary>
    public class ValidateResponseReceipt : MonerisBaseResponseReceipt
    {
        public string ResponseCode { get; set; }
        public string ReceiptUrl { get; set; }
    }

    /// <summary>Named by GiftCardService's using static line; none of its members is called.</summary>
    internal static class Utils
    {
    }
}
