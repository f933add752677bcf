/*
 * Wraps one Core.Logger created at construction, forwarding the log service and every message to
 * it, and hands out that same instance through GetLogHandle.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Worldpay.Standard
{
    public class PluginLogger
    {
        private readonly Core.Logger logger;

        public PluginLogger()
        {
            logger = new Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Core.Logger GetLogHandle()
        {
            return logger;
        }
    }
}
