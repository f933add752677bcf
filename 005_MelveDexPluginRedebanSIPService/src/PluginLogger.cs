/*
 * Wraps one Logger created in the constructor. Log and SetLogService forward to it, and
 * GetLogHandle returns that same instance, so validation code and plugin code log through one
 * object and one configured log service.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Core;
    using MelveDex.Domain;

    internal class PluginLogger : IPluginLogger
    {
        private readonly Logger _logger;

        public PluginLogger()
        {
            this._logger = new Logger();
        }

        public void SetLogService(ILogService logService)
        {
            this._logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            this._logger.Log(loggingLevel, message);
        }

        public Logger GetLogHandle()
        {
            return this._logger;
        }
    }
}
