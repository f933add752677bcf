// The switch's logging wrapper (missing from the first commit): the builders and the switch classes
// log through it; the DAL gets its Logger handle.
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Velnemex.Switch
{
    /// <summary>
    /// Thin wrapper around the Core logger, shared by the request and response builders.
    /// </summary>
    public class PluginLogger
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
