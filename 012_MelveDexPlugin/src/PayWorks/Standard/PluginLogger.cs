/*
 * Wraps one Core Logger for the plugin: SetLogService attaches the log service, Log forwards
 * messages, and GetLogHandle exposes that same Logger to code that needs it directly.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.PayWorks.Standard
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
        public Core.Logger GetLogHandle()
        {
            return logger;
        }
    }
}
