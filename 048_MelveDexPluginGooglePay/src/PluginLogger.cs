/*
 * Wraps one Logger created at construction and forwards the log service and each message to it.
 * GetLogHandle exposes that same Logger to callers that need it directly.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.GooglePay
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

        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
