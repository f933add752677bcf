/*
 * Exception whose default message reports that the chosen payment option's config lacks the
 * requested service provider.
 */
namespace GarvoTo.Exceptions
{
    public class ServiceProviderNotFoundException : CashierException
    {
        public ServiceProviderNotFoundException(
            string message = "Config file not contain this service provider for the selected payment option"
            ) : base(message) { }
    }
}
