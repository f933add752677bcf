/*
 * Wraps one Logger created at construction. Log and SetLogService forward to it, and GetLogHandle
 * exposes that same instance to the validation services called from EFT.
 */
using MelveDex.Domain;
using MelveDex.Core;

namespace MelveDex.Plugin.Stripe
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

        public Logger GetLogHandle()
        {
            return _logger;
        }
    }
}
