/*
 * Adapts a privately created Core.Logger to IPluginLogger by forwarding each call unchanged.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Moneris.Standard
{
    class PluginLogger : IPluginLogger
    {
        private readonly Core.Logger _logger;
        public PluginLogger()
        {
            _logger = new Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            _logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            _logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Returns the same logger instance this class writes to, so holders share whatever log
        /// service was set.
        /// </summary>
        public Core.Logger GetLogHandle()
        {
            return _logger;
        }
    }

}
