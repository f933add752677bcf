/*
 * Holds a payment's amount, transaction ID and currency, nested in the checkout and refund
 * messages. Both printers use the current culture for the decimal, so 12.50 prints as 12,50 under
 * a comma-decimal culture.
 */
namespace MelveDex.Domain.ECOM
{
    public class Payment
    {
        public decimal Amount { get; set; }
        public string TransactionID { get; set; }
        public CurrencyCode CurrencyCode { get; set; }
        public override string ToString()
        {
            return $"[Payment: " +
                   $"Amount={Amount}; " +
                   $"TransactionID={TransactionID}; " +
                   $"CurrencyCode={CurrencyCode}]";
        }
        
        public string PrettyPrint()
        {
            return $"[Payment: \n" +
                   $"   Amount={Amount}; \n" +
                   $"   TransactionID={TransactionID}; \n" +
                   $"   CurrencyCode={CurrencyCode}]";
        }
    }
}
