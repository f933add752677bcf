/*
 * Wraps one Core Logger created at construction and forwards SetLogService to it. GetLogHandle
 * returns that same instance, which EFT hands to the validation services, so their logging goes to
 * the same log service.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    // this is just a handler to the logger class in Core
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
