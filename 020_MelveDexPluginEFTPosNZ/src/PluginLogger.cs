/*
 * Thin wrapper around a single Logger. Log forwards messages, and GetLogHandle exposes the same
 * instance to the validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.EFTPosNZ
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
