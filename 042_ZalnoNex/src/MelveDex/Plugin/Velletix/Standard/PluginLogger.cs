using MelveDex.Domain;

namespace MelveDex.Plugin.Velletix.Standard
{
    /// <summary>
    /// A logger for the plugin.
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// The actual logger.
        /// </summary>
        private readonly Core.Logger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginLogger"/> class.
        /// </summary>
        public PluginLogger()
        {
            // The wrapped logger is created here, so a call made before SetLogService still has a
            // Core.Logger to pass the message to.
            logger = new Core.Logger();
        }

        /// <summary>
        /// Sets the logging service.
        /// </summary>
        /// <param name="logService">The logging service.</param>
        public void SetLogService(ILogService logService)
        {
            // This can be called again later; the wrapped logger keeps whichever service it was
            // last given.
            logger.SetLogService(logService);
        }

        /// <summary>
        /// Logs the specified logging level.
        /// </summary>
        /// <param name="loggingLevel">The logging level to log at.</param>
        /// <param name="message">The message to log.</param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Gets the log handle.
        /// </summary>
        /// <returns>
        /// The logger.
        /// </returns>
        public Core.Logger GetLogHandle()
        {
            // Hands back the same wrapped instance, so a service set through this class also
            // reaches any code that holds this handle.
            return logger;
        }
    }
}
