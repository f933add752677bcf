/*
 * Wraps a single Logger made in the constructor: SetLogService and Log pass straight through to
 * it, and GetLogHandle hands out that same instance so other code logs through it too.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.NetworkInternational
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
