/*
 * Wraps one Logger created at construction: SetLogService attaches the sink, Log forwards
 * messages, and GetLogHandle hands out that same instance so other code logs through it.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Nets.Baxi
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
