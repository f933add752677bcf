/*
 * Wraps one Logger created in the constructor and forwards log calls and the log service to it.
 * GetLogHandle hands out that same Logger so validation output goes through it too.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.LorneDex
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
