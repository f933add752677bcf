// PluginLogger of the LorsaDex PAX plugin, which the folder lacks: written after the siblings'
// (034), wrapping one Core Logger.
namespace MelveDex.Plugin.LorsaDex.PAX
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
