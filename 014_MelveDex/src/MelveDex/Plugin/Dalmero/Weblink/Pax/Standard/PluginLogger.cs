/*
 * Wraps one Logger created at construction and forwards messages and the host's log service to it;
 * GetLogHandle returns that same instance for calls that need a Logger directly.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard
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
            logger.Log( loggingLevel, message );
        }

        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
