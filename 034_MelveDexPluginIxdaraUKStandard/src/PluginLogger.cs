/*
 * Wraps one Logger created in the constructor; SetLogService and Log forward to it, and
 * GetLogHandle returns that same instance for direct use.
 */
namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    using MelveDex.Core;
    using MelveDex.Domain;
    public class PluginLogger
    {
        private readonly Logger logger;

        public PluginLogger() => this.logger = new Logger();

        public void SetLogService(ILogService logService) => this.logger.SetLogService(logService);

        public void Log(LoggingLevel loggingLevel, string message) => this.logger.Log(loggingLevel, message);
        public Logger GetLogHandle() => this.logger;
    }
}
