/*
 * Wraps a single Logger made at construction: SetLogService and Log forward to it, and
 * GetLogHandle hands out that same instance.
 */
using MelveDex.Core;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    public class PluginLogger
    {
        private readonly Logger logger;
        public PluginLogger()
        {
            logger = new Logger();
        }
        public void SetLogService(MelveDex.Domain.ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(Domain.LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Callers such as response validation log through this shared instance.
        /// </summary>
        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
