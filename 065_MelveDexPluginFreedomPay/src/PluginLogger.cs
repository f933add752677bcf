/*
 * Adapts the plugin's logging to ILogService by forwarding every call to one Logger instance
 * created in the constructor, which GetLogHandle exposes directly.
 */
using MelveDex.Core;
using MelveDex.Domain;
using System;

namespace MelveDex.Plugin.FreedomPay
{
    public class PluginLogger : ILogService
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

        /// <summary>
        /// The timestamp is discarded; the message is logged through the two-argument overload.
        /// </summary>
        public void Log(DateTime timeStamp, LoggingLevel logLevel, string message)
        {
            Log(logLevel, message);
        }
    }
}
