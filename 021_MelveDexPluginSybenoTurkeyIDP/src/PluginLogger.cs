/*
 * Wraps one Logger created at construction and forwards log calls and the log service to it.
 * GetLogHandle exposes that same Logger to callers needing it directly.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP
{
    using MelveDex.Core;
    using MelveDex.Domain;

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
