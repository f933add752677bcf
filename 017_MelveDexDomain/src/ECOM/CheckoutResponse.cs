/*
 * Carries the outcome of a checkout: the customer, the resulting payment and card, a Status and
 * message, and the raw JSON request text. The constructor creates Customer, Payment and Card, so
 * they are non-null until a caller replaces them, while Status keeps its enum default.
 */
namespace MelveDex.Domain.ECOM
{
    public class CheckoutResponse
    {
        public Customer Customer { get; set; }
        public Payment Payment { get; set; }
        public Card Card { get; set; }
        public Status Status { get; set; }
        public string Message { get; set; }
        public string JsonRequest { get; set; }
        
        public CheckoutResponse()
        {
            Customer = new Customer();
            Payment = new Payment();
            Card = new Card();
        }
        
        /// <summary>
        /// The card is printed through Card.ToString, which masks the token itself. JsonRequest is
        /// written exactly as stored.
        /// </summary>
        public override string ToString()
        {
            return $"[CheckoutResponse: " +
                   $"Customer={Customer}; " +
                   $"Payment={Payment}; " +
                   $"Card={Card}; " +
                   $"Status={Status}; " +
                   $"Message={Message}; " +
                   $"JsonRequest={JsonRequest}]";
        }
        
        /// <summary>
        /// Each nested object uses its own multi-line PrettyPrint, and a null nested object prints
        /// as empty text because of the ?. operator.
        /// </summary>
        public string PrettyPrint()
        {
            return $"[CheckoutResponse: \n" +
                   $"   Customer={Customer?.PrettyPrint()}; \n" +
                   $"   Payment={Payment?.PrettyPrint()}; \n" +
                   $"   Card={Card?.PrettyPrint()}; \n" +
                   $"   Status={Status}; \n" +
                   $"   Message={Message}; \n" +
                   $"   JsonRequest={JsonRequest}]";
        }
    }
}
