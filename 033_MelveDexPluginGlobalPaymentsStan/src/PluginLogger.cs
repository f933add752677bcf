using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// Forwards log statements to the logging service
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// Each PluginLogger owns its own Logger, and GetLogHandle hands out that same instance
        /// rather than a copy.
        /// </summary>
        private readonly Logger logger;


        /// <summary>
        /// Initializes default constructor
        /// </summary>
        public PluginLogger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Sets the MelveDex logging service
        /// </summary>
        public void SetLogService(ILogService logService)
        {
            // Until this is called, the inner Logger has no service to forward entries to.
            logger.SetLogService(logService);
        }

        /// <summary>
        /// sends a log statement to the MelveDex service
        /// </summary>
        /// <param name="loggingLevel">
        /// Logging level
        /// </param>
        /// <param name="message">
        /// Details of the log statement
        /// </param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Gets the loggerinstance to pass around
        /// </summary>
        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
