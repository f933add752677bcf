using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// Wraps one Logger so that validation services can log through the same handle as the plugin.
    /// </summary>
    public class PluginLogger
    {
        readonly Logger _logger;

        public PluginLogger()
        {
            _logger = new Logger();
        }

        /// <summary>
        /// Setting the instance of the logger from the plugin creator 
        /// </summary>
        /// <param name="logService"></param>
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
