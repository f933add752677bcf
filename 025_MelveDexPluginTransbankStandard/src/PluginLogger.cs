using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Transbank.Standard
{
    /// <summary>
    /// Exposes methods that wrap the Logger object provided by the MelveDex Engine
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// One Logger is used for the whole life of this wrapper; SetLogService redirects it rather
        /// than replacing it.
        /// </summary>
        private readonly Logger logger;

        /// <summary>
        /// Sets up the plugin logger to be used by calls in the plugin.
        /// </summary>
        public PluginLogger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Sets the log service with the one provided by the calling application
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        /// <summary>
        /// Logs a message at the specified log level
        /// </summary>
        /// <param name="loggingLevel">LoggingLevel</param>
        /// <param name="message">Log messasge</param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Returns the Logger object
        /// </summary>
        /// <returns>Logger object</returns>
        public Logger GetLogHandle()
        {
            // Hands out the same Logger instance, so other code that logs through it uses the log
            // service set here.
            return logger;
        }
    }
}
