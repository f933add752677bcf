/*
 * Wraps one core Logger. SetLogService points it at the host's log service, Log forwards each
 * message to it, and GetLogHandle hands out that same Logger, which EFT passes to the core
 * validators.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.PrisaRex
{
    public class PluginLogger : IPluginLogger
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
