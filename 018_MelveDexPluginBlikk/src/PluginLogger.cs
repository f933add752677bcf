/*
 * Wraps one Logger: messages pass straight to it, and the log service can be swapped later.
 * GetLogHandle exposes the same Logger for validation calls that need it.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Blikk
{
    public class PluginLogger : IPluginLogger
    {
        private Logger logger;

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
