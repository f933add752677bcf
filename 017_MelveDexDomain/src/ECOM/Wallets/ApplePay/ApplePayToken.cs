/*
 * Property classes that mirror a nested wallet token: ApplePayToken holds a PaymentMethod, whose
 * DigitalWallet holds Details, whose Token carries the PaymentData block with its Header, plus
 * Card display info and a transaction identifier.
 */
namespace MelveDex.Domain.ECOM.Wallets.ApplePay
{
    public class ApplePayToken
    {
        public string Description { get; set; }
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

    public class Token
    {
        public PaymentData PaymentData { get; set; }
        /// <summary>
        /// Although named PaymentMethod, this property is typed Card, not the PaymentMethod class
        /// declared in this namespace.
        /// </summary>
        public Card PaymentMethod { get; set; }
        public string TransactionIdentifier { get; set; }
    }

    public class DigitalWallet
    {
        public string Type { get; set; }
        public Details Details { get; set; }
    }

    public class Header
    {
        public string PublicKeyHash { get; set; }
        public string EphemeralPublicKey { get; set; }
        public string TransactionId { get; set; }
    }

    public class PaymentData
    {
        public string Data { get; set; }
        public string Signature { get; set; }
        public Header Header { get; set; }
        public string Version { get; set; }
    }

    public class Card
    {
        public string DisplayName { get; set; }
        public string Network { get; set; }
        public string Type { get; set; }
    }
}
