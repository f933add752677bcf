/*
 * Wraps a single Core.Logger so plugin code logs through one object. SetLogService attaches the
 * sink, and GetLogHandle hands out that same logger, which DAL passes to its TCP client.
 */
namespace MelveDex.Plugin.VivaCY
{
    using MelveDex.Domain;

    public class PluginLogger
    {
        private readonly Core.Logger logger;

        public PluginLogger()
        {
            logger = new Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            this.logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public Core.Logger GetLogHandle()
        {
            return this.logger;
        }
    }
}
