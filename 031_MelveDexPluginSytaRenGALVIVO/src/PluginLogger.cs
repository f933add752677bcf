/*
 * Wraps one core Logger so the plugin's classes log through a single interface. GetLogHandle
 * returns that same instance to the validation services, so a log service set once applies
 * everywhere.
 */
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal class PluginLogger : IPluginLogger
    {
        private readonly Logger _logger;

        internal PluginLogger()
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

        public Logger GetLogHandle() => _logger;
    }
}
