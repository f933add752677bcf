// The ApplePay plugin's log entry point, as in the GooglePay sibling.
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.ApplePay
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
    }
}
