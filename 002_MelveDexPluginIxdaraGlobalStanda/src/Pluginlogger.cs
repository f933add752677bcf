/*
 * Wraps one Core Logger created at construction. SetLogService and Log pass straight through to
 * it, and GetLogHandle hands out that same instance so other code can log through it.
 */
namespace MelveDex.Plugin.Ixdara.Global.Standard
{
    using Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Core;

    public class PluginLogger
    {
        private readonly MelveDex.Core.Logger logger;
        public PluginLogger()
        {
            logger = new MelveDex.Core.Logger();
        }

        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        public MelveDex.Core.Logger GetLogHandle()
        {
            return logger;
        }
    }
}
