/*
 * Returns a customer's card together with a Status and message. Customer and Card are created
 * empty by the constructor, so a response that nobody fills in still prints and dereferences
 * without null checks. Card.ToString keeps the token masked in both print forms.
 */
namespace MelveDex.Domain.ECOM
{
    public class PaymentMethodResponse
    {
        public Customer Customer { get; set; }
        public Card Card { get; set; }
        public Status Status { get; set; }
        public string Message { get; set; }
        
        public PaymentMethodResponse()
        {
            Customer = new Customer();
            Card = new Card();
        }
        
        public override string ToString()
        {
            return $"[PaymentMethodResponse: " +
                   $"Customer={Customer}; " +
                   $"Card={Card}; " +
                   $"Status={Status}; " +
                   $"Message={Message};]";
        }
        
        public string PrettyPrint()
        {
            return $"[PaymentMethodResponse: \n" +
                   $"   Customer={Customer?.PrettyPrint()}; \n" +
                   $"   Card={Card?.PrettyPrint()}; \n" +
                   $"   Status={Status}; \n" +
                   $"   Message={Message};]";
        }
    }
}
