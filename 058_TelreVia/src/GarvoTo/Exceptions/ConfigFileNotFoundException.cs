namespace GarvoTo.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the config file is not found.
    /// </summary>
    public class ConfigFileNotFoundException : CashierException
    {
        /// <summary>
        /// The default text tells users to place the config file beside the SDK.
        /// </summary>
        public ConfigFileNotFoundException(
            string message = "Config file not found, check that it's exist in the same path of the sdk"
        ) : base(message) { }
    }
}
