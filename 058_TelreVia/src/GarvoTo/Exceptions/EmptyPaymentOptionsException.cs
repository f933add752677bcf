/*
 * Exception whose default message reports that the config holds no payment option.
 */
namespace GarvoTo.Exceptions
{
    public class EmptyPaymentOptionsException : CashierException
    {
        public EmptyPaymentOptionsException(
            string message = "Config file not contain any payment option"
            ) : base(message) { }
    }
}
