/*
 * Wraps one Logger created at construction and forwards log calls and the log service to it.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    public class PluginLogger
    {
        private readonly Logger logger;

        public PluginLogger()
        {
            logger = new Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Returns the wrapped Logger itself, so code given this handle shares whatever log service
        /// was set through SetLogService.
        /// </summary>
        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
