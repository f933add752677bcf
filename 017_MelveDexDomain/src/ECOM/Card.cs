/*
 * Holds a tokenized card, as carried by the checkout and payment-method responses, and renders it
 * for logs. ToString and PrettyPrint print every field except CardToken, which is always shown as
 * a fixed run of ten asterisks, whatever its length and even when it is null.
 */
namespace MelveDex.Domain.ECOM
{
    public class Card
    {
        public string MaskedCardNumber { get; set; }
        public string CardToken { get; set; }
        public string CardExpiryDate { get; set; }
        public string CardIssuer { get; set; }
        
        public override string ToString()
        {
            return "[Card: " +
                   $"MaskedCardNumber={MaskedCardNumber}; " +
                   $"CardToken= **********; " +
                   $"CardExpiryDate={CardExpiryDate}; " +
                   $"CardIssuer={CardIssuer}]";
        }
        
        public string PrettyPrint()
        {
            return "[Card: \n" +
                   $"   MaskedCardNumber={MaskedCardNumber}; \n" +
                   $"   CardToken= **********; \n" +
                   $"   CardExpiryDate={CardExpiryDate}; \n" +
                   $"   CardIssuer={CardIssuer}]";
        }
    }
}
