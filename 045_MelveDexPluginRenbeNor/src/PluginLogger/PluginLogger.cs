// The plugin's log entry point (only its interface was there): the Core logger, which the host's
// log service is handed to.
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.RenbeNor.PluginLogger
{
    internal class PluginLogger : IPluginLogger
    {
        private readonly Logger _logger = new Logger();

        public void SetLogService(ILogService logService)
        {
            _logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            _logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle()
        {
            return _logger;
        }
    }
}
