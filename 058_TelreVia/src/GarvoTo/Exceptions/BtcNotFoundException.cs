namespace GarvoTo.Exceptions
{
    /// <summary>
    /// The exception that is thrown when config not contain btc.
    /// </summary>
    public class BtcNotFoundException : CashierException
    {
        /// <summary>
        /// Default text refers to a missing btc section in the config.
        /// </summary>
        public BtcNotFoundException(
            string message = "Config file not contain btc section"
        ) : base(message) { }

    }
}
