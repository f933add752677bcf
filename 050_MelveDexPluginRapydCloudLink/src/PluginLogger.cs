/*
 * Wraps a single Logger created at construction, forwarding setup and log calls to it and exposing
 * it through GetLogHandle for the validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal class PluginLogger : IPluginLogger
    {
        private readonly Logger _logger;

        public PluginLogger()
        {
            _logger = new Logger();
        }

        public void SetLogService(ILogService logService) => _logger.SetLogService(logService);
        public void Log(LoggingLevel loggingLevel, string message) => _logger.Log(loggingLevel, message);
        public Logger GetLogHandle() => _logger;
    }
}
