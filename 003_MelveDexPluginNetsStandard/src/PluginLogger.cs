/*
 * Wraps a single Logger created at construction. Messages logged before SetLogService attaches a
 * log service still go to that same Logger, and GetLogHandle exposes it directly.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nets.Standard
{
    public class PluginLogger
    {
        readonly Logger logger;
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
