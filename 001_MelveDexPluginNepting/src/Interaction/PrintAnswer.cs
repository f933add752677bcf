/*
 * Records whether customer and merchant receipts should print; both flags start false, so nothing
 * prints unless set.
 */
namespace MelveDex.Plugin.Nepting.Interaction
{
    internal class PrintAnswer
    {
        public PrintAnswer()
        {
            PrintCustomerReceipt = false;
            PrintMerchantReceipt = false;
        }

        public bool PrintCustomerReceipt { get; set; }
        public bool PrintMerchantReceipt { get; set; }
    }
}
