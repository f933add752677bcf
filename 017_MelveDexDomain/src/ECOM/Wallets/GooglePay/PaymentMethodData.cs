namespace MelveDex.Domain.ECOM.Wallets.GooglePay
{
    /// <summary>
    /// The paymentMethodData of a wallet token: its card network and details and the tokenized
    /// payload.
    /// </summary>
    public class PaymentMethodData
    {
        public string Description { get; set; }
        public string Type { get; set; }
        public Info Info { get; set; }
        public TokenizationData TokenizationData { get; set; }
    }
}
