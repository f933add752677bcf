/*
 * Groups the inputs of a checkout: who pays, how much, in which currency, with which stored card
 * token and tender type. The constructor creates an empty Customer, so callers can set its fields
 * in place without a null check.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Domain.ECOM
{
    public class CheckoutRequest
    {
        public Customer Customer { get; set; }
        public decimal Amount { get; set; }
        public CurrencyCode CurrencyCode { get; set; }
        public string CardToken { get; set; }
        public TenderType TenderType { get; set; }
        
        public CheckoutRequest()
        {
            Customer = new Customer();
        }
        
        /// <summary>
        /// Customer, amount and currency are printed, and the card token is never printed. A token
        /// of any length, or null, shows as the same sixteen asterisks.
        /// </summary>
        public override string ToString()
        {
            return "[CheckoutRequest: " +
                   $"Customer={Customer}; " +
                   $"Amount={Amount}; " +
                   $"CurrencyCode={CurrencyCode}; " +
                   $"CardToken=****************]";
        }
        
        public string PrettyPrint()
        {
            return "[CheckoutRequest: \n" +
                   $"    Customer={Customer?.PrettyPrint()}; \n" +
                   $"    Amount={Amount}; \n" +
                   $"    CurrencyCode={CurrencyCode}; \n" +
                   $"    CardToken= **************** ]";
        }
    }
}
