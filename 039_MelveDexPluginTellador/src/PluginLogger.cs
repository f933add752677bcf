/*
 * Forwards log calls to one Logger created at construction; SetLogService attaches the host's log
 * service to it, and GetLogHandle exposes that same Logger to the validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Tellador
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
