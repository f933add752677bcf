namespace GarvoTo.Exceptions
{
    /// <summary>
    /// The exception that is thrown when the config file is not well structured.
    /// </summary>
    public class ConfigFileNotWellStructuredException : CashierException
    {
        /// <summary>
        /// Raised when the config file's layout differs from the sample file, per the default text.
        /// </summary>
        public ConfigFileNotWellStructuredException(
            string message = "Config file not well structured, check that its structure is the same as the sample file"
        ) : base(message) { }
    }
}
