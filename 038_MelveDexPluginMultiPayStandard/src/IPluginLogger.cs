namespace MelveDex.Plugin.MultiPay.Standard
{
    using MelveDex.Core;
    using MelveDex.Domain;

    /// <summary>
    /// A log service must be supplied through SetLogService before logging.
    /// </summary>
    public interface IPluginLogger
    {
        /// <summary>
        /// Sets the log service to be used for logging.
        /// </summary>
        /// <param name="logService">The log service to set.</param>
        void SetLogService(ILogService logService);

        /// <summary>
        /// Logs a message at a specified logging level.
        /// </summary>
        /// <param name="loggingLevel">The logging level to be used (e.g., Informational, Warning, Error).</param>
        /// <param name="message">The message to log.</param>
        void Log(LoggingLevel loggingLevel, string message);

        /// <summary>
        /// Retrieves the logging handle, allowing for manual logging operations if needed.
        /// </summary>
        /// <returns>A Logger instance that can be used for further logging operations.</returns>
        Logger GetLogHandle();
    }
}
