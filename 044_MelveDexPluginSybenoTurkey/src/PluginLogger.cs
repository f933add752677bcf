/*
 * Keeps one Logger per PluginLogger, so all plugin logging goes through that instance. Changing
 * its destination with SetLogService, or using the handle from GetLogHandle, affects every later
 * Log call.
 */
using System.Linq;
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Sybeno.Turkey
{
    /// <summary>
    /// Is used for all logs from this assembly 
    /// </summary>
    public class PluginLogger
    {
        private readonly Logger logger;

        public PluginLogger()
        {
            logger = new Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle()
        {
            return logger;
        }
    }
}
