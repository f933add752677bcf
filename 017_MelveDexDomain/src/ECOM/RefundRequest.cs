/*
 * Describes a refund against a Payment for a Customer, with a currency and card token, and the
 * constructor creates the Payment and the Customer. CurrencyCode here is separate from
 * Payment.CurrencyCode, and nothing in this class keeps the two equal.
 */
namespace MelveDex.Domain.ECOM
{
    public class RefundRequest
    {
        public Payment Payment { get; set; }
        public Customer Customer { get; set; }
        public CurrencyCode CurrencyCode { get; set; }
        public string CardToken { get; set; }
        
        public RefundRequest()
        {
            Customer = new Customer();
            Payment = new Payment();
        }
        
        /// <summary>
        /// The token is replaced by a fixed sixteen-asterisk mask, and Payment and Customer print
        /// through their own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"[RefundRequest: " +
                   $"Payment={Payment}; " +
                   $"Customer={Customer}; " +
                   $"CurrencyCode={CurrencyCode}; " +
                   $"CardToken=****************]";
        }
        
        public string PrettyPrint()
        {
            return $"[RefundRequest: \n" +
                   $"    Payment={Payment?.PrettyPrint()}; \n" +
                   $"    Customer={Customer?.PrettyPrint()}; \n" +
                   $"    CurrencyCode={CurrencyCode}; \n" +
                   $"    CardToken= **************** ]";
        }
    }
}
