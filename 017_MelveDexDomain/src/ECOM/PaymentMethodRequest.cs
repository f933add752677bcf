/*
 * Wraps a single Customer as the body of a payment-method request. The constructor creates that
 * Customer so callers can fill it in place, and both printers delegate to the customer's own
 * formatting.
 */
namespace MelveDex.Domain.ECOM
{
    public class PaymentMethodRequest
    {
        public Customer Customer { get; set; }
        
        public PaymentMethodRequest()
        {
            Customer = new Customer();
        }
        
        public override string ToString()
        {
            return $"[PaymentMethodRequest: " +
                   $"Customer={Customer};]";
        }
        
        public string PrettyPrint()
        {
            return $"[PaymentMethodRequest: \n" +
                   $"   Customer={Customer?.PrettyPrint()};]";
        }
    }
}
