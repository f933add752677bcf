/*
 * Holds the fields kept for recovering the last transaction; the constructor starts every string
 * empty and the tip at zero, never null.
 */
namespace MelveDex.Plugin.MultiPay.Standard {
    internal class RecoveryTransactionData
    {
        public RecoveryTransactionData()
        {
            TransactionId = string.Empty;
            CurrencyCode = string.Empty;
            CardNumber = string.Empty;
            TipAmount = decimal.Zero;
        }

        public string TransactionId { get; set; }
        public string CurrencyCode { get; set; }
        public string CardNumber { get; set; }
        public decimal TipAmount { get; set; }
    }
}
