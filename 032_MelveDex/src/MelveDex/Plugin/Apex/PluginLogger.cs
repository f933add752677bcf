using Newtonsoft.Json;
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Apex
{
    /// <summary>
    /// Logger helper
    /// </summary>
    internal class PluginLogger : IPluginLogger
    {
        /// <summary>
        /// Every call to GetLogHandle returns this same instance, so a log service set later
        /// applies to any handle already given out.
        /// </summary>
        private readonly Logger _logger;

        public PluginLogger()
        {
            _logger = new Logger();
        }

        /// <summary>
        /// Method to set the log object which will handle the formatting of the logs 
        /// </summary>
        /// <param name="logService"></param>
        public void SetLogService(ILogService logService)
        {
            _logger.SetLogService(logService);
        }
        
        /// <summary>
        /// Method that will update the log file
        /// </summary>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            _logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Method that returns the Logger instance.
        /// Used when calling EftService methods that uses the Logger object
        /// </summary>
        public Logger GetLogHandle()
        {
            return _logger;
        }
    }
}
