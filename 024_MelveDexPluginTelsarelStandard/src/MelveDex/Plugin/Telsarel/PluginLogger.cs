/*
 * Wraps a Logger so plugin code can log, attach a log service, and pass the same Logger handle to
 * validation services.
 */
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Telsarel
{
    public class PluginLogger
    {
        private readonly Logger logger;
        public PluginLogger() {
            logger = new Logger();
        }
        public void SetLogService(ILogService logService) {
           logger.SetLogService(logService);
        }
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Returns the wrapped instance itself, so messages logged through it reach the same log
        /// service.
        /// </summary>
        public Logger GetLogHandle() {
            return logger;
        } 
    }
}
