/*
 * Property classes for a nested wallet token: GooglePayToken holds a PaymentMethod, whose
 * DigitalWallet holds Details and then a Token with API version numbers and PaymentMethodData. The
 * class names repeat those in the ApplePay namespace, so code using both must qualify them by
 * namespace.
 */
namespace MelveDex.Domain.ECOM.Wallets.GooglePay
{
    public class GooglePayToken
    {
        public string Country { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
    }

    public class PaymentMethod
    {
        public string Type { get; set; }
        public DigitalWallet DigitalWallet { get; set; }
    }
    
    public class Details
    {
        public Token Token { get; set; }
    }

    public class DigitalWallet
    {
        public string Type { get; set; }
        public Details Details { get; set; }
    }

    public class Info
    {
        public string CardNetwork { get; set; }
        public string CardDetails { get; set; }
    }

    public class Token
    {
        public int ApiVersionMinor { get; set; }
        public int ApiVersion { get; set; }
        public PaymentMethodData PaymentMethodData { get; set; }
    }

    public class TokenizationData
    {
        public string Type { get; set; }
        public string Token { get; set; }
    }
}
