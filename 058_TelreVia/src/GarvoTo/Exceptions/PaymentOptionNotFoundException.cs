/*
 * Exception whose default message reports a payment option code missing from the config.
 */
namespace GarvoTo.Exceptions
{
    public class PaymentOptionNotFoundException : CashierException
    {
        public PaymentOptionNotFoundException(
            string message = "Config file not contain this payment option code"
            ) : base(message) { }
    }
}
