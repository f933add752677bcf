/*
 * Wraps one Logger created at construction. It forwards the log service assignment and each log
 * call to that Logger, and GetLogHandle returns it.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Rapyd
{
    class PluginLogger
    {
        private readonly Logger logger = null;
        public PluginLogger()
        {
            this.logger = new Logger();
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
