/*
 * Wraps a single Logger: log calls and the log service are forwarded to it, and GetLogHandle
 * exposes that same instance to validation services that take a Logger.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.DNA
{
    internal class PluginLogger : IPluginLogger
    {
        private readonly Logger _logger;
        public PluginLogger()
        {
            _logger = new Logger();
        }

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
