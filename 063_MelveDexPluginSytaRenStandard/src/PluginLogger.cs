using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.Standard
{
    /// <summary>
    /// Logger class for EFT
    /// </summary>
    class PluginLogger
    {
        private readonly Logger logger;

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginLogger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Sets the log service
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        /// <summary>
        /// Logs the given message with the given logging level
        /// </summary>
        /// <param name="loggingLevel">Level of logging</param>
        /// <param name="message">Message</param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Returns the logger
        /// </summary>
        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
