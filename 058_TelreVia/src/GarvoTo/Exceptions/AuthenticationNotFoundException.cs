/*
 * Exception whose default message reports missing credentials in the config; callers may pass
 * their own message instead.
 */
namespace GarvoTo.Exceptions
{
    public class AuthenticationNotFoundException : CashierException
    {
        public AuthenticationNotFoundException(
            string message = "Config file not contain authentication credentials (username & password)"
            ) : base(message) { }
    }
}
