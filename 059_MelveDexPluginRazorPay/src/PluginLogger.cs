/*
 * Wraps one Core Logger for the plugin. Log calls and the host's log service are forwarded to it,
 * and GetLogHandle hands the same instance to the validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.RazorPay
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

        public Core.Logger GetLogHandle()
        {
            return _logger;
        }
    }
}
