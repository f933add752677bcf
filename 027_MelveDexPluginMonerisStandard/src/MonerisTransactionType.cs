/*
 * Holds transaction type names as string constants, covering device setup (initialization,
 * pairing, tip enablement, PED code download), card reads, batch close and open totals, receipts,
 * and payments such as purchase, preauth, completion, correction, refund, cashback and surcharge.
 */
namespace MelveDex.Plugin.Moneris.Standard
{
    public class MonerisTransactionType
    {
        public const string Init = "initialization";
        public const string Pair = "pair";
        public const string Unpair = "unpair";
        public const string EnableTipPercentage = "tipPercentageEnablement";
        public const string EnableTipAmount = "tipAmountEnablement";
        public const string CardRead = "cardRead";
        public const string EncryptedCardRead = "encryptedCardRead";
        public const string BatchClose = "batchClose";
        public const string OpenTotal = "openTotal";
        /// <summary>
        /// The constant's name differs from its value, pedCodeDownload.
        /// </summary>
        public const string UpdatePedCode = "pedCodeDownload";
        public const string Purchase = "purchase";
        public const string PreAuth = "preauth";
        /// <summary>
        /// The value is the bare word "completion", with no preauth prefix.
        /// </summary>
        public const string PreAuthCompletion = "completion";
        public const string PurchaseCorrect = "purchaseCorrection";
        public const string Refund = "refund";
        public const string GetReceipt = "getReceipt";
        public const string Cashback = "cashback";
        public const string Surcharge = "surcharge";
    }
}
